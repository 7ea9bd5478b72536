/*
 * Migrates design component XML files from the legacy StartMyDay component to the StartMyDay
 * service model. Run parses every design component project file. In automation files it rewrites
 * the ConnectableMethod, ConnectableEvent and ConnectableProperties blocks whose instance type is
 * the old component, and records their original ids in a shared list and dictionary.
 * UpdateConnectionBlock then uses those ids to retarget or deprecate the Connection blocks that
 * reference them, and leftover component elements are removed last. Globals files only have the
 * component elements removed. Per-file fields drive logging, so a header and a completion line
 * appear only for files where a change was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Models;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{

    /// <summary>
    /// ConvertToStartMyDayStep - Converts the legacy StartMyDay component used in design component files to the StartMyDay service.
    /// </summary>
    [Service(typeof(IConvertToStartMyDayStep), ServiceType.Transient, SupportedContainers.Default)]
    public class ConvertToStartMyDayStep : BaseStep,IConvertToStartMyDayStep, ILegacyUpgradeStep, IProjectUpgradeLogger
    {

        #region Fields
        /// <summary>
        /// Collaborators handed in by the constructor: the helper lists the files to process and
        /// the persistence service reads and writes their XML text.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Path of the file currently being processed. It is read only by LogMessage to name the
        /// file in its one-time header line.
        /// </summary>
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Set by the first LogMessage call for the current file, and reset by Run before each
        /// file. UpgradeProcessCompleted reads it, so the completion line is written only when at
        /// least one change was logged.
        /// </summary>
        private bool mIsDefaultMsg;
        /// <summary>
        /// Ensures the debug header is written once per file: LogMessage sets it after writing the
        /// header, and Run clears it before each file.
        /// </summary>
        private bool mIsMsgWritten;

        /// <summary>
        /// Interface type name written into a block's instance type value for members that are not
        /// in the LegacyStartMyDayService enum.
        /// </summary>
        private const string INSTANCE_TYPE_NAME = "RaltaRix.ApplicationFramework.StartMyDay.IStartMyDayControlService";
        /// <summary>
        /// Matched in two ways. It is compared exactly against instance type values in the Update
        /// methods and by Contains in DeprecatedThisPropertiesBlock. It is also used as an element
        /// local name when removing leftover component elements.
        /// </summary>
        private const string START_MY_DAY_COMPONENT = "RaltaRix.ApplicationFramework.StartMyDay.StartMyDayController";
        /// <summary>
        /// Written as the value of ComponentName nodes and of the InstanceName nodes of matching
        /// Connection blocks.
        /// </summary>
        private const string INSTANCE_NAME = "IStartMyDayControlService";
        /// <summary>
        /// Member name that marks a deprecated property. UpdateConnectableProperties skips it, and
        /// it is stored as the dictionary value that tells UpdateConnectionBlock to deprecate the
        /// connection.
        /// </summary>
        private const string THIS_DEPRECATED_PROPERTIES = "This";

        /// <summary>
        /// Reflection-style names of closed generic types, in the form Type`1[[argument type,
        /// assembly]]. They are written into type name attributes by UpdateReturnTypeValue.
        /// </summary>
        private const string METHOD_RETURN_TYPE_VALUE = "System.Collections.Generic.IEnumerable`1[[RaltaRix.ApplicationFramework.StartMyDay.StartMyDayApplication, RaltaRix.ApplicationFramework]]";
        private const string START_ADAPTER_EVENT = "System.EventHandler`1[[RaltaRix.ApplicationFramework.StartMyDay.StartMyDayApplicationEventArgs, RaltaRix.ApplicationFramework]]";
        private const string APPLICATION_ORGANIZING_EVENT = "System.EventHandler`1[[RaltaRix.ApplicationFramework.StartMyDay.StartMyDayPositionSizeCancelEventArgs, RaltaRix.ApplicationFramework]]";
        private const string APPLICATION_ORGANIZED_EVENT = "System.EventHandler`1[[RaltaRix.ApplicationFramework.StartMyDay.StartMyDayPositionSizeEventArgs, RaltaRix.ApplicationFramework]]";

        /// <summary>
        /// Instance type written for members whose display or member name is defined in
        /// LegacyStartMyDayService.
        /// </summary>
        private const string LEGACY_STARTMYDAY_SERVICE = "Torrovio.Controls.Services.ILegacyStartMyDayService";

        /// <summary>
        /// Currently mapping is done only for `ShowStartDialog` and `ShowDialog` methods.
        /// </summary>
        public enum LegacyStartMyDayService
        {
           
            /// <summary>
            /// Only the member names matter, because UpdateComponentAndInstanceTypeName calls
            /// Enum.IsDefined with a string, which matches names case-sensitively and ignores the
            /// numeric values.
            /// </summary>
            ShowDialog = 0,
            ShowStartDialog = 1
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The logger goes to BaseStep, which the LogError, LogDebug and LogInformation calls below
        /// rely on.
        /// </summary>
        public ConvertToStartMyDayStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }
        #endregion
        /// <summary>
        /// Display strings and the option key that the step reports through its BaseStep overrides.
        /// </summary>
        public override string Name => "Convert StartMyDay Component to StartMyDayService.";
        public override string RunDescription => "Convert StartMyDay Component to StartMyDayService of design component files.";
        public override string OptionsFlag => "UpdateStartMyDay";

        /// <summary>
        /// This method finds all design files. Then, it looks for any StartMyDay component that no longer exist and remove it or
        /// in other cases, it does a transformation to convert START MY DAY component to its equivalent
        /// START MY DAY SERVICE component.
        /// </summary>
        public override StepResult Run()
        {
            // Every listed file is parsed and saved back, but only files whose extension matches
            // one of the two checks below are transformed.
            IEnumerable<string> desProjectFiles = mProjectHelper.GetDesignComponentProjectFiles();
            bool isSuccess = true;

            foreach (string projectFile in desProjectFiles)
            {
                try
                {
                    // Resets the per-file logging state so header and completion messages reflect
                    // only the current file.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    string xml = mPersistenceService.Load(projectFile);
                    XDocument load_xml = new XDocument();
                    // The XDocument created on the previous line is discarded; the parsed result
                    // returned by Parse replaces it.
                    load_xml = load_xml.Parse(xml, false);
                    // Retrieve the root element
                    var globalsXml = load_xml.Root;

                    //we only convert impacted block in pegaauto file
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // Filled by UpdateConnectableMethod, UpdateConnectableEvent and
                        // SetDeprecatedConnectableMethod with the original id attribute of each
                        // converted or deprecated block, so Connection blocks can later be matched
                        // by id.
                        List<string> connectableMethodCollection = new List<string>();
                        // Maps a ConnectableProperties id to its member name, or to "This" for
                        // deprecated blocks. Dictionary.Add throws on a repeated id, which lands
                        // in the catch below, so the file is logged as failed and not saved.
                        Dictionary<string, string> connectablePropertiesCollection = new Dictionary<string, string>(); //For holding UniqueId and name of ConnectableProperties
                        UpdateConnectableMethod(globalsXml, connectableMethodCollection); 
                        UpdateConnectableEvent(globalsXml, connectableMethodCollection);
                        UpdateConnectableProperties(globalsXml, connectablePropertiesCollection);
                        // Must run after UpdateConnectableProperties and before
                        // UpdateConnectionBlock. The first skips "This" members, leaving them to
                        // this call, and the last needs the dictionary entries this call adds.
                        DeprecatedThisPropertiesBlock(globalsXml, connectablePropertiesCollection);
                        // Runs after every collection has been filled. Each block keeps its
                        // original id in the collections even though deprecated blocks get a
                        // rewritten id attribute, so Connection blocks that still reference the
                        // old id are matched.
                        UpdateConnectionBlock(globalsXml, connectableMethodCollection, connectablePropertiesCollection);
                        RemoveStartMyDayBlock(globalsXml, projectFile);
                    }
                     

                    
                    // For pegaglobals no need to do any transformation, just remove START MY DAY blocks in the file.
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // The extension test uses OrdinalIgnoreCase, so the two branches apply
                        // regardless of extension casing.
                        RemoveStartMyDayFromGlobals(globalsXml, projectFile);
                    }

                    // Saved even when no change was made, so every listed file is rewritten
                    // through the Serialize round trip. When an exception is thrown earlier, the
                    // file is left untouched.
                    string serializedXml = load_xml.Serialize();
                    mPersistenceService.Save(projectFile, serializedXml);
                }
                catch (Exception ex)
                {
                    // A failure affects only this file; the loop continues with the remaining
                    // files and the step reports Error at the end.
                    isSuccess = false;
                    this.LogError<ConvertToStartMyDayStep>(ex, $"Error while Converting StartMyDay to  StartMyDayService for '{projectFile}'.");
                }

                // Called after the catch as well, so a file that logged changes before failing
                // still gets a completion line.
                UpgradeProcessCompleted($"Completed Converting StartMyDay to StartMyDayService for '{projectFile}'");
               
            }

            // Success only when every file was loaded, transformed and saved without an exception.
            return (isSuccess) ? StepResult.Success : StepResult.Error; 
        }

        /// <summary>
        /// Every change message goes through here. The first call for a file writes a debug header
        /// with mProjectFile, and every call marks the file as having changes for
        /// UpgradeProcessCompleted.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug<ConvertToStartMyDayStep>($"Started Converting StartMyDay to StartMyDayService for '{mProjectFile}'");
                mIsMsgWritten = true;
            }
            this.LogInformation<ConvertToStartMyDayStep>(message);
        }

        /// <summary>
        /// Writes the completion message only if LogMessage was called for the current file, so
        /// files without changes stay silent.
        /// </summary>
        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation<ConvertToStartMyDayStep>(message);
            }
        }

        /// <summary>
        /// Handles ConnectableProperties blocks whose instance type contains the old component name
        /// and whose member details contain "This". It records the original id with the "This"
        /// marker, then rewrites the block's id attribute by replacing the properties marker with
        /// the deprecated marker.
        /// </summary>
        private void DeprecatedThisPropertiesBlock(XElement rootNode,Dictionary<string,string> connectablePropertiesCollection)
        {
            var connectablePropertiesBlocks =
                rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
            foreach (var connectableProperties in connectablePropertiesBlocks)
            {
                // Only the first descendant of each kind is read. Blocks missing either value are
                // skipped.
                var instanceTypeNameNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeNameValue = instanceTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                var memberNameNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                var memberNameValue = memberNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (instanceTypeNameValue != null && memberNameValue != null)
                {
                    //Checking `This` Properties and Start my day component
                    if (instanceTypeNameValue.Contains(START_MY_DAY_COMPONENT) && memberNameValue.Contains(THIS_DEPRECATED_PROPERTIES))
                    {
                        var connectablePropertiesUniqueId=connectableProperties.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                        if (connectablePropertiesUniqueId!= null)
                        {
                            LogMessage($"'This properties' ConnectableProperties Block is Deprecated");
                            //For further checking ConnectionBlock
                            connectablePropertiesCollection.Add(connectablePropertiesUniqueId, THIS_DEPRECATED_PROPERTIES);
                            string replaceId = connectablePropertiesUniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                                DesignCompXmlConsts.DEPRECATED_NODE);
                            connectableProperties?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, replaceId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites Connection blocks under the first Automator element that reference a converted
        /// or deprecated block. Method and event connections stop at the first matching recorded
        /// id. Property connections are checked against every dictionary entry. Matching is by
        /// substring, so a connection id counts as a match whenever it contains a recorded id.
        /// </summary>
        private void UpdateConnectionBlock(XContainer rootNode, List<string> connectableMethodCollection,Dictionary<string,string> connectablePropertiesCollection)
        {
            var automatorNode =
                rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
            // Files without an Automator element have no connections to update.
            if (automatorNode == null)
            {
                return;
            }
            var connectionBlocks =
                automatorNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
            foreach (var connection in connectionBlocks)
            {
                var connectionalbeIdNode = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                if (connectionalbeIdNode != null)
                {
                    string connectableId=connectionalbeIdNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    // Connections with a missing or empty connectable id are ignored.
                    if (!String.IsNullOrEmpty(connectableId))
                    {
                        var displayNameNode = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                        string displayNameValue =displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        
                        //For ConnectableMethod and ConnectableEvent
                        if (connectableId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE)||connectableId.Contains(DesignCompXmlConsts.CONNECTABLE_EVENT_NODE))
                        {
                            foreach (var methodId in connectableMethodCollection)
                            {
                                if (connectableId.Contains(methodId))
                                {
                                    var instanceNameNode = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                            
                                    //As of now we don't have plan to support `ResetState()` method, Hence deprecated the block
                                    if (displayNameValue == "ResetState")
                                    {
                                       SetDeprecationConnectionBlock(displayNameValue, connectableId, connectionalbeIdNode);
                                    }
                                    else
                                    {
                                        LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock");
                                        instanceNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                                    }
                            
                                    // Stops after the first matching id, so a connection is
                                    // rewritten at most once even if several recorded ids are
                                    // substrings of it.
                                    break;
                                }
                            }
                        }

                        //For ConnectableProperties
                        else if (connectableId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
                        {
                            // No break here: every dictionary entry whose id is contained in the
                            // connection id is applied in turn.
                            foreach (var propertiesId in connectablePropertiesCollection)
                            {
                                if (connectableId.Contains(propertiesId.Key))
                                {
                                    //Deprecated 'This' ConnectedProperties Block
                                    if (propertiesId.Value == THIS_DEPRECATED_PROPERTIES)
                                    {
                                        // Mirrors the id rewrite made on the ConnectableProperties
                                        // block in DeprecatedThisPropertiesBlock, so the
                                        // connection's reference uses the same deprecated marker.
                                        var replaceId = connectableId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                                            DesignCompXmlConsts.DEPRECATED_NODE);
                                        connectionalbeIdNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, replaceId);
                                        LogMessage($"'This' ConnectionBlock is Deprecated");
                                    }
                                    else
                                    {
                                        var instanceNameNode = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                                        instanceNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                                        if (instanceNameNode != null)
                                        {
                                            LogMessage($"Updating Instance Name for '{propertiesId.Value}' ConnectionBlock to '{instanceNameNode}'");
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes old-component elements, found by element local name, from inside the first
        /// Component element of a globals file. Returns early when there is no Component element or
        /// no matching child.
        /// </summary>
        private void RemoveStartMyDayFromGlobals(XElement rootNode, string projectFile)
        {
            var componentNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
            // ToArray materializes the matches before Remove is called, so removing elements does
            // not disturb the lazy Descendants enumeration.
            var startMyDayBlocks = componentNode?.Descendants().Where(n => n.Name.LocalName == START_MY_DAY_COMPONENT).ToArray();
            if (startMyDayBlocks?.Any() != true)
            {
                return;
            }

            foreach (var startMyDayBlock in startMyDayBlocks)
            {
                var startMyDayName = startMyDayBlock.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing StartMyDay block - '{startMyDayName}' from '{projectFile}'");
                startMyDayBlock.Remove();
            }
        }

        /// <summary>
        /// Marks a ResetState connection as deprecated by replacing the method marker in its
        /// connectable id value with the deprecated marker, and writes the result back onto the
        /// ConnectableId node.
        /// </summary>
        private void SetDeprecationConnectionBlock(string displayNameValue, string uniqueId, XElement connectableUniqueId)
        {
            LogMessage($"'{displayNameValue}()' ConnectionBlock is Deprecated");
            string replaceId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                DesignCompXmlConsts.DEPRECATED_NODE);
            connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, replaceId);
        }

        /// <summary>
        /// Update ConnectableMethod Block from old START MY DAY component to newly introduced START MY DAY SERVICE component
        /// </summary>
        /// <param name="rootNode">The root node of the project</param>
        /// <param name="connectableMethodCollection">Collection of ConnectableMethod whose value is modified</param>
        private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
        {
            // Finds every ConnectableMethod block whose instance type exactly equals the old
            // component. ResetState blocks are deprecated; the rest are converted to the service
            // type and have their return types updated. Converted and deprecated ids are both
            // added to the list for UpdateConnectionBlock.
            var connectableMethodBlocks = rootNode.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
            foreach (var connectableMethod in connectableMethodBlocks)
            {
                
                var instanceTypeNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeNameValue = instanceTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                
                // Optimization for shortcut; not executing the below lines if instanceTypeValue
                // is not `START MY DAY` component
                
                if (instanceTypeNameValue == null || instanceTypeNameValue != START_MY_DAY_COMPONENT)
                {
                    continue;
                }

                var connectableMethodId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                var componentNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var instanceUniqueIdNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                var displayNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                var displayNameValue = displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // The display name drives every later decision, so blocks without one are left
                // unchanged and not recorded.
                if (String.IsNullOrEmpty(displayNameValue))
                {
                    continue;
                }

                //As of now we don't have plan to support `ResetState()` method, Hence deprecated the block
                if (displayNameValue == "ResetState")
                {
                    SetDeprecatedConnectableMethod(connectableMethodCollection, connectableMethodId, connectableMethod, displayNameValue);
                }
               
                //Update ConnectableMethod Block with new component
                else
                {
                    UpdateConnectableMethodBlock(connectableMethodCollection, connectableMethodId, instanceUniqueIdNode,
                        displayNameValue, componentNameNode, instanceTypeNameNode, connectableMethod);
                }
            }
        }

      /// <summary>
      /// Same flow as UpdateConnectableMethod, except the member name node is used in place of the
      /// display name and there is no ResetState deprecation. Event ids go into the same list as
      /// method ids, because UpdateConnectionBlock handles both markers with one list.
      /// </summary>
      private void UpdateConnectableEvent(XContainer rootNode, List<string> connectableMethodCollection)
        {
            var connectableEventBlocks = rootNode.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_EVENT).ToArray();

            foreach (var connectableMethod in connectableEventBlocks)
            {
                var instanceTypeNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeNameValue = instanceTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Optimization for shortcut; not executing the below lines if instanceTypeValue
                // is not `START MY DAY` component

                if (instanceTypeNameValue == null || instanceTypeNameValue != START_MY_DAY_COMPONENT)
                {
                    continue;
                }

                var connectableMethodId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                var componentNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var instanceUniqueIdNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                var memberNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                var memberNameValue = memberNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (String.IsNullOrEmpty(memberNameValue))
                {
                    continue;
                }
                // A block without an id is still converted but cannot be matched by any Connection
                // block.
                if (connectableMethodId != null)
                {
                    connectableMethodCollection.Add(connectableMethodId);
                }

                UpdateComponentAndInstanceTypeName(instanceUniqueIdNode, memberNameValue,
                    componentNameNode, instanceTypeNameNode,DesignCompXmlConsts.CONNECTABLE_EVENT_NODE);
                // Only the three event member names known to UpdateReturnTypeValue get a new type
                // name; other events keep theirs.
                UpdateReturnTypeValue(memberNameValue, connectableMethod);
            }
        }
        /// <summary>
        /// Converts ConnectableProperties blocks of the old component and records each id with its
        /// member name. Properties get no type name update, and "This" members are left for
        /// DeprecatedThisPropertiesBlock.
        /// </summary>
        private void UpdateConnectableProperties(XContainer rootNode, Dictionary<string,string> connectablePropertiesCollection)
        {
            var connectablePropertiesBlocks = rootNode.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
           
            foreach (var connectableProperties in connectablePropertiesBlocks)
            {
                var instanceTypeNameNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeNameValue = instanceTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                
                // Optimization for shortcut; not executing the below lines if instanceTypeValue
                // is not `START MY DAY` component
                
                 if (instanceTypeNameValue == null || instanceTypeNameValue != START_MY_DAY_COMPONENT)
                    {
                    continue;
                }
                 
                var connectablePropertiesId = connectableProperties.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                var componentNameNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var instanceUniqueIdNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                var memberNameNode = connectableProperties.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                var memberNameValue = memberNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // Exact comparison with "This"; such blocks are not recorded here, so
                // DeprecatedThisPropertiesBlock can add them with the "This" marker without
                // colliding.
                if (String.IsNullOrEmpty(memberNameValue) || memberNameValue == THIS_DEPRECATED_PROPERTIES)
                {
                    continue;
                }
                
                if (connectablePropertiesId != null)
                {
                    connectablePropertiesCollection.Add(connectablePropertiesId,memberNameValue);
                }
                UpdateComponentAndInstanceTypeName(instanceUniqueIdNode, memberNameValue,
                    componentNameNode, instanceTypeNameNode,DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE);
                
            }
        }


        /// <summary>
        /// Records the block's original id, then rewrites its identity nodes and, for the
        /// return-type member names, its type names.
        /// </summary>
        private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection,string connectableMethodId,
            XElement instanceUniqueId,string displayNameValue,XElement componentName,XElement instanceTypeName,XElement connectableMethod)
        {
            if (connectableMethodId != null)
            {
                connectableMethodCollection.Add(connectableMethodId);
            }

            UpdateComponentAndInstanceTypeName(instanceUniqueId, displayNameValue,
                componentName, instanceTypeName,DesignCompXmlConsts.CONNECTABLE_METHOD_NODE);
            UpdateReturnTypeValue(displayNameValue, connectableMethod);
        }
        /// <summary>
        /// Sets the instance unique id to the literal "EMPTY" and the component name to
        /// INSTANCE_NAME. It then chooses the instance type by name: ShowDialog or ShowStartDialog
        /// get LEGACY_STARTMYDAY_SERVICE, while any other name, such as GetStartupApplications,
        /// gets INSTANCE_TYPE_NAME. Missing nodes are skipped silently.
        /// </summary>
        private void UpdateComponentAndInstanceTypeName(XElement instanceUniqueId,string displayNameValue,
            XElement componentName,XElement instanceTypeName,string connectableType)
        {
            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
            if (instanceUniqueId != null)
            {
                LogMessage($"Updating InstanceUniqueId for '{displayNameValue}()' {connectableType} block to 'EMPTY'");
            }
            componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
            if (componentName != null)
            {
                LogMessage($"Updating ComponentName for '{displayNameValue}()' {connectableType} block to '{INSTANCE_NAME}'");
            }
            // Enum.IsDefined with a string matches member names exactly, so "ShowDialog" matches
            // but "showdialog" falls through to the else branch.
            if (Enum.IsDefined(typeof(LegacyStartMyDayService), displayNameValue))
            {
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, LEGACY_STARTMYDAY_SERVICE);
                if (instanceTypeName != null)
                {
                    LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to {LEGACY_STARTMYDAY_SERVICE}");
                }
            }
            else
            {
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_TYPE_NAME);
                if (instanceTypeName != null)
                {
                    LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to {INSTANCE_TYPE_NAME}");
                }
            }
        }


        /// <summary>
        /// Chooses the replacement type by name. GetStartupApplications and ShowStartDialog update
        /// three places with the enumerable return type. Each of the three event names updates the
        /// type name with its own handler type. Any other name leaves the block unchanged.
        /// </summary>
        private void UpdateReturnTypeValue(string displayNameValue, XElement connectableMethod)
        {
            // For GetStartupApplications and ShowStartDialog, update return value type
            if (displayNameValue == "GetStartupApplications" || displayNameValue == "ShowStartDialog")
            {
                UpdateTypeName(displayNameValue, connectableMethod, METHOD_RETURN_TYPE_VALUE,
                    DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                    DesignCompXmlConsts.VALUE_ATTRIBUTE);
                UpdateTypeName(displayNameValue, connectableMethod, METHOD_RETURN_TYPE_VALUE,
                    DesignCompXmlConsts.RETURN_TYPE_ATTRIBUTE, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                    DesignCompXmlConsts.VALUE_ATTRIBUTE);
                // This call targets a different attribute on the dynamic property info node than
                // the two calls above.
                UpdateTypeName(displayNameValue, connectableMethod, METHOD_RETURN_TYPE_VALUE,
                    DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                    DesignCompXmlConsts.DYNAMIC_MEMBER_TYPE_ATTRIBUTE);
            }
            else if (displayNameValue == "OnStartAdapter")
            {
                UpdateTypeName(displayNameValue, connectableMethod, START_ADAPTER_EVENT,
                    DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE, DesignCompXmlConsts.CONNECTABLE_EVENT_NODE,
                    DesignCompXmlConsts.VALUE_ATTRIBUTE);
            }
            else if (displayNameValue == "ApplicationOrganized")
            {
                UpdateTypeName(displayNameValue, connectableMethod, APPLICATION_ORGANIZED_EVENT,
                    DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE, DesignCompXmlConsts.CONNECTABLE_EVENT_NODE,
                    DesignCompXmlConsts.VALUE_ATTRIBUTE);
            }
            else if (displayNameValue == "ApplicationOrganizing")
            {
                UpdateTypeName(displayNameValue, connectableMethod, APPLICATION_ORGANIZING_EVENT,
                    DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE, DesignCompXmlConsts.CONNECTABLE_EVENT_NODE,
                    DesignCompXmlConsts.VALUE_ATTRIBUTE);
            }
        }
        /// <summary>
        /// Updates the first descendant whose local name equals the element argument.
        /// SetAttributeValue adds the attribute when it is absent. When no such descendant exists,
        /// nothing is written or logged.
        /// </summary>
        private void UpdateTypeName(string displayNameValue, XElement connectableMethod,string typeValue,
            string element, string connectableType, string attributeType)
        {
            var typeNameNode = connectableMethod.Descendants()
                .FirstOrDefault(n => n.Name.LocalName == element);
            typeNameNode?.SetAttributeValue(attributeType, typeValue);
            if (typeNameNode != null)
            {
                LogMessage(
                    $"For '{displayNameValue}()' {connectableType} block; updating {element} value to {typeValue}");
            }
        }

        /// <summary>
        /// Rewrites the block's id attribute with the deprecated marker but records the original
        /// id, which is what Connection blocks still reference. When the block has no id, replaceId
        /// is null; SetAttributeValue with null removes the attribute, which is already absent, so
        /// nothing changes.
        /// </summary>
        private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection,string connectableMethodId,
            XElement connectableMethod,string displayNameValue)
        {
            var replaceId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                DesignCompXmlConsts.DEPRECATED_NODE);
            connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, replaceId);
            if (connectableMethodId != null)
            {
                connectableMethodCollection.Add(connectableMethodId);
            }
            LogMessage($"'{displayNameValue}()' ConnectableProperties is Deprecated");
        }
        /// <summary>
        /// Remove Start My Day block any left over from the design comp file
        /// </summary>
        /// <param name="rootNode">The root node of the project</param>
        /// <param name="projectFile">Full project file path</param>
        private void RemoveStartMyDayBlock(XElement rootNode, string projectFile)
        {
            // Searches the whole document, unlike the globals variant, and takes a snapshot with
            // ToArray before removing anything.
            var startMyDayBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == START_MY_DAY_COMPONENT).ToArray();
            // With no matching element the method returns before logging, so a file with no
            // leftovers does not trigger a completion message from here.
            if (startMyDayBlocks.Any() != true)
            {
                return;
            }

            foreach (var startMyDayBlock in startMyDayBlocks)
            {
                var startMyDayName = startMyDayBlock.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing StartMyDay block - '{startMyDayName}' from '{projectFile}'");
                startMyDayBlock.Remove();
            }
        }
    }
}
