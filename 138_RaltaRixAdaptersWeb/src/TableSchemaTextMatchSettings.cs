/*
 * Holds three text-matching options, Escape, IgnoreCase and Mode, and uses
 * ExpandableObjectConverter so they appear as a nested, expandable property group. ToString
 * condenses the non-default choices into a short summary, and ToJavascript writes all three as a
 * JSON-style object.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.ComponentModel;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Contains settings used when performing any text match operation.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TableSchemaTextMatchSettings: ICloneable
	{
		/// <summary>
		/// Only the setters change these fields; a new instance starts with both flags false and
		/// Mode at the enum's zero value.
		/// </summary>
		private bool mEscape;
		private bool mIgnoreCase;
		private TextMatchMode mMode;

		/// <summary>
		/// If true, character will be escaped if the Mode is set
		/// to Regex.  For example, ""+"" will evaluate to ""\+"" but
		/// ""+"" would be the content for a Simple matchMode.
		/// </summary>
		[Description("Escapes some Regex special characters by replacing them with escape codes (applicable in Regex mode only).")]
		[DefaultValue(false)]
		public bool Escape
		{
			[DebuggerStepThrough]
			get
			{
				return mEscape;
			}
			[DebuggerStepThrough]
			set
			{
				mEscape = value;
			}
		}

		/// <summary>
		/// If true, character case is ignored in a match comparison.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(false)]
		[Description("Specifies whether character case is ignored while matching.")]
		public bool IgnoreCase
		{
			[DebuggerStepThrough]
			get
			{
				return mIgnoreCase;
			}
			[DebuggerStepThrough]
			set
			{
				mIgnoreCase = value;
			}
		}

		/// <summary>
		/// Specifies textual comparison mode.
		/// </summary>
		[Description("Specifies whether simple text or regular expression matching is performed.")]
		[DefaultValue(TextMatchMode.Simple)]
		public TextMatchMode Mode
		{
			[DebuggerStepThrough]
			get
			{
				return mMode;
			}
			[DebuggerStepThrough]
			set
			{
				mMode = value;
			}
		}

		/// <summary>
		/// Creates a clone of this <c>TableSchemaTextMatchSettings</c> instance.
		/// </summary>
		/// <returns>The clone of this <c>TableSchemaTextMatchSettings</c>.</returns>
		public object Clone()
		{
			// A shallow copy is complete here, because every field is a bool or an enum value.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Overriden <c>ToString</c> method.
		/// </summary>
		/// <returns>The object name.</returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			string s;

			// Simple mode contributes nothing, so Simple mode with both flags off prints as an
			// empty string.
			if (mMode == TextMatchMode.Simple)
				s = string.Empty;
			else
				s = mMode.ToString();

			if (mIgnoreCase)
			{
				// The length check adds a separator only after an earlier part, so a non-Simple
				// mode with both flags on gives "<mode name>, IgnoreCase, Escape".
				if (s.Length > 0) s+=", ";
				s += "IgnoreCase";
			}

			if (mEscape)
			{
				if (s.Length > 0) s+=", ";
				s += "Escape";
			}

			return s;
		}

		/// <summary>
		/// Method: ToJavaScript, used for JavaScript
		/// </summary>
		/// <exclude />
		public string ToJavascript()
		{
			// Booleans become lowercase JSON literals and the mode is quoted by its enum name;
			// Simple mode with only IgnoreCase set gives
			// {"escape":false,"ignoreCase":true,"mode":"Simple"}.
			return string.Format(@"{{""escape"":{0},""ignoreCase"":{1},""mode"":""{2}""}}", this.Escape.ToString().ToLower(), this.IgnoreCase.ToString().ToLower(), this.Mode);
		}
	}


}
