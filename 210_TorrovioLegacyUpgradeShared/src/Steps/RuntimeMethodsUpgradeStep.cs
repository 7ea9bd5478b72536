/*
 * Rewrites Torrovio automation project files so that nodes bound to the legacy RaltaRix runtime
 * host, loader and helper components either point at the IRuntime service or are marked
 * deprecated. Run loads each matching file and parses it as XML. It then passes the component's
 * connectable methods, events and properties and the automator's connection blocks through a fixed
 * sequence of updates before saving the text back. The method, event and property passes record
 * each node they deprecate in a shared id map, and the connection-block pass reads that map, so
 * the blocks must be handled after them. A final pass turns the legacy loader's ProjectName
 * property into a GetProjectName method node and rewires every connection that referred to it.
 */
using System.IO;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System.Xml.Linq;
using Torrovio.Core.Extensions;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// RuntimeMethodsUpgradeStep class
    /// </summary>
    /// <remarks>
    /// Creates an instance of <see cref="RuntimeMethodsUpgradeStep"/>.
    /// </remarks>
    /// <param name="projectHelper">A <see cref="IProjectHelper"/>.</param>
    /// <param name="persistenceService">A <see cref="IPersistenceService"/>.</param>
    /// <param name="upgradeHelper">A <see cref="IUpgradeHelper"/>.</param>
    [Service(typeof(IRuntimeMethodsUpgradeStep))]
    public class RuntimeMethodsUpgradeStep : BaseStep, IRuntimeMethodsUpgradeStep
    {
        /// <summary>
        /// Injected services as used in Run: the project helper lists the files, the persistence
        /// service loads and saves their text, and the upgrade helper adds an assembly reference to
        /// the root.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private readonly IUpgradeHelper mUpgradeHelper;
        /// <summary>
        /// Bare legacy component prefixes that appear inside display names such as
        /// 'RuntimeHost.RuntimeProjectStarted'; they are replaced textually with IRuntime.
        /// </summary>
        private const string LEGACY_RUNTIME_HOST = "RuntimeHost";
        private const string LEGACY_RUNTIME_LOADER = "RuntimeLoader";
        /// <summary>
        /// Fully qualified legacy component names; a node whose component or instance name equals
        /// one of these three exactly is treated as legacy by ValidateConnectableNode and is the
        /// only kind of node the update passes touch.
        /// </summary>
        private const string LEGACY_HOST = "RaltaRix.Runtime.RuntimeHost";
        private const string LEGACY_LOADER = "RaltaRix.Runtime.RuntimeLoader";
        private const string RUNTIME_HELPER = "RaltaRix.Runtime.ExternalRuntimeHelper";
        /// <summary>
        /// Legacy display names of events and connection blocks; both started variants collapse to
        /// IRuntime.ProjectStarted and Exiting becomes IRuntime.ProjectStopping.
        /// </summary>
        private const string RUNTIME_PROJECTS_STARTED = "RuntimeHost.RuntimeProjectStarted";
        private const string ALL_PROJECTS_STARTED = "RuntimeLoader.AllProjectsStarted";
        private const string RUNTIME_EXITING = "RuntimeLoader.Exiting";
        /// <summary>
        /// Legacy method display names paired with their replacements: GetProjectVersion becomes
        /// GetRuntimeVersion, GetDeploymentPackagePath becomes GetProjectPath and Shutdown becomes
        /// TerminateRuntime.
        /// </summary>
        private const string PROJECT_VERSION = "GetProjectVersion";
        private const string DEPLOYMENT_PATH = "GetDeploymentPackagePath";
        private const string SHUTDOWN_NODE = "Shutdown";
        private const string RUNTIME_VERSION = "GetRuntimeVersion";
        private const string PROJECT_PATH = "GetProjectPath";
        private const string TERMINATE_RUNTIME_NODE = "TerminateRuntime";
        /// <summary>
        /// Component name and instance type written onto legacy nodes that map to IRuntime; the
        /// ProjectStarted and ProjectStopping events get the events interface type in
        /// TORROVIO_RALTARIX_RUNTIME instead.
        /// </summary>
        private const string RUNTIME_COMPONENT_NAME = "IRuntime";
        private const string RUNTIME_INSTANCE_TYPE = "Torrovio.Runtime.Core.Services.IRuntime";
        private const string TORROVIO_RALTARIX_RUNTIME = "Torrovio.RaltaRix.IRuntimeEvents";
        private const string PROJECT_STARTED = "IRuntime.ProjectStarted";
        private const string PROJECT_STOPPING = "IRuntime.ProjectStopping";
        /// <summary>
        /// Per-file map from the id a deprecated node had before renaming to the instance type it
        /// held before that type was cleared. It is filled by the method, event and property passes
        /// and read by UpdateConnectableBlocks to repoint the blocks that used those nodes.
        /// </summary>
        private readonly Dictionary<string, string> mConnectableNodeUniqueIds = new();
        /// <summary>
        /// Member names IRuntime supports. Methods and events test their display name with a
        /// substring match, so 'IRuntime.ProjectStarted' matches 'ProjectStarted'. Properties test
        /// one extracted word for an exact match. A legacy node that matches is moved to IRuntime,
        /// and one that does not is deprecated.
        /// </summary>
        private readonly string[] mRuntimeComponents = {
            "GetDeploymentVersion", "GetProjectPath", "ListPackageMiscFiles", "GetRuntimeVersion",
            "ProjectStarted", "ProjectStopping", "ReadPackageFile", "RobotNotReadyForWork",
            "RobotReadyForWork", "SavePackageFile", "TerminateRuntime", "ProjectName"
        };
        /// <summary>
        /// Keeps the injected helpers; the logger is handed to BaseStep, which provides the
        /// LogDebug, LogInformation and LogError calls used below.
        /// </summary>
        public RuntimeMethodsUpgradeStep(IProjectHelper projectHelper,
            IPersistenceService persistenceService,
            IUpgradeHelper upgradeHelper,
            IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mUpgradeHelper = upgradeHelper;
        }

        /// <inheritdoc />
        public override string Name => "Runtime methods upgrade";

        /// <inheritdoc />
        public override string RunDescription => "Upgrades Runtime methods.";

        /// <inheritdoc />
        public override string OptionsFlag => "RuntimeUpgrade";

        /// <inheritdoc />
        public override StepResult Run()
        {
            // Only files whose extension equals the automation extension, compared
            // case-insensitively, are upgraded; every other project file is left alone.
            var projectFiles = mProjectHelper.GetProjectFiles()
                    .Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));
            // Stays true only if every file upgrades without an exception; a single failure turns
            // the whole step into an error, but the remaining files are still processed.
            var isSuccess = true;
            foreach (var file in projectFiles)
            {
                // Each file has its own try, so an exception in one file is logged and the loop
                // moves on. Save comes last, so a file that throws is never written back.
                try
                {
                    LogDebug($"Started runtime methods update for '{file}'");
                    var loadedPackage = mPersistenceService.Load(file);
                    var document = new XDocument().Parse(loadedPackage);
                    var root = document.Root;
                    // First throws when the root has no component element or the component has no
                    // automator; the catch below then records the file as failed.
                    var component = root.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                    var automator = component.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                    // Connection blocks are searched at any depth under the automator. Methods,
                    // events and properties are direct children of the component only.
                    var connectionBlocks = automator.Descendants().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
                    // The arrays are taken before any edit, so later renames, such as a property
                    // element becoming a method, do not move nodes between the lists handed to the
                    // passes.
                    var connectableMethods = component.Elements().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
                    var connectableEvents = component.Elements().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_EVENT).ToArray();
                    var connectableProperties = component.Elements().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();

                    // Tested on the serialized text before any edits, so any mention of the legacy
                    // runtime namespace anywhere in the file adds the Torrovio.Runtime.Core
                    // reference.
                    if (document.Serialize().Contains("RaltaRix.Runtime"))
                        mUpgradeHelper.AddAssemblyReference(ref root, "Torrovio.Runtime.Core");

                    // Cleared before the passes so ids recorded for an earlier file cannot match
                    // connection blocks in this one, and cleared again afterwards so no state
                    // outlives the file.
                    mConnectableNodeUniqueIds.Clear();
                    // Order matters: the first three passes fill the deprecated-id map that
                    // UpdateConnectableBlocks reads. The property pass leaves ProjectName
                    // properties of the legacy loader unchanged, which lets the last pass still
                    // find them by their LEGACY_LOADER instance type.
                    UpdateConnectableMethod(connectableMethods);
                    UpdateConnectableEvent(connectableEvents);
                    UpdateConnectableProperties(connectableProperties);
                    UpdateConnectableBlocks(connectionBlocks);
                    UpdateSpecialConnectableProperties(automator, connectableProperties, connectionBlocks);
                    mConnectableNodeUniqueIds.Clear();
                    // The document is serialized only after all passes succeed, so the saved text
                    // always holds the full set of changes.
                    var result = document.Serialize();
                    mPersistenceService.Save(file, result);
                    LogInformation($"Updated runtime methods for '{file}'");
                }
                catch (Exception e)
                {
                    // The exception is logged with the file name and then absorbed here; the
                    // step's result reports it.
                    isSuccess = false;
                    LogError(e, $"Error while updating runtime methods for '{file}'.");
                }
            }
            // Success only when no file threw; an empty file list also yields Success.
            return isSuccess ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Handles connectable method nodes whose component name is a legacy runtime component.
        /// Known legacy method names are renamed first, and Shutdown also loses its content block.
        /// A method whose name then matches an IRuntime member is rebound to IRuntime. Any other
        /// legacy method gets a deprecated id and a cleared instance type, and its old id and type
        /// are recorded in the map for the connection-block pass.
        /// </summary>
        private void UpdateConnectableMethod(XElement[] connectableMethods)
        {
            if (!connectableMethods.Any()) return;
            foreach (var methodNode in connectableMethods)
            {
                // A method with no component-name element yields a null attribute, which
                // ValidateConnectableNode accepts, so such a method is skipped.
                var componentNameNode = methodNode.Elements()
                    .FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var connectableNodeNameAttribute =
                    componentNameNode?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                if (!ValidateConnectableNode(connectableNodeNameAttribute))
                {
                    // Legacy methods must have a display-name and an instance-type element; First
                    // throws otherwise and the file fails.
                    var displayNameAttrib = methodNode.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)
                        .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    if (displayNameAttrib.Value == PROJECT_VERSION)
                        UpdatePropertiesValue(methodNode, RUNTIME_VERSION, displayNameAttrib);

                    if (displayNameAttrib.Value == DEPLOYMENT_PATH)
                        UpdatePropertiesValue(methodNode, PROJECT_PATH, displayNameAttrib);

                    if (displayNameAttrib.Value == SHUTDOWN_NODE)
                    {
                        // The content block is looked for only inside the method's signature
                        // block; if either is absent nothing is removed and the rename still
                        // happens.
                        var bodyBlock = methodNode.Descendants().FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.METHOD_SIGNATURE_BLOCK);
                        var contentBlock = bodyBlock?.Descendants().FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.CONTENT_BLOCK);
                        contentBlock?.Remove();
                        UpdatePropertiesValue(methodNode, TERMINATE_RUNTIME_NODE, displayNameAttrib);
                    }

                    // Read after the renames above, so a renamed method such as GetRuntimeVersion
                    // matches the IRuntime member list and is not deprecated.
                    var instanceTypeNodeAttribute =
                        methodNode.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                            .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();

                    // Substring test on the display name, e.g. 'GetProjectPath' matches the entry
                    // 'GetProjectPath' and 'GetProjectName' matches 'ProjectName'.
                    if (mRuntimeComponents.Any(c => displayNameAttrib.Value.Contains(c)))
                    {
                        connectableNodeNameAttribute.Value = RUNTIME_COMPONENT_NAME;
                        instanceTypeNodeAttribute.Value = RUNTIME_INSTANCE_TYPE;
                    }
                    else
                    {
                        var oldNodeId = methodNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                        // Every occurrence of the id's text before its first hyphen is replaced
                        // with DEPRECATED_NODE, e.g. 'ConnectableMethod-12' becomes
                        // DEPRECATED_NODE followed by '-12'. A null id stays null and
                        // SetAttributeValue then removes the attribute.
                        var updatedNodeId = oldNodeId?.Replace(oldNodeId.Split('-')[0], DesignCompXmlConsts.DEPRECATED_NODE);
                        methodNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, updatedNodeId);
                        LogInformation($"'{displayNameAttrib.Value}()' - '{updatedNodeId}' is deprecated");
                        // Records the old id with the instance type it still holds; it has to
                        // happen before the clear on the next line, or the map would store an
                        // empty type that the block pass ignores.
                        AddConnectableNodeId(oldNodeId, instanceTypeNodeAttribute);
                        instanceTypeNodeAttribute.Value = "";
                        LogInformation($"Cleared InstanceTypeName value for - '{updatedNodeId}' node");
                    }
                }
            }
        }

        /// <summary>
        /// Handles legacy connectable events in the same way as methods. The started and exiting
        /// events are renamed to IRuntime.ProjectStarted and IRuntime.ProjectStopping, and their
        /// member prototype and member details text is rewritten to match. The events then take the
        /// events interface type, other matching events take the IRuntime type, and unmatched ones
        /// are deprecated and recorded for the block pass.
        /// </summary>
        private void UpdateConnectableEvent(XElement[] connectableEvents)
        {
            if (!connectableEvents.Any()) return;
            foreach (var eventNode in connectableEvents)
            {
                var componentNameNode = eventNode.Elements()
                    .FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var connectableNodeNameAttribute =
                    componentNameNode?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                if (!ValidateConnectableNode(connectableNodeNameAttribute))
                {
                    var displayNameAttrib = eventNode.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)
                        .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    // Display names other than the three legacy event names fall through unchanged
                    // and are judged only by the member-list test below.
                    switch (displayNameAttrib.Value)
                    {
                        case RUNTIME_PROJECTS_STARTED or ALL_PROJECTS_STARTED:
                            displayNameAttrib.Value = PROJECT_STARTED;
                            // The prototype's children are replaced wholesale with a MemberName,
                            // MemberType and TypeName triple describing an EventHandler event
                            // named ProjectStarted.
                            var memberProtoTypeNode = eventNode.Descendants().First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                            memberProtoTypeNode.RemoveNodes();
                            var newMemberNode = new XElement("MemberName");
                            newMemberNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "ProjectStarted");
                            var memberTypeNode = new XElement("MemberType");
                            memberTypeNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "Event");
                            var typeNameNode = new XElement("TypeName");
                            typeNameNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "System.EventHandler");
                            memberProtoTypeNode.Add(newMemberNode);
                            memberProtoTypeNode.Add(memberTypeNode);
                            memberProtoTypeNode.Add(typeNameNode);
                            var memberDetailNodeAttribute = eventNode.Descendants()
                                .First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)
                                .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                            memberDetailNodeAttribute.Value = ".ProjectStarted Event";
                            break;
                        // Unlike the started case, the existing prototype is kept and only its
                        // MemberName value is rewritten, so it must already contain a MemberName
                        // child.
                        case RUNTIME_EXITING:
                            displayNameAttrib.Value = PROJECT_STOPPING;
                            var connectableNodeProtoType = eventNode.Descendants()
                                .First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                            var connectableNodeName = connectableNodeProtoType.Elements().First(c => c.Name.LocalName == "MemberName")
                                .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                            connectableNodeName.Value = "ProjectStopping";
                            var connectableDetailNodeAttribute = eventNode.Descendants()
                                .First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)
                                .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                            connectableDetailNodeAttribute.Value = ".ProjectStopping Event";
                            break;
                    }

                    var instanceTypeNodeAttribute =
                        eventNode.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                            .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();

                    // After the renames above, 'IRuntime.ProjectStarted' contains
                    // 'ProjectStarted', so both renamed events always take this branch.
                    if (mRuntimeComponents.Any(c => displayNameAttrib.Value.Contains(c)))
                    {
                        connectableNodeNameAttribute.Value = RUNTIME_COMPONENT_NAME;
                        // Turns a remaining 'RuntimeHost.' prefix into 'IRuntime.'. The switch
                        // must follow this replace, because the exact match against the two
                        // IRuntime event names depends on the rewritten text.
                        displayNameAttrib.Value = displayNameAttrib.Value.Replace(LEGACY_RUNTIME_HOST, RUNTIME_COMPONENT_NAME);
                        switch (displayNameAttrib.Value)
                        {
                            case PROJECT_STOPPING or PROJECT_STARTED:
                                instanceTypeNodeAttribute.Value = TORROVIO_RALTARIX_RUNTIME;
                                break;
                            default:
                                instanceTypeNodeAttribute.Value = RUNTIME_INSTANCE_TYPE;
                                break;
                        }
                    }
                    else
                    {
                        // Same deprecation as for methods: the id prefix before the first hyphen
                        // becomes DEPRECATED_NODE, and the old id is mapped to the instance type
                        // before it is cleared.
                        var oldNodeId = eventNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                        var updatedNodeId = oldNodeId?.Replace(oldNodeId.Split('-')[0], DesignCompXmlConsts.DEPRECATED_NODE);
                        eventNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, updatedNodeId);
                        LogInformation($"'{displayNameAttrib.Value}()' - '{updatedNodeId}' is deprecated");
                        AddConnectableNodeId(oldNodeId, instanceTypeNodeAttribute);
                        instanceTypeNodeAttribute.Value = "";
                        LogInformation($"Cleared InstanceTypeName value for - '{updatedNodeId}' node");
                    }
                }
            }
        }

        /// <summary>
        /// Deprecates legacy connectable properties whose member is not an IRuntime member.
        /// Matching properties are left untouched here, with their legacy component name and
        /// instance type. That keeps the loader's ProjectName property recognisable by
        /// UpdateSpecialConnectableProperties.
        /// </summary>
        private void UpdateConnectableProperties(XElement[] connectableProperties)
        {
            if (!connectableProperties.Any()) return;
            foreach (var propertyNode in connectableProperties)
            {
                var componentNameNode = propertyNode.Elements()
                    .FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                var connectableNodeNameAttribute =
                    componentNameNode?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                if (!ValidateConnectableNode(connectableNodeNameAttribute))
                {
                    var instanceTypeNodeAttribute =
                        propertyNode.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                            .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    var oldNodeId = propertyNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    // A property with no member-details value is skipped entirely and is neither
                    // deprecated nor recorded.
                    var methodName = propertyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (!string.IsNullOrWhiteSpace(methodName))
                    {
                        // The member name is the second piece after splitting on dots, parentheses
                        // and spaces. For example, '.ProjectName Property' splits into '',
                        // 'ProjectName' and 'Property', giving 'ProjectName'. A value with none of
                        // those separators has no second piece, and the index throws, failing the
                        // file.
                        var checkRuntimeComponents = methodName.Split(['.', '(', ' '])[1];
                        // Exact match against the member list, unlike the substring test used for
                        // methods and events.
                        if (!string.IsNullOrWhiteSpace(checkRuntimeComponents) &&
                            !mRuntimeComponents.Contains(checkRuntimeComponents))
                        {
                            // Same prefix replacement as for methods, then the old id and instance
                            // type are recorded before the type is cleared.
                            var updatedNodeId =
                                oldNodeId?.Replace(oldNodeId.Split('-')[0],
                                    DesignCompXmlConsts.DEPRECATED_NODE);
                            propertyNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, updatedNodeId);
                            LogInformation($"Updated '{checkRuntimeComponents}()' - '{updatedNodeId}' is deprecated.");
                            AddConnectableNodeId(oldNodeId, instanceTypeNodeAttribute);

                            instanceTypeNodeAttribute.SetValue("");
                            LogInformation($"Cleared InstanceTypeName value for - '{updatedNodeId}' node.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates automator connection blocks whose instance name is a legacy runtime component.
        /// Legacy display names are renamed to their IRuntime equivalents first. A block whose
        /// connectable id matches a node deprecated by the earlier passes gets that node's old
        /// instance type as its instance name and a deprecated marker in its id. Any other block
        /// with a connectable id is bound to IRuntime.
        /// </summary>
        private void UpdateConnectableBlocks(XElement[] connectionBlocks)
        { 
            if (!connectionBlocks.Any()) return;
            foreach (var connectionBlock in connectionBlocks)
            {
                // Blocks are keyed by their instance-name element rather than a component-name
                // element; a block without one is skipped.
                var instanceNodeNameElement = connectionBlock.Elements().FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                var connectableNodeNameAttribute =
                    instanceNodeNameElement?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                if (!ValidateConnectableNode(connectableNodeNameAttribute))
                {
                    var displayNameAttrib = connectionBlock.Elements().First(c => c.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)
                        .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
                    // Mirrors the renames done on events and methods so a block keeps the same
                    // display name as the node it connects to.
                    switch (displayNameAttrib.Value)
                    {
                        case RUNTIME_PROJECTS_STARTED or ALL_PROJECTS_STARTED:
                            displayNameAttrib.Value = PROJECT_STARTED;
                            break;
                        case RUNTIME_EXITING:
                            displayNameAttrib.Value = PROJECT_STOPPING;
                            break;
                        case PROJECT_VERSION:
                            displayNameAttrib.Value = RUNTIME_VERSION;
                            break;
                        case DEPLOYMENT_PATH:
                            displayNameAttrib.Value = PROJECT_PATH;
                            break;
                        case SHUTDOWN_NODE:
                            displayNameAttrib.Value = TERMINATE_RUNTIME_NODE;
                            break;
                    }

                    // A block with no connectable id keeps the display-name rename above but is
                    // otherwise left as it was.
                    var connectableIdNode = connectionBlock.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                    var uniqueId = connectableIdNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        // Block ids can carry a prefix before a backslash, e.g. the automator id;
                        // 'A\\ConnectableMethod-3' matches the recorded key 'ConnectableMethod-3'.
                        // Without a match, FirstOrDefault returns a default pair whose key is
                        // null.
                        var matchedKvp = mConnectableNodeUniqueIds.FirstOrDefault(kvp => uniqueId == kvp.Key || uniqueId.EndsWith("\\" + kvp.Key));

                        // A blank recorded type counts as no match, so a deprecated node whose
                        // instance type was already empty leads its blocks into the IRuntime
                        // branch below.
                        if (!string.IsNullOrWhiteSpace(matchedKvp.Key) && !string.IsNullOrWhiteSpace(matchedKvp.Value))
                        {
                            // The instance name is set to the deprecated node's former instance
                            // type, so the block keeps a record of which component it used.
                            var connectableInstanceNode =
                                connectionBlock.Descendants()
                                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                            connectableInstanceNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                                matchedKvp.Value);
                            string updatedConnectableNodeId;
                            // The kinds are checked in the order method, property, event, and only
                            // the first one found is replaced with DEPRECATED_NODE; an id
                            // containing none of them keeps its value.
                            if (uniqueId.IndexOf(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE,
                                    StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                updatedConnectableNodeId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                connectableIdNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, updatedConnectableNodeId);
                            }
                            else if (uniqueId.IndexOf(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE,
                                    StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                updatedConnectableNodeId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                connectableIdNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, updatedConnectableNodeId);
                            }
                            else if (uniqueId.IndexOf(DesignCompXmlConsts.CONNECTABLE_EVENT_NODE,
                                         StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                updatedConnectableNodeId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_EVENT_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                                connectableIdNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, updatedConnectableNodeId);
                            }
                            LogInformation($"Updated connection block as deprecated for '{connectableIdNode}'.");
                        }
                        else
                        {
                            // No deprecated node matched, so the block is bound to IRuntime and
                            // both legacy prefixes in its display name are rewritten, e.g.
                            // 'RuntimeLoader.Exiting' was already renamed and 'RuntimeHost.X'
                            // becomes 'IRuntime.X'.
                            connectableNodeNameAttribute.Value = RUNTIME_COMPONENT_NAME;
                            displayNameAttrib.Value = displayNameAttrib.Value.Replace(LEGACY_RUNTIME_HOST, RUNTIME_COMPONENT_NAME);
                            displayNameAttrib.Value = displayNameAttrib.Value.Replace(LEGACY_RUNTIME_LOADER, RUNTIME_COMPONENT_NAME);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts each property whose instance type is still the legacy loader and whose member
        /// details read '.ProjectName Property' into a GetProjectName method node. The node gets
        /// the IRuntime type, a ParamsLength of zero, a DynamicMembers block with a readable string
        /// Result and a MemberPrototypes block with a string-returning signature. Its id prefix
        /// changes to the method kind, and every connection block and To/From link that used the
        /// old id is repointed to the new one.
        /// </summary>
        private void UpdateSpecialConnectableProperties(XElement automator, XElement[] connectableProperties, XElement[] connectionBlocks)
        {
            foreach (var connectableProperty in connectableProperties)
            {
                var instanceTypeNodeAttribute =
                    connectableProperty.Descendants().FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                        ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                // Only nodes left untouched by UpdateConnectableProperties still hold
                // LEGACY_LOADER here, since deprecated ones had their instance type cleared.
                if (instanceTypeNodeAttribute?.Value == LEGACY_LOADER)
                {
                    var memberDetailsTypeAttribute =
                        connectableProperty.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)
                            ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                    // The member-details text must match exactly, so any other loader property is
                    // left as it is.
                    if (memberDetailsTypeAttribute?.Value == ".ProjectName Property")
                    {
                        instanceTypeNodeAttribute.Value = RUNTIME_INSTANCE_TYPE;
                        memberDetailsTypeAttribute.Value = ".GetProjectName() Method";
                        var connectableNodeNameAttribute =
                            connectableProperty.Descendants()
                                .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE)
                                ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (connectableNodeNameAttribute != null)
                            connectableNodeNameAttribute.Value = "Runtime";
                        var displayNameAttribute = connectableProperty.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)?
                            .Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (displayNameAttribute != null)
                            displayNameAttribute.Value = "GetProjectName";
                        // The property's old DefaultValues and first content block are removed so
                        // the method content built below is not mixed with the property's.
                        var defaultValuesElement = connectableProperty.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == "DefaultValues");
                        defaultValuesElement?.Remove();
                        
                        var contentNode = connectableProperty.Descendants()
                            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONTENT);
                        contentNode?.Remove();
                        // Zero parameters, matching the parameterless signature added further
                        // down.
                        var paramsLengthNode = new XElement("ParamsLength");
                        paramsLengthNode.Add(new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, 0));
                        connectableProperty.Add(paramsLengthNode);
                        
                        // Describes the single output as a read-only string named Result. The
                        // From-node port rename below uses this same name, so the two must stay in
                        // step.
                        var dynamicPropertyInfoNode = new XElement(DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO);
                        dynamicPropertyInfoNode.Add(new XAttribute("dynamicType", "Property"));
                        dynamicPropertyInfoNode.Add(new XAttribute("name", "Result"));
                        dynamicPropertyInfoNode.Add(new XAttribute("canRead", "True"));
                        dynamicPropertyInfoNode.Add(new XAttribute("canWrite", "False"));
                        dynamicPropertyInfoNode.Add(new XAttribute("type", "System.String"));
                        dynamicPropertyInfoNode.Add(new XAttribute("aliasName", "Result"));
                        dynamicPropertyInfoNode.Add(new XAttribute("shouldSerialize", "False"));
                        dynamicPropertyInfoNode.Add(new XAttribute("visibility", "DefaultOn"));
                        dynamicPropertyInfoNode.Add(new XAttribute("source", ""));
                        dynamicPropertyInfoNode.Add(new XAttribute("blockTypeName", ""));
                        
                        // DynamicMembers content holds the Result output description.
                        var itemsNode = new XElement(DesignCompXmlConsts.ITEMS);
                        itemsNode.Add(dynamicPropertyInfoNode);

                        var contentBlockNode = new XElement(DesignCompXmlConsts.CONTENT);
                        contentBlockNode.Add(new XAttribute(DesignCompXmlConsts.NAME_ATTRIBUTE, "DynamicMembers"));
                        contentBlockNode.Add(itemsNode);

                        connectableProperty.Add(contentBlockNode);

                        // MemberPrototypes content holds one prototype: name GetProjectName, kind
                        // Method, type String, with a signature block whose return type is String.
                        var prototypesContentBlockNode = new XElement(DesignCompXmlConsts.CONTENT);
                        prototypesContentBlockNode.Add(new XAttribute(DesignCompXmlConsts.NAME_ATTRIBUTE, "MemberPrototypes"));
                        var prototypesItems = new XElement(DesignCompXmlConsts.ITEMS);
                        prototypesContentBlockNode.Add(prototypesItems);

                        var memberPrototypeNode = new XElement(DesignCompXmlConsts.MEMBER_PROTOTYPE);
                        prototypesItems.Add(memberPrototypeNode);

                        var memberNameNode = new XElement(DesignCompXmlConsts.MEMBER_NAME_NODE);
                        memberNameNode.Add(new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, "GetProjectName"));
                        memberPrototypeNode.Add(memberNameNode);

                        var memberTypeNode = new XElement(DesignCompXmlConsts.MEMBER_TYPE_NODE);
                        memberTypeNode.Add(new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, "Method"));
                        memberPrototypeNode.Add(memberTypeNode);

                        var typeNode = new XElement(DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                        typeNode.Add(new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, "System.String"));
                        memberPrototypeNode.Add(typeNode);

                        var contentNodeNew = new XElement(DesignCompXmlConsts.CONTENT);
                        contentNodeNew.Add(new XAttribute(DesignCompXmlConsts.NAME_ATTRIBUTE, "Signature"));
                        memberPrototypeNode.Add(contentNodeNew);

                        var signatureBlockNode = new XElement(DesignCompXmlConsts.METHOD_SIGNATURE_BLOCK);
                        contentNodeNew.Add(signatureBlockNode);

                        var returnTypeNode = new XElement(DesignCompXmlConsts.RETURN_TYPE_ATTRIBUTE);
                        returnTypeNode.Add(new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE,
                            "System.String"));
                        signatureBlockNode.Add(returnTypeNode);

                        connectableProperty.Add(prototypesContentBlockNode);
                        // The element name is replaced with the plain method name after all
                        // children are added. The searches in this class compare LocalName only,
                        // so the renamed node is still found by it.
                        connectableProperty.Name = DesignCompXmlConsts.CONNECTABLE_METHOD;
                        var idAttribute =
                            connectableProperty.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE);
                        // The id must contain a hyphen. For example, 'ConnectableProperty-7'
                        // becomes CONNECTABLE_METHOD_NODE followed by '-7'. An id without a hyphen
                        // throws on the index and fails the file.
                        var oldNodeId = idAttribute.Value;
                        var updatedNodeId =
                                DesignCompXmlConsts.CONNECTABLE_METHOD_NODE + "-" + oldNodeId.Split('-')[1];
                        idAttribute.Value = updatedNodeId;
                        // References to this node elsewhere use the automator id, a backslash and
                        // the node id, so both the old and the new form are built that way for the
                        // exact matches below.
                        var oldAutomatorIdAttribute =
                            automator.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE).Value;
                        var oldConnectableComponentId = oldAutomatorIdAttribute + "\\" + oldNodeId;
                        var newConnectableComponentId = oldAutomatorIdAttribute + "\\" + updatedNodeId;
                        // Blocks that referenced the old id get the new id and the GetProjectName
                        // display name; other blocks keep theirs.
                        foreach (var connectionBlock in connectionBlocks)
                        {
                            var connectableComponentIdAttr =
                                connectionBlock.Descendants()
                                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE)?
                                    .Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                            if (connectableComponentIdAttr?.Value == oldConnectableComponentId)
                            {
                                connectableComponentIdAttr.Value = newConnectableComponentId;
                                var propNameAttribute = connectionBlock.Descendants()
                                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)?
                                    .Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                                if (propNameAttribute != null)
                                    propNameAttribute.Value = "GetProjectName";
                            }
                        }

                        // Links are searched at any depth under the automator, and either
                        // attribute on a To or From node may carry the old id, so each attribute
                        // is checked separately.
                        foreach (var element in automator.Descendants().Where(n =>
                                     n.Name.LocalName == DesignCompXmlConsts.TO_NODE ||
                                     n.Name.LocalName == DesignCompXmlConsts.FROM_NODE))
                        {
                            var membComponentIdAttr =
                                element.Attribute(DesignCompXmlConsts.MEMBER_COMPONENT_ID_ATTRIBUTE);
                            if (membComponentIdAttr?.Value == oldConnectableComponentId)
                                membComponentIdAttr.Value = newConnectableComponentId;
                            var connComponentIdAttr =
                                element.Attribute(DesignCompXmlConsts.CONNECTABLE_ID_ATTRIBUTE);
                            if (connComponentIdAttr?.Value == oldConnectableComponentId)
                            {
                                connComponentIdAttr.Value = newConnectableComponentId;
                                // Only From nodes carry the property's output port, so only there
                                // is the old 'ProjectName' port renamed to the method's 'Result'
                                // output.
                                if (element.Name.LocalName == DesignCompXmlConsts.FROM_NODE)
                                {
                                    var portNameAttr =
                                        element.Attribute(DesignCompXmlConsts.PORT_NAME_ATTRIBUTE);
                                    if (portNameAttr?.Value == "ProjectName")
                                    {
                                        portNameAttr.Value = "Result";
                                        // Makes sure the member component id on the same From node
                                        // also points at the new id; it was already rewritten
                                        // above when it held the old one.
                                        if (membComponentIdAttr?.Value != newConnectableComponentId)
                                            membComponentIdAttr.Value = newConnectableComponentId;
                                    }
                                }
                            }
                        }
                        LogInformation($"Upgraded special Runtime property {oldConnectableComponentId} to {newConnectableComponentId}.");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true for nodes the passes should skip: those without a component-name attribute
        /// and those naming any component other than the three legacy ones. Callers act only when
        /// this is false. The comparison is exact and case-sensitive.
        /// </summary>
        private bool ValidateConnectableNode(XAttribute? componentNameAttribute)
        {
            return componentNameAttribute == null || (!componentNameAttribute.Value.Equals(LEGACY_HOST) &&
                   !componentNameAttribute.Value.Equals(LEGACY_LOADER) &&
                   !componentNameAttribute.Value.Equals(RUNTIME_HELPER));
        }

        /// <summary>
        /// A null id is not recorded. A repeated id overwrites the earlier entry, so the last
        /// instance type stored for that id wins.
        /// </summary>
        private void AddConnectableNodeId(string? connectableNodeId, XAttribute instanceTypeNodeAttribute)
        {
            if (connectableNodeId == null) return;
            mConnectableNodeUniqueIds[connectableNodeId] = instanceTypeNodeAttribute.Value;
        }

        /// <summary>
        /// Renames a method node in three places that must agree: the display name, the prototype's
        /// MemberName and the member details, which gets the form '.Name() Method', e.g.
        /// '.GetRuntimeVersion() Method'. First throws if the prototype, MemberName or member
        /// details is missing, which fails the file.
        /// </summary>
        private void UpdatePropertiesValue(XElement connectableMethod, string methodName,
            XAttribute displayNameAttribute)
        {
            displayNameAttribute.Value = methodName;
            var connectableNodeProtoType =
                connectableMethod.Descendants().First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
            var connectableNodeName = connectableNodeProtoType.Descendants().First(c => c.Name.LocalName == "MemberName")
                .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
            connectableNodeName.Value = methodName;
            var connectableDetailNodeAttribute = connectableMethod.Descendants()
                .First(c => c.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)
                .Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First();
            connectableDetailNodeAttribute.Value = "." + methodName + "() Method";
        }
    }
}
