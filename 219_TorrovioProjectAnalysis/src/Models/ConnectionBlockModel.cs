/*
 * Describes one block placed on an automation canvas: which component it uses, which placement of
 * it, where it sits, and its links. The Type-valued members, MemberPrototypes, InputLinks and
 * AdditionalEventSourceIds are JsonIgnore, so Json.NET neither writes nor restores them.
 * ConnectableTypeName, InstanceTypeName, MemberPrototypesXml and OutputLinks are the persisted
 * forms, and nothing in this class keeps each pair in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Connection block model.
	/// </summary>
	[DebuggerDisplay("{DisplayName}, Type: {ConnectableType.Name}")]
	public class ConnectionBlockModel : BaseAnalysisModel
	{
		/// <summary>
		/// Gets or sets the part ID of this block.
		/// </summary>
		/// <value>The part ID.</value>
		public int PartId
		{
			// Block number within its automation; LinkModel.FromPartId and ToPartId hold this
			// value for the blocks at each end of a link.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this startup block.
		/// </summary>
		/// <value><c>true</c> if startup block; otherwise, <c>false</c>.</value>
		public bool StartupBlock
		{
			// AutomationModel.StartupBlocks returns exactly the blocks that have this flag set.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>The x.</value>
		public int X
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>The y.</value>
		public int Y
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the connectable id.
		/// </summary>
		/// <value>The connectable id.</value>
		public ComponentIdentity ConnectableId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the tooltip.
		/// </summary>
		/// <value>The tooltip.</value>
		public string DisplayName
		{
			// Shown first in the debugger display for this block, followed by
			// ConnectableType.Name.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the connectable.
		/// </summary>
		/// <value>The type of the connectable.</value>
		[JsonIgnore]
		public Type ConnectableType
		{
			// AutomationModel.IsLegacyUnitTest compares this against typeof(EntryPoint). Json.NET
			// does not restore it, because only ConnectableTypeName is persisted.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the connectable.
		/// </summary>
		/// <value>The type of the connectable.</value>
		public string ConnectableTypeName
		{
			// Serialized string form of the connectable type, set separately from ConnectableType.
			get;
			set;
		}
		/// <summary>
		/// Represents a unique poke of the <see cref="ConnectableId">rule</see>.
		/// 
		/// If an automation is using an <see cref="ConnectableId">rule</see> in three different places, this is the component identity used to differentiate 
		/// each place that is using the rule.
		/// </summary>
		/// <value>The instance unique id.</value>
		public ComponentIdentity InstanceUniqueId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the instance.
		/// </summary>
		/// <value>The type of the instance.</value>
		[JsonIgnore]
		public Type InstanceType
		{
			// Runtime type of the placed instance; it is JsonIgnore, so InstanceTypeName carries
			// it across serialization.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the instance.
		/// </summary>
		/// <value>The type of the instance.</value>
		public string InstanceTypeName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name of the instance.
		/// </summary>
		/// <value>The name of the instance.</value>
		public string InstanceName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the properties and methods of this block who will be or may be used checking whether there is an instance or not to be set in runtime.
		/// </summary>
		/// <value>The member prototypes.</value>
		[JsonIgnore]
		public List<MemberPrototype> MemberPrototypes { get; } = new List<MemberPrototype>();

		/// <summary>
		/// Gets or sets the member prototypes xml.
		/// </summary>
		/// <value>The member prototypes xml.</value>
		public string MemberPrototypesXml
		{
			// Persisted text form of MemberPrototypes; the list itself is JsonIgnore and starts
			// empty after deserialization even when this string is set.
			get;
			set;
		}

		/// <summary>
		/// Gets the input links.
		/// </summary>
		/// <value>The input links.</value>
		[JsonIgnore]
		public List<LinkModel> InputLinks { get; } = new List<LinkModel>();

		/// <summary>
		/// Gets the output links.
		/// </summary>
		/// <value>The output links.</value>
		public List<LinkModel> OutputLinks { get; } = new List<LinkModel>();

		/// <summary>
		/// Gets or sets the component's name within its automation.
		/// </summary>
		/// <value>The name of the component.</value>
		public string ComponentName { get; set; }

		/// <summary>
		/// Get or sets the default values of the component in an automation.
		/// </summary>
		public string DefaultValues { get; set; }

		/// <summary>
		/// To capture individual block is sensitive or not
		/// </summary>
		public bool IsSensitive { get; set; }

		/// <summary>
		/// Event Source Ids
		/// </summary>
		[JsonIgnore]
		public List<string> AdditionalEventSourceIds { get; set; } = new List<string>();
	}
}
