/*
 * Rewrites a global container's XML in one load, parse and save pass. Elements named by the old
 * class field type are renamed to the current ClassField type. Type proxies that point at the
 * RaltaRix message details type are redirected to the Torrovio.Controls one, along with their
 * dynamic property assemblies. Components listed as non-global are deleted with a log entry.
 * ShouldUpgrade limits this to files the file support service classifies as GlobalContainer. The
 * three passes share the one parsed document, which is serialized and saved over the original file
 * only after all of them have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.Extensions;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using IPersistenceService = Torrovio.Shared.IPersistenceService;
using Torrovio.Studio.Exports;

namespace Torrovio.Upgrade.Upgraders.File
{
	/// <summary>
	/// Upgrades global container files so moved class fields and message detail type proxies reference their current types,
	/// and removes components that must not live in a global container.
	/// </summary>
	[Service(typeof(IGlobalContainerFileUpgrader))]
	public class GlobalContainerFileUpgrader : BaseFileUpgrader, IGlobalContainerFileUpgrader
	{
		private readonly IFileSupportService mFileSupportService;
		private readonly ILogger mLogger;
		private readonly IPersistenceService mPersistenceService;

		/// <summary>
		/// The constants below are compared exactly, case included, with element local names or
		/// attribute values.
		/// </summary>
		private const string CLASS_FIELD = @"RaltaRix.Interactions.Robotics.ClassField";
		private const string DETAILS_ASSEMBLY = @"Torrovio.Controls.Services.MessageDetails, Torrovio.Controls";
		private const string DYNAMIC_PROPERTY_INFO = @"RaltaRix.DynamicMembers.DynamicPropertyInfo";
		private const string RALTARIX_DETAILS_ASSEMBLY = @"RaltaRix.ApplicationFramework.MessageManifest.MessageDetails, RaltaRix.ApplicationFramework";
		private const string TORROVIO_CONTROLS = @"Torrovio.Controls";
		private const string TORROVIO_CONTROLS_QUALIFIED_ASSEMBLY = @"Torrovio.Controls, Version=25.1.0.0, Culture=neutral, PublicKeyToken=null";
		private const string PROXIED_TYPE_NAME = @"ProxiedTypeName";
		private const string TYPE_PROXY = @"RaltaRix.Design.TypeProxy";

		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalContainerFileUpgrader" /> class
		/// </summary>
		/// <param name="fileSupportService"><see cref="T:IFileSupportService" /> instance.</param>
		/// <param name="logger"><see cref="ILogger"/> instance.</param>
		/// <param name="persistenceService">The persistence service.</param>
		public GlobalContainerFileUpgrader(IFileSupportService fileSupportService, ILogger logger, IPersistenceService persistenceService)
		{
			mFileSupportService = fileSupportService;
			mLogger = logger;
			mPersistenceService = persistenceService;
		}

/// <summary>
		/// Determines whether the file should be upgraded by this instance.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance should upgrade; otherwise, <c>false</c>.
		/// </returns>
		public override bool ShouldUpgrade()
		{
			var fileType = mFileSupportService.GetFileType(FilePath);
			if (fileType != KnownFileType.GlobalContainer)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Upgrades the specified file.
		/// </summary>
		/// <param name="errors">Any errors encountered, or <c>null</c> if none.</param>
		/// <returns>
		///   <c>true</c> if the file was successfully upgraded, otherwise <c>false</c>.
		/// </returns>
		public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
		{
			// Load and parse errors are not caught here, so they leave this method as exceptions
			// before anything is saved.
			var content = mPersistenceService.Load(FilePath);
			var document = new XDocument().Parse(content, false);
			var rootNode = document.Root;
			UpdateClassFields(rootNode);
			UpdateTypeProxies(rootNode);
			RemoveCorruptedConnectableHosts(rootNode);
			
			var upgradedContent = document.Serialize();
			mPersistenceService.Save(FilePath, upgradedContent);

			// On completion errors is always null and the result always true; this method reports
			// no partial failure.
			errors = null;
			return true;
		}

		private void UpdateClassFields(XElement rootNode)
		{
			// Only the element name changes; the attributes and children of each field are kept.
			// typeof(ClassField).FullName ties the new name to the ClassField type this upgrader
			// is built against.
			var fields = rootNode.Descendants().Where(n => n.Name.LocalName == CLASS_FIELD);
			foreach (var field in fields)
			{
				field.Name = typeof(ClassField).FullName;
			}
		}

		private void UpdateTypeProxies(XElement rootNode)
		{
			var typeProxies = rootNode.Descendants().Where(n => n.Name.LocalName == TYPE_PROXY);
			foreach (var proxy in typeProxies)
			{
				// Only the first ProxiedTypeName under the proxy is read. A proxy without it, or
				// without a Value attribute, compares null against the constant and is skipped.
				var proxiedTypeName = proxy.Descendants().FirstOrDefault(n => n.Name.LocalName == PROXIED_TYPE_NAME);
				var value = proxiedTypeName?.Attribute(@"Value");
				if (value?.Value != RALTARIX_DETAILS_ASSEMBLY)
				{
					continue;
				}
				value.SetValue(DETAILS_ASSEMBLY);
				
				// Dynamic property infos are rewritten only inside proxies just redirected, and
				// only when typeAssembly is exactly the short Torrovio.Controls name. A value that
				// is already qualified is left unchanged.
				var propertyInfos = proxy.Descendants().Where(n => n.Name.LocalName == DYNAMIC_PROPERTY_INFO);
				foreach (var propertyInfo in propertyInfos)
				{
					var typeAssembly = propertyInfo?.Attribute(@"typeAssembly");
					if (typeAssembly?.Value == TORROVIO_CONTROLS)
					{
						typeAssembly.SetValue(TORROVIO_CONTROLS_QUALIFIED_ASSEMBLY);
					}
				}
			}
		}

		private void RemoveCorruptedConnectableHosts(XElement rootNode)
		{
			// ToList takes a snapshot of the matches before any removal, because removing nodes
			// while the lazy Descendants query is still walking the tree would disturb that walk.
			// A match nested inside another match is still logged, and its own Remove then acts on
			// the already detached parent.
			var corruptedComponents = rootNode.Descendants()
				.Where(n => NON_GLOBAL_COMPONENT_TYPE_NAMES.Contains(n.Name.LocalName))
				.ToList();
				
			foreach (var corruptedComponent in corruptedComponents)
			{
				// Name and Id are read only for the log message. A missing Name falls back to the
				// element's type name, and a missing Id falls back to 'unknown'.
				var componentName = corruptedComponent.Attribute("Name")?.Value ?? corruptedComponent.Name.LocalName;
				var componentId = corruptedComponent.Attribute("Id")?.Value ?? "unknown";
				mLogger.LogInformation<GlobalContainerFileUpgrader>(StudioLoggerConsts.UPGRADE, 
					$"Removing corrupted component '{componentName}' (Id: {componentId}) from Global Container: {FilePath}");
				corruptedComponent.Remove();
			}
		}

		/// <summary>
		/// These are the exact element local names that mark a component as non-global. Matching is
		/// a linear, case-sensitive lookup, so a type must be spelled here in full to be removed.
		/// </summary>
		private static readonly string[] NON_GLOBAL_COMPONENT_TYPE_NAMES = new[]
		{
			// Non-global components (should be local to processes)
			"RaltaRix.Automation.EntryPoint",
			"RaltaRix.Automation.LabelHost",
			"RaltaRix.Controls.ListLoop",
			"RaltaRix.Controls.ForLoop",
			"RaltaRix.Controls.Threading.ParallelProcess",
			"RaltaRix.Controls.Threading.WaitAll",
			"RaltaRix.Controls.Threading.WaitAny",
			"RaltaRix.Controls.ComparisonOperators.Equals",
			"RaltaRix.Controls.ComparisonOperators.DoesNotEqual",
			"RaltaRix.Controls.ComparisonOperators.GreaterThan",
			"RaltaRix.Controls.ComparisonOperators.GreaterThanOrEqualTo",
			"RaltaRix.Controls.ComparisonOperators.LessThan",
			"RaltaRix.Controls.ComparisonOperators.LessThanOrEqualTo",
			"RaltaRix.Automation.ConnectableBoolDecision",
			"RaltaRix.Automation.Design.TryHost",
			"RaltaRix.Automation.TryHost",
			"RaltaRix.Automation.CatchHost",
			"RaltaRix.Controls.Switch",
			"RaltaRix.UnitTesting.TestFailed",
			"RaltaRix.UnitTesting.TestSuccessful",
			"RaltaRix.Automation.ConnectableTypeProxy"
		};
	}
}
