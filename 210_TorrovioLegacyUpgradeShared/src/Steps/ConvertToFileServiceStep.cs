/*
 * Rewrites design-component project files so that blocks bound to the FileUtils type point to the
 * file and directory service types instead, and marks what has no counterpart as deprecated. Run
 * loads each project file as XML, edits the tree in place and saves it back. Automation files get
 * the connectable-method, this-properties and connection passes, followed by removal of FileUtils
 * elements; globals files only lose their FileUtils elements. The first two passes collect
 * original unique ids into lists that the connection pass then matches against, so their order
 * matters. Per-file logging state in the fields lets the completion message appear only for files
 * where a change was logged.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Converts FileUtils methods to FileService & DirectoryService methods in the design component project files
    /// </summary>
    [Service(typeof(IConvertToFileServiceStep))]
    public class ConvertToFileServiceStep : BaseStep, IConvertToFileServiceStep
    {
        /// <summary>
        /// Assembly-qualified name of IEnumerable&lt;string&gt;, written into the type, prototype
        /// and return-type nodes of the two directory-listing methods in
        /// UpdateConnectableMethodBlock.
        /// </summary>
        protected internal const string ENUMERABLE_STRING_TYPE = "System.Collections.Generic.IEnumerable`1[[System.String, System.Private.CoreLib, Version=8.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]";
        /// <summary>
        /// Assembly name written into, or added as, the assembly-name nodes of those same two
        /// directory-listing methods, matching the library of the type above.
        /// </summary>
        protected internal const string CORELIB_ASSEMBLY_NAME = "System.Private.CoreLib";

        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Set by LogMessage whenever a change is logged for the current file;
        /// UpgradeProcessCompleted reads it to decide whether to log completion, and Run resets it
        /// for each file.
        /// </summary>
        private bool mIsDefaultMsg = false;
        /// <summary>
        /// Makes LogMessage write the debug start line only once per file; Run clears it before
        /// each file.
        /// </summary>
        private bool mIsMsgWritten = false;
        /// <summary>
        /// The file being processed, kept so LogMessage can name it in the start line.
        /// </summary>
        private string mProjectFile = string.Empty;
        private const string FILE_SERVICE = "Torrovio.Controls.Services.IFileService";
        private const string DIRECTORY_SERVICE = "Torrovio.Controls.Services.IDirectoryService";
        /// <summary>
        /// Matched in two ways: as the value of InstanceTypeName nodes (exact match in
        /// UpdateConnectableMethod, substring match in DeprecatedThisPropertiesBlock), and as an
        /// element's local name in the two removal methods.
        /// </summary>
        private const string FILE_UTILS_BLOCK = "RaltaRix.Controls.FileUtils";
        /// <summary>
        /// Value written to ComponentName and connection InstanceName nodes for calls routed to the
        /// file service; DIRECTORY_INSTANCE_NAME plays the same part for directory calls.
        /// </summary>
        private const string FILE_INSTANCE_NAME = "IFileService";
        private const string DIRECTORY_INSTANCE_NAME = "IDirectoryService";
        /// <summary>
        /// Parameter type of FindInFiles that is swapped for FILE_SERVICE_SEARCH_OPTION.
        /// </summary>
        private const string FILE_UTILS_SEARCH_OPTION = "Microsoft.VisualBasic.FileIO.SearchOption";
        private const string FILE_SERVICE_SEARCH_OPTION = "System.IO.SearchOption";
        /// <summary>
        /// The instance of <see cref="ConvertToFileServiceStep"/>.
        /// </summary>
        public ConvertToFileServiceStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <inheritdoc/>
        public override string Name
        {
            get
            {
                return "Convert FileUtils to FileService & DirectoryService.";
            }
        }

        /// <inheritdoc/>
        public override string RunDescription
        {
            get
            {
                return ($"Convert FileUtils to FileService & DirectoryService of design component files.");
            }
        }

        /// <inheritdoc/>
        public override string OptionsFlag
        {
            get
            {
                return ("UpdateFileUtils");
            }
        }

        /// <summary>
        /// Member names, not values, decide routing: Enum.IsDefined with a string matches a name
        /// exactly and case-sensitively. So 'MoveDirectory' goes to the directory service, while a
        /// name not listed, such as 'FindInFiles', goes to the file service. Adding a member here
        /// moves that method in both UpdateConnectableMethodBlock and UpdateConnectionBlock.
        /// </summary>
        public enum DirectoryService
        {
            CopyDirectory,
            CreateDirectory,
            DeleteDirectory,
            DirectoryExists,
            GetDirectoriesInDirectory,
            MoveDirectory,
            RenameDirectory,
            GetParentDirectory,
            GetFilesInDirectory
        }
        /// <summary>
        /// Converts FileUtils methods to FileService & DirectoryService methods
        /// </summary>
        /// <returns>A StepResult indicating success or error.</returns>
        public override StepResult Run()
        {
            // Each file is handled independently; a failure in one is logged and recorded, but the
            // loop carries on with the rest.
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
            var isSuccess = true;

            foreach (var projectFile in projectFiles)
            {
                try
                {
                    // Per-file logging state is reset first so that the start and completion
                    // messages refer to this file.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = projectFile;
                    var xmlAsString = mPersistenceService.Load(projectFile);
                    // All helpers below edit this tree in place through its root; nothing is
                    // written until Save.
                    var xDoc = new XDocument().Parse(xmlAsString);
                    var rootNode = xDoc.Root;
                    string projFileXml;
                    // Extension checks ignore case; a file with neither extension is still parsed,
                    // serialized and saved, just without any of the edits.
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        // These lists hold the original unique ids of converted or deprecated
                        // connectables. The first two passes fill them and UpdateConnectionBlock
                        // reads them, so the call order below must be kept.
                        var connectableMethodCollection = new List<string>();
                        var connectablePropertiesCollection = new List<string>();

                        UpdateConnectableMethod(rootNode, connectableMethodCollection);
                        DeprecatedThisPropertiesBlock(rootNode, connectablePropertiesCollection);
                        UpdateConnectionBlock(rootNode, connectableMethodCollection, connectablePropertiesCollection);
                        // Removal runs last, after the passes that read InstanceTypeName values,
                        // and only deletes elements whose local name is the FileUtils type name.
                        RemoveFileUtilsBlock(rootNode, projectFile);
                    }

                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        RemoveFileUtilsFromGlobals(rootNode, projectFile);
                    }

                    // The file is serialized and saved even when no pass changed anything.
                    projFileXml = xDoc.Serialize();

                    mPersistenceService.Save(projectFile, projFileXml);
                }
                catch (Exception ex)
                {
                    // One failed file makes the whole step report Error, though the other files
                    // are still processed and saved.
                    isSuccess = false;
                    this.LogError(ex, $"Error while converting FileUtils methods to FileService & DirectoryService for '{projectFile}'.");
                }

                // Runs after both success and failure, but only logs if LogMessage was called for
                // this file, so a file that failed partway may still get the completion line.
                UpgradeProcessCompleted($"Completed Converting FileUtils to FileService & DirectoryService for '{projectFile}'");
            }

            if (!isSuccess)
            {
                return StepResult.Error;
            }

            // Success is returned only when every file completed without an exception.
            return StepResult.Success;
        }

        /// <summary>
        /// Logs the provided message as information, writing the start message once per project file.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void LogMessage(string message)
        {
            // Marks that this file had at least one logged change, which UpgradeProcessCompleted
            // checks.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started Converting FileUtils to FileService & DirectoryService for '{mProjectFile}'");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        /// <summary>
        /// Displays a message indicating the successful completion of the converting FileUtils method to FileService and DirectoryService Process
        /// </summary>
        /// <param name="message">The message to display.</param>
        public void UpgradeProcessCompleted(string message)
        {
            // Stays false for files where no LogMessage call happened, so untouched files produce
            // no completion line.
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }
        /// <summary>
        /// Deprecates ConnectableProperties block with properties from FileUtils class.
        /// </summary>
        /// <param name="rootNode">The XElement node representing the root node of the xml document.</param>
        /// <param name="connectablePropertiesCollection">Collection of UniqueIds of deprecated 'This' Properties</param>
        private void DeprecatedThisPropertiesBlock(XElement rootNode, List<string> connectablePropertiesCollection)
        {
            // Snapshot of every ConnectableProperties element; each one is checked for a FileUtils
            // instance type and a member detail containing 'This'.
            var thisPropsBlock = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();

            foreach (var thisProps in thisPropsBlock)
            {
                // Only the first InstanceTypeName and the first MemberDetails descendant of each
                // block are read.
                var instanceTypeName = thisProps.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var typeNameValue = instanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                var memberDetails = thisProps.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                var memberDetailsValue = memberDetails?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                // Both values must exist, and matching uses substring tests, so any type name
                // containing the FileUtils name and any member detail containing 'This' qualifies.
                if (typeNameValue != null
                    && memberDetailsValue != null
                    && typeNameValue.Contains(FILE_UTILS_BLOCK)
                    && memberDetailsValue.Contains("This"))
                {
                    var uniqueId = thisProps.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                    if (uniqueId != null)
                    {
                        LogMessage("'This properties' ConnectableProperties Block is Deprecated");
                        // The id is recorded before it is rewritten, because connections still
                        // reference the old id and UpdateConnectionBlock matches on it.
                        connectablePropertiesCollection.Add(uniqueId);
                        // Only the ConnectableProperties marker inside the id is replaced with the
                        // deprecated marker; the rest of the id is kept.
                        var deprecationUniqueId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        thisProps?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecationUniqueId);
                    }
                }
            }
        }
        /// <summary>
        /// Updates the connection block in the XML document. <see cref="UpdateConnectableMethod"/> method must be called to update the connectable method names
        /// </summary>
        /// <param name="rootNode">The XElement node representing the root node of the xml document.</param>
        /// <param name="connectableMethodCollection">Collection of UniqueIds ConnectableMethods with FileService or DirectoryService methods</param>
        /// <param name="connectablePropertiesCollection">Collection of UniqueIds of deprecated ConnectableProperties</param>
        private void UpdateConnectionBlock(XContainer rootNode, List<string> connectableMethodCollection, List<string> connectablePropertiesCollection)
        {
            // Find the Automator node
            var automatorBlock = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
            // Only the first Automator element is searched; without one, no connection is changed.
            if (automatorBlock == null)
            {
                return;
            }
            // Find all Connection nodes
            var connectionBlocks = automatorBlock.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
            foreach (var connection in connectionBlocks)
            {
                // Find the ConnectableId node
                var connectableId = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);

                if (connectableId != null)
                {
                    var uniqueId = connectableId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        // Get DisplayName value
                        var displayName = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                        var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                        // A connection id naming a connectable method is compared with the ids
                        // collected by UpdateConnectableMethod, and one naming connectable
                        // properties with the ids collected by DeprecatedThisPropertiesBlock.
                        if (uniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
                        {
                            foreach (var metohdId in connectableMethodCollection)
                            {
                                // Substring test: the connection matches when its id contains a
                                // collected id, and the first match ends the search.
                                if (uniqueId.Contains(metohdId))
                                {
                                    var instanceName = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                                    // ResetState was deprecated on the method side, so its
                                    // connection id gets the same deprecated marker instead of a
                                    // new instance name.
                                    if (displayNameValue == "ResetState")
                                    {
                                        SetDeprecationConnectionBlock(displayNameValue, uniqueId, connectableId);
                                    }
                                    else if (Enum.IsDefined(typeof(DirectoryService), displayNameValue))
                                    {
                                        LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock to '{DIRECTORY_INSTANCE_NAME}'");
                                        instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DIRECTORY_INSTANCE_NAME);
                                    }
                                    else
                                    {
                                        LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock to '{FILE_INSTANCE_NAME}'");
                                        instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, FILE_INSTANCE_NAME);
                                    }
                                    break;
                                }
                            }
                        }
                        else if (uniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
                        {
                            foreach (var connectablePropertyId in connectablePropertiesCollection)
                            {
                                if (uniqueId.Contains(connectablePropertyId))
                                {
                                    LogMessage($"'This {displayNameValue}' ConnectionBlock is Deprecated");
                                    // Mirrors the id rewrite in DeprecatedThisPropertiesBlock, so
                                    // the connection keeps pointing at the renamed properties
                                    // element.
                                    var deprecationUniqueId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                    connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecationUniqueId);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the FileUtil Block from the global file
        /// </summary>
        /// <param name="rootNode">The XElement node representing the root node of the xml document.</param>
        /// <param name="projectFile">The project file will holding the FileUtil routines</param>
        private void RemoveFileUtilsFromGlobals(XElement rootNode, string projectFile)
        {
            // Only the first component element is searched; a globals file without one, or without
            // FileUtils elements inside it, is left untouched.
            var statementsNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
            // Materialized with ToArray so the elements can be removed in the loop without
            // disturbing a live LINQ to XML query.
            var fileUtils = statementsNode?.Descendants().Where(n => n.Name.LocalName == FILE_UTILS_BLOCK).ToArray();
            if (fileUtils == null || !fileUtils.Any())
            {
                return;
            }

            foreach (var fileUtil in fileUtils)
            {
                // Get Name value
                var name = fileUtil.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing FileUtils block - '{name}' from '{projectFile}'");
                // Removes the element with all its content; a missing name attribute only shows as
                // empty in the log.
                fileUtil.Remove();
            }
        }
        /// <summary>
        /// Sets Deprecated UniqueId if there is no FileService Equivalent method for connectable method
        /// </summary>
        /// <param name="displayNameValue">The display name value</param>
        /// <param name="uniqueId">The value of Unique Id to Set</param>
        /// <param name="connectableId">The <see cref="XElement"/> representing the ConnectableId node</param>
        private void SetDeprecationConnectionBlock(string displayNameValue,string uniqueId, XElement connectableId)
        {
            LogMessage($"'{displayNameValue}()' ConnectionBlock is Deprecated");
            // Only the connectable-method marker within the id is replaced, giving the connection
            // the same id that SetDeprecatedConnectableMethod gave the method element.
            var deprecationUniqueId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
            connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecationUniqueId);
        }

        /// <summary>
        /// Updates FileService and DirectoryService methods in the XML document.
        /// </summary>
        /// <param name="rootNode">The XElement node representing the root node of the xml document.</param>
        /// <param name="connectableMethodCollection">Collection of UniqueIds ConnectableMethods with FileService or DirectoryService methods</param>
        private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
        {
            // Find all ConnectableMethod nodes
            var connectableMethods = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();

            // Methods are selected by exact equality of their InstanceTypeName value with the
            // FileUtils type name; all others are left alone.
            foreach (var connectableMethod in connectableMethods)
            {
                var instanceTypeName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var typeNameValue = instanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (typeNameValue != null && typeNameValue == FILE_UTILS_BLOCK)
                {
                    // Get ID attribute value
                    var uniqueId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    // Find the ComponentName node
                    var componentName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                    // Find the InstanceId node
                    var instanceId = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                    var displayName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                    var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                    // ResetState is the one FileUtils method treated as having no service
                    // equivalent; every other display name, including a missing one, is converted.
                    if (displayNameValue == "ResetState")
                    {
                        SetDeprecatedConnectableMethod(connectableMethodCollection, uniqueId, connectableMethod, displayNameValue);
                    }
                    else
                    {
                        UpdateConnectableMethodBlock(connectableMethodCollection, uniqueId, instanceId, displayNameValue, componentName, instanceTypeName, connectableMethod);
                    }
                }
            }
        }

        /// <summary>
        /// Update ConnectableMethod Block with FileService Or DirectoryService Methods
        /// </summary>
        /// <param name="connectableMethodCollection">Collection of UniqueIds ConnectableMethods with FileService or DirectoryService methods</param>
        /// <param name="connectableMethodId">The ConnectableMethod's UniqueId value</param>
        /// <param name="instanceUniqueId">The <see cref="XElement"/> representing the instanceUniqueId node</param>
        /// <param name="displayNameValue">The value of DisplayName for ConnectableMethods</param>
        /// <param name="componentName">The <see cref="XElement"/> representing the componentName node</param>
        /// <param name="instanceTypeName">The <see cref="XElement"/> representing the instanceTypeName node</param>
        /// <param name="connectableMethod">The <see cref="XElement"/> representing the connectableMethod node</param>
        private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection, string? connectableMethodId, XElement? instanceUniqueId, string? displayNameValue, XElement? componentName, XElement? instanceTypeName, XElement connectableMethod)
        {
            // Only methods with an id are recorded, so a method without one is converted but its
            // connections are not updated.
            if (connectableMethodId != null)
            {
                connectableMethodCollection.Add(connectableMethodId);
            }

            // The instance id is blanked for every converted method, whichever service it moves
            // to.
            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");

            if (displayNameValue != null && Enum.IsDefined(typeof(DirectoryService), displayNameValue))
            {
                instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
                componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DIRECTORY_INSTANCE_NAME);
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DIRECTORY_SERVICE);
                LogMessage($"Updating ComponentName and InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to '{DIRECTORY_INSTANCE_NAME}'");

                // These two listing methods also change their data types; other directory methods
                // keep theirs.
                if (displayNameValue == "GetFilesInDirectory" || displayNameValue == "GetDirectoriesInDirectory")
                {
                    // Each DynamicPropertyInfo gets both its type attribute and its value
                    // attribute set to the enumerable type.
                    var dynamicProperty = connectableMethod.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO);

                    foreach (var property in dynamicProperty)
                    {
                        var dataType = property?.Attribute(DesignCompXmlConsts.TYPE_ATTRIBUTE);
                        dataType?.SetValue(ENUMERABLE_STRING_TYPE);
                        property?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENUMERABLE_STRING_TYPE);
                    }

                    foreach (var prototypes in connectableMethod.Descendants().Where(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE))
                    {
                        var prototypeTypeName = prototypes.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                        prototypeTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENUMERABLE_STRING_TYPE);
                    }

                    // This query is lazy, so the Any check below searches the tree again after the
                    // loop.
                    var prototypeAssemblyName = connectableMethod.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_TYPE_NAME);
                    foreach (var assemblyName in prototypeAssemblyName)
                    {
                        assemblyName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, CORELIB_ASSEMBLY_NAME);
                    }

                    // When no assembly-name element exists, one is appended to the first member
                    // prototype only; if there is no prototype, none is added.
                    if (!prototypeAssemblyName.Any())
                    {
                        var newAssemblyName = new XElement(DesignCompXmlConsts.ASSEMBLY_TYPE_NAME, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, CORELIB_ASSEMBLY_NAME));
                        var prototypeNode = connectableMethod.Descendants()?.FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                        prototypeNode?.Add(newAssemblyName);
                    }

                    // Only the first return-type element is updated.
                    var returnType = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.RETURN_TYPE_ATTRIBUTE);
                    returnType?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENUMERABLE_STRING_TYPE);
                    LogMessage($"Updating ReturnType value for '{displayNameValue}()' ConnectableMethod block " +
                        $"from 'System.Collections.Generic.IList' to '{ENUMERABLE_STRING_TYPE}' ");
                }
            }
            else
            {
                // Any display name not in DirectoryService, or none at all, is routed to the file
                // service.
                componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, FILE_INSTANCE_NAME);
                instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, FILE_SERVICE);
                LogMessage($"Updating ComponentName and InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to '{FILE_INSTANCE_NAME}'");

                // FindInFiles is the only file method whose parameter types change.
                if (displayNameValue == "FindInFiles")
                {
                    // Picks the first ParameterPrototype whose TypeName child holds the Visual
                    // Basic SearchOption type; if none is found, nothing more is done for this
                    // method.
                    var parameterPrototypes = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE && n.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value == FILE_UTILS_SEARCH_OPTION);

                    if (parameterPrototypes == null)
                    {
                        return;
                    }

                    var prototypeTypeName = parameterPrototypes.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                    // Only this parameter's type name changes; other parameters keep theirs.
                    prototypeTypeName.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, FILE_SERVICE_SEARCH_OPTION);
                    LogMessage($"Updating SearchOption - TypeName value for '{displayNameValue}()' ConnectableMethod block " +
                        $"to '{FILE_SERVICE_SEARCH_OPTION}'");
                }
            }
        }
        /// <summary>
        /// Sets Deprecated UniqueId if there is no FileService Equivalent method for connectable method
        /// </summary>
        /// <param name="connectableMethodCollection">Collection of UniqueIds ConnectableMethods with FileService Or DirectoryService methods</param>
        /// <param name="connectableMethodId">The ConnectableMethod's UniqueId</param>
        /// <param name="connectableMethod">The <see cref="XElement"/> representing to ConnectableMethod's Block</param>
        /// <param name="displayNameValue">The Value of DisplayName for ConnectableMethods</param>
        private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection, string? connectableMethodId, XElement? connectableMethod, string displayNameValue)
        {
            // The deprecated marker replaces the connectable-method marker in the element's own
            // id; when the id is absent, the attribute stays absent.
            var deprecationUniqueId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
            connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecationUniqueId);

            if (connectableMethodId != null)
            {
                // The original id is recorded so UpdateConnectionBlock can find connections that
                // still use it and deprecate them too.
                connectableMethodCollection.Add(connectableMethodId);
            }
            LogMessage($"'{displayNameValue}()' ConnectableProperties is Deprecated");
        }

        /// <summary>
        /// Removes the FileUtil Block from the project file.
        /// </summary>
        /// <param name="rootNode">The XElement node representing the root node of the xml document.</param>
        /// <param name="projectFile">The name of the project file containing the FileUtil routines to be removed.</param>
        private void RemoveFileUtilsBlock(XElement rootNode, string projectFile)
        {
            // Searches the whole automation document, unlike RemoveFileUtilsFromGlobals; ToArray
            // keeps the removals from disturbing the query.
            var fileUtils = rootNode.Descendants().Where(n => n.Name.LocalName == FILE_UTILS_BLOCK).ToArray();
            if (!fileUtils.Any())
            {
                return;
            }

            foreach (var fileUtil in fileUtils)
            {
                // Get Name value
                var name = fileUtil.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                LogMessage($"Removing fileUtilsBlock block - '{name}' from '{projectFile}'");
                fileUtil.Remove();
            }
        }
    }
}
