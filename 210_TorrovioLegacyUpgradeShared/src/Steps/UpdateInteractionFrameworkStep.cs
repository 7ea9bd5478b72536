/*
 * Rewrites design-component project files so that automation files point at a single interaction
 * manager and a single global dictionary. Globals files are processed first. In each one, the
 * first InteractionManager and GlobalDictionary element is kept, its id is recorded, any further
 * copies are removed, and merge flags are raised. Automation files are then rewritten with those
 * recorded ids. Their matching connectable property, method and event blocks get updated
 * InstanceUniqueId, CloneContextId and DynamicPropertyInfo values, and for the interaction manager
 * their Link and Connection entries are updated too. Per-file logging state and the clone/instance
 * values are instance fields shared between the helpers, so the class assumes one Run at a time.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RaltaRix.Design;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(IUpdateInteractionFrameworkStep), ServiceType.Service)]
    public class UpdateInteractionFrameworkStep : BaseStep, IUpdateInteractionFrameworkStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Ids of the first component found in a globals file; they are never reset inside Run, so
        /// later automation files use them, and they become null when that element has no id
        /// attribute.
        /// </summary>
        private string mInteractionFrameworkComponentId = string.Empty;
        private string mGlobalDictionaryComponentId =  string.Empty;
        /// <summary>
        /// Working values written by UpdateConnectableBlock and read by UpdateLinkBlock and
        /// UpdateConnectionBlock; after a pass over several blocks they hold the values of the last
        /// block that had an InstanceUniqueId node.
        /// </summary>
        private string mCloneContextIdValue = string.Empty;
        private string mInstanceUniqueIdValue = string.Empty;
        /// <summary>
        /// Per-file logging flags, cleared at the start of each file: mIsDefaultMsg enables the
        /// completion message, mIsMsgWritten makes the start header appear only once.
        /// </summary>
        private bool mIsDefaultMsg;
        private bool mIsMsgWritten;
        /// <summary>
        /// Raised by a globals file and never cleared in Run, so they control whether every later
        /// automation file gets rewritten.
        /// </summary>
        private bool mMergeInteractionFramework;
        private bool mMergeGlobalDictionary;
        private const string CONFIGURATION_FILE_PROPERTY_NAME = "ConfigurationFile";
        /// <summary>
        /// In the regex the doubled backslash matches one literal backslash, so this matches text
        /// such as GlobalContainer-1a\InteractionManager-2b.
        /// </summary>
        private readonly string mGlobalComponentInteractionManagerPattern = @"GlobalContainer-[0-9a-fA-F]+\\InteractionManager-[0-9a-fA-F]+";

        public UpdateInteractionFrameworkStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        #region ILegacyUpgradeStep implementation

        public override string Name => "Update Interaction Framework.";

        public override string RunDescription => "Update Interaction Framework and Global Dictionary.";

        public override string OptionsFlag => "UpdateInteractionFramework";

        public override StepResult Run()
        {
            bool isSuccess = true;
            // Ordering by a bool in descending order puts files with the globals extension first,
            // so their component ids and merge flags are set before any automation file is read.
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles().OrderByDescending(f => f.EndsWith(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION));
            foreach (string projectFile in projectFiles)
            {
                try
                {
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    var content = mPersistenceService.Load(projectFile);
                    // The second argument to Parse is false; both the file content and the Link
                    // rewriting later use this same Parse call.
                    XDocument document = new XDocument().Parse(content, false);
                    XElement rootNode = document.Root!;
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // ToArray takes a snapshot of the matches, so removing elements in the
                        // loop below does not disturb the enumeration.
                        XElement[] interactionManagerComponents = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.INTERACTION_MANAGER).ToArray();
                        if (interactionManagerComponents.Length > 0)
                        {
                            // Only the first component is kept; the loop starts at index 1 and
                            // removes every later copy.
                            mInteractionFrameworkComponentId = interactionManagerComponents[0].Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value!;
                            for (int i = 1; i < interactionManagerComponents.Length; i++)
                            {
                                interactionManagerComponents[i].Remove();
                            }

                            mMergeInteractionFramework = true;
                            // This is logged whenever at least one component exists, even if
                            // nothing was removed.
                            LogMessage($"Removing duplicate interaction manager component from {projectFile}");
                        }

                        XElement[] globalDictionaryComponents = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.GLOBAL_DICTIONARY).ToArray();
                        if (globalDictionaryComponents.Length > 0)
                        {
                            mGlobalDictionaryComponentId = globalDictionaryComponents[0].Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value!;
                            for (int i = 1; i < globalDictionaryComponents.Length; i++)
                            {
                                globalDictionaryComponents[i].Remove();
                            }

                            mMergeGlobalDictionary = true;
                            LogMessage($"Removing duplicate global dictionary component from {projectFile}, If present any.");
                        }

                        // The break leaves the whole foreach when no earlier file has raised
                        // either flag, so this file and every remaining file are neither saved nor
                        // given a completion message.
                        if (!mMergeInteractionFramework && !mMergeGlobalDictionary)
                        {
                            break;
                        }
                    }

                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // When there is no Automator element, null is passed on; the link and
                        // connection helpers use null-conditional access, so they change nothing
                        // in that case.
                        XElement? automatorBlock = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                        // Six passes cover properties, methods and events for each of the two
                        // component kinds; each pass first renames deprecated blocks, even when
                        // its flag is false.
                        UpdateComponentBlock(mMergeInteractionFramework, rootNode, DesignCompXmlConsts.INTERACTION_MANAGER, DesignCompXmlConsts.CONNECTABLE_PROPERTIES, mInteractionFrameworkComponentId, automatorBlock!);
                        UpdateComponentBlock(mMergeInteractionFramework, rootNode, DesignCompXmlConsts.INTERACTION_MANAGER, DesignCompXmlConsts.CONNECTABLE_METHOD, mInteractionFrameworkComponentId, automatorBlock!);
                        UpdateComponentBlock(mMergeInteractionFramework, rootNode, DesignCompXmlConsts.INTERACTION_MANAGER, DesignCompXmlConsts.CONNECTABLE_EVENT, mInteractionFrameworkComponentId, automatorBlock!);
                        UpdateComponentBlock(mMergeGlobalDictionary, rootNode, DesignCompXmlConsts.GLOBAL_DICTIONARY, DesignCompXmlConsts.CONNECTABLE_PROPERTIES, mGlobalDictionaryComponentId, automatorBlock!);
                        UpdateComponentBlock(mMergeGlobalDictionary, rootNode, DesignCompXmlConsts.GLOBAL_DICTIONARY, DesignCompXmlConsts.CONNECTABLE_METHOD, mGlobalDictionaryComponentId, automatorBlock!);
                        UpdateComponentBlock(mMergeGlobalDictionary, rootNode, DesignCompXmlConsts.GLOBAL_DICTIONARY, DesignCompXmlConsts.CONNECTABLE_EVENT, mGlobalDictionaryComponentId, automatorBlock!);
                    }

                    // Every file that reaches this point is serialized and saved, including files
                    // with nothing changed.
                    string data = document.Serialize();
                    mPersistenceService.Save(projectFile, data);
                }
                catch (Exception e)
                {
                    // A failure marks the step as failed, but the loop goes on to the next file.
                    isSuccess = false;
                    this.LogError(e, $"Error while updating the interaction framework and global dictionary for '{projectFile}'.");
                }
                // This message is written only if LogMessage ran for the current file.
                UpgradeProcessCompleted($"Completed updating the interaction manager and global dictionary for '{projectFile}'.");
            }

            return isSuccess ? StepResult.Success : StepResult.Error;
        }

        #endregion

        /// <summary>
        /// For each block whose InstanceType equals nodeName, this makes the InstanceUniqueId point
        /// at componentId, copies the result into CloneContextId, and fixes the DynamicPropertyInfo
        /// name. It also leaves the last block's values in the shared fields.
        /// </summary>
        public void UpdateConnectableBlock(XElement[] componentBlocks, string nodeName, string componentId)
        {
            //Get all connectable items instance and replace the InstanceUniqueId
            foreach (XElement connectableBlock in componentBlocks)
            {
                string? componentName = connectableBlock.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                string? instanceTypeValue = connectableBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                                                ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value!;
                if (!string.IsNullOrEmpty(instanceTypeValue) && instanceTypeValue == nodeName)
                {
                    XElement? instanceUniqueId = connectableBlock.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                    if (instanceUniqueId != null)
                    {
                        // The value is stored in the field before any check, so even a skipped
                        // block overwrites the value that UpdateLinkBlock uses later.
                        mInstanceUniqueIdValue = instanceUniqueId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value!;
                        XElement? cloneContextId = connectableBlock.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CLONE_CONTEXT_ID);
                        XElement? dynamicPropertyInfo = connectableBlock.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO);
                        var dynamicPropertyInfoName = dynamicPropertyInfo?.Attribute("name")?.Value;
                        // Without a CloneContextId node the value becomes empty, and
                        // UpdateAttributeValues then does nothing for this block.
                        mCloneContextIdValue = cloneContextId != null ? cloneContextId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value! : string.Empty;
                        if (!string.IsNullOrEmpty(mInstanceUniqueIdValue) && !string.IsNullOrEmpty(componentId))
                        {
                            // If the id already contains componentId, only the clone context and
                            // property info are synced to it.
                            if (mInstanceUniqueIdValue.Contains(componentId))
                            {
                                UpdateAttributeValues(nodeName, cloneContextId!, dynamicPropertyInfoName!, mCloneContextIdValue, mInstanceUniqueIdValue, dynamicPropertyInfo!, componentName!);
                            }
                            else
                            {
                                // Only the part after the backslash is replaced: with componentId
                                // Z, "X\Y" becomes "X\Z". Values with one part or with three or
                                // more parts are left untouched.
                                var values = mInstanceUniqueIdValue.Split('\\');
                                if (values.Length == 2)
                                {
                                    values[1] = componentId;
                                    var updateValue = string.Join("\\", values);
                                    instanceUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, updateValue);
                                    // The field keeps the rewritten value, so the later Link and
                                    // Connection updates use the new id.
                                    mInstanceUniqueIdValue = updateValue;
                                    LogMessage($"Updated 'InstanceUniqueId' value with '{updateValue}' having 'InstanceTypeName' value '{nodeName}' for '{componentName}'.");
                                    UpdateAttributeValues(nodeName, cloneContextId!, dynamicPropertyInfoName!, mCloneContextIdValue, updateValue, dynamicPropertyInfo!, componentName!);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any message marks the file as changed for UpgradeProcessCompleted. The first message for
        /// a file also writes a debug header that names mProjectFile.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started updating the interaction manager and global dictionary for {mProjectFile}.");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }

        /// <summary>
        /// Collects blocks of type connectableBlock whose first InstanceType value equals nodeName.
        /// It renames deprecated ones and rewrites the rest only when isCompPresent is true.
        /// </summary>
        private void UpdateComponentBlock(bool isCompPresent, XElement rootNode, string nodeName, string connectableBlock, string componentId, XElement automatorBlock)
        {
            var connectableBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == connectableBlock &&
                                                                      n.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)?
                                                                          .Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value == nodeName).ToArray();
            // The deprecated blocks are renamed in the document and dropped from the array, so
            // they never get the id rewrite below.
            connectableBlocks = UpdateDeprecatedBlocks(rootNode, connectableBlocks);

            if (isCompPresent && connectableBlocks.Any())
            {
                // The clearing makes a pass that finds no InstanceUniqueId leave the link and
                // connection helpers with empty values, so they return early.
                mCloneContextIdValue = string.Empty;
                mInstanceUniqueIdValue = string.Empty;
                UpdateConnectableBlock(connectableBlocks, nodeName, componentId);
                // Link and Connection entries are updated only for the interaction manager, using
                // the values from the last block processed.
                if (nodeName == DesignCompXmlConsts.INTERACTION_MANAGER)
                {
                    UpdateLinkBlock(automatorBlock);
                    UpdateConnectionBlock(automatorBlock);
                }
            }
        }

        /// <summary>
        /// Blocks whose MemberDetails value mentions ConfigurationFile, in any letter case, get a
        /// deprecated id. Connection references to them anywhere under rootNode are redirected, and
        /// the remaining blocks are returned.
        /// </summary>
        private XElement[] UpdateDeprecatedBlocks(XElement rootNode, XElement[] connectableBlocks)
        {
            var deprecatedIds = new Dictionary<string, string>();
            foreach (XElement connectableBlock in connectableBlocks)
            {
                var memberDetailNode = connectableBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                var rawNodeValue = memberDetailNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                if (!string.IsNullOrWhiteSpace(rawNodeValue) && rawNodeValue.IndexOf(CONFIGURATION_FILE_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var connectableBlockId = connectableBlock.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    // The segment is the text before the first hyphen: for id "abc-123" it is
                    // "abc".
                    var segmentationId = connectableBlockId?.Split('-').FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(segmentationId))
                    {
                        LogMessage($"Updating Deprecated Id for '{CONFIGURATION_FILE_PROPERTY_NAME}' {segmentationId} block'");
                        // string.Replace swaps every occurrence of the segment, so "abc-123"
                        // becomes the DEPRECATED_NODE text followed by "-123".
                        var deprecatedId = connectableBlockId!.Replace(segmentationId, DesignCompXmlConsts.DEPRECATED_NODE);
                        connectableBlock.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
                        // The map goes from old id to new id. Connections are looked up by the old
                        // id, and the final filter checks the new ids.
                        deprecatedIds[connectableBlockId] = deprecatedId;
                    }
                }
            }

            if (deprecatedIds.Any())
            {
                var connectionBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE);
                foreach (XElement connectionBlock in connectionBlocks)
                {
                    var connectableIdNode = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                    var rawCompId = connectableIdNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (!string.IsNullOrWhiteSpace(rawCompId))
                    {
                        // Only the ChildId part of the ConnectableId is compared with the renamed
                        // block ids; the matching substring is then replaced inside the full raw
                        // value.
                        var componentIdentity = new ComponentIdentity(rawCompId);
                        var connectableId = componentIdentity.ChildId.ToString();
                        if (deprecatedIds.TryGetValue(connectableId, out var deprecatedId))
                        {
                            LogMessage($"Updating Deprecated Id for '{rawCompId}' ConnectionBlock");
                            var values = rawCompId.Replace(connectableId, deprecatedId);
                            connectableIdNode!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, values);
                        }
                    }
                }
            }

            // Blocks with a missing or blank id are dropped here as well as renamed ones.
            return connectableBlocks.Where(cb => {
                var rawId = cb.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                return !string.IsNullOrWhiteSpace(rawId) && !deprecatedIds.ContainsValue(rawId);
            }).ToArray();
        }

        /// <summary>
        /// Nothing happens at all when there is no CloneContextId node, not even the
        /// DynamicPropertyInfo update.
        /// </summary>
        private void UpdateAttributeValues(string nodeName, XElement cloneContextId, string dynamicPropertyInfoName, string cloneContextIdValue, string idValue, XElement dynamicPropertyInfo, string componentName)
        {
            if (cloneContextId == null) return;
            UpdateDynamicPropertyInfoBlock(dynamicPropertyInfoName, cloneContextIdValue, idValue, dynamicPropertyInfo);
            cloneContextId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, idValue);
            LogMessage($"Updated 'CloneContextId' value with '{idValue}' having 'InstanceTypeName' value '{nodeName}' for '{componentName}'.");
        }

        /// <summary>
        /// dynamicPropertyInfoName can only be non-empty when the element was found, so the element
        /// is present whenever the early return is passed.
        /// </summary>
        private void UpdateDynamicPropertyInfoBlock(string dynamicPropertyInfoName, string cloneContextIdValue, string instanceUniqueIdValue, XElement dynamicPropertyInfo)
        {
            // Example: name "Foo_CC1" with clone value "CC1" and id "X\Y" becomes "Foo_X\Y", and
            // that is written to both name and aliasName.
            if (string.IsNullOrEmpty(dynamicPropertyInfoName) || string.IsNullOrEmpty(cloneContextIdValue) || !dynamicPropertyInfoName.Contains(cloneContextIdValue)) return;
            var updateName = dynamicPropertyInfoName.Replace(cloneContextIdValue, instanceUniqueIdValue);
            dynamicPropertyInfo.SetAttributeValue("name", updateName);
            dynamicPropertyInfo.SetAttributeValue("aliasName", updateName);
            LogMessage($"Updated 'DynamicPropertyInfo' name and aliasName attribute value with '{updateName}'.");
        }

        private void UpdateLinkBlock(XElement automatorBlock)
        {
            // These guards depend on the shared fields that UpdateConnectableBlock set during the
            // current pass.
            if (string.IsNullOrEmpty(mCloneContextIdValue) || string.IsNullOrEmpty(mInstanceUniqueIdValue))
            {
                return;
            }

            XElement? linkBlockElement = automatorBlock?.Descendants().FirstOrDefault(n => n.Name.LocalName == "Links");
            // ToArray is needed because ReplaceWith below changes the tree while these elements
            // are being iterated.
            var linkElements = linkBlockElement?.Descendants().Where(n => n.Name.LocalName == "Link").ToArray();

            if (linkElements == null) return;

            foreach (XElement linkElement in linkElements)
            {
                // Each Link is turned into text so that the regex can replace ids anywhere in its
                // attributes or children; every match is replaced by the full instance id.
                string xmlString = linkElement.ToString();
                if (!string.IsNullOrEmpty(xmlString) && Regex.IsMatch(xmlString, mGlobalComponentInteractionManagerPattern))
                {
                    var updatedString = Regex.Replace(xmlString, mGlobalComponentInteractionManagerPattern, mInstanceUniqueIdValue);

                    // The rewritten text is parsed back into an element, which then takes the old
                    // element's place.
                    XDocument updatedDoc = new XDocument().Parse(updatedString, false);
                    XElement updatedElement = updatedDoc.Root!;

                    linkElement.ReplaceWith(updatedElement);
                    // The old element is detached but still has its attributes, so its PartID can
                    // be read after the replacement.
                    LogMessage($"Updated global container id in 'Link' block having PartID : {linkElement.Attribute("PartID")?.Value} with {mInstanceUniqueIdValue}.");
                }
            }
        }

        private void UpdateConnectionBlock(XElement automatorBlock)
        {
            if (string.IsNullOrEmpty(mCloneContextIdValue) || string.IsNullOrEmpty(mInstanceUniqueIdValue))
            {
                return;
            }
            // Only Connection nodes under the Automator are scanned here, unlike the document-wide
            // scan in UpdateDeprecatedBlocks.
            XElement[]? connectionBlockElement = automatorBlock?.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
            string[] elementNames = ["UpstreamKeyId", "KeyContextId"];
            if (connectionBlockElement is null) return;
            foreach (var connectionElement in connectionBlockElement)
            {
                foreach (string elementName in elementNames)
                {
                    // Only the first descendant with each name is checked in each connection.
                    XElement? element = connectionElement.Descendants().FirstOrDefault(n => n.Name.LocalName == elementName);
                    if (element != null)
                    {
                        var elementValue = element.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        // When the value contains the old clone id, the whole value is replaced by
                        // the instance id, not just the matching part.
                        if (!string.IsNullOrEmpty(elementValue) && elementValue.Contains(mCloneContextIdValue))
                        {
                            element.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, mInstanceUniqueIdValue);
                            LogMessage($"Updated '{elementName}' value with {mInstanceUniqueIdValue} in Connection Block.");
                        }
                    }
                }
            }
        }
    }
}
