/*
 * Migrates design-component project files away from the legacy RaltaRix MessageManifest component
 * by editing their XML in place and saving it back. Run loads each file, dispatches by extension
 * to a fixed sequence of rewrite helpers, and serializes the tree back to the file. In automation
 * files, the connectable property and method passes first rename block ids or redirect them to the
 * message manifest service and record the affected original ids. The connection-block pass then
 * uses those ids to retarget invocations before the manifest blocks are removed. The per-file
 * fields drive LogMessage and UpgradeProcessCompleted, so a completion line appears only for files
 * where something changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using System.Linq;
using System.Xml.Linq;
using Torrovio.RaltaRix;
using Torrovio.Core.Extensions;
using Torrovio.Tools.Services;
// ReSharper disable LoopCanBeConvertedToQuery
// ReSharper disable ReplaceWithStringIsNullOrEmpty

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Run resets and reuses the instance fields below for each file, so two Run calls interleaving
    /// on one instance would mix their per-file logging state.
    /// </summary>
    [Service(typeof(IConvertToMessageManifestStep), ServiceType.StaticReusable, SupportedContainers.None)]
    public class ConvertToMessageManifestStep : BaseStep, IConvertToMessageManifestStep
    {
        #region PrivateFields

        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Set by LogMessage once any change is logged for the current file;
        /// UpgradeProcessCompleted reads it to decide whether to log completion.
        /// </summary>
        private bool mIsDefaultMsg;
        /// <summary>
        /// Ensures the "Started" header is written at most once per file, before the first change
        /// message.
        /// </summary>
        private bool mIsMsgWritten;
        /// <summary>
        /// Current file path, kept only so LogMessage can name the file in its header line.
        /// </summary>
        private string mProjectFile = string.Empty;

        #endregion PrivateFields

        #region Constants

        /// <summary>
        /// Used both as an InstanceTypeName value to match and as an element local name to remove,
        /// so it must equal the fully qualified legacy type name exactly.
        /// </summary>
        private const string MESSAGE_MANIFEST_BLOCK = "RaltaRix.ApplicationFramework.MessageManifest.MessageManifest";
        private const string MESSAGE_DETAILS_BLOCK = "RaltaRix.ApplicationFramework.MessageManifest.MessageDetails";
        /// <summary>
        /// Written into redirected ConnectableMethod blocks as the new instance type; INSTANCE_NAME
        /// is the matching component and instance name.
        /// </summary>
        private const string MESSAGE_MANIFEST_SERVICE = "Torrovio.Controls.Services.IMessageManifestService";
        private const string MESSAGE_DETAILS_ASSEMBLY = "Torrovio.Controls";
        private const string INSTANCE_NAME = "IMessageManifestService";
        private const string TYPE_PROXY = "RaltaRix.Design.TypeProxy";
        private const string CONNECTABLE_TYPE_PROXY = "RaltaRix.Automation.ConnectableTypeProxy";
        /// <summary>
        /// Exact assembly-qualified strings; UpdateDynamicPropertyInfos swaps the first for the
        /// second only on a full string match.
        /// </summary>
        private const string LEGACY_DETAILS_QUALIFIED_NAME = "RaltaRix.ApplicationFramework, Version=19.1.0.0, Culture=neutral, PublicKeyToken=null";
        private const string DETAILS_QUALIFIED_NAME = "Torrovio.Controls, Version=25.1.0.0, Culture=neutral, PublicKeyToken=null";
        /// <summary>
        /// Legacy icon enum type that the "Icon" member prototype is remapped from, to the Windows
        /// Forms MessageBoxIcon type.
        /// </summary>
        private const string RALTARIX_MESSAGE_BOX_ICON = "RaltaRix.ApplicationFramework.MessageManifest.RaltaRixMessageBoxIcon";
        private const string MESSAGE_BOX_ICON = "System.Windows.Forms.MessageBoxIcon";

        #endregion Constants

        #region Constructor

        /// <summary>
        /// The logger goes to BaseStep, which backs the LogInformation and LogError calls used
        /// throughout.
        /// </summary>
        public ConvertToMessageManifestStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        #endregion Constructor

        #region Properties

        public override string Name => "Convert MessageManifest to MessageManifestService.";

        public override string RunDescription => "Convert MessageManifest to MessageManifestService of design component files.";

        public override string OptionsFlag => "UpdateMessageManifest";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Processes every file independently; a failure in one file is logged and turns the
        /// overall result to Error but does not stop the remaining files.
        /// </summary>
        public override StepResult Run()
        {
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
            var result = true;
            foreach (var projectFile in projectFiles)
            {
                try
                {
                    // Per-file logging state is cleared before any helper runs, so the header and
                    // completion lines reflect only this file.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    string fileContent = mPersistenceService.Load(projectFile);
                    // The parsed tree is mutated in place by every helper below and serialized
                    // once at the end, so helpers see each other's edits.
                    var doc = new XDocument().Parse(fileContent);
                    var rootNode = doc.Root;
                    // Special handling if the file is an extension : To Handle Properties\Methods
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // These lists collect the original ids of deprecated or redirected blocks;
                        // they must be filled before UpdateManifestConnectionBlocks reads them.
                        var manifestConnectableMethods = new List<string>();
                        var manifestConnectableProperties = new List<string>();
                        UpdateConnectableProperties(rootNode!, manifestConnectableProperties);
                        UpdateConnectableMethods(rootNode!, manifestConnectableMethods);
                        // Runs after both collection passes and before RemoveMessageManifest, so
                        // connection blocks are retargeted while the recorded ids are complete.
                        UpdateManifestConnectionBlocks(rootNode!, manifestConnectableMethods, manifestConnectableProperties);
                        UpdateDynamicPropertyInfos(rootNode!);
                        // Removal comes after the rename passes, which only touch
                        // ConnectableProperties and ConnectableMethod blocks and not the manifest
                        // component elements removed here.
                        RemoveMessageManifest(rootNode!, projectFile);
                        UpdateTypeProxies(rootNode!);
                        UpdateConnectableTypeProxies(rootNode!);
                    }
                    // Globals files get only the type renames and a narrower removal scoped to the
                    // first Component element.
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateDynamicPropertyInfos(rootNode!);
                        RemoveMessageManifestFromGlobals(rootNode!, projectFile);
                        UpdateTypeProxies(rootNode!);
                    }

                    // Files matching neither extension are still reserialized and saved, even
                    // though no helper touched them.
                    var xmlContent = doc.Serialize();
                    mPersistenceService.Save(projectFile, xmlContent);
                }
                catch (Exception e)
                {
                    // A thrown exception, such as the First call in the ShowMessage handling
                    // finding no parameter prototype, leaves this file unsaved and marks the step
                    // as failed.
                    result = false;
                    this.LogError(e, $"Error while converting MessageManifest to MessageManifestService for '{projectFile}'.");
                }

                // Called after both success and failure; it logs only if LogMessage ran for this
                // file.
                UpgradeProcessCompleted($"Completed Converting MessageManifest to MessageManifestService for '{projectFile}'");
            }
            return result ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Every change message passes through here, which prefixes the first one per file with a
        /// "Started" line naming mProjectFile and marks the file as changed.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogInformation($"Started Converting MessageManifest to MessageManifestService for '{mProjectFile}'");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        /// <summary>
        /// Emits the completion message only when the current file had at least one logged change.
        /// </summary>
        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }

        //Update the MessageManifest Connectable Properties
        private void UpdateConnectableProperties(XElement rootNode, List<string> manifestConnectableProperties)
        {
            // Materialized with ToList so attribute rewrites inside the loop do not disturb the
            // lazy Descendants walk.
            var connectableProperties =
                rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToList();

            foreach (var connectableProperty in connectableProperties)
            {
                var instanceTypeObj = connectableProperty.Descendants()
                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var componentNameNode = instanceTypeObj?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                var componentName = instanceTypeObj?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Only ConnectableProperties blocks whose first InstanceTypeName is the manifest
                // or details type are touched; all others pass unchanged.
                if ((componentName != MESSAGE_MANIFEST_BLOCK) && (componentName != MESSAGE_DETAILS_BLOCK))
                {
                    continue;
                }

                // Manifest-typed blocks are handled entirely in this branch and never reach the
                // member prototype remapping below.
                if (componentName == MESSAGE_MANIFEST_BLOCK)
                {
                    var memberDetailsNode = connectableProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                    var displayNameValue = memberDetailsNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    //Updating the This properties ID to Deprecated
                    if (displayNameValue == null || !displayNameValue.Contains("This"))
                    {
                        continue;
                    }

                    var connectablePropertiesBlockId = connectableProperty.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    if (connectablePropertiesBlockId == null)
                    {
                        continue;
                    }

                    LogMessage("Updating Deprecated Id for 'This properties' ConnectableProperties Block'");
                    // The id is recorded before it is renamed, so UpdateManifestConnectionBlocks
                    // can find connection blocks that still reference the old id.
                    manifestConnectableProperties.Add(connectablePropertiesBlockId);
                    // String.Replace swaps every occurrence of the ConnectableProperties node text
                    // in the id for the deprecated node text.
                    var deprecatedId = connectablePropertiesBlockId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                        DesignCompXmlConsts.DEPRECATED_NODE);
                    connectableProperty.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
                    // The deprecated block now declares the RaltaRix message details type instead
                    // of the manifest type.
                    instanceTypeObj!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                        DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS);
                    continue;
                }

                if (componentNameNode?.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                {
                    componentNameNode.SetValue(DesignCompXmlConsts.MESSAGE_DETAILS);
                }

                // Reached only for details-typed blocks; each member prototype is checked by the
                // value of its first MemberName descendant.
                var memberPrototypeCollection =
                    connectableProperty.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);

                foreach (var memberPrototypeObj in memberPrototypeCollection)
                {
                    var memberTypeName = memberPrototypeObj.Descendants().FirstOrDefault(n => n.Name.LocalName == "MemberName");
                    var memberTypeNode = memberTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                    var typeAssemblyName = memberPrototypeObj.Descendants().FirstOrDefault(n => n.Name.LocalName == "TypeAssemblyName");
                    var typeAssemblyAttribute = typeAssemblyName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                    var typeName = memberPrototypeObj.Descendants().FirstOrDefault(n => n.Name.LocalName == "TypeName");
                    var typeNameAttribute = typeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                    // Each rewrite checks the current value first, so a file already converted is
                    // left unchanged on a second run.
                    switch (memberTypeNode?.Value)
                    {
                        // The icon member moves from the application framework assembly and
                        // RaltaRix icon enum to the Forms assembly and MessageBoxIcon.
                        case "Icon":
                            if (typeAssemblyAttribute?.Value == DesignCompXmlConsts.APPLICATION_FRAMEWORK)
                            {
                                typeAssemblyAttribute.SetValue(DesignCompXmlConsts.FORMS);
                            }
                            if (typeNameAttribute?.Value == RALTARIX_MESSAGE_BOX_ICON)
                            {
                                typeNameAttribute.SetValue(MESSAGE_BOX_ICON);
                            }
                            break;
                        // The "This" member is moved to the Torrovio controls assembly and to the
                        // MessageDetails type name.
                        case "This":
                            if (typeAssemblyAttribute?.Value == DesignCompXmlConsts.APPLICATION_FRAMEWORK)
                            {
                                typeAssemblyAttribute.SetValue(DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY);
                            }
                            if (typeNameAttribute?.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                            {
                                typeNameAttribute.SetValue(DesignCompXmlConsts.MESSAGE_DETAILS);
                            }
                            break;
                    }
                }
            }
        }

        //Update the MessageManifest Connectable Methods
        private void UpdateConnectableMethods(XContainer rootNode, List<string> manifestConnectableMethods)
        {
            // Snapshotted with ToArray because UpdateManifestMethod may replace child elements of
            // these blocks with ReplaceWith while the loop runs.
            var connectableMethods =
                rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
            //Searching for 'MessageManifest' and 'MessageManifestDetails' Component\Instance Name.
            foreach (var connectableMethod in connectableMethods)
            {
                var instanceTypeObj = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeNode = instanceTypeObj?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                switch (instanceTypeNode?.Value)
                {
                    case MESSAGE_MANIFEST_BLOCK:
                        {
                            var connectableMethodId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                            var componentName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                            var instanceId = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                            var displayName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                            var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                            //Avoid these methods as they will be used in ConnectableProperties Block
                            if ((string.IsNullOrEmpty(displayNameValue)) || UpdateManifestMethod(manifestConnectableMethods, displayNameValue, connectableMethodId!, connectableMethod))
                            {
                                continue;
                            }
                            // Every other manifest method, including ShowMessage and
                            // GetMessageDetails after their type fixes, is redirected to the
                            // message manifest service; null elements are skipped inside the
                            // callee.
                            UpdateManifestMethodBlock(manifestConnectableMethods, connectableMethodId!, instanceId!, displayNameValue, componentName!, instanceTypeObj!);
                            break;
                        }
                    case MESSAGE_DETAILS_BLOCK:
                        if (instanceTypeNode.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                        {
                            instanceTypeNode.SetValue(DesignCompXmlConsts.MESSAGE_DETAILS);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Applies per-method fixes keyed by display name and reports whether the block was fully
        /// handled; only the ResetState case returns true.
        /// </summary>
        private bool UpdateManifestMethod(List<string> messageManifestConnectableMethods, string displayNameValue, string connectableMethodId, XElement connectableMethod)
        {
            switch (displayNameValue)
            {
                case "ResetState":
                    //If the the ConnectableMethod Execute Method is 'ResetState', old Id will be marked as Deprecated
                    //Keep track of the ConnectableMethod Ids of the 'MessageManifest' component ConnectableMethod
                    if (connectableMethodId != null)
                    {
                        // The pre-rename id is kept so invocations of ResetState can later be
                        // renamed by the same substring replacement.
                        messageManifestConnectableMethods.Add(connectableMethodId);
                    }
                    LogMessage($"Updating Deprecated Id for '{displayNameValue}' ConnectableMethod block");
                    var deprecatedId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                    connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
                    var connectableMethodInstanceType = connectableMethod?.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                    connectableMethodInstanceType?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS);
                    return true;
                case "ShowMessage":
                    // ShowMessageResult ShowMessage(MessageManifestDetails messageDetails)
                    var parameterPrototype = connectableMethod.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE);
                    var typeNameElement = parameterPrototype.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                    var typeNameAttribute = typeNameElement?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    if (typeNameAttribute?.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                    {
                        typeNameAttribute.Value = DesignCompXmlConsts.MESSAGE_DETAILS;
                    }
                    var assemblyTypeNameElement = parameterPrototype.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_TYPE_NAME);
                    var assemblyTypeAttribute = assemblyTypeNameElement?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    if (assemblyTypeAttribute?.Value == DesignCompXmlConsts.APPLICATION_FRAMEWORK)
                    {
                        assemblyTypeAttribute.Value = DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY;
                    }
                    break;
                case "GetMessageDetails":
                    //MessageManifestDetails Property: MessageManifestDetails GetMessageDetails()
                    var memberPrototypeObj = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                    // Without a MemberPrototype the method still falls through to redirection in
                    // UpdateConnectableMethods, since false is returned.
                    if (memberPrototypeObj == null) return false;

                    //Replacing RaltaRixMessageDetails with MessageDetails.Removing Xmlns and ApplicationFramework by parsing a new Child 'MessageDetails' and replacing the RaltaRixMessageDetails
                    var memberPrototypeString = memberPrototypeObj.ToString();
                    memberPrototypeString = memberPrototypeString.Replace(DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS,
                        DesignCompXmlConsts.MESSAGE_DETAILS).Replace(DesignCompXmlConsts.APPLICATION_FRAMEWORK,
                        MESSAGE_DETAILS_ASSEMBLY);
                    var newMember = new XDocument().Parse(memberPrototypeString).Root;
                    memberPrototypeObj.ReplaceWith(newMember!);
                    break;
            }
            // ShowMessage, GetMessageDetails and unrecognized names all return false, so their
            // blocks continue to UpdateManifestMethodBlock.
            return false;
        }

        /// <summary>
        /// Points a manifest ConnectableMethod block at the service instead of a placed component:
        /// the instance id becomes the literal "EMPTY" and the component and type names become the
        /// service's.
        /// </summary>
        private void UpdateManifestMethodBlock(List<string> connectableMethodCollection, string connectableMethodId, XElement instanceUniqueId, string displayNameValue, XElement componentName, XElement instanceTypeName)
        {
            //Keep track of the ConnectableMethod Ids of the 'MessageManifest' component ConnectableMethod
            if (connectableMethodId != null)
            {
                // Recorded ids let UpdateManifestConnectionBlocks rename the InstanceName of each
                // connection that invokes this method.
                connectableMethodCollection.Add(connectableMethodId);
            }

            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
            componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
            LogMessage($"Updating ComponentName for '{displayNameValue}()' Connectable Method block to '{INSTANCE_NAME}' and InstanceUniqueId to 'EMPTY'");
            instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, MESSAGE_MANIFEST_SERVICE);
            LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' Connectable Method block to '{MESSAGE_MANIFEST_SERVICE}' ");
        }

        //Update MessageManifest Invocations in ProcessSteps\ConnectionBlocks.
        private void UpdateManifestConnectionBlocks(XContainer rootNode, List<string> manifestConnectableMethods, List<string> manifestConnectableProperties)
        {
            // Only the first Automator element is searched; a file without one has no connection
            // blocks to update.
            var automator = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
            if (automator == null) return;
            var connectionBlocks = automator.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
            foreach (var connectionBlock in connectionBlocks)
            {
                var connectableId = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                if (connectableId == null) continue;
                var memberConnectableId = connectableId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (string.IsNullOrEmpty(memberConnectableId)) continue;

                //Only Manifest Conncection Blocks will be updated
                var displayName = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                var displayValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                //Updating the Deprecated Methods and all its Invocations ConnectionBlocks
                if (memberConnectableId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
                {
                    foreach (var connectableMethodId in manifestConnectableMethods)
                    {
                        // Matching is by substring, and the loop stops at the first recorded id
                        // found, so each connection block is rewritten at most once.
                        if (!memberConnectableId.Contains(connectableMethodId))
                            continue;
                        var instanceNameObj = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                        //ResetState Method
                        if (displayValue == "ResetState")
                        {
                            LogMessage($"Updating Deprecated Id for '{displayValue}()' ConnectionBlock");
                            // The same Replace used on the method block is applied here, so if the
                            // block id A became A' by swapping the method node text for the
                            // deprecated node text, a ConnectableId containing A is rewritten to
                            // contain A' and still refers to that block.
                            connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, memberConnectableId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE));
                        }
                        else
                        {
                            LogMessage($"Updating InstanceName for '{displayValue}()' ConnectionBlock to '{INSTANCE_NAME}'");
                            // Only the InstanceName changes; the ConnectableId stays as recorded
                            // because redirected method blocks keep their ids.
                            instanceNameObj?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                        }
                        break;
                    }
                }
                //Updating the Deprecated Properties and all its Invocations ConnectionBlocks
                else if (memberConnectableId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
                {
                    foreach (var connectablePropertyId in manifestConnectableProperties)
                    {
                        if (!memberConnectableId.Contains(connectablePropertyId))
                            continue;
                        //Updating Deprecated properties
                        LogMessage($"Updating Deprecated Id for 'This {displayValue}' ConnectionBlock");
                        // Mirrors the id rename from UpdateConnectableProperties, so invocations
                        // of deprecated "This" properties keep pointing at the renamed block.
                        connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, memberConnectableId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE));
                        break;
                    }
                }
            }
        }

        //Update the ConstructionBlocks, MemberPrototype, ParameterPrototype that are using MessageManifest Types.
        private void UpdateDynamicPropertyInfos(XElement rootNode)
        {
            // Shared by automation and globals files; only attribute values change, so the lazy
            // query is enumerated directly.
            var messageManifestDynamicPropertyInfos =
                rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO);

            foreach (var dynamicPropertyInfo in messageManifestDynamicPropertyInfos)
            {
                string? typeValue = dynamicPropertyInfo.Attribute(DesignCompXmlConsts.TYPE_ATTRIBUTE)?.Value;
                string? typeAssemblyValue = dynamicPropertyInfo.Attribute(DesignCompXmlConsts.TYPE_ASSEMBLY_ATTRIBUTE)?.Value;

                // Type and assembly are checked independently with exact matches, so an element
                // may have one, both or neither rewritten.
                if (typeValue == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                {
                    dynamicPropertyInfo.SetAttributeValue(DesignCompXmlConsts.TYPE_ATTRIBUTE, DesignCompXmlConsts.MESSAGE_DETAILS);
                }
                if (typeAssemblyValue == LEGACY_DETAILS_QUALIFIED_NAME)
                {
                    dynamicPropertyInfo.SetAttributeValue(DesignCompXmlConsts.TYPE_ASSEMBLY_ATTRIBUTE, DETAILS_QUALIFIED_NAME);
                }
            }
        }

        //Remove the 'MessageManifest' Connectable Properties and Methods
        private void RemoveMessageManifest(XElement rootNode, string projectFile)
        {
            // ToArray snapshots the matches before any are removed, so detaching elements does not
            // disturb the lazy Descendants walk.
            var manifestBlocks = rootNode.Descendants()
                .Where(n => n.Name.LocalName == MESSAGE_MANIFEST_BLOCK)
                .ToArray();
            foreach (var msgManifest in manifestBlocks)
            {
                // The Name attribute is used only for the log line; a missing one logs as empty.
                var connectableName = msgManifest.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing MessageManifest block - '{connectableName}' from '{projectFile}'");
                msgManifest.Remove();
            }
        }

        // Rename type correctly for TypeProxy tag
        private void UpdateTypeProxies(XElement rootNode)
        {
            // Renames the proxied type on every TypeProxy when it equals the RaltaRix message
            // details assembly value.
            var typeProxies = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_PROXY);

            foreach (var typeProxy in typeProxies)
            {
                var proxyTypeNameNode = typeProxy.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.PROXIED_TYPE_NAME_NODE);
                var proxyTypeNameAttribute = proxyTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                if (proxyTypeNameAttribute?.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS_ASSEMBLY)
                {
                    proxyTypeNameAttribute.SetValue(DesignCompXmlConsts.MESSAGE_DETAILS_ASSEMBLY);
                }
            }
        }

        // Rename type correctly for ConnectableTypeProxy tag
        private void UpdateConnectableTypeProxies(XElement rootNode)
        {
            // Same walk as UpdateTypeProxies, but compares against the RaltaRix message details
            // type name rather than the assembly value.
            var connectableTypeProxies = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_TYPE_PROXY);

            foreach (var connectableTypeProxy in connectableTypeProxies)
            {
                var proxyTypeNameNode = connectableTypeProxy.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.PROXIED_TYPE_NAME_NODE);
                var proxyTypeNameAttribute = proxyTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                if (proxyTypeNameAttribute?.Value == DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS)
                {
                    proxyTypeNameAttribute.SetValue(DesignCompXmlConsts.MESSAGE_DETAILS);
                }
            }
        }

        /// <summary>
        /// Unlike RemoveMessageManifest, only manifest elements under the first Component element
        /// are removed; other occurrences in the file stay.
        /// </summary>
        private void RemoveMessageManifestFromGlobals(XElement rootNode, string projectFile)
        {
            var componentNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == "Component");
            var manifestBlocks = componentNode?.Descendants()
                .Where(n => n.Name.LocalName == MESSAGE_MANIFEST_BLOCK)
                .ToArray();

            // A null result means the file has no Component element; an empty array simply skips
            // the loop.
            if (manifestBlocks == null)
            {
                return;
            }

            foreach (var msgManifest in manifestBlocks)
            {
                var connectableName = msgManifest.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing MessageManifest block - '{connectableName}' from '{projectFile}'");
                msgManifest.Remove();
            }
        }

        #endregion Methods
    }
}
