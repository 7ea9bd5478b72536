/*
 * Rewrites design component XML so the CurrentUser and DocumentOcr components are reached through
 * service instances. Run loads each file, and automation files go through UpgradeService once per
 * component. That pass retargets matching connectable method and property blocks, records their
 * IDs in two per-call dictionaries, deprecates ResetState and 'This' blocks, updates automator
 * connection blocks that refer to recorded IDs, and then deletes the component's own elements.
 * Globals files only have those component elements removed. LogMessage and UpgradeProcessCompleted
 * share per-file flags that Run resets, so a summary is logged only for files where something
 * changed.
 */
using Torrovio.Core;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IConvertToDocumentOcrStep))]
public class ConvertToDocumentOcrStep : BaseStep, IConvertToDocumentOcrStep
{
    private readonly IProjectHelper mProjectHelper;
    private readonly IPersistenceService mPersistenceService;
    /// <summary>
    /// Set by LogMessage once any change is logged for the current file. UpgradeProcessCompleted
    /// writes its summary only when this is true, and Run clears it before each file.
    /// </summary>
    private bool mIsDefaultMsg;
    /// <summary>
    /// Limits the per-file debug header in LogMessage to a single line. Run clears it before each
    /// file.
    /// </summary>
    private bool mIsMsgWritten;
    /// <summary>
    /// Written into retargeted CurrentUser blocks as their InstanceTypeName value.
    /// </summary>
    private const string CURRENT_USER_INSTANCE_TYPE_NAME = "Torrovio.Controls.Services.ICurrentUserService";
    /// <summary>
    /// Compared exactly against InstanceType values, and used as an element local name when the
    /// component's own blocks are removed.
    /// </summary>
    private const string CURRENT_USER_COMPONENT = "RaltaRix.Controls.CurrentUser";
    /// <summary>
    /// Written as the ComponentName of retargeted blocks and as the instance name of matching
    /// connection blocks.
    /// </summary>
    private const string CURRENT_USER_INSTANCE_NAME = "ICurrentUserService";
    /// <summary>
    /// Member name that marks a deprecated property block. It is also stored as a dictionary value,
    /// which tells UpdateConnectionBlock to deprecate the matching connection instead of
    /// retargeting it.
    /// </summary>
    private const string THIS_DEPRECATED_PROPERTIES = "This";
    private const string DOCUMENT_OCR_INSTANCE_TYPE_NAME = "Torrovio.Controls.Services.IDocumentOcrService";
    /// <summary>
    /// Instance type given to ProcessToText blocks and to ProcessToXml blocks whose
    /// DynamicPropertyInfo type is System.String.
    /// </summary>
    private const string LEGACY_DOCUMENT_OCR_INSTANCE_TYPE_NAME = "Torrovio.Controls.Services.ILegacyDocumentOcrService";
    private const string DOCUMENT_OCR_COMPONENT = "RaltaRix.DocumentOcr.DocumentOcr";
    /// <summary>
    /// Local name of the element whose type attribute decides how a ProcessToXml block is upgraded.
    /// </summary>
    private const string DYNAMIC_PROP_INFO = "RaltaRix.DynamicMembers.DynamicPropertyInfo";
    private const string DOCUMENT_OCR_INSTANCE_NAME = "IDocumentOcrService";
    /// <summary>
    /// Block names are passed as serviceName and appear only in the log text of the removal
    /// methods.
    /// </summary>
    private const string CURRENT_USER_BLOCK = "CurrentUser";
    private const string DOCUMENT_OCR_BLOCK = "DocumentOcr";
    /// <summary>
    /// Type attribute values read from DynamicPropertyInfo in ModifyMethodName.
    /// </summary>
    private const string BOOLEAN = "System.Boolean";
    private const string STRING = "System.String";
    /// <summary>
    /// Renamed to ProcessToPdfFile by a plain text replace over the whole block, not only its
    /// display name.
    /// </summary>
    private const string TO_PDF = "ProcessToPdf";
    private const string TO_PDF_FILE = "ProcessToPdfFile";
    private const string TO_XML = "ProcessToXml";
    private const string TO_XML_FILE = "ProcessToXmlFile";
    /// <summary>
    /// ResetState methods and their connections are marked deprecated rather than retargeted.
    /// </summary>
    private const string RESET_STATE = "ResetState";
    /// <summary>
    /// Path of the file being processed. It is shown only in the debug header that LogMessage
    /// writes.
    /// </summary>
    private string mProjectFile = string.Empty;

