/*
 * Holds one automation's design graph: connection blocks, comment blocks, links, and the hosted
 * and dependency component ids, on top of the id, checksum and child ids inherited from
 * DesignComponentModel. StartupBlocks is JsonIgnore and is recomputed from Blocks on every
 * enumeration. IsLegacyUnitTest is worked out once from the EntryPoint block's requested property
 * values and then cached in a field.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Automation model.
	/// </summary>
	public class AutomationModel : DesignComponentModel
	{
		/// <summary>
		/// Key looked up in the EntryPoint block's RequestedPropertyValues to decide whether the
		/// automation is a legacy unit test.
		/// </summary>
		public const string UNIT_TEST_PROPERTY = "UnitTest";

		/// <summary>
		/// Cache for IsLegacyUnitTest, null until the property is first read.
		/// </summary>
		private bool? mIsLegacyUnitTest;

		/// <summary>
		/// Gets or sets the name of the Automation.
		/// </summary>
		/// <value>The name of the Automation.</value>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the connection blocks of this <see cref="AutomationModel"/> that are startup blocks.
		/// </summary>
		/// <value>The connection startup blocks.</value>
		[JsonIgnore]
		public IEnumerable<ConnectionBlockModel> StartupBlocks
		{
			get
			{
				return Blocks.Where(b => b.StartupBlock);
			}
		}

		/// <summary>
		/// Gets the connection blocks of this <see cref="AutomationModel"/>.
		/// </summary>
		/// <value>The connection blocks.</value>
		public List<ConnectionBlockModel> Blocks { get; } = new List<ConnectionBlockModel>();

		/// <summary>
		/// Gets the comment blocks of this <see cref="AutomationModel"/>.
		/// </summary>
		/// <value>The comment blocks.</value>
		public List<CommentBlockModel> Comments { get; } = new List<CommentBlockModel>();

		/// <summary>
		/// Gets the links between the connection blocks of this <see cref="AutomationModel"/>.
		/// </summary>
		/// <value>The links.</value>
		public List<LinkModel> Links { get; } = new List<LinkModel>();

		/// <summary>
		/// Gets the component id for automations, proxies, and component placeholders that used this Automation as their template or protoype.
		/// </summary>
		/// <value>The hosted automation ids.</value>
		public List<ComponentIdentity> HostedComponentIds { get; } = new List<ComponentIdentity>();

		/// <summary>
		/// Gets the component ids of the testable components that are dependencies of this Automation.
		/// Testable components include File Connectors, Rules, Sources, Data Types, Input Assertions, and Sinks.
		/// </summary>
		/// <value>The dependency ids.</value>
		public List<ComponentIdentity> DependencyIds { get; } = new List<ComponentIdentity>();

		/// <summary>
		/// Gets a value indicating whether this automation model is a legacy unittest.
		/// </summary>
		/// <value><c>true</c> if this instance is legacy unit test; otherwise <c>false</c>.</value>
		public bool IsLegacyUnitTest
		{
			get
			{
				// Only the first block whose ConnectableType is exactly EntryPoint is consulted,
				// and this lookup runs on every read, even after the result is cached.
				var connectionBlock = Blocks.FirstOrDefault(b => b.ConnectableType == typeof(EntryPoint));

				object value;
				// The result is fixed at the first read, so blocks or property values added
				// afterwards do not change it.
				if (!mIsLegacyUnitTest.HasValue)
				{
					if (connectionBlock != null && connectionBlock.RequestedPropertyValues.TryGetValue(UNIT_TEST_PROPERTY, out value))
					{
						// Only a boxed bool true counts; a stored string such as "true" gives
						// false.
						mIsLegacyUnitTest = value is bool && (bool)value;
					}
					else
					{
						mIsLegacyUnitTest = false;
					}
				}

				return mIsLegacyUnitTest.Value;
			}
		}
	}
}
