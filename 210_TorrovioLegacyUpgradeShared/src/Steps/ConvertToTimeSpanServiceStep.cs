/*
 * Converts old TimeSpanUtil blocks in design component project files into references to the
 * time-span service types, and removes the old block elements. Run loads each file through the
 * persistence service and parses it as XML. For automation files it runs four passes over the same
 * root, in a fixed order: connectable methods, then "This" connectable properties, then
 * connections, then removal of the block elements. The first two passes fill id lists that the
 * connection pass reads. For globals files it only removes the block elements. Every file is then
 * serialized and saved, and three per-file fields control the start and completion log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// This class contains methods that gets transform TimeSpanUtils to TimeSpanService. 
    /// </summary>
    [Service(typeof(IConvertToTimeSpanServiceStep), ServiceType.Normal, SupportedContainers.None)]
    public class ConvertToTimeSpanServiceStep :
        BaseStep, IConvertToTimeSpanServiceStep, ILegacyUpgradeStep, IProjectUpgradeLogger
    {
        /// <summary>
        /// Supplies the design component project files that Run iterates over; Run never filters
        /// that list itself.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Used by Run to read each file's raw XML text and to write the transformed text back to
        /// the same path.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Written as the instance type name of a TimeSpanUtil connectable method whose display
        /// name is not a member of LegacyTimeSpanService.
        /// </summary>
        private const string TIMESPAN_SERVICE = "Torrovio.Controls.Services.ITimeSpanService";
        /// <summary>
        /// Written as the instance type name when the display name exactly matches a
        /// LegacyTimeSpanService member name.
        /// </summary>
        private const string LEGACY_TIMESPAN_SERVICE = "Torrovio.Controls.Services.ILegacyTimeSpanService";
        /// <summary>
        /// Used three ways: exact equality with an instance type value in UpdateConnectableMethod,
        /// substring match in DeprecatedThisPropertiesBlock, and as an element local name in both
        /// removal methods.
        /// </summary>
        private const string TIMESPAN_UTILS_BLOCK = "RaltaRix.Controls.TimeSpanUtil";
        /// <summary>
        /// Written both into connectable-method component names and into connection instance names,
        /// so the two stay in agreement after conversion.
        /// </summary>
        private const string INSTANCE_NAME = "ITimeSpanService";
        /// <summary>
        /// Current file path. LogMessage reads it only for its one-time start line, so Run must set
        /// it before any pass logs.
        /// </summary>
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Set by LogMessage whenever anything is logged for the current file.
        /// UpgradeProcessCompleted reads it so the completion line appears only for files where
        /// something changed.
        /// </summary>
        private bool mIsDefaultMsg;
        /// <summary>
        /// Makes sure the debug start line is written at most once per file, however many messages
        /// follow.
        /// </summary>
        private bool mIsMsgWritten;

        /// <summary>
        /// The logger goes to BaseStep, which provides LogDebug, LogInformation and LogError.
        /// Neither service is checked for null here.
        /// </summary>
        public ConvertToTimeSpanServiceStep(IProjectHelper projectHelper, IPersistenceService persistenceService,
            IConsoleLogger logger)
            : base(logger)
        {
            // Stored for Run, which asks it for the file list each time the step runs.
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <summary>
        /// Name of the step.
        /// </summary>
        public override string Name => "Convert TimeSpanUtils to TimeSpanService.";

        /// <summary>
        /// Description shown when the step runs.
        /// </summary>
        public override string RunDescription =>
            "Convert TimeSpanUtils to TimeSpanService of design component files.";

        /// <summary>
        /// Option flag that enables the step.
        /// </summary>
        public override string OptionsFlag => "UpdateTimeSpanUtils";

        /// <summary>
        /// Gets or sets the connectable properties of TimeSpanUtils Block.
        /// </summary>
        public enum LegacyTimeSpanService
        {
            /// <summary>
            /// Members are used only through Enum.IsDefined on a display name, which matches member
            /// names exactly and with case. For example, a "TotalHours" method gets the legacy
            /// service type, while "Negate" would get TIMESPAN_SERVICE.
            /// </summary>
            Days,

            /// <summary>
            /// TimeSpanUtils Hours connectable property
            /// </summary>
            Hours,

            /// <summary>
            /// TimeSpanUtils Milliseconds connectable property
            /// </summary>
            Milliseconds,

            /// <summary>
            /// TimeSpanUtils Minutes connectable property.
            /// </summary>
            Minutes,

            /// <summary>
            /// TimeSpanUtils Seconds connectable property.
            /// </summary>
            Seconds,

            /// <summary>
            /// TimeSpanUtils Ticks connectable property.
            /// </summary>
            Ticks,

            /// <summary>
            /// TimeSpanUtils TotalDays connectable property.
            /// </summary>
            TotalDays,

            /// <summary>
            /// TimeSpanUtils TotalHours connectable property.
            /// </summary>
            TotalHours,

            /// <summary>
            /// TimeSpanUtils TotalMilliseconds connectable property.
            /// </summary>
            TotalMilliseconds,

            /// <summary>
            /// TimeSpanUtils TotalMinutes connectable property.
            /// </summary>
            TotalMinutes,

            /// <summary>
            /// TimeSpanUtils TotalSeconds connectable property.
            /// </summary>
            TotalSeconds,

            /// <summary>
            /// TimeSpanUtils Add connectable property.
            /// </summary>
            Add,

            /// <summary>
            /// TimeSpanUtils Compare connectable property.
            /// </summary>
            Compare,

            /// <summary>
            /// TimeSpanUtils Equals connectable property.
            /// </summary>
            Equals,

            /// <summary>
            /// TimeSpanUtils Parse connectable property.
            /// </summary>
            Parse,

            /// <summary>
            /// TimeSpanUtils Subtract connectable property.
            /// </summary>
            Subtract,

            /// <summary>
            /// TimeSpanUtils ToString connectable property.
            /// </summary>
            ToString,

            /// <summary>
            /// TimeSpanUtils Zero connectable property.
            /// </summary>
            Zero
        }

        /// <summary>
        /// Converting the TimeSpanUtils to the TimeSpanService.
        /// </summary>
        /// <returns></returns>
        public override StepResult Run()
        {
            // Every file in this list is loaded, parsed and saved again, even if its extension
            // matches neither branch below.
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
            // Stays true only if no file throws. A failure marks the step as Error but does not
            // stop the remaining files.
            var success = true;

            foreach (var projectFile in projectFiles)
            {
                try
                {
                    // The three per-file fields are reset before any pass runs, so a message
                    // logged for the previous file cannot suppress this file's start line or force
                    // its completion line.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    // Load and Parse sit inside the try, so an unreadable or malformed file is
                    // logged and skipped without aborting the loop.
                    var projectXml = mPersistenceService.Load(projectFile);
                    var xDocument = new XDocument().Parse(projectXml, false);
                    // All passes work on this one root, so each pass sees the changes made by the
                    // passes before it.
                    var rootNode = xDocument.Root;
                    
                    #region TimeSpanUtils to TimeSpanService for automation.

                    //Convert TimeSpanUtil into TimeSpanService for Automation files.
                    if (Path.GetExtension(projectFile)
                        .Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        //List of deprecated ConnectableProperties 
                        var deprecatedConnectablePropertiesCollection = new List<string>();

                        //List of deprecated ConnectableMethod
                        var deprecatedConnectableMethodCollection = new List<string>();
                        // Must run before UpdateConnectionBlock. It records the original ids of
                        // converted or deprecated TimeSpanUtil methods, and the connection pass
                        // matches connections only against those recorded ids.
                        UpdateConnectableMethod(rootNode, deprecatedConnectableMethodCollection);
                        // Must also run before UpdateConnectionBlock, for the same reason: the
                        // connection pass renames only connections whose id contains one of the
                        // property ids recorded here.
                        DeprecatedThisPropertiesBlock(rootNode, deprecatedConnectablePropertiesCollection);
                        // Both lists hold ids from before any renaming, so connections that still
                        // carry the old ids can be matched against them.
                        UpdateConnectionBlock(rootNode, deprecatedConnectableMethodCollection,
                            deprecatedConnectablePropertiesCollection);
                        // Runs last, after the passes that read the blocks' instance type values.
                        // It deletes elements whose local name is the block name.
                        RemoveTimeSpanUtilsBlock(rootNode, projectFile);
                    }

                    #endregion

                    #region Remove TimeSpanUtils Block from Globals

                    //Remove the TimeSpanUtils Block from Globals
                    if (Path.GetExtension(projectFile)
                        .Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // Globals files skip the automation passes entirely. Only block elements
                        // under the first component node are removed there.
                        RemoveTimeSpanUtilsFromGlobals(rootNode, projectFile);
                    }

                    #endregion

                    // The save is also inside the try, so a failure to write counts as a failed
                    // file just like a parse error.
                    var transformedXml = xDocument.Serialize();
                    mPersistenceService.Save(projectFile, transformedXml);
                }
                catch (Exception ex)
                {
                    //If any error occur while converting TimeSpanUtil into TimeSpanService 
                    //then log the error and continue.
                    success = false;
                    // Records the failure with the exception. The loop then continues to the next
                    // file.
                    LogError(ex,
                        $"Error while Converting TimeSpanUtils to  TimeSpanService for '{projectFile}'.");
                }

                // Runs after both success and failure. A file that logged some changes and then
                // threw still gets this completion line after its error.
                UpgradeProcessCompleted($"Completed Converting TimeSpanUtils to TimeSpanService for '{projectFile}'");
            }

            // Only two outcomes are possible: Success if every file got through, otherwise Error.
            return success ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// This method will log all default messages
        /// </summary>
        /// <param name="message">Log message</param>
        public void LogMessage(string message)
        {
            // Set before the start-line check, so that even the first message of a file enables
            // the completion line.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                // Written once per file, just before the first information message, and names the
                // file from mProjectFile.
                LogDebug($"Started Converting TimeSpanUtils to TimeSpanService for '{mProjectFile}'");
                mIsMsgWritten = true;
            }

            LogInformation(message);
        }

        /// <summary>
        /// This method will log default begin and complete message if required.
        /// </summary>
        /// <param name="message">Log message</param>
        public void UpgradeProcessCompleted(string message)
        {
            // Files in which no pass logged anything produce no completion line at all.
            if (mIsDefaultMsg == true)
            {
                LogInformation(message);
            }
        }

        #region Private methods

        /// <summary>
        /// Deprecated the This properties block while converting TimeSpanUtils  block to TimeSpanService
        /// </summary>
        /// <param name="rootNode">Root of the design component file..</param>
        /// <param name="connectablePropertiesCollection">Collection of deprecated connectable properties which is removed.</param>
        private void DeprecatedThisPropertiesBlock(XElement rootNode, List<string> connectablePropertiesCollection)
        {
            // Takes a snapshot of every connectable-properties element anywhere in the document
            // before the loop starts.
            var connectablePropertiesNodes = rootNode.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();

            foreach (var connectablePropertiesNode in connectablePropertiesNodes)
            {
                // Only the first matching descendant is read, both for the instance type here and
                // for the member details below.
                var xElementInstanceTypeName = connectablePropertiesNode.Descendants()
                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                string? instanceType = xElementInstanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                var xElementProperties = connectablePropertiesNode.Descendants()
                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                string? property = xElementProperties?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Both values must exist. The instance type must contain the block name and the
                // member details must contain "This", both as case-sensitive substrings.
                if (instanceType == null || property == null ||
                    !instanceType.Contains(TIMESPAN_UTILS_BLOCK) || !property.Contains("This"))
                {
                    continue;
                }

                // A matching element with no id attribute is skipped. It is not logged, renamed or
                // recorded, so its connections are left unchanged.
                string? connectablePropertiesId =
                    connectablePropertiesNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                if (connectablePropertiesId == null) continue;

                //Log which ConnectablePropesties will be deprecated in progress log file.
                LogMessage("'This properties' ConnectableProperties Block is Deprecated");

                //Add deprecated connectableproperties ID in a collection.
                connectablePropertiesCollection.Add(connectablePropertiesId);

                // The original id is already in the list. The element's own id then has every
                // occurrence of the connectable-properties marker replaced by the deprecated
                // marker.
                string newdeprecatedConnectablePropertiesId =
                    connectablePropertiesId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                        DesignCompXmlConsts.DEPRECATED_NODE);
                connectablePropertiesNode?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE,
                    newdeprecatedConnectablePropertiesId);
            }
        }

        /// <summary>
        /// The connection block will be changed or removed for the corresponding deprecated connectable properties
        /// or deprecated connectable method
        /// </summary>
        /// <param name="rootNode">Root element of design component file</param>
        /// <param name="connectableMethodCollection">Collection of deprecated connectable methods</param>
        /// <param name="connectablePropertiesCollection">Collection of deprecated connectable properties</param>
        private void UpdateConnectionBlock(XContainer rootNode, List<string> connectableMethodCollection,
            List<string> connectablePropertiesCollection)
        {
            // Only connections under the first automator element are examined. A file without one
            // has no connections changed, although the methods and properties were already
            // updated.
            var blocks = rootNode.Descendants()
                .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
            if (blocks == null)
            {
                return;
            }

            // Get all the connection nodes.
            var connectionNodes = blocks.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();

            foreach (var connectionNode in connectionNodes)
            {
                // Connections that have no connectable-id element, or whose value is empty, are
                // left untouched.
                var connectableIdElement =
                    connectionNode.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                if (connectableIdElement == null)
                {
                    continue;
                }

                string? connectableId = connectableIdElement.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (string.IsNullOrEmpty(connectableId)) continue;
                
                var displayNameElement =
                    connectionNode.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                // The display name can be null here. It is used only for the ResetState comparison
                // and in log text.
                string? displayNameValue = displayNameElement?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Gets the deleted connectable methods from the collections and check if the ConnectableId present in it.
                if (connectableId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
                {
                    // Finding the deprecated connectablemethod id
                    foreach (string deprecatedConnectablemethodId in connectableMethodCollection.Where(
                                 deprecatedConnectablemethodId => connectableId.Contains(deprecatedConnectablemethodId))
                    )
                    {
                        // A connection matches if its id contains any recorded method id as a
                        // substring. The first match is handled and the loop breaks, so each
                        // connection changes at most once. The method marker is checked first, so
                        // an id containing both markers never reaches the properties branch.
                        var instanceNameElement =
                            connectionNode.Descendants()
                                .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);

                        // Mirrors UpdateConnectableMethod: a connection to a deprecated ResetState
                        // method is itself deprecated, while connections to converted methods keep
                        // their id and get a new instance name.
                        if (displayNameValue == "ResetState")
                        {
                            // If the method is "ResetState" deprecate the connection block
                            SetDeprecationConnectionBlock(displayNameValue, connectableId, connectableIdElement);
                        }
                        else
                        {
                            // Logged even when there is no instance-name element, in which case
                            // nothing else changes for this connection.
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock");

                            // If the method is not "ResetState" update the instancename to itimespanservice 
                            instanceNameElement?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                        }

                        // Stops after the first matching recorded id, so overlapping ids cannot
                        // rename or log the same connection twice.
                        break;
                    }
                }
                else if (connectableId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
                {
                    // Finding the deprecated connectable properties id
                    foreach (string deprecatedConnectablePropertiesId in connectablePropertiesCollection.Where(
                                 deprecatedConnectablePropertiesId =>
                                     connectableId.Contains(deprecatedConnectablePropertiesId)))
                    {
                        // Only the connection's id value is renamed. The connection element and
                        // its other children stay as they are.
                        string connect
                            = connectableId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                                DesignCompXmlConsts.DEPRECATED_NODE);

                        // Deprecate the Connections block updated to the Deprecated Connections

                        connectableIdElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, connect);

                        // A null display name makes this read "'This ' ConnectionBlock is
                        // Deprecated"; the rename above happens either way.
                        LogMessage("'This " + displayNameValue + "' ConnectionBlock is Deprecated");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removing the Time span util globals block from globals xml.
        /// </summary>
        /// <param name="rootNode">Root element of design component file</param>
        /// <param name="projectFile">To identify design component file in current project.</param>
        private void RemoveTimeSpanUtilsFromGlobals(XElement rootNode, string projectFile)
        {
            // Only the first component element is searched. With no component, or no block
            // elements under it, the method returns without logging.
            var globalsComponentNode =
                rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
            var timeSpanUtilsGlobaSetNodes = globalsComponentNode?.Descendants()
                .Where(n => n.Name.LocalName == TIMESPAN_UTILS_BLOCK).ToArray();
            // The check is true only for a non-null, non-empty array. Both a missing component and
            // zero matches return early.
            if (timeSpanUtilsGlobaSetNodes?.Any(n => true) != true)
            {
                return;
            }

            // The array is a snapshot, so removing elements inside this loop does not disturb the
            // enumeration.
            foreach (var globalSetNode in timeSpanUtilsGlobaSetNodes)
            {
                string? globalName = globalSetNode.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;

                //Log which TimeSpanUtils block will be removed in progress log file.
                LogMessage($"Removing TimeSpanUtils block - '{globalName}' from '{projectFile}'");
                // Removes the whole element, children included. Its name attribute was read first
                // so the log line can report it.
                globalSetNode.Remove();
            }
        }

        /// <summary>
        /// Set deprecation to the connection block.
        /// </summary>
        /// <param name="displayNameValue">Display name of connectable method</param>
        /// <param name="uniqueId">Connectable id of the connection block</param>
        /// <param name="connectableUniqueId">Connectable id element of the connection block</param>
        private void SetDeprecationConnectionBlock(string displayNameValue,
            string uniqueId, XElement connectableUniqueId)
        {
            //Log which ConnectableMethod will be deprecated in progress log file.
            LogMessage("'" + displayNameValue + "()' ConnectionBlock is Deprecated");

            // The id is assumed to carry the connectable-method marker. Replace swaps every
            // occurrence; an id without the marker stays unchanged but is still written back.
            var newDeprecatedConnectionBlockId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                DesignCompXmlConsts.DEPRECATED_NODE);
            connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                newDeprecatedConnectionBlockId);
           
        }

        /// <summary>
        /// Updating the connectable methods of the TimeSpanUtils block.
        /// </summary>
        /// <param name="rootNode">Root element of design component file</param>
        /// <param name="connectableMethodCollection">Collection of deprecated connectable methods</param>
        private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
        {
            // Takes a snapshot of every connectable-method element in the document, wherever it
            // appears.
            var blocks = rootNode.Descendants()
                .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();

            foreach (var block in blocks)
            {
                // If the instance type name is not the TimeSpanUtils block then skip it.
                var instanceTypeNameNode =
                    block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                string? instanceTypeName = instanceTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Exact, case-sensitive equality, stricter than the substring test in
                // DeprecatedThisPropertiesBlock. A missing instance type is null and is skipped.
                if (instanceTypeName != TIMESPAN_UTILS_BLOCK)
                {
                    continue;
                }

                // May be null. Both helpers then skip adding it to the list but still change the
                // block.
                string? connectableMethodId = block.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                var componentNameNode =
                    block.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var uniqueIdNode =
                    block.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);

                var displayNameNode =
                    block.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                string? displayNameValue = displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // A method with no display name is skipped without being recorded, so no
                // connection to it is changed later.
                if (string.IsNullOrEmpty(displayNameValue)) continue;
                // ResetState is the only method deprecated rather than converted.
                // UpdateConnectionBlock repeats this test for its connections.
                if (displayNameValue == "ResetState")
                {
                    // If the method is "ResetState" deprecate the connectable method block
                    SetDeprecatedConnectableMethod(connectableMethodCollection, connectableMethodId, block,
                        displayNameValue);
                }
                else
                {
                    // Every other display name is converted in place. The element nodes are passed
                    // so the helper can update them, and it tolerates null nodes.
                    UpdateConnectableMethodBlock(
                        connectableMethodCollection, connectableMethodId, uniqueIdNode, displayNameValue,
                        componentNameNode, instanceTypeNameNode);
                }
            }
        }

        /// <summary>
        /// Updating the connectable method block
        /// </summary>
        /// <param name="connectableMethodCollection">Deprecated connectable method collection</param>
        /// <param name="connectableMethodId">id of the deprecated connectable method</param>
        /// <param name="instanceUniqueId">Xelement of the instance unique id</param>
        /// <param name="displayNameValue">Id of the display name</param>
        /// <param name="componentName">Xelement of the component name</param>
        /// <param name="instanceTypeName">XElement  of the instance type name</param>
        private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection, string connectableMethodId,
            XElement instanceUniqueId, string displayNameValue, XElement componentName,
            XElement instanceTypeName)
        {
            // The id is recorded before the element changes, and the block's own id is never
            // renamed, so connections still match it later.
            if (connectableMethodId != null)
            {
                //Added connectable method in collection. This will help us while deprecating the connection block.
                connectableMethodCollection.Add(connectableMethodId);
            }

            // Each of these three updates is skipped when its node is missing, but the log lines
            // are written either way.
            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                "EMPTY");
            componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
            LogMessage($"Updating ComponentName for '{displayNameValue}()' " +
                       $"Connectable Method block to " +
                       $"'{INSTANCE_NAME}' and InstanceUniqueId to 'EMPTY'");
            // With a string argument, Enum.IsDefined checks member names only. For example, "Add"
            // selects LEGACY_TIMESPAN_SERVICE, while "add" does not.
            if(Enum.IsDefined(typeof(LegacyTimeSpanService), displayNameValue))
            {
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                    LEGACY_TIMESPAN_SERVICE);
                LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' " +
                           $"ConnectableMethod block to {LEGACY_TIMESPAN_SERVICE}");
            }
            else
            {
                // Any display name not in the enum, other than ResetState which never reaches
                // here, gets the current service type.
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                    TIMESPAN_SERVICE);
                LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' " +
                           $"ConnectableMethod block to {TIMESPAN_SERVICE}");
            }
            
        }

        /// <summary>
        /// Deprecate the connectable method id for ResetState
        /// </summary>
        /// <param name="connectableMethodCollection">Connectable Method deprecated collection</param>
        /// <param name="connectableMethodId">Deprecated connectable method id</param>
        /// <param name="connectableMethod">Xelement instance of connectable method</param>
        /// <param name="displayNameValue">Display name of connectable method</param>
        private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection,
            string? connectableMethodId, XElement connectableMethod,
            string displayNameValue)
        {
            // When the id attribute is missing, the new id is null, and SetAttributeValue with
            // null leaves the element with no id attribute.
            string? newDeprecatedConnectableMethodId = connectableMethodId?.Replace(
                DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                DesignCompXmlConsts.DEPRECATED_NODE);
            // The original id, not the renamed one, is recorded below, so that
            // UpdateConnectionBlock can still match connections carrying the old id.
            connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE,
                newDeprecatedConnectableMethodId);

            //Added connectable method id to collection
            if (connectableMethodId != null)
                connectableMethodCollection.Add(connectableMethodId);

            //Log which ConnectableMethod will be deprecated in progress log file.
            LogMessage("'" + displayNameValue + "()' ConnectableProperties is Deprecated");
        }

        /// <summary>
        /// Removing the Time span util block.
        /// </summary>
        /// <param name="rootNode">Root element of design component file</param>
        /// <param name="projectFile">To identify design component file in current project.</param>
        private void RemoveTimeSpanUtilsBlock(XElement rootNode, string projectFile)
        {
            // Matches block elements by local name anywhere in the automation file, not only under
            // a component node as in the globals case.
            var timeSpanUtilsNodes = rootNode.Descendants()
                .Where(n => n.Name.LocalName == TIMESPAN_UTILS_BLOCK).ToArray();
            // Returns without logging when there are no such elements. The array is never null
            // here.
            if (timeSpanUtilsNodes.Any(n => true) != true) return;
            foreach (var timeSpanUtilNode in timeSpanUtilsNodes)
            {
                // The name is read before the removal, only so the log line can name the block.
                string? name = timeSpanUtilNode.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;

                //Log which TimeSpanUtils block will be removed in progress log file.
                LogMessage($"Removing TimeSpanUtils block - '{name}' from '{projectFile}'");
                // Safe to remove inside the loop because the matches were collected into an array
                // first.
                timeSpanUtilNode.Remove();
            }
        }

        #endregion
    }
}