    public ConvertToDocumentOcrStep(IProjectHelper projectHelper,
        IPersistenceService persistenceService, IConsoleLogger logger)
        : base(logger)
    {
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
    }

    public override string Name => "Convert DocumentOcr & CurrentUser to Service.";

    public override string RunDescription => "Convert DocumentOcr & CurrentUser to Service for design component files.";

    public override string OptionsFlag => "UpdateDocumentOcr";

    /// <summary>
    /// Processes every design component project file and returns Error if any file failed,
    /// otherwise Success. A failing file is logged and does not stop the remaining files.
    /// </summary>
    public override StepResult Run()
    {
        IEnumerable<string> files = mProjectHelper.GetDesignComponentProjectFiles();
        bool hasError = false;
        foreach (string? projectFile in files)
        {
            try
            {
                // Per-file logging state must be reset before anything is logged. Otherwise a
                // previous file's flags would suppress this file's header or force a summary line
                // for it.
                mIsMsgWritten = false;
                mIsDefaultMsg = false;
                mProjectFile = projectFile;
                string content = mPersistenceService.Load(projectFile);
                // The parsed document is edited in place by all later steps and serialized at the
                // end.
                XDocument xdoc = new XDocument().Parse(content);
                XElement? rootDocument = xdoc.Root;

                // Automation files get the full upgrade, CurrentUser first and then DocumentOcr.
                // Each pass builds its own ID dictionaries, so one pass never matches blocks
                // recorded by the other.
                if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    UpgradeService(rootDocument, projectFile, CURRENT_USER_COMPONENT, CURRENT_USER_BLOCK, CURRENT_USER_INSTANCE_NAME, CURRENT_USER_INSTANCE_TYPE_NAME);
                    UpgradeService(rootDocument, projectFile, DOCUMENT_OCR_COMPONENT, DOCUMENT_OCR_BLOCK, DOCUMENT_OCR_INSTANCE_NAME, DOCUMENT_OCR_INSTANCE_TYPE_NAME);
                }

                // Globals files only lose the component declarations. None of their blocks are
                // retargeted.
                if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveFromGlobals(rootDocument, projectFile, CURRENT_USER_COMPONENT, CURRENT_USER_BLOCK);
                    RemoveFromGlobals(rootDocument, projectFile, DOCUMENT_OCR_COMPONENT, DOCUMENT_OCR_BLOCK);
                }
                // Every file is serialized and saved, including files whose extension matched
                // neither case.
                string updatedContent = xdoc.Serialize();
                mPersistenceService.Save(projectFile, updatedContent);
            }
            catch (Exception ex)
            {
                // Any exception marks the step as failed and skips Save for this file. That
                // includes a parse failure or a repeated ID in a dictionary Add.
                hasError = true;
                this.LogError(ex, $"Error while Converting CurrentUser & DocumentOcr to Service for '{projectFile}'.");
            }

