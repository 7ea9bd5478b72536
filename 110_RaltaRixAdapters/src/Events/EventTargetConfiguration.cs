/*
 * Holds the event names to watch for one target type name, plus masking settings, and can produce
 * a copy. The properties are plain get/set with no validation, so any combination of values can be
 * stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace RaltaRix.Adapters.Events;

[DebuggerDisplay("EventTargetConfiguration({mTargetTypeName})")]
public class EventTargetConfiguration : ICloneable
{
	private string mTargetTypeName;

	/// <summary>
	/// Initialized here so Events starts as an empty list rather than null; the setter can still
	/// replace it with null.
	/// </summary>
	private List<string> mEvents = new List<string>();

	public string TargetTypeName
	{
		[DebuggerStepThrough]
		get
		{
			return mTargetTypeName;
		}
		[DebuggerStepThrough]
		set
		{
			mTargetTypeName = value;
		}
	}

	/// <summary>
	/// Content visibility makes the designer serialize the list's items rather than assign a new
	/// list.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public List<string> Events
	{
		[DebuggerStepThrough]
		get
		{
			return mEvents;
		}
		[DebuggerStepThrough]
		set
		{
			mEvents = value;
		}
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public bool Masking { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public string MaskCharacter { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public bool MaskText { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public bool MaskValue { get; set; }

	public object Clone()
	{
		EventTargetConfiguration eventTargetConfiguration = new EventTargetConfiguration();
		eventTargetConfiguration.TargetTypeName = TargetTypeName;
		// The clone gets its own list holding the same strings, so later edits to either list do
		// not affect the other. AddRange throws ArgumentNullException if Events was set to null.
		eventTargetConfiguration.Events.AddRange(Events);
		eventTargetConfiguration.Masking = Masking;
		eventTargetConfiguration.MaskCharacter = MaskCharacter;
		eventTargetConfiguration.MaskText = MaskText;
		eventTargetConfiguration.MaskValue = MaskValue;
		return eventTargetConfiguration;
	}
}
