/*
 * Swaps every use of one component instance for another inside a saved automation document, for a
 * given set of host components. The XML file is read once and edited in memory. For each host, the
 * name, type and instance id are rewritten, and the clone context ids, dynamic member names and
 * link port names are mapped from old to new. The document is saved once at the end, and the
 * component and connectable indexes are updated. Each host is reported as a success or failure in
 * the returned dictionary, and a failed save turns every entry to false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
	[Service(
		typeof(IReplaceUsageHelperService),
		ServiceType.Singleton,
		SupportedContainers.Export | SupportedContainers.AOExport | SupportedContainers.Studio
	)]
	public class ReplaceUsageHelperService : IReplaceUsageHelperService
	{

		#region Constants

		/// <summary>
		/// Element name under the document root that holds the host component elements;
		/// VALUE_ATTRIB names the attribute that stores each property's value.
		/// </summary>
		private const string COMPONENT_NODE = "Component";
		private const string VALUE_ATTRIB = "Value";

		#endregion

		#region Fields

		private readonly IPersistenceService mPersistenceService;
		private readonly IFileService mFileService;
		private readonly ILogger mLogger;
		private readonly IComponentDictionaryService mComponentDictionaryService;
		private readonly IHierarchyHelperService mHierarchyHelperService;
		private readonly IComponentIndexService mComponentIndexService;
		private readonly IConnectableIndexService mConnectableIndexService;

		#endregion

		#region Constructor

		public ReplaceUsageHelperService(
			IPersistenceService persistenceService,
			IFileService fileService,
			ILogger logger,
			IComponentDictionaryService componentDictionaryService,
			IHierarchyHelperService hierarchyHelperService,
			IComponentIndexService componentIndexService,
			IConnectableIndexService connectableIndexService)
		{
			this.mPersistenceService = persistenceService;
			this.mFileService = fileService;
			this.mLogger = logger;
			this.mComponentDictionaryService = componentDictionaryService;
			this.mHierarchyHelperService = hierarchyHelperService;
			this.mComponentIndexService = componentIndexService;
			this.mConnectableIndexService = connectableIndexService;
		}

		#endregion

		#region IReplaceUsageHelperService Members

		/// <summary>
		/// Returns one entry per host id. It is true only when that host's edits were made and the
		/// file was then saved. Duplicate host ids make ToDictionary throw ArgumentException.
		/// Argument checks run before any file access.
		/// </summary>
		public IDictionary<ComponentIdentity, bool> Replace(string uri, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId, IEnumerable<ComponentIdentity> connectableHostIds)
		{
			if (string.IsNullOrWhiteSpace(uri))
				throw new ArgumentNullException("uri");
			if (ComponentIdentity.IsNullOrEmpty(oldInstanceId))
				throw new ArgumentNullException("oldInstanceId");
			if (ComponentIdentity.IsNullOrEmpty(newInstanceId))
				throw new ArgumentNullException("newInstanceId");
			if (connectableHostIds == null)
				throw new ArgumentNullException("connectableHostIds");

			// An empty host list returns an empty dictionary without reading or saving the file.
			if (!connectableHostIds.Any())
				return new Dictionary<ComponentIdentity, bool>();

			var description = "Replace: " + Path.GetFileName(uri);

			// Create the result/mark all links for each host id as false (failure)
			var result = connectableHostIds.ToDictionary(key => key, key => false);

			// Keys are the old instance's clone context id strings and values are the matching new
			// ones, paired by position; an empty map is allowed and means no keyed rewriting.
			Dictionary<string, string> replacementsByContextId;
			// If the new component instance and the original are not associates, e.g. Cloned Version
			if (!TryGetReplacementContextIds(oldInstanceId, newInstanceId, out replacementsByContextId))
			{
				this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, description + ", replaces failed, components have incompatable context Ids.");
				return result;
			}

			// The save expects the file to exist, we must operate on the host id in the loop
			var savedAsXml = this.mFileService.ReadAllText(uri);
			var document = new XDocument().Parse(savedAsXml, false);
			// The first AutomationDocument element anywhere in the tree; its Links and Objects
			// children are edited later, so it must be re-fetched whenever the tree is rebuilt.
			var documentElement = document.Descendants().FirstOrDefault(d => d.Name == "AutomationDocument");
			if (documentElement == null)
			{
				this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, description + ", replaces failed, no AutomationDocument.");
				return result;
			}
			string replacementName;
			Type replacementType;
			// Resolved once, since every host gets the same replacement name and type.
			this.GetReplacementComponentInfo(newInstanceId, out replacementName, out replacementType);

			foreach (var connectableHostId in connectableHostIds)
			{
				// Get the current element we should be updating and change the attributes
				var hostComponent = document.Root.XPathSelectElements($"{COMPONENT_NODE}/*[@Id='{connectableHostId.ChildId}']").FirstOrDefault();
				// A host with no element under a Component node keeps its false result and the
				// document is left unchanged for it.
				if (hostComponent == null)
				{
					this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, $"{description}, single replace failed for {connectableHostId}, no matching elements found.");
					continue;
				}

				var keyInfos = hostComponent.XPathSelectElements("Content[@Name='KeyInfos']/Items/RaltaRix.Automation.KeyInfo");
				// Only zero or one KeyInfo per host is handled; the single KeyInfo's
				// CloneContextId is the one remapped below.
				if (keyInfos.Count() > 1)
				{
					this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, $"{description}, single replace failed for {connectableHostId}, multiple key infos not supported.");
					continue;
				}

				XAttribute name;
				XAttribute typeName;
				XAttribute instanceId;
				// The three lookups short-circuit, so the first missing property stops the checks
				// and nothing has been modified yet for this host.
				if (!TryGetChildAttribute(hostComponent, "ComponentName", VALUE_ATTRIB, out name) ||
					!TryGetChildAttribute(hostComponent, "InstanceTypeName", VALUE_ATTRIB, out typeName) ||
					!TryGetChildAttribute(hostComponent, "InstanceUniqueId", VALUE_ATTRIB, out instanceId))
				{
					this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, $"{description}, single replace failed for {connectableHostId}, corrupt component."); ;
					continue;
				}

				// Keep a serialized copy before modifying, in-case of error
				var hostComponentDocument = document.Serialize();

				// Change the usage in this usage, saving happens outside the loop
				name.Value = replacementName;
				typeName.Value = replacementType.FullName;
				instanceId.Value = newInstanceId.ToString();
				// With no KeyInfo, or an empty context map, the three attribute edits are the
				// whole replacement and the host counts as a success.
				if (!keyInfos.Any() || replacementsByContextId.Count == 0)
				{
					UpdateCache(connectableHostId, oldInstanceId, newInstanceId);
					// No further keyed updates needed, mark success
					result[connectableHostId] = true;
					continue;
				}

				XAttribute contextIdAttribute;
				// On failure the whole tree is rebuilt from the snapshot taken before this host's
				// edits. This drops the partial renames while keeping earlier hosts' changes, and
				// documentElement is refreshed because the old reference points into the discarded
				// tree.
				if (!TryGetChildAttribute(keyInfos.First(), "CloneContextId", VALUE_ATTRIB, out contextIdAttribute))
				{
					this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, $"{description}, single replace failed for {connectableHostId}, incompatable context Ids.");

					document.RemoveNodes();
					// Add back the original
					document.Add(new XDocument().Parse(hostComponentDocument, false).Root);
					documentElement = document.Descendants().FirstOrDefault(d => d.Name == "AutomationDocument");

					continue;
				}

				string contextIdReplacement;
				// An empty or unmapped CloneContextId is only tolerated when the map has exactly
				// one pair, e.g. {"A":"C"} with context "X" becomes "C"; with two or more pairs
				// there is no way to choose, so the host is rolled back.
				if (string.IsNullOrEmpty(contextIdAttribute.Value) || !replacementsByContextId.TryGetValue(contextIdAttribute.Value, out contextIdReplacement))
				{
					if (replacementsByContextId.Count > 1)
					{
						this.mLogger.LogDebug<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, $"{description}, single replace failed for {connectableHostId}, incompatable context Ids.");
						// This is required or else it'll continue to repeat the operation, since we're referencing the document and it's not reloaded from disk
						document.RemoveNodes();
						// Add back the original
						document.Add(new XDocument().Parse(hostComponentDocument, false).Root);
						documentElement = document.Descendants().FirstOrDefault(d => d.Name == "AutomationDocument");
						continue;
					}
					// Single-pair case: every unmatched context id takes the only new id.
					contextIdReplacement = replacementsByContextId.First().Value;
				}
				contextIdAttribute.Value = contextIdReplacement;

				// Dynamic member names embed the clone context id, so they must be renamed along
				// with it.
				var dynamicPropertyInfos = hostComponent.XPathSelectElements("Content[@Name='DynamicMembers']/Items/RaltaRix.DynamicMembers.DynamicPropertyInfo");
				if (dynamicPropertyInfos.Any())
				{
					var replacedNames = new Dictionary<string, string>();
					// Map name attribute to the associated node element, we need to update the Links to these names
					foreach (var dynamicPropertyInfo in dynamicPropertyInfos)
					{
						XAttribute nameAttribute;
						if (!TryGetAttribute(dynamicPropertyInfo, "name", out nameAttribute))
							continue;

						// Matching is by substring, taking the first pair whose old id occurs in
						// the name; e.g. with {"A":"C"} a name "A_Value" becomes "C_Value". Names
						// that contain no old id are left as they are.
						var match = replacementsByContextId.FirstOrDefault(p => nameAttribute.Value.Contains(p.Key));
						// Existing nodes should only fall into keep and replace categories
						if (match.Key == null)
							continue;

						// Every occurrence of the old id in the name is replaced, and name and
						// aliasName are kept equal.
						var newName = nameAttribute.Value.Replace(match.Key, match.Value);
						replacedNames[nameAttribute.Value] = newName;

						nameAttribute.Value = newName;
						dynamicPropertyInfo.SetAttributeValue("aliasName", newName);
					}

					if (replacedNames.Count > 0)
					{
						// Update the AutomationDocument instead of the hostComponent, as we need these in the root node
						// from and to connections with PortName attribute should match names
						var potentialLinkElements = documentElement.XPathSelectElements("Links/Link/From")
							.Concat(documentElement.XPathSelectElements("Links/Link/To"));
						// Each old-to-new name pair is checked against every From and To link end
						// in the root's Links.
						foreach (var kv in replacedNames)
						{
							foreach (var linkElement in potentialLinkElements)
							{
								XAttribute connectableIdAttribute;
								if (!TryGetAttribute(linkElement, "ConnectableId", out connectableIdAttribute))
									continue;

								// A link end is rewritten when its ConnectableId is the host
								// itself, or when its ChildId is the host, which covers members
								// reached through a replaced parent.
								var id = new ComponentIdentity(connectableIdAttribute.Value);
								// ComponentInstanceId equals hostId || If a parent with the associated replaced dynamic member is also being replaced
								// Example 1) Children of a Composite/Container that is replaced
								// Example 2) Dynamic Member Auotmation Link of a Replaced Instance
								if (id != connectableHostId && id.ChildId != connectableHostId)
									continue;
							
								XAttribute portName;
								// Only a PortName exactly equal to an old dynamic member name is
								// renamed.
								if (!TryGetAttribute(linkElement, "PortName", out portName) || portName.Value != kv.Key)
									continue;
							
								portName.Value = kv.Value;
							}
						}
					}
				}

				// The in-memory indexes are updated per host before the file is saved, so they
				// reflect the new instance even if the save later fails.
				UpdateCache(connectableHostId, oldInstanceId, newInstanceId);

				// No further keyed updates needed, mark success
				result[connectableHostId] = true;
			}

			// When no host succeeded, nothing is saved and the file on disk stays unchanged.
			if (result.Any(p => p.Value))
			{
				if (replacementsByContextId.Count > 0)
				{
					// Upstream keyed ids must equal an old context id exactly, unlike the
					// substring match used for member names.
					var keyData = documentElement.XPathSelectElements("Objects/ConnectionBlock/UpstreamKeyedIds/UpstreamKeyId");
					if (keyData.Any())
					{
						foreach (var element in keyData)
						{
							XAttribute valueAttribute;
							if (!TryGetAttribute(element, VALUE_ATTRIB, out valueAttribute)) continue;

							var match = replacementsByContextId.FirstOrDefault(old => valueAttribute.Value == old.Key);
							if (match.Key != null)
							{
								valueAttribute.Value = match.Value;
							}
						}
					}
				}
				
				// Update the document before progressing
				var serializedAsXml = document.Serialize();
				// A failed save returns a fresh all-false dictionary, so successes recorded above
				// are not reported.
				if (!this.mPersistenceService.Save(uri, serializedAsXml))
				{
					this.mLogger.LogError<ReplaceUsageHelperService>(RuntimeLoggerConsts.CONTROLS, description + ", Replace failed, unable to save file: " + uri);
					return connectableHostIds.ToDictionary(key => key, key => false);
				}
			}
			
			return result;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Records the new instance id as extended metadata when the host is indexed as a
		/// ComponentTypeInfo, then always notifies the connectable index of the old-to-new change.
		/// </summary>
		private void UpdateCache(ComponentIdentity hostId, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
		{
			var typeInfo = this.mComponentIndexService.GetInstance(hostId) as ComponentTypeInfo;
			if (typeInfo != null)
				typeInfo.AddExtendedMetadataProperty("InstanceUniqueId", newInstanceId);

			this.mConnectableIndexService.OnConnectableChanged(hostId, oldInstanceId, newInstanceId);
		}
		
		/// <summary>
		/// Searches all descendants, not just direct children, and uses the first element with the
		/// given name.
		/// </summary>
		private bool TryGetChildAttribute(XElement element, string childName, string attributeName, out XAttribute attribute)
		{
			attribute = null;
			var child = element.Descendants().FirstOrDefault(e => e.Name == childName);
			if (child == null)
				return false;
			
			return TryGetAttribute(child, attributeName, out attribute);
		}

		private bool TryGetAttribute(XElement element, string attributeName, out XAttribute attribute)
		{
			attribute = element.Attribute(attributeName);
			return attribute != null;
		}

		/// <summary>
		/// Prefers the indexed ComponentTypeInfo's Type and Name; for any other object it falls
		/// back to the runtime type and its Site name.
		/// </summary>
		private void GetReplacementComponentInfo(ComponentIdentity id, out string name, out Type type)
		{
			var instance = this.mComponentDictionaryService.Get(id, true);
			
			var component = instance as ComponentTypeInfo;
			if (component == null)
			{
				// Fallback logic in-case the instance is not in the index yet, I've seen this happen in testing not in use
				type = instance.GetType();
				name = instance.Site.Name;
				return;
			}

			type = component.Type;
			name = component.Name;
		}

		/// <summary>
		/// Fails when exactly one of the two instances lists its own id among its clone context
		/// ids, or when the counts differ. Otherwise ids are paired by index, e.g. old [A,B] and
		/// new [C,D] give {"A":"C","B":"D"}.
		/// </summary>
		private bool TryGetReplacementContextIds(ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId, out Dictionary<string, string> oldByNew)
		{
			oldByNew = null;
			// Get the context ids of both old/new instance ids. If they're a cloned / built-in couple the counts will mismatch
			var newInstance = mComponentDictionaryService.Get(newInstanceId, true);
			var oldInstance = mComponentDictionaryService.Get(oldInstanceId, true);

			var newCloneIds = mHierarchyHelperService.GetCloneContextIds(newInstance) as ComponentIdentity[];
			var oldCloneIds = mHierarchyHelperService.GetCloneContextIds(oldInstance) as ComponentIdentity[];
			
			// Cloned replacement case
			if (newCloneIds.Any(id => id == newInstanceId) != oldCloneIds.Any(id => id == oldInstanceId))
				return false;

			if (newCloneIds.Length != oldCloneIds.Length)
				return false;

			// Create a mapping for old<=>new clonecontextids
			oldByNew = new Dictionary<string, string>();
			// Pairing relies on both arrays listing their contexts in the same order.
			for (var i = 0; i < newCloneIds.Length; i++)
				oldByNew[oldCloneIds[i].ToString()] = newCloneIds[i].ToString();

			return true;
		}
		#endregion

	}
}