            // Runs after both success and failure. It logs only if LogMessage was called for this
            // file.
            UpgradeProcessCompleted($"Converted CurrentUser & DocumentOcr component to CurrentUserService & DocumentOcrService for '{projectFile}'");
        }

        return hasError ? StepResult.Error : StepResult.Success;
    }

    /// <summary>
    /// Logs one change. The first call per file also writes a debug header naming mProjectFile, and
    /// every call marks the file as changed for UpgradeProcessCompleted.
    /// </summary>
    public void LogMessage(string message)
    {
        mIsDefaultMsg = true;
        if (!mIsMsgWritten)
        {
            this.LogDebug($"Started Converting DocumentOcr to DocumentOcrService for '{mProjectFile}'");
            mIsMsgWritten = true;
        }

        this.LogInformation(message);
    }

    /// <summary>
    /// Writes the summary only for files where LogMessage ran, so files with no changes produce no
    /// summary line.
    /// </summary>
    public void UpgradeProcessCompleted(string message)
    {
        if (mIsDefaultMsg)
        {
            this.LogInformation(message);
        }
    }

    /// <summary>
    /// Order matters: methods and properties are retargeted and recorded first, then 'This' blocks
    /// are deprecated, then connections are matched against both dictionaries, and only then are
    /// the component blocks removed. The 'This' check must follow property retargeting. Retargeted
    /// properties then carry the service type, which does not contain the component name, so they
    /// are not added to the dictionary a second time.
    /// </summary>
    private void UpgradeService(XElement rootNode, string projectFile, string component, string serviceName, string serviceInstanceName, string serviceInstanceTypeName)
    {
        var connectableMethodCollections = new Dictionary<string, string>();
        var connectablePropertiesCollections = new Dictionary<string, string>();
        UpdateConnectableMethod(rootNode, connectableMethodCollections, component, serviceInstanceName, serviceInstanceTypeName);
        UpdateConnectableProperties(rootNode, connectablePropertiesCollections, component, serviceInstanceName, serviceInstanceTypeName);
        DeprecatedThisPropertiesBlock(rootNode, connectablePropertiesCollections, component);
        UpdateConnectionBlock(rootNode, connectableMethodCollections, connectablePropertiesCollections, serviceInstanceName);
        RemoveFromLocal(rootNode, projectFile, component, serviceName);
    }

    /// <summary>
    /// Finds property blocks whose InstanceType contains the component and whose MemberDetails
    /// contains 'This'. Each match is recorded under its original ID with the value 'This', and its
    /// ID is rewritten by replacing the properties marker with the deprecated marker. Matching here
    /// uses Contains, unlike the exact comparison in UpdateConnectableProperties.
    /// </summary>
    private void DeprecatedThisPropertiesBlock(XElement rootNode, Dictionary<string, string> connectablePropertiesCollection, string component)
    {
        XElement[] connectableThisProperties = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
        foreach (XElement? connectableThisProperty in connectableThisProperties)
        {
            XElement? instanceType = connectableThisProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            string? instanceTypeValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            XElement? memberType = connectableThisProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
            string? memberTypeValue = memberType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (instanceTypeValue is not null && memberTypeValue is not null && instanceTypeValue.Contains(component) &&
                memberTypeValue.Contains(THIS_DEPRECATED_PROPERTIES))
            {
                string? connectablePropertiesId = connectableThisProperty.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                if (connectablePropertiesId is not null)
                {
                    LogMessage("'This properties' ConnectableProperties Block is Deprecated");
                    // The dictionary keeps the ID as it was before the rewrite below, because
                    // connection blocks still refer to that value.
                    connectablePropertiesCollection.Add(connectablePropertiesId, THIS_DEPRECATED_PROPERTIES);
                    string modifiedConnectableID = connectablePropertiesId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                    connectableThisProperty?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, modifiedConnectableID);
                }
            }
        }
    }

    /// <summary>
    /// Walks connection blocks under the first automator element and retargets those whose
    /// connectable ID contains a recorded method or property ID. A file without an automator is
    /// left as it is. Matching is by substring, so one connection can match several recorded IDs.
    /// </summary>
    private void UpdateConnectionBlock(XContainer rootNode, Dictionary<string, string> connectableMethodCollection, Dictionary<string, string> connectablePropertiesCollection,
        string serviceInstanceName)
    {
        XElement? automator = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
        if (automator is null)
        {
            return;
        }

        // The array is a snapshot, so replacing a connection through UpdateDisplayName does not
        // disturb this loop.
        XElement[] connections = automator.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
        foreach (XElement? connection in connections)
        {
            XElement? connectableId = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
            if (connectableId is null)
            {
                continue;
            }
            string? uniqueId = connectableId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (string.IsNullOrEmpty(uniqueId))
            {
                continue;
            }
            XElement? displayName = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
            string? displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

            // An ID that contains the method marker is handled as a method connection, even if it
            // also contains the properties marker.
            if (uniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
            {
                bool isDeprecated = false;
                foreach (KeyValuePair<string, string> collection in connectableMethodCollection)
                {
                    if (!uniqueId.Contains(collection.Key))
                    {
                        continue;
                    }
                    XElement? instanceName = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                    // The value is the method name after ModifyMethodName ran. So ProcessToPdf and
                    // Boolean ProcessToXml arrive here as their File variants, while String
                    // ProcessToXml falls to the default case.
                    switch (collection.Value)
                    {
                        case RESET_STATE:
                            SetDeprecationConnectionBlock(displayNameValue, uniqueId, connectableId);
                            isDeprecated = true;
                            break;
                        // The instance name is set before the rename because UpdateDisplayName
                        // rebuilds the connection from its text. Setting it afterwards would only
                        // change the detached old element.
                        case TO_PDF_FILE:
                            instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, serviceInstanceName);
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock to {serviceInstanceName}");
                            UpdateDisplayName(connection, DesignCompXmlConsts.CONNECTION_NODE, TO_PDF, TO_PDF_FILE);
                            break;
                        case TO_XML_FILE:
                            instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, serviceInstanceName);
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock to {serviceInstanceName}");
                            UpdateDisplayName(connection, DesignCompXmlConsts.CONNECTION_NODE, TO_XML, TO_XML_FILE);
                            break;
                        default:
                            instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, serviceInstanceName);
                            LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock to {serviceInstanceName}");
                            break;
                    }

                    // A deprecated connection is not retargeted by any later matching entry.
                    if (isDeprecated)
                    {
                        break;
                    }
                }
            }
            else if (uniqueId.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
            {
                foreach (KeyValuePair<string, string> collection in connectablePropertiesCollection)
                {
                    if (!uniqueId.Contains(collection.Key))
                    {
                        continue;
                    }
                    
                    // 'This' connections are deprecated by swapping the properties marker for the
                    // deprecated marker in their connectable ID. This mirrors what
                    // DeprecatedThisPropertiesBlock did to the property block itself.
                    if (collection.Value == THIS_DEPRECATED_PROPERTIES)
                    {
                        string modifiedConnectableID = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        connectableId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, modifiedConnectableID);
                        LogMessage("'This' ConnectionBlock is Deprecated");
                    }
                    else
                    {
                        // Other property connections keep their ID and only receive the service
                        // instance name. Nothing is logged when the connection has no instance
                        // name element.
                        XElement? cb = connection.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                        cb?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, serviceInstanceName);
                        if (cb is not null)
                        {
                            LogMessage($"Updating Instance Name for '{collection.Value}' ConnectionBlock to '{serviceInstanceName}'");
                        }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Removes every descendant named after the component under the first component node of a
    /// globals file. A missing component node, or no matching elements, leaves the file unchanged.
    /// </summary>
    private void RemoveFromGlobals(XElement rootNode, string projectFile, string component, string serviceName)
    {
        XElement? import = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
        // ToArray takes a snapshot so that elements can be removed while iterating.
        XElement[]? deps = import?.Descendants().Where(n => n.Name.LocalName == component).ToArray();

        if (deps?.Any() != true)
        {
            return;
        }

        foreach (XElement? dep in deps)
        {
            string? depName = dep.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
            LogMessage($"Removing {serviceName} block - '{depName}' from '{projectFile}'");
            dep.Remove();
        }
    }

    /// <summary>
    /// Deprecates a ResetState connection by swapping the method marker for the deprecated marker
    /// in its connectable ID value. The rest of the connection is left untouched.
    /// </summary>
    private void SetDeprecationConnectionBlock(string? displayNameValue, string uniqueId, XElement connectableUniqueId)
    {
        LogMessage($"'{displayNameValue}()' ConnectionBlock is Deprecated");
        string modifiedConnectableID = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
        connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, modifiedConnectableID);
    }

    /// <summary>
    /// Handles method blocks whose InstanceType exactly equals the component. Blocks with no
    /// display name are skipped, so they are never recorded or matched by connections. ResetState
    /// is deprecated; every other method is recorded under its ID, retargeted to the service and
    /// then possibly renamed.
    /// </summary>
    private void UpdateConnectableMethod(XContainer rootNode, Dictionary<string, string> connectableMethodCollection, string component, string serviceInstanceName, string serviceInstanceTypeName)
    {
        XElement[] connectableMethods = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
        foreach (XElement? connectableMethod in connectableMethods)
        {
            XElement? instanceType = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            string? instanceTypeValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

            if (instanceTypeValue != component)
            {
                continue;
            }

            string? connectableMethodId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
            XElement? componentName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
            XElement? instanceUniqueId = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
            XElement? displayName = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
            string? displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

            if (string.IsNullOrEmpty(displayNameValue))
            {
                continue;
            }

            switch (displayNameValue)
            {
                case RESET_STATE:
                    SetDeprecatedConnectableMethod(connectableMethodCollection, connectableMethodId, connectableMethod, displayNameValue);
                    break;
                default:
                    // Retargeting must run before ModifyMethodName. The rename rebuilds the block
                    // from its serialized text, so the new values have to be in the block already.
                    UpdateConnectableMethodBlock(connectableMethodCollection, connectableMethodId, instanceUniqueId, displayNameValue, componentName, instanceType, serviceInstanceName,
                        serviceInstanceTypeName);
                    ModifyMethodName(connectableMethodCollection, displayNameValue, connectableMethod, connectableMethodId, instanceType);
                    break;
            }
        }
    }

    /// <summary>
    /// Renames ProcessToPdf to ProcessToPdfFile, and renames ProcessToXml to ProcessToXmlFile when
    /// the DynamicPropertyInfo type is System.Boolean. It updates the recorded value so the
    /// matching connections are renamed too. A System.String ProcessToXml keeps its name and gets
    /// the legacy instance type. Any other or missing type leaves the block as retargeted.
    /// </summary>
    private void ModifyMethodName(Dictionary<string, string> connectableMethodCollection, string displayNameValue, XElement connectableMethod, string? connectableMethodId,
        XElement? instanceTypeName)
    {
        switch (displayNameValue)
        {
            case TO_PDF:
                UpdateDisplayName(connectableMethod, DesignCompXmlConsts.CONNECTABLE_METHOD_BLOCK, TO_PDF, TO_PDF_FILE);
                // The entry exists only when the block had an ID, since
                // UpdateConnectableMethodBlock records nothing otherwise.
                if (connectableMethodId is not null && connectableMethodCollection.ContainsKey(connectableMethodId))
                {
                    connectableMethodCollection[connectableMethodId] = TO_PDF_FILE;
                }
                break;
            case TO_XML:
                string? layoutLocationType = connectableMethod.Descendants().FirstOrDefault(n => n.Name.LocalName == DYNAMIC_PROP_INFO)?.Attribute("type")?.Value;
                switch (layoutLocationType)
                {
                    case STRING:
                        // No rename happens on this path, so the instance type element found
                        // before this call is still attached to the document.
                        instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, LEGACY_DOCUMENT_OCR_INSTANCE_TYPE_NAME);
                        LogMessage($"  Updating InstanceTypeName for '{displayNameValue}()' ConnectableMethodBlock to {LEGACY_DOCUMENT_OCR_INSTANCE_TYPE_NAME}");
                        return;
                    case BOOLEAN:
                        break;
                    default:
                        return;
                }
                UpdateDisplayName(connectableMethod, DesignCompXmlConsts.CONNECTABLE_METHOD_BLOCK, TO_XML, TO_XML_FILE);
                if (connectableMethodId is not null && connectableMethodCollection.ContainsKey(connectableMethodId))
                {
                    connectableMethodCollection[connectableMethodId] = TO_XML_FILE;
                }
                break;
        }
    }

    /// <summary>
    /// Renames by serializing the element, replacing every occurrence of srcValue in the text,
    /// parsing the result and swapping it into the document. For ProcessToPdf, any attribute or
    /// text holding ProcessToPdf becomes ProcessToPdfFile. After the call, the passed element and
    /// any child references taken from it are detached from the document. blockType is used only in
    /// the log text.
    /// </summary>
    private void UpdateDisplayName(XElement connectableMethod, string blockType, string srcValue, string outputValue)
    {
        string modifiedContent = connectableMethod.ToString();
        modifiedContent = modifiedContent.Replace(srcValue, outputValue);
        XElement? modifiedRootNode = new XDocument().Parse(modifiedContent).Root;
        connectableMethod.ReplaceWith(modifiedRootNode);
        LogMessage($"Renaming '{srcValue}()' {blockType} to '{outputValue}()' ");
    }

    /// <summary>
    /// Records and retargets property blocks whose InstanceType exactly equals the component, keyed
    /// by ID with the MemberName as the value. Members named 'This' are left for
    /// DeprecatedThisPropertiesBlock, and members without a name are skipped.
    /// </summary>
    private void UpdateConnectableProperties(XContainer rootNode, Dictionary<string, string> connectablePropertiesCollection, string component, string serviceInstanceName, string serviceInstanceTypeName)
    {
        XElement[] connectableProperties = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
        foreach (XElement? connectableProperty in connectableProperties)
        {
            XElement? instanceType = connectableProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            string? instanceTypeValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (instanceTypeValue != component)
            {
                continue;
            }

            string? connectablePropertiesId = connectableProperty.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
            XElement? componentName = connectableProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
            XElement? instanceUniqueId = connectableProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
            XElement? displayName = connectableProperty.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
            string? displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

            if (string.IsNullOrEmpty(displayNameValue) || displayNameValue == THIS_DEPRECATED_PROPERTIES)
            {
                continue;
            }

            if (connectablePropertiesId is not null)
            {
                // Add throws on a repeated ID, which fails the whole file in Run.
                connectablePropertiesCollection.Add(connectablePropertiesId, displayNameValue);
            }

            UpdateComponentAndInstanceTypeName(instanceUniqueId, displayNameValue, componentName, instanceType, DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, serviceInstanceName,
                serviceInstanceTypeName);
        }
    }

    /// <summary>
    /// Records the method under its ID, unless it has none, and then retargets its fields. The
    /// caller has already skipped blocks with an empty display name.
    /// </summary>
    private void UpdateConnectableMethodBlock(Dictionary<string, string> connectableMethodCollection,
        string? connectableMethodId,
        XElement? instanceUniqueId,
        string? displayNameValue,
        XElement? componentName,
        XElement? instanceTypeName,
        string serviceInstanceName,
        string serviceInstanceTypeName)
    {
        if (connectableMethodId is not null)
        {
            connectableMethodCollection.Add(connectableMethodId, displayNameValue);
        }

        UpdateComponentAndInstanceTypeName(instanceUniqueId, displayNameValue, componentName, instanceTypeName, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, serviceInstanceName, serviceInstanceTypeName);
    }

    /// <summary>
    /// Sets InstanceUniqueId to 'EMPTY', ComponentName to the service instance name and
    /// InstanceTypeName to the service type. ProcessToText is the exception and gets the legacy
    /// DocumentOcr type instead. Each missing element is skipped without a log line, and
    /// connectableType is used only in the log text.
    /// </summary>
    private void UpdateComponentAndInstanceTypeName(XElement? instanceUniqueId, string? displayNameValue, XElement? componentName, XElement? instanceTypeName,
        string connectableType, string serviceInstanceName, string serviceInstanceTypeName)
    {
        instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
        if (instanceUniqueId is not null)
        {
            LogMessage($"Updating InstanceUniqueId for '{displayNameValue}()' {connectableType} block to 'EMPTY'");
        }

        componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, serviceInstanceName);
        if (componentName is not null)
        {
            LogMessage($"Updating ComponentName for '{displayNameValue}()' {connectableType} block to '{serviceInstanceName}'");
        }

        instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
            displayNameValue == "ProcessToText" ? LEGACY_DOCUMENT_OCR_INSTANCE_TYPE_NAME : serviceInstanceTypeName);
        if (instanceTypeName is not null)
        {
            LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' {connectableType} block to {serviceInstanceTypeName}");
        }
    }

    /// <summary>
    /// Marks a ResetState method deprecated by swapping the method marker for the deprecated marker
    /// in its ID attribute. The original ID is recorded so that UpdateConnectionBlock deprecates
    /// the matching connections. With no ID, nothing is recorded, and SetAttributeValue with null
    /// leaves the block without an ID attribute.
    /// </summary>
    private void SetDeprecatedConnectableMethod(Dictionary<string, string> connectableMethodCollection, string? connectableMethodId, XElement connectableMethod, string displayNameValue)
    {
        string? modifiedConnectableID = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
        connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, modifiedConnectableID);
        if (connectableMethodId is not null)
        {
            connectableMethodCollection.Add(connectableMethodId, displayNameValue);
        }

        LogMessage($"'{displayNameValue}()' ConnectableProperties is Deprecated");
    }

    /// <summary>
    /// Removes every element in the file named after the component, wherever it sits, and logs each
    /// one by its name attribute. It runs after all rewriting, which matched blocks by their
    /// InstanceType value rather than by these elements.
    /// </summary>
    private void RemoveFromLocal(XElement rootNode, string projectFile, string component, string serviceName)
    {
        XElement[] localBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == component).ToArray();

        if (localBlocks.Any() != true)
        {
            return;
        }

        foreach (XElement? localBlock in localBlocks)
        {
            string? uniqueId = localBlock.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
            LogMessage($"Removing {serviceName} block - '{uniqueId}' from '{projectFile}'");
            localBlock.Remove();
        }
    }
}
