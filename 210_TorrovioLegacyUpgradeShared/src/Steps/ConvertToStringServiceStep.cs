/*
 * Rewrites design component XML files so that connectable methods, properties and connections tied
 * to the legacy StringUtils type point at string service types, and deprecates the items that have
 * no replacement. Run loads each file and parses it. For automation files it first calls
 * UpdateConnectableMethod and DeprecatedThisPropertiesBlock, which collect the ids that
 * UpdateConnectionBlock then matches, and only then calls RemoveStringUtilsBlock. For globals
 * files it only removes StringUtils nodes. Every parsed file is serialized and saved back.
 * mProjectFile, mIsDefaultMsg and mIsMsgWritten hold per-file logging state that Run resets before
 * each file.
 */
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Convert StringUtils to StringService
    /// </summary>
    public class ConvertToStringServiceStep : BaseStep, IProjectUpgradeLogger
    {
        /// <summary>
        /// Supplies the list of design component files that Run walks.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Loads and saves file text by path.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Path of the file being processed, read by LogMessage for its one-time start line.
        /// </summary>
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Set by any LogMessage call during the current file; UpgradeProcessCompleted logs only
        /// when it is true.
        /// </summary>
        private bool mIsDefaultMsg = false;
        /// <summary>
        /// Limits the debug start line to once per file.
        /// </summary>
        private bool mIsMsgWritten = false;
        /// <summary>
        /// Instance type written for display names that are not listed in LegacyStringService.
        /// </summary>
        private const string STRING_SERVICE = "Torrovio.Controls.Services.IStringService";
        /// <summary>
        /// Instance type value that marks a connectable method or property as bound to StringUtils;
        /// RemoveStringUtilsFromGlobals also compares element local names against it.
        /// </summary>
        private const string STRING_UTILS = "RaltaRix.Controls.StringUtils";
        /// <summary>
        /// Element local name matched by RemoveStringUtilsBlock; it holds the same text as
        /// STRING_UTILS.
        /// </summary>
        private const string STRING_UTILS_BLOCK = "RaltaRix.Controls.StringUtils";
        /// <summary>
        /// Instance type written for display names listed in LegacyStringService.
        /// </summary>
        private const string LEGACY_STRING_SERVICE = "Torrovio.Controls.Services.ILegacyStringService";
        /// <summary>
        /// Component name given to rewritten connectable methods, and instance name given to
        /// matching connection blocks.
        /// </summary>
        private const string INSTANCE_NAME = "IStringService";

        /// <summary>
        /// String Utils
        /// </summary>
        public enum LegacyStringService
        {
            /// <summary>
            /// Concat
            /// </summary>
            Concat,
            /// <summary>
            /// Format
            /// </summary>
            Format,
            /// <summary>
            /// IsRegexMatch
            /// </summary>
            IsRegexMatch,
            /// <summary>
            /// RegexReplace
            /// </summary>
            RegexReplace,
            /// <summary>
            /// Equals
            /// </summary>
            Equals,
            /// <summary>
            /// Length
            /// </summary>
            Length,
            /// <summary>
            /// Contains
            /// </summary>
            Contains,
            /// <summary>
            /// IsDBNullOrEmpty
            /// </summary>
            IsDBNullOrEmpty
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectHelper"></param>
        /// <param name="persistenceService"></param>
        /// <param name="logger"></param>
        public ConvertToStringServiceStep( IProjectHelper projectHelper,  IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <summary>
        /// Name
        /// </summary>
        public override string Name => "Convert StringUtils to StringService";

        /// <summary>
        /// RunDescription
        /// </summary>
        public override string RunDescription => "Convert StringUtils to StringService of design component files.";

        /// <summary>
        /// OptionsFlag
        /// </summary>
        public override string OptionsFlag => "UpdateStringUtils";

        /// <summary>
        ///  Run
        /// </summary>
        /// <returns></returns>
        public override StepResult Run()
        {

            // Each file is handled on its own, so an exception in one file is logged and the loop
            // moves on to the next.
            var designCompXmlFiles = mProjectHelper.GetDesignComponentProjectFiles();

            // Stays true only while no file has thrown; one failure makes the whole step return
            // Error, while other files are still saved.
            bool success = true;
            foreach (string projectFile in designCompXmlFiles)
            {
                try
                {
                    // Reset per file so that the start and completion lines reflect only this
                    // file's changes.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    string contents = mPersistenceService.Load(projectFile);

                    // A parse exception lands in the catch below, so that file is never saved.
                    XDocument xd = Core.Extensions.XDocumentExtensions.Parse(new XDocument(), contents, false);
                    XElement rootNode = xd.Root;

                    // The extension is compared case-insensitively, so upper- and lower-case
                    // variants of the automation extension both match.
                    if (System.IO.Path.GetExtension(projectFile).Equals(Torrovio.LegacyUpgrade.Shared.Services.UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // These lists carry original ids from the first two passes into
                        // UpdateConnectionBlock, so the call order matters: running
                        // UpdateConnectionBlock first would see empty lists and change no
                        // connection.
                        var connectableMethodCollection = new List<string>();
                        var connectablePropertiesCollection = new List<string>();

                        UpdateConnectableMethod(rootNode, connectableMethodCollection);
                        DeprecatedThisPropertiesBlock(rootNode, connectablePropertiesCollection);
                        UpdateConnectionBlock(rootNode, connectableMethodCollection, connectablePropertiesCollection);
                        // Block removal runs last, after the connectable items that reference
                        // StringUtils have been rewritten.
                        RemoveStringUtilsBlock(rootNode, projectFile);
                    }

                    // A file matching neither extension is still serialized and saved, with no
                    // edits made to it.
                    if (Path.GetExtension(projectFile).Equals(Torrovio.LegacyUpgrade.Shared.Services.UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        RemoveStringUtilsFromGlobals(rootNode, projectFile);
                    }

                    // Save the updated file contents
                    string updatedFileContents = Core.Extensions.XDocumentExtensions.Serialize(xd);
                    // Saved even when no edit was made, so the stored text is always whatever
                    // Serialize produces.
                    mPersistenceService.Save(projectFile, updatedFileContents);
                }
                catch (Exception ex)
                {
                    // Only the failure flag changes here; the loop goes on with the remaining
                    // files.
                    success = false;
                    this.LogError(ex, String.Format("Error while converting StringsUtils to StringService for '{0}'.", projectFile) );
                }

                // Runs even for a file that threw, but it writes only if LogMessage was called for
                // that file.
                UpgradeProcessCompleted(string.Format("Completed Converting StringUtils to StringService for '{0}'", projectFile));
            }

            if (!success)
            {
                return StepResult.Error;
            }
            return StepResult.Success;

        }

        /// <summary>
        /// log message
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage( string message)
        {
            // Marks the current file as changed before logging; UpgradeProcessCompleted checks
            // this flag.
            mIsDefaultMsg = true;
            if (mIsMsgWritten == false)
            {
                // Debug-level start line, written only before the first message of each file.
                this.LogDebug(string.Format("Started Converting StringUtils to StringService for '{0}'", mProjectFile));
                mIsMsgWritten = true;
            }
                this.LogInformation(message);
        }
        /// <summary>
        /// UpgradeProcessCompleted
        /// </summary>
        /// <param name="message"></param>
        public void UpgradeProcessCompleted(string message)
        {
            // A file with no LogMessage call gets no completion line.
            if (mIsDefaultMsg == true)
                this.LogInformation(message);
        }
        /// <summary>
        ///   UpdateDeprecatedThisPropertiesToDeprecatedBlock
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="connectablePropertiesCollection"></param>
        private void DeprecatedThisPropertiesBlock(XElement rootNode, List<string> connectablePropertiesCollection)
        {
            // Collected into an array before the loop, which edits the id attributes of the
            // matched elements.
            var connectablePropeties = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
            foreach (var item in connectablePropeties)
            {
                var instanceType = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                var memberDetails = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                var memberDetailsValue = memberDetails?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Both values must be present, and both are matched as substrings. For example, an
                // instance type that has STRING_UTILS followed by more text still qualifies, as
                // long as the member details contain "This".
                if ((instanceTypeValue != null && memberDetailsValue != null) && (instanceTypeValue.Contains(STRING_UTILS) && memberDetailsValue.Contains("This")))
                {
                    var id = item.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    if (id != null)
                    {
                        LogMessage("'This properties' ConnectableProperties Block is Deprecated");
                        // The original id, taken before renaming, is recorded so that
                        // UpdateConnectionBlock can find connections that still refer to it.
                        connectablePropertiesCollection.Add(id);
                        // Every occurrence of CONNECTABLE_PROPERTIES_NODE within the id is
                        // replaced by DEPRECATED_NODE.
                        var replacedID = id.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        item?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, replacedID);
                    }
                }
            }
        }

        /// <summary>
        /// Remove StringUtils Block form Globals
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="projectFile"></param>
        private void RemoveStringUtilsFromGlobals( XElement rootNode, string projectFile)
        {
            // Only the first COMPONENT_NODE element is searched; a file without one returns
            // unchanged.
            var globalsNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);

            var stringUtilsNodes = globalsNode?.Descendants().Where(n => n.Name.LocalName == STRING_UTILS).ToArray();
            // Covers both a missing globals node (null) and a node with no matches.
            if (stringUtilsNodes?.Any() != true)
            {
                return;
            }
            foreach (var item in stringUtilsNodes)
            {
                // Get the name of the StringUtils block to be deleted.
                var blockName = item.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing FileUtils block - '{blockName}' from '{projectFile}'");
                // The matches were copied to an array first, so removing one does not disturb the
                // iteration.
                item.Remove();
            }
        }

        /// <summary>
        /// Update Connection  Component Details
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="connectableMethodCollection"></param>
        /// <param name="connectablePropertiesCollection"></param>
        private void UpdateConnectionBlock(XContainer rootNode,List<string> connectableMethodCollection, List<string> connectablePropertiesCollection)
        {
            // Get the name of the Action node from the root node.
            var action = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
            // Without an AUTOMATOR element, no connection is touched.
            if (action == null)
            {
                return;
            }

            var action_connection = action.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
            foreach (var item in action_connection)
            {
                var connectableId = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                if (connectableId != null)
                {
                    var connectableIdValue = connectableId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    // Connections whose connectable id is missing or empty are skipped.
                    if (!string.IsNullOrEmpty(connectableIdValue))
                    {
                        var displayName = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                        var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                        // Method ids are checked before property ids, so a value containing both
                        // node texts takes only the method branch.
                        if (connectableIdValue.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
                        {
                            foreach (var methodName in connectableMethodCollection)
                            {
                                // Substring match of a recorded id inside the connection's id; the
                                // break means only the first matching id applies.
                                if (connectableIdValue.Contains(methodName))
                                {
                                    var node = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                                    // ResetState connections are renamed the same way
                                    // UpdateConnectableMethod renamed their method, by replacing
                                    // the method node text with DEPRECATED_NODE. This logs through
                                    // LogInformation directly, so on its own it does not trigger
                                    // the completion line.
                                    if (displayNameValue == "ResetState")
                                    {
                                        this.LogInformation("Updating Deprecated Id for '" + displayNameValue + "()' ConnectionBlock");
                                        var deprecatedID = (connectableIdValue).Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                        connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecatedID);
                                    }
                                    else if (displayNameValue == "RegexReplace" || displayNameValue == "IsRegexMatch")
                                    {
                                        // Regex display names get "RegexService", the same
                                        // component name that UpdateConnectableMethod gives regex
                                        // methods.
                                        this.LogInformation("Updating Instance Name for '" + displayNameValue + "()' ConnectionBlock");
                                        node?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "RegexService");
                                    }
                                    else
                                    {
                                        this.LogInformation("Updating Instance Name for '" + displayNameValue + "()' ConnectionBlock");
                                        // Every other matched display name gets INSTANCE_NAME; if
                                        // the instance name node is missing, nothing is written.
                                        node?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                                    }

                                    break;
                                }
                            }
                        }
                        else if (connectableIdValue.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
                        {
                            // Ids recorded by DeprecatedThisPropertiesBlock mark connections to
                            // "This" properties, which are deprecated here in the same way as
                            // their properties.
                            foreach (var methodName in connectablePropertiesCollection)
                            {
                                if (connectableIdValue.Contains(methodName))
                                {
                                    LogMessage("'This " + displayNameValue + "' ConnectionBlock is Deprecated");
                                    var deprecatedID = connectableIdValue.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                    connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecatedID);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Update Component Name Value in Connectable Method Block
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="connectableMethodCollection"></param>
        private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
        {
            // Left as a lazy query because the loop only sets attributes and never adds or removes
            // nodes.
            var connectableMethod = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD);
            foreach (var item in connectableMethod)
            {
                var instanceType = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // Exact comparison here, unlike the substring test used for connectable
                // properties.
                if (instanceTypeValue != null && instanceTypeValue == STRING_UTILS)
                {
                    var id = item.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    var componentName = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                    var instanceID = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                    var displayName = item.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                    var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                    if (displayNameValue == "ResetState")
                    {
                        // ResetState has no replacement, so its id is renamed from the method node
                        // text to DEPRECATED_NODE. The original id is recorded below so that its
                        // connections can follow.
                        var replacedID = (id)?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        item.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, replacedID);
                        if (id != null)
                        {
                            connectableMethodCollection.Add(id);
                        }
                        LogMessage("Updating Deprecated Id for '" + displayNameValue + "' ConnectableProperties block");
                    }
                    else
                    {
                        // The id is left unchanged here; it is recorded so that
                        // UpdateConnectionBlock rewrites the instance name of connections to this
                        // method.
                        if (id != null)
                        {
                            connectableMethodCollection.Add(id);
                        }
                        // The instance id and component name are written before the display name
                        // check, so these two changes apply even when the display name is missing
                        // or empty.
                        instanceID?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
                        componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);

                        if (string.IsNullOrEmpty(displayNameValue))
                        {
                            // Without a display name, the instance type keeps its StringUtils
                            // value.
                            continue;
                        }

                        // Case-sensitive name lookup against the enum: for example, "Format" goes
                        // to LEGACY_STRING_SERVICE, and a name not in the enum goes to
                        // STRING_SERVICE.
                        if (Enum.IsDefined(typeof(LegacyStringService), displayNameValue))
                        {
                            if (displayNameValue == "RegexReplace" || displayNameValue == "IsRegexMatch")
                            {
                                // Overrides the INSTANCE_NAME written above for the two regex
                                // methods.
                                componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "RegexService");
                            }
                            instanceType?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, LEGACY_STRING_SERVICE);
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectableMethod to '{LEGACY_STRING_SERVICE}'");
                        }
                        else
                        {
                            instanceType?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, STRING_SERVICE);
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectableMethod to '{STRING_SERVICE}'");
                        }
                        // The component name is read back, so the log shows the final value, for
                        // example "RegexService" for RegexReplace.
                        LogMessage($"Updating Component Name for '{displayNameValue}()' ConnectableMethod to '{componentName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value}'");
                    }
                }
            }
        }
        /// <summary>
        /// Removes every element anywhere in the automation document whose local name equals
        /// STRING_UTILS_BLOCK, logging each one by its name attribute.
        /// </summary>
        private void RemoveStringUtilsBlock( XElement rootNode, string projectFile)
        {
            var stringUtilsBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == STRING_UTILS_BLOCK).ToArray();
            // ToArray always yields an array, so this check only tests for no matches.
            if (stringUtilsBlocks?.Any() != true)
            {
                return;
            }
            foreach (var item in stringUtilsBlocks)
            {
                // Get the name of the StringUtils block to be deleted.
                var blockName = item.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing StringUtils block - '{blockName}' from '{projectFile}'");
                // Safe to remove within the loop because the matches were already copied into an
                // array.
                item.Remove();
            }
        }
    }
}
