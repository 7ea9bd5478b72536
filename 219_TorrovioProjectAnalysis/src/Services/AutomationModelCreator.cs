/*
 * Reads an automation designer XML file and builds an AutomationModel for analysis. Link elements
 * become LinkModels, each direct child of the Component element becomes a host record keyed by its
 * Id, and each ConnectionBlock element is joined to its host record to form a
 * ConnectionBlockModel. The stages run in a fixed order because later ones read earlier results.
 * Links are collected before blocks so each block can pick up its input and output links, hosts
 * are collected before blocks so blocks can find them by id, and the part-id map is filled before
 * links are pointed at their target blocks. The eventsOnly flag limits host and block parsing to
 * event connectables and skips links, comments and the model-level requested properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Xml.Linq;
using System.Xml.XPath;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Controls;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.ProjectAnalysis.Services
{
    /// <summary>
    /// Implementation of AutomationModelCreator. Constructs AutomationModels
    /// from Robot designComponent and config XML files.
    /// </summary>
    [Service(typeof(IAutomationModelCreator), ServiceType.Singleton, SupportedContainers.WPF | SupportedContainers.Designer)]
    public class AutomationModelCreator : IAutomationModelCreator
    {
        #region Fields

        /// <summary>
        /// Element and attribute names the parser matches in the designer XML; some names serve as
        /// both a node and an attribute name, as PartID does.
        /// </summary>
        const string COMPONENT_NODE = "Component";
        const string CONTENT_NODE = "Content";
        const string DYNAMIC_MEMBERS_ATTRIB = "DynamicMembers";
        const string ID_ATTRIB = "Id";
        const string NAME_ATTRIB = "Name";
        const string VALUE_ATTRIB = "Value";
        const string PART_ID_ATTRIB = "PartID";
        const string PART_ID_NODE = "PartID";
        const string LEFT_NODE = "Left";
        const string TOP_NODE = "Top";
        const string BLOCK_NODE = "ConnectionBlock";
        const string CONNECTABLE_UNIQUE_ID_ATTRIB = "ConnectableUniqueId";
        const string INSTANCE_UNIQUE_ID_NODE = "InstanceUniqueId";
        const string INSTANCE_TYPE_NAME_NODE = "InstanceTypeName";
        const string INSTANCE_NAME_NODE = "InstanceName";
        const string COMPONENT_NAME_NODE = "ComponentName";
        const string DECISION_LINK_NODE = "DecisionEventLink";
        const string LINKS_NODE = "Links";
        const string FROM_NODE = "From";
        const string TO_NODE = "To";
        const string PORT_TYPE_ATTRIB = "PortType";
        const string PORT_NAME_ATTRIB = "PortName";
        const string PARENT_MEMBER_NAME = "ParentMemberName";
        const string DECISION_VALUE = "DecisionValue";
        const string EXECUTION_PORT_TYPE = "Event";
        const string COMMENTS_NODE = "Comments";
        const string TEXT_ATTRIB = "Text";
        /// <summary>
        /// Element name of the automator node. Its Name attribute becomes the model name, and for
        /// entry point blocks its DynamicMembers content supplies the member prototypes.
        /// </summary>
        const string AUTOMATOR = "RaltaRix.Automation.Automator";
        /// <summary>
        /// Substring looked for in the Value attribute of a ConnectionBlock child when only event
        /// blocks are wanted.
        /// </summary>
        const string CONNECTABLE_EVENT = "ConnectableEvent";
        const string DEFAULT_VALUES = "DefaultValues";

        private readonly IFileService mFileService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IAnalyzerManager mAnalyzerManager;
        private readonly ITypeConversionService mConversionService;
        private readonly ILogger mLogger;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILegacySerializer mLegacySerializer;
        /// <summary>
        /// Connectable types whose blocks are flagged as StartupBlock; Contains compares exact
        /// types, so subclasses of these types are not flagged.
        /// </summary>
        private readonly IEnumerable<Type> mStartupBlockTypes = new Type[] { typeof(ConnectableEvent), typeof(EntryPoint), typeof(LabelHost) };

        #endregion

        #region ctor

        /// <summary>
        /// All dependencies are stored as given and none is checked for null here; every parse
        /// result lives in locals of GetModelFromFile, so the instance keeps no per-call state.
        /// </summary>
        public AutomationModelCreator(IFileService fileService, IComponentInfoService componentInfoService, IAnalyzerManager analyzerManager, ITypeConversionService conversionService, ILogger logger, ITypeResolutionService typeResolutionService, ILegacySerializer legacySerializer)
        {
            mFileService = fileService;
            mComponentInfoService = componentInfoService;
            mAnalyzerManager = analyzerManager;
            mConversionService = conversionService;
            mLogger = logger;
            mTypeResolutionService = typeResolutionService;
            mLegacySerializer = legacySerializer;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructs an Automation Model from an XML file.
        /// </summary>
        /// <param name="fileInfo">Information about the component being analyzed</param>
        /// <param name="eventsOnly">Only populate event related information.</param>
        /// <returns>Returns the Automation Model</returns>
        public AutomationModel GetModelFromFile(FileInformation fileInfo, bool eventsOnly = false)
        {
            // Only a null argument is rejected here; failures while reading the file come from the
            // file service and are not caught in this method.
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            // The model is created before parsing so that even a malformed file returns an object
            // carrying the file's identity.
            AutomationModel model = new AutomationModel() { Id = new ComponentIdentity(fileInfo.Id) };
            string xml = mFileService.ReadAllText(fileInfo.Path);
            XDocument document;
            try
            {
                document = XDocument.Parse(xml);
            }
            catch (System.Xml.XmlException ex)
            {
                // Only XML syntax errors are caught; the model returned then has its Id set and
                // nothing else.
                mLogger.LogError<AutomationModelCreator>(StudioLoggerConsts.ANALYSIS, ex, "Error parsing designComponent file: '" + fileInfo.Path + "'");
                return model;
            }

            // The automator element is searched anywhere in the document; if it is absent, the
            // model name stays null.
            var automatorNode = document.Descendants().FirstOrDefault(e => e.Name == AUTOMATOR);
            model.Name = automatorNode?.Attribute(NAME_ATTRIB)?.Value;
            if (!eventsOnly)
            {
                // Get links
                var linksNode = document.Descendants().Where(e => e.Name == LINKS_NODE);
                if (linksNode != null)
                {
                    // Elements() over the matched sequence yields the direct children of every
                    // Links element, so links from several Links sections end up in one list, and
                    // a child's element name tells a decision link from an ordinary one.
                    foreach (XElement element in linksNode.Elements())
                    {
                        // SingleOrDefault throws when a link holds more than one From or To
                        // descendant. A missing node, or a PartID that is absent or not an
                        // integer, gives -1 for that part id; for example PartID="x7" yields -1.
                        var fromNode = element.Descendants().SingleOrDefault(e => e.Name == FROM_NODE);
                        var toNode = element.Descendants().SingleOrDefault(e => e.Name == TO_NODE);
                        // IsExecutionLink is true only when the From node's PortType equals Event
                        // exactly, because string == compares ordinally and is case-sensitive.
                        var link = new LinkModel()
                        {
                            PartId = int.TryParse(element.Attribute(PART_ID_ATTRIB)?.Value, out int linkPart) ? linkPart : -1,
                            FromPartId = int.TryParse(fromNode?.Attribute(PART_ID_ATTRIB)?.Value, out int fromId) ? fromId : -1,
                            ToPartId = int.TryParse(toNode?.Attribute(PART_ID_ATTRIB)?.Value, out int toId) ? toId : -1,
                            ToMemberName = toNode != null ? toNode.Attribute(PORT_NAME_ATTRIB)?.Value : null,
                            IsExecutionLink = fromNode?.Attribute(PORT_TYPE_ATTRIB)?.Value == EXECUTION_PORT_TYPE
                        };

                        // Decision links name their source member through ParentMemberName and
                        // carry the branch value in DecisionValue; ordinary links take the source
                        // member from PortName, the same attribute the target side uses.
                        if (element.Name == DECISION_LINK_NODE)
                        {
                            link.FromMemberName = fromNode?.Attribute(PARENT_MEMBER_NAME)?.Value;
                            link.DecisionValue = fromNode?.Attribute(DECISION_VALUE)?.Value;
                            link.IsDecisionLink = true;
                        }
                        else
                        {
                            link.FromMemberName = fromNode?.Attribute(PORT_NAME_ATTRIB)?.Value;
                        }

                        // Links are kept in document order; the block loop filters this list by
                        // part id, so the list must be complete before that loop runs.
                        model.Links.Add(link);
                    }
                }
            }

            // Get Component
            var componentNode = document.Descendants().Single(e => e.Name == COMPONENT_NODE);

            if (!eventsOnly)
            {
                // The first descendant in document order is the Component element's first child
                // element; the analyzer manager picks the properties to read from that element's
                // name.
                AddRequestedProperties(model, componentNode.Descendants().First());
            }

            // Get Blocks
            var connectableContainers = new Dictionary<string, ConnectableHostInfo>();
            // Host records are keyed by the child's Id attribute. In eventsOnly mode only
            // ConnectableEvent children are read, otherwise every direct child except the
            // automator; children without an Id are ignored in both cases.
            IEnumerable<XElement> connectableInstances;
            if (eventsOnly)
            {
                connectableInstances = componentNode.Elements().Where(e => e.Name == typeof(ConnectableEvent).FullName && e.Attribute(ID_ATTRIB) != null);
            }
            else
            {
                connectableInstances = componentNode.Elements().Where(e => e.Name != typeof(Automator).FullName && e.Attribute(ID_ATTRIB) != null);
            }

            foreach (XElement element in connectableInstances)
            {
                string connectableId = element.Attribute(ID_ATTRIB).Value;
                // Only the first child with a given Id is kept; a later child with the same Id is
                // skipped and never reaches Dictionary.Add.
                if (!connectableContainers.ContainsKey(connectableId))
                {
                    var instanceUniqueIdNode = element.Descendants().SingleOrDefault(e => e.Name == INSTANCE_UNIQUE_ID_NODE);
                    // A child without an InstanceUniqueId gets no host record; its identity is
                    // recorded as the file id and the child Id joined by a backslash, e.g. file id
                    // A and Id 5 give A\5. Blocks that point at such a child later become bare
                    // blocks.
                    if (instanceUniqueIdNode == null)
                    {
                        model.ComponentIds.Add(new ComponentIdentity(fileInfo.Id + @"\" + connectableId));
                        continue;
                    }

                    var instanceUniqueId = instanceUniqueIdNode.Attribute(VALUE_ATTRIB)?.Value;
                    string instanceTypeName = null;
                    var instanceTypeNameNode = element.Descendants().SingleOrDefault(e => e.Name == INSTANCE_TYPE_NAME_NODE);
                    if (instanceTypeNameNode != null)
                    {
                        instanceTypeName = instanceTypeNameNode.Attribute(VALUE_ATTRIB)?.Value;
                    }

                    // The element name is kept as the connectable type name, and the element
                    // itself is kept so block-level requested properties can be read from it
                    // later.
                    var containerNode = new ConnectableHostInfo(element.Name.ToString(), instanceUniqueId, instanceTypeName, element);
                    // The MemberPrototypes content is matched with SingleOrDefault and throws if
                    // the name repeats, while OtherEventSourceIds below uses FirstOrDefault and
                    // takes the first match.
                    var memberPrototypesProperty = element.Descendants().SingleOrDefault(e => e.Name == CONTENT_NODE && e.Attribute(NAME_ATTRIB)?.Value == "MemberPrototypes");
                    var memberPrototypesXmlElement = memberPrototypesProperty?.Elements().FirstOrDefault();

                    if (memberPrototypesXmlElement != null)
                    {
                        // The first child of that content element is passed to the legacy
                        // serializer together with the host's list, and its raw XML text is stored
                        // so blocks can carry it unchanged.
                        mLegacySerializer.ReadList(memberPrototypesXmlElement.CreateNavigator(), containerNode.MemberPrototypes);
                        containerNode.MemberPrototypesXml = memberPrototypesXmlElement.ToString();
                    }

                    var otherEventSourcesProperty = element.Descendants().FirstOrDefault(e => e.Name == CONTENT_NODE && e.Attribute(NAME_ATTRIB)?.Value == "OtherEventSourceIds");
                    // The same local is reused for the Items list of OtherEventSourceIds; when
                    // there is no Items element, the host's list stays empty.
                    memberPrototypesXmlElement = otherEventSourcesProperty?.Element("Items");
                    if (memberPrototypesXmlElement != null)
                    {
                        // Each item adds its Value attribute, and missing or whitespace-only
                        // values are dropped, e.g. items valued a, blank and b give [a, b].
                        var members = memberPrototypesXmlElement.Elements().Select(el => el.Attribute(VALUE_ATTRIB)?.Value).Where(v => !string.IsNullOrWhiteSpace(v));
                        containerNode.OtherEventSourceIds.AddRange(members);
                    }

                    connectableContainers.Add(connectableId, containerNode);
                }
            }

            // Get Comments
            if (!eventsOnly)
            {
                // As with links, the direct children of every Comments element are merged, and
                // each child becomes a comment block whose Text may be null.
                var comments = document.Descendants().Where(e => e.Name == COMMENTS_NODE);
                if (comments != null)
                {
                    foreach (XElement element in comments.Elements())
                    {
                        CommentBlockModel block = new CommentBlockModel()
                        {
                            Text = element?.Attribute(TEXT_ATTRIB)?.Value
                        };
                        model.Comments.Add(block);
                    }
                }
            }

            // Part-id map used only to resolve link targets at the end. Blocks without a host
            // record are never entered, and when two blocks share a part id the indexer keeps the
            // later one.
            var blocks = new Dictionary<int, ConnectionBlockModel>(10);
            IEnumerable<XElement> blockNodes;

            // if eventsOnly was specified, find all nodes in the model that hold the part id for the connectable block (the task service can include events
            // that cannot be automation uniquely identified
            if (eventsOnly)
            {
                // A ConnectionBlock is chosen when one of its direct children has a Value
                // containing ConnectableEvent; the Select then maps that child back to its
                // ConnectionBlock parent.
                var eventBlocks = document.Descendants().Where(e => e.Parent != null && e.Parent.Name == BLOCK_NODE && e.Attribute(VALUE_ATTRIB) != null && e.Attribute(VALUE_ATTRIB).Value.Contains(CONNECTABLE_EVENT));
                blockNodes = eventBlocks.Select(e => e.Parent);
            }
            else
            {
                blockNodes = document.Descendants().Where(e => e.Name == BLOCK_NODE);
            }

            foreach (XElement element in blockNodes)
            {
                // A block is skipped entirely, with no bare entry, when it lacks a
                // ConnectableUniqueId node, a value for it, or a PartID node; only a PartID value
                // that does not parse is tolerated, and it becomes -1.
                var connectableUniqueIdNode = element.Descendants().SingleOrDefault(e => e.Name == CONNECTABLE_UNIQUE_ID_ATTRIB);
                if (connectableUniqueIdNode == null)
                {
                    continue;
                }

                var connectableUniqueId = connectableUniqueIdNode.Attribute(VALUE_ATTRIB)?.Value;
                if (string.IsNullOrEmpty(connectableUniqueId))
                {
                    continue;
                }

                var partIdNode = element.Descendants().SingleOrDefault(e => e.Name == PART_ID_NODE);
                if (partIdNode == null)
                {
                    continue;
                }

                var connectableId = new ComponentIdentity(connectableUniqueId);
                if (!int.TryParse(partIdNode.Attribute(VALUE_ATTRIB)?.Value, out int blockId))
                {
                    blockId = -1;
                }

                var leftNode = element.Descendants().SingleOrDefault(e => e.Name == LEFT_NODE);
                // Left and Top become X and Y, and a missing node or non-integer value gives -1,
                // e.g. Left="12.5" yields -1 because int.TryParse rejects decimals.
                if (!int.TryParse(leftNode?.Attribute(VALUE_ATTRIB)?.Value, out int X))
                {
                    X = -1;
                }

                var topNode = element.Descendants().SingleOrDefault(e => e.Name == TOP_NODE);
                if (!int.TryParse(topNode?.Attribute(VALUE_ATTRIB)?.Value, out int Y))
                {
                    Y = -1;
                }

                // The host is looked up by the ChildId of the connectable unique id, which has to
                // equal the host element's Id attribute. If no host is found, the block is added
                // with only its PartId and gets no links, type or map entry.
                if (!connectableContainers.TryGetValue(connectableId.ChildId.ToString(), out ConnectableHostInfo hostInfo))
                {
                    model.Blocks.Add(new ConnectionBlockModel() { PartId = blockId });
                    continue;
                }

                var displayNameNode = element.Descendants().SingleOrDefault(e => e.Name == "DisplayName");
                var displayName = displayNameNode?.Attribute(VALUE_ATTRIB)?.Value;
                Type instanceType = null;

                // Resolution is called with throwOnError false and any exception is swallowed, so
                // an unknown instance type leaves InstanceType null while InstanceTypeName keeps
                // the text.
                try
                {
                    if (!string.IsNullOrWhiteSpace(hostInfo.InstanceTypeName))
                    {
                        instanceType = mTypeResolutionService.GetType(hostInfo.InstanceTypeName, false);
                    }
                }
                catch (Exception)
                {
                }

                string instanceName = null;
                var instanceNameNode = element.Descendants().SingleOrDefault(e => e.Name == INSTANCE_NAME_NODE);
                if (instanceNameNode != null)
                {
                    instanceName = instanceNameNode.Attribute(VALUE_ATTRIB)?.Value;
                }

                // The connectable element is searched again across the whole document by type name
                // and child Id to read ComponentName and DefaultValues; SingleOrDefault throws if
                // two elements match.
                var connectable = document.Descendants().SingleOrDefault(d => d.Name == hostInfo.TypeName && d.Attribute(ID_ATTRIB) != null && d.Attribute(ID_ATTRIB).Value == connectableId.ChildId?.ToString());
                var componentNameNode = connectable.Descendants().SingleOrDefault(e => e.Name == COMPONENT_NAME_NODE);
                var componentName = componentNameNode?.Attribute(VALUE_ATTRIB)?.Value;
                var defaultValuesNode = connectable.Descendants().SingleOrDefault(e => e.Name == DEFAULT_VALUES);
                var defaultValues = defaultValuesNode?.Attribute(VALUE_ATTRIB)?.Value;

                ComponentIdentity instanceUniqueId = null;
                // When the host's InstanceUniqueId is blank, instanceUniqueId stays null, so the
                // instance lookup below compares against null and matches no element.
                if (!string.IsNullOrWhiteSpace(hostInfo.InstanceUniqueId))
                {
                    instanceUniqueId = new ComponentIdentity(hostInfo.InstanceUniqueId);
                }
                bool isSensitive = false;
                XElement instance = null;

                // The instance lookup is wrapped because SingleOrDefault throws on duplicate
                // matches; any failure leaves the block marked as not sensitive.
                try
                {
                    instance = document.Descendants().SingleOrDefault(d => d.Name == hostInfo.InstanceTypeName && d.Attribute(ID_ATTRIB) != null && d.Attribute(ID_ATTRIB).Value == instanceUniqueId?.ChildId?.ToString());
                }
                catch (Exception)
                {
                }

                if (instance != null)
                {
                    var sensitiveNode = instance.Elements().SingleOrDefault(e => e.Name == "Sensitive");
                    var sensitive = sensitiveNode?.Attribute(VALUE_ATTRIB)?.Value;
                    // An absent or non-boolean Sensitive value leaves isSensitive false, because
                    // TryParse sets its out argument to false when it fails.
                    bool.TryParse(sensitive, out isSensitive);
                }

                // The block combines values from the ConnectionBlock element (part id, position,
                // display name, instance name), from the host record, and from the connectable
                // element found again above.
                ConnectionBlockModel block = new ConnectionBlockModel()
                {
                    PartId = blockId,
                    ConnectableType = mTypeResolutionService.GetType(hostInfo.TypeName, false),
                    ConnectableTypeName = hostInfo.TypeName,
                    ConnectableId = connectableId,
                    DisplayName = displayName,
                    ComponentName = componentName,
                    InstanceUniqueId = instanceUniqueId,
                    InstanceType = instanceType,
                    InstanceTypeName = hostInfo.InstanceTypeName,
                    InstanceName = instanceName,
                    MemberPrototypesXml = hostInfo.MemberPrototypesXml,
                    X = X,
                    Y = Y,
                    DefaultValues = defaultValues,
                    IsSensitive = isSensitive,
                    AdditionalEventSourceIds = hostInfo.OtherEventSourceIds
                };

                if (instanceUniqueId != null)
                {
                    // IsPlaceholder is stored only for blocks that reference an instance; blocks
                    // without one have no such key.
                    block.RequestedPropertyValues["IsPlaceholder"] = ExtendedProperty.IsPlaceholderUniqueId(instanceUniqueId);
                }

                // Prototypes that the component info service reports for this connectable are
                // added first, and type-specific prototypes from the XML are appended after them
                // below.
                var memberPrototypesPropValue = mComponentInfoService.GetPropertyValue<MemberPrototypeCollection>(block.ConnectableId, "MemberPrototypes");
                if (memberPrototypesPropValue != null)
                {
                    foreach (MemberPrototype mp in memberPrototypesPropValue)
                    {
                        block.MemberPrototypes.Add(mp);
                    }
                }

                ResolvedBlockMembers(block);

                // Enrichment by type: entry points take prototypes from the automator's
                // DynamicMembers content; labels, exit points and switch subclasses fall back to
                // the connectable element; events with extra sources get a fixed label.
                if (block.ConnectableType == typeof(EntryPoint))
                {
                    var memberPrototypeParent = automatorNode.Elements().SingleOrDefault(e => e.Name == CONTENT_NODE && e.Attribute(NAME_ATTRIB)?.Value == DYNAMIC_MEMBERS_ATTRIB);
                    if (memberPrototypeParent != null)
                    {
                        var memberPrototypeXML = memberPrototypeParent.Elements().FirstOrDefault();
                        block.MemberPrototypesXml = memberPrototypeXML.ToString();

                        var methods = new List<DynamicMethodInfo>();
                        mLegacySerializer.ReadList(memberPrototypeXML.CreateNavigator(), methods);
                        // Only the first dynamic method read becomes a prototype; any further
                        // methods in the list are not used.
                        DynamicMethodInfo method = methods.FirstOrDefault();
                        if (method != null)
                        {
                            block.MemberPrototypes.Add(new MemberPrototype(method));
                        }
                    }
                }
                else if (block.ConnectableType == typeof(LabelHost) || block.ConnectableType == typeof(ExitPoint) || block.ConnectableType?.IsSubclassOf(typeof(BaseSwitch)) == true)
                {
                    // The connectable element supplies DisplayName only when the ConnectionBlock
                    // element gave none.
                    if (string.IsNullOrWhiteSpace(block.DisplayName))
                    {
                        displayNameNode = connectable != null ? connectable.Descendants().SingleOrDefault(e => e.Name == "DisplayName") : null;
                        block.DisplayName = displayNameNode?.Attribute(VALUE_ATTRIB)?.Value;
                    }

                    // Members are read from the connectable's DynamicMembers content only when the
                    // host record supplied no prototype XML, so the host's MemberPrototypes
                    // content takes precedence.
                    if (string.IsNullOrWhiteSpace(block.MemberPrototypesXml))
                    {
                        var memberPrototypesConentNode = connectable != null ? connectable.Elements().SingleOrDefault(e => e.Name == CONTENT_NODE && e.Attribute(NAME_ATTRIB)?.Value == DYNAMIC_MEMBERS_ATTRIB) : null;
                        var memberPrototypesXmlElement = memberPrototypesConentNode?.Elements()?.FirstOrDefault();
                        List<MemberInfo> members = new List<MemberInfo>();
                        if (memberPrototypesXmlElement != null)
                        {
                            block.MemberPrototypesXml = memberPrototypesXmlElement.ToString();
                            mLegacySerializer.ReadList(memberPrototypesXmlElement.CreateNavigator(), members);
                        }

                        foreach (MemberInfo member in members)
                        {
                            block.MemberPrototypes.Add(new MemberPrototype(member));
                        }
                    }
                }
                else if (block.ConnectableType?.IsAssignableTo(typeof(ConnectableEvent)) == true)
                {
                    // An event with additional source ids shows a fixed label in place of its own
                    // display name.
                    if (block.AdditionalEventSourceIds.Any())
                    {
                        block.DisplayName = "Multiple Sources";
                    }
                }

                // The block is stored before links are attached; the final loop needs every hosted
                // block to be in this map.
                blocks[blockId] = block;

                // Block-level requested properties come from the host element, and the analyzer
                // manager selects them by that element's name.
                AddRequestedProperties(block, hostInfo.HostElement);

                // Links are matched to the block by part id alone, so a link whose From and To
                // part ids are both this block's part id appears in both lists.
                block.InputLinks.AddRange(model.Links.Where(l => l.ToPartId == block.PartId));
                block.OutputLinks.AddRange(model.Links.Where(l => l.FromPartId == block.PartId));

                block.StartupBlock = mStartupBlockTypes.Contains(block.ConnectableType);

                model.Blocks.Add(block);
            }

            // Linking to and from blocks
            foreach (LinkModel link in model.Links)
            {
                // Each link gets its target block from the part-id map; when no hosted block has
                // that part id, ToBlock is set to null.
                blocks.TryGetValue(link.ToPartId, out ConnectionBlockModel toBlock);
                link.ToBlock = toBlock;
            }

            // This runs last because it reads the finished block list.
            AddHostedIds(model);

            return model;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Host record built from a direct child of the Component element. It holds the raw element
        /// together with the type, instance and member values that blocks later copy.
        /// </summary>
        class ConnectableHostInfo
        {
            public string TypeName { get; }
            public string InstanceUniqueId { get; }
            public string InstanceTypeName { get; set; }
            public XElement HostElement { get; }
            public string MemberPrototypesXml { get; set; }
            public List<MemberPrototype> MemberPrototypes { get; } = new();
            public List<string> OtherEventSourceIds { get; } = new();

            public ConnectableHostInfo(string typeName, string instanceUniqueId, string instanceTypeName, XElement hostElement)
            {
                TypeName = typeName;
                InstanceUniqueId = instanceUniqueId;
                InstanceTypeName = instanceTypeName;
                HostElement = hostElement;
            }
        }

        private void ResolvedBlockMembers(ConnectionBlockModel blockModel)
        {
        }

        /// <summary>
        /// Hosted ids are the distinct non-empty instance ids of all blocks. Dependency ids are the
        /// distinct ParentId values of those ids other than the model's own Id, so instances hosted
        /// only by this model add no dependency.
        /// </summary>
        private void AddHostedIds(AutomationModel model)
        {
            model.HostedComponentIds.AddRange(model.Blocks.Where(b => !ComponentIdentity.IsNullOrEmpty(b.InstanceUniqueId)).Select(b => b.InstanceUniqueId).Distinct());
            var parentIds = model.HostedComponentIds.Select(id => id.ParentId).Distinct().Where(id => id != model.Id);
            model.DependencyIds.AddRange(parentIds);
        }

        /// <summary>
        /// Reads a block in document to discover data about the requested properties for the analysis.
        /// </summary> 
        /// <param name="model">Model to contain the requested properties</param>
        /// <param name="element">Element holding the property values</param>
        private void AddRequestedProperties(BaseAnalysisModel model, XElement element)
        {
            string elementName = element.Name.ToString();
            var requestedProperties = mAnalyzerManager.GetRequestedProperties(elementName);
            // The analyzer manager decides which properties to read, keyed by the element's name.
            foreach (RequestedProperty requestedProperty in requestedProperties)
            {
                // A node matches either by element name or as a Content element whose Name
                // attribute equals the property name; SingleOrDefault throws when the element
                // holds more than one match.
                XElement requestedPropertyNode = element.Descendants().SingleOrDefault(e => e.Name.ToString() == requestedProperty.PropertyName || (e.Name.ToString() == CONTENT_NODE && e.Attribute(NAME_ATTRIB)?.Value.ToString() == requestedProperty.PropertyName));
                if (requestedPropertyNode != null)
                {
                    object value;
                    // A Content node keeps its whole XML text as the value without conversion,
                    // while a simple node's Value goes through the conversion service to the
                    // requested type.
                    if (requestedPropertyNode.Name == CONTENT_NODE)
                    {
                        value = requestedPropertyNode.ToString();
                    }
                    else
                    {
                        string valueString = requestedPropertyNode.Attribute(VALUE_ATTRIB)?.Value;
                        // An empty or missing Value skips the property, so no key is added rather
                        // than a null entry.
                        if (string.IsNullOrEmpty(valueString))
                        {
                            continue;
                        }

                        value = mConversionService.ConvertTo(valueString, requestedProperty.PropertyType);
                    }

                    model.RequestedPropertyValues.Add(requestedProperty.PropertyName, value);
                }
            }
        }

        #endregion
    }
}
