/*
 * Rewrites every project design file with the automation extension so that its entry point, exit
 * point and their connections use the new member names and types. Run loads each file as XML,
 * renames entry point members to 'Run', and rewrites message-detail type and assembly references
 * on the DynamicMethodInfo, its params, the exit point and proxied types through
 * IUpdateTypeReference. It also adds a serialized HiddenTypeProxy block under the entry point's
 * Controls items for each output param and for a non-void exit 'Result'. It then gathers
 * ConnectableProperties that point at hidden type proxies into a per-file Id-to-member-name
 * dictionary, which UpdateConnectionBlock consumes to rewrite matching ConnectionBlock nodes, and
 * saves the document back. The mProjectFile, mIsMsgWritten and mIsDefaultMsg fields are reset per
 * file and link LogMessage to UpgradeProcessCompleted, so a file's closing message appears only if
 * some change message was logged for it.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// UpgradeEntryExitPointStep encapsulates all logic required to upgrade the entry and exit point node of
    /// the design component.
    /// </summary>
    [RaltaRix.Service(typeof(IUpgradeEntryExitPointStep))]
    public class UpgradeEntryExitPointStep : BaseStep, IUpgradeEntryExitPointStep
    {
        #region  Private Members
        /// <summary>
        /// Supplies the project file list that Run filters by extension.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Loads and saves the raw text of each design file; Save is only reached when every update
        /// for that file finished without throwing.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Performs every type and assembly name rewrite in this step; it is handed attributes that
        /// are null whenever the looked-up node or attribute is absent.
        /// </summary>
        private readonly IUpdateTypeReference mUpdateTypeReference;
        /// <summary>
        /// File currently being processed, read by LogMessage for its once-per-file header line.
        /// </summary>
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Set by any LogMessage call for the current file; UpgradeProcessCompleted checks it to
        /// decide whether to report the file as updated.
        /// </summary>
        private bool mIsDefaultMsg = false;
        /// <summary>
        /// Guards the per-file debug header so it is written before the first information message
        /// and only once per file.
        /// </summary>
        private bool mIsMsgWritten = false;
        /// <summary>
        /// Prefix of generated proxy names with a counter appended, e.g. counter 2 gives
        /// 'HiddenTypeProx2'. UpdateConnectableProperties matches ids on this prefix with Contains,
        /// so ids containing 'HiddenTypeProxy' match as well.
        /// </summary>
        private const string HIDDEN_TYPE_PROXY = "HiddenTypeProx";
        private const string COMPONENT_REFERENCE = "ComponentReference";
        private const string LOCAL_SCOPE = "Local";
        /// <summary>
        /// Member name written into alias names, member details, component names, instance names
        /// and the DynamicMethodInfo aliasName.
        /// </summary>
        private const string ENTRY_POINT_NAME = "Run";
        private const string DYNAMIC_TYPE_PROPERTY = "Property";
        private const string INSTANCE_NAME = "Instance";
        private const string VISIBILITY_HIDDEN = "AlwaysHidden";
        private const string DYNAMIC_MEMBERS = "DynamicMembers";
        private const string PARAM_ELEMENT = "param";
        private const string ALIAS_NAME_ATTRIBUTE = "aliasName";
        private const string PARAM_TYPE = "paramType";
        private const string OUTPUT_PARAMETER = "isOut";
        /// <summary>
        /// Value given to the exit point's MemberDetails.
        /// </summary>
        private const string EXIT_PARAMETER = "Exit1";
        private const string NAME_ATTRIBUTE = "name";
        private const string READ_ATTRIBUTE = "canRead";
        private const string WRITE_ATTRIBUTE = "canWrite";
        private const string VISIBILITY_ATTRIBUTE = "visibility";
        private const string CONNECTION_BLOCK = "ConnectionBlock";
        private const string INSTANCE_NAME_ELEMENT = "InstanceName";
        private const string FITTING_BLOCK_THIS_ATTRIBUTE = "This";
        private const string ACTUAL_TEXT_ATTRIBUTE = "ActualText";
        private const string INSTANCE_TYPE_NAME_ELEMENT = "InstanceTypeName";
        private const string ENTRY_POINT = "RaltaRix.Automation.EntryPoint";
        private const string COMPONENT_NAME = "ComponentName";
        private const string MEMBER_NAME = "MemberName";
        private const string CONNECTABLE_PROPERTIES_INSTANCE_UNIQUE_ID = "InstanceUniqueId";
        private const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
        private const string DISPLAY_NAME = "DisplayName";
        private const string ENTRY_POINT_ITEMS = "Items";
        private const string CONTENT_NODE = "Content";
        private const string CONTENT_NAME_ATTRIBUTE = "Name";
        /// <summary>
        /// Visibility applied to every matched param's DynamicPropertyInfo, for input and output
        /// params alike.
        /// </summary>
        private const string VISIBILITY_DEFAULT_ON = "DefaultOn";
        private const string DYNAMIC_PROPERTY_INFO = "RaltaRix.DynamicMembers.DynamicPropertyInfo";
        private const string ALIAS_NAME = "AliasName";
        private const string RESULT_PARAM = "Result";
        private const string TYPE_PARAM = "type";
        private const string RETURN_TYPE = "Void";
        private const string CONTROL_ATTRIBUTE = "Controls";
        /// <summary>
        /// Same text as ALIAS_NAME_ATTRIBUTE; this one is used for the attribute set on the
        /// DynamicMethodInfo node, while the other reads a param's alias.
        /// </summary>
        private const string DYNAMIC_METHOD_INFO_ALIAS_NAME = "aliasName";
        private const string MEMBER_DETAILS = "MemberDetails";
        private const string DYNAMIC_METHOD_INFO = "RaltaRix.DynamicMembers.DynamicMethodInfo";
        private const string CONNECTABLE_PROPERTIES_UNIQUE_ID = "Id";
        /// <summary>
        /// Searched for, case-insensitively and as a substring, in a DynamicMethodInfo's
        /// blockTypeName when the file has no entry point node; a match removes that node.
        /// </summary>
        private const string BLOCK_TYPE_NAME = "RaltaRix.Automation.Design.ConnectionBlocks.EntryPointExecuteBlock";
        #endregion
        
        /// <summary>
        /// Initializes a new instance of the UpgradeEntryExitPointStep class
        /// </summary>
        /// <param name="projectHelper">Reference to IProjectHelper instance</param>
        /// <param name="persistenceService">Reference to IPersistenceService</param>
        /// <param name="logger">Reference to IConsoleLogger</param>
        public UpgradeEntryExitPointStep(IProjectHelper projectHelper, IPersistenceService persistenceService, Torrovio.Tools.Services.IConsoleLogger logger, IUpdateTypeReference updateTypeReference)
            :base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mUpdateTypeReference = updateTypeReference;
        }

        #region Overrides
        /// <summary>
        /// Gets the name of this ILegacyUpgradeStep processor
        /// </summary>
        public override string Name
        {
            get { return "Update Entry & Exit point"; }
        }

        /// <summary>
        /// Gets the description of what this ILegacyUpgradeStep implementation
        /// will do when it's run.
        /// </summary>
        public override string RunDescription
        {
            get { return "Update Entry & Exit point parameter of design component files."; }
        }
        
        /// <summary>
        /// Gets the Flag for running this step
        /// </summary>
        public override string OptionsFlag
        {
            get { return "UpdateEntryExitParameter"; }
        }
        #endregion

        #region Run
        /// <summary>
        /// Execute this upgrade step.
        /// </summary>
        public override StepResult Run()
        {
            // Only files whose extension equals the automation extension constant from
            // UpgradeConsts, ignoring letter case, are processed.
            var designFiles = mProjectHelper.GetProjectFiles().Where(f => Path.GetExtension(f)
                .Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));

            // Becomes false on the first failing file but does not stop the loop; the remaining
            // files are still upgraded, and the step then reports Error instead of Success.
            bool hasRun = true; // Track success/failure of each file
            
            foreach (var file in designFiles) 
            {
                try
                {
                    // Numbers the HiddenTypeProxy blocks for this file; it restarts at 1 per file
                    // and advances once per param element, not only for output params. Example:
                    // params A, B (isOut) and C give B the name 'HiddenTypeProx2', and the counter
                    // ends at 4, which the exit point's Result proxy then uses.
                    int hiddenProxyTypeCounter = 1;
                    // Filled by UpdateConnectableProperties and read by UpdateConnectionBlock; a
                    // fresh dictionary per file keeps the ids of one file from matching connection
                    // blocks in another.
                    var connectableBlocksDictionary = new Dictionary<string, string>();
                    // Reset before any logging so the header and completion state of the previous
                    // file do not carry over.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = file; //Keeping the Proj file in a field for better logging output
                    string content = mPersistenceService.Load(file);
                    // Parse is called through an extension on a new XDocument and its result is
                    // kept; every later helper edits this one tree in place before it is
                    // serialized and saved.
                    XDocument xDocument = new XDocument().Parse(content);
                    XElement rootNode = xDocument.Root;
                    // Only the first entry point anywhere in the tree is handled; when there is
                    // none, the entry-point helpers below return early on null and change nothing.
                    XElement entryPointNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ENTRY_POINT);
                    // Only edits attribute values of existing nodes, so it does not change what
                    // the searches below find.
                    UpdateEntryPointBlock(entryPointNode);
                    XElement controlContentNode = entryPointNode?.Descendants().FirstOrDefault(n => n.Name.LocalName == CONTENT_NODE
                      && n.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value == CONTROL_ATTRIBUTE);
                    XElement dynamicMethodInfoNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DYNAMIC_METHOD_INFO);
                    // Lazy query over the params of the first DynamicMethodInfo; it is enumerated
                    // by Any and again by the loop below, and is null when no DynamicMethodInfo
                    // exists.
                    IEnumerable<XElement> entryPointParamNodes = dynamicMethodInfoNode?.Descendants().Where(n => n.Name.LocalName == PARAM_ELEMENT);

                    // A Controls content with an empty Items child is created only when the entry
                    // point lacks one and there is at least one param, giving output-param proxies
                    // a place to go; with no params nothing is added.
                    if(controlContentNode == null && entryPointParamNodes!=null && entryPointParamNodes.Any())
                    {
                        XElement content_Node = new XElement(CONTENT_NODE, new XAttribute(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROL_ATTRIBUTE));
                        content_Node.Add(new XElement(ENTRY_POINT_ITEMS));
                        entryPointNode?.Add(content_Node);
                        LogMessage($"Added content name - controls nodes inside entry point block");
                        controlContentNode = content_Node;
                    }
                    else if (entryPointNode == null && dynamicMethodInfoNode != null)
                    {
                        // Check the value of 'blockTypeName' and remove the node if it contains the right value
                        string blockTypeName = dynamicMethodInfoNode.Attribute("blockTypeName").Value;
                        // IndexOf with OrdinalIgnoreCase acts as a case-insensitive contains test,
                        // so a blockTypeName that merely includes the type name also matches.
                        if (blockTypeName.IndexOf(BLOCK_TYPE_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            dynamicMethodInfoNode.Remove();
                        }
                    }
                    // Looked up after the creation step above so that a Controls content added
                    // just now, with its Items child, can be found; output-param proxies are
                    // appended to this Items element.
                    XElement controlOperationsContentNode = entryPointNode?.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONTENT
                       && n.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value == CONTROL_ATTRIBUTE)?.Descendants().FirstOrDefault(n => n.Name.LocalName == ENTRY_POINT_ITEMS);

                    dynamicMethodInfoNode?.SetAttributeValue(DYNAMIC_METHOD_INFO_ALIAS_NAME, ENTRY_POINT_NAME); //Change value of Aliasname of dynamicmethodinfo node
                    XAttribute dynamicMethodInfoReturnType = dynamicMethodInfoNode?.Attribute("returnType");
                    mUpdateTypeReference.ReplaceTypeValue(dynamicMethodInfoReturnType, DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, DesignCompXmlConsts.MESSAGE_DETAILS); //Replace the datatype of the return type

                    XAttribute dynamicMethodInfoReturnTypeAssembly = dynamicMethodInfoNode?.Attribute("returnTypeAssembly");
                    mUpdateTypeReference.ReplaceTypeValue(dynamicMethodInfoReturnTypeAssembly, "RaltaRix.ApplicationFramework, Version=19.1.0.0", DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY); //Replace the assembly value of the return type
                    if (entryPointParamNodes != null)
                    {
                        foreach (var paramNode in entryPointParamNodes)
                        {
                            // A param without a name attribute is skipped entirely, though the
                            // counter still advances for it.
                            string paramName = paramNode.Attribute(NAME_ATTRIBUTE)?.Value; 
                            if (paramName != null)
                            {
                                // Kept as an attribute reference: ReplaceTypeValue is applied to
                                // it first, and the output branch then reads paramType?.Value, so
                                // the proxy receives whatever value the attribute holds after that
                                // call.
                                XAttribute paramType = paramNode.Attribute(PARAM_TYPE);
                                mUpdateTypeReference.ReplaceTypeValue(paramType, DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, DesignCompXmlConsts.MESSAGE_DETAILS);
                                mUpdateTypeReference.ReplaceTypeValue(paramNode.Attribute("paramTypeAssembly"), "RaltaRix.ApplicationFramework, Version=19.1.0.0", DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY);
                                // Output detection is an exact, case-sensitive comparison with
                                // "True"; any other value, or a missing isOut attribute, treats
                                // the param as an input.
                                if (paramNode.Attribute(OUTPUT_PARAMETER)?.Value == "True")
                                {
                                    string aliasName = paramNode.Attribute(ALIAS_NAME_ATTRIBUTE)?.Value;
                                    string paramTypeValue = paramType?.Value;
                                    // The proxy is built as an object and turned into XML through
                                    // SerializeToXElement rather than assembled node by node.
                                    AutomationHiddenTypeProxy paramBlockUsingSerialization = new AutomationHiddenTypeProxy();
                                    CreateHiddenTypeProxyBlock(paramBlockUsingSerialization, hiddenProxyTypeCounter, aliasName, paramTypeValue);
                                    controlOperationsContentNode?.Add(SerializeToXElement(paramBlockUsingSerialization));
                                    LogMessage($"Added HiddenTypeProxyNode inside EntryPointBlock for OUTPUT param -'{aliasName}' ");
                                    // Output params become readable and writable in the entry
                                    // point's matching DynamicPropertyInfo; the else branch makes
                                    // inputs read-only.
                                    UpdateReadWriteProperties(entryPointNode, paramName, true);
                                }
                                else
                                {
                                    UpdateReadWriteProperties(entryPointNode, paramName, false);
                                }
                                // Called for each named param, so it rescans all hidden proxies
                                // under the entry point each time; it runs after the Add above so
                                // the proxy just added is covered too.
                                UpdateProxiedTypeName(entryPointNode); //Update proxied type name inside HiddenTypeProxy nodes
                            }
                            hiddenProxyTypeCounter++;
                        }
                    }
                    // Receives the counter value after the loop, so the exit point's Result proxy
                    // is numbered past every param position.
                    UpdateExitPointBlock(rootNode, controlContentNode, entryPointNode, hiddenProxyTypeCounter);
                    // Must run before UpdateConnectionBlock, which only acts on the ids this call
                    // puts into the dictionary.
                    UpdateConnectableProperties(rootNode, connectableBlocksDictionary);
                    UpdateConnectionBlock(rootNode, connectableBlocksDictionary);
                    // The document is saved even when none of the updates matched anything.
                    string serializedContent = xDocument.Serialize();
                    mPersistenceService.Save(file, serializedContent);
                    
                   
                }
                catch (Exception ex)
                {
                    hasRun = false;
                    // The exception is logged with the file name and the loop moves on; Save is
                    // skipped for this file, so its stored content is left as loaded.
                    LogError<UpgradeEntryExitPointStep>(ex, $"Error while updating EntryExitPoint for '{file}'.");
                }
                // Runs after both success and failure; it only writes when LogMessage was called
                // for this file.
                UpgradeProcessCompleted($"Updated EntryExit Point for '{file}'");
            }
            return hasRun ? StepResult.Success : StepResult.Error;

        }
        #endregion

        #region  Private Methods

        /// <summary>
        /// Logs default debug and Infomation message for each design file/component 
        /// </summary>
        /// <param name="message">string message</param>
        public void LogMessage(string message)
        {
            // Marks the current file as changed for UpgradeProcessCompleted before anything is
            // written.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten) 
            { 
               LogDebug<UpgradeEntryExitPointStep>($"Started Updating EntryExit Point for '{mProjectFile}'");
               mIsMsgWritten = true;
            }
            LogInformation<UpgradeEntryExitPointStep>(message);            
        }

        /// <summary>
        /// logs default verbose message only if 'LogMessage()' method has been called
        /// </summary>
        /// <param name="message">string message</param>
        public void UpgradeProcessCompleted (string message)
        {
            // mIsDefaultMsg is reset in Run before each file, so this reflects only the file just
            // processed.
            if (mIsDefaultMsg) { LogInformation<UpgradeEntryExitPointStep>(message); }
        }


        /// <summary>
        /// Updates the value attribute of ProxiedTypeName nodes inside the EntryPoint node
        /// </summary>
        /// <param name="entryPointNode">XElement Node</param>
        private void UpdateProxiedTypeName(XElement entryPointNode)
        {
            if (entryPointNode == null)
            {
                return;
            }
            // Materialized with ToArray so the set of proxies is fixed before their attributes are
            // edited.
            var hiddenProxyNodes = entryPointNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.HIDDEN_PROXY).ToArray();
            foreach (var hiddenProxyNode in hiddenProxyNodes)
            {
                var proxiedTypeName = hiddenProxyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == "ProxiedTypeName");
                // Unlike the other rewrites, the replacement here is the type name followed by ',
                // ' and the controls assembly name in one string; a proxy without ProxiedTypeName
                // passes null.
                mUpdateTypeReference.ReplaceTypeValue(proxiedTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE), DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, $"{DesignCompXmlConsts.MESSAGE_DETAILS}, {DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY}");
            }
        }

        /// <summary>
        /// Updates AliasName and MemberDetails Value nodes and ComponentName and DisplayName values inside EntryPoint Node
        /// </summary>
        /// <param name="entryPointNode"></param>
        private void UpdateEntryPointBlock(XElement entryPointNode)
        {
            if (entryPointNode == null)
            {
                return;
            }
            // Only the first AliasName and the first MemberDetails descendant are changed, and
            // both get 'Run'.
            var aliasNameNode = entryPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == ALIAS_NAME);
            aliasNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENTRY_POINT_NAME);

            var memberDetailsNode = entryPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == MEMBER_DETAILS);
            memberDetailsNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENTRY_POINT_NAME);
            // Logged whether or not the nodes existed, so any file with an entry point counts as
            // updated.
            LogMessage("Updating AliasName & MemberDetails Value to 'Run' for EntryPoint Node");
            var componentNode = entryPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == COMPONENT_NAME);
            // ComponentName and DisplayName are set to the literal '<No Instance>';
            // SetAttributeValue adds the value attribute when it is missing.
            componentNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "<No Instance>");
            var displayNameNode = entryPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DISPLAY_NAME);
            displayNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "<No Instance>");
            LogMessage("Updating ComponentName & DisplayName Value to '<No Instance>' for EntryPoint Node");
        }

        /// <summary>
        ///  Creates a simple HiddenTypeProxy block
        /// </summary>
        /// <param name="hiddenTypeProxyNode">XElement node</param>
        /// <param name="counter">integer representing number the hidden type proxy block</param>
        /// <param name="aliasName">Name of alias</param>
        /// <param name="paramType">Datatype of param</param>
        private void CreateHiddenTypeProxyBlock(AutomationHiddenTypeProxy hiddenTypeProxyNode, int counter, string aliasName, string paramType)
        {
            // Name and Id both derive from the same prefix-plus-counter string, so the counter is
            // what tells proxies in one file apart.
            hiddenTypeProxyNode.Name = HIDDEN_TYPE_PROXY + counter.ToString();
            hiddenTypeProxyNode.Id = global::RaltaRix.Design.ComponentIdentity.Generate(HIDDEN_TYPE_PROXY + counter.ToString()).ToString();
            hiddenTypeProxyNode.AliasName = new AliasName { Value = aliasName };
            // Every proxy is parented to a component reference named 'EntryPoint1', for output
            // params and for the exit Result alike.
            hiddenTypeProxyNode.Parent = new Parent { Value = COMPONENT_REFERENCE, Name = "EntryPoint1" };
            hiddenTypeProxyNode.ProxiedTypeName = new ProxiedTypeName { Value = paramType };
            hiddenTypeProxyNode.Scope = new Scope { Value = LOCAL_SCOPE, Extended = "True" };
            hiddenTypeProxyNode.UseAlias = new UseAlias { Value = "True" };
            // The proxy's single dynamic member is a hidden, readable and writable 'Instance'
            // property typed with the param's type, so that type appears both here and in
            // ProxiedTypeName.
            var dynamicPropInfo = new DynamicPropertyInfo
            {
                DynamicType = DYNAMIC_TYPE_PROPERTY,
                Name = INSTANCE_NAME,
                CanRead = "True",
                CanWrite = "True",
                Type = paramType,
                AliasName = INSTANCE_NAME,
                ShouldSerialize = "False",
                Visibility = VISIBILITY_HIDDEN,
                Source = string.Empty,
                BlockTypeName = string.Empty
            };

            // The content carries the DynamicMembers name with that one property as its items.
            hiddenTypeProxyNode.Content = new Content
            {
                Name = DYNAMIC_MEMBERS,
                Items = new Items { DynamicPropertyInfo = dynamicPropInfo }
            };
        }

        /// <summary>
        /// Updates the exit point block 
        /// </summary>
        /// <param name="rootNode">root node of automation file</param>
        /// <param name="controlContentNode">controls node</param>
        /// <param name="entryPointNode">entry point node</param>
        /// <param name="hiddenTypeProxyCounter">Hidden Type Proxy counter</param>
        private void UpdateExitPointBlock(XElement rootNode, XElement controlContentNode, XElement entryPointNode, int hiddenTypeProxyCounter)
        {
            // Only the first exit point is updated; files without one get no Result proxy.
            XElement exitPointNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.EXIT_POINT);
            if (exitPointNode == null)
            {
                return;
            }
            XElement exitPointNodeComponentName = exitPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == COMPONENT_NAME);
            // ComponentName becomes 'Run' and MemberDetails becomes 'Exit1'.
            exitPointNodeComponentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENTRY_POINT_NAME);
            var exitPointNodeMemberDetails = exitPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == MEMBER_DETAILS);
            exitPointNodeMemberDetails?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, EXIT_PARAMETER);
            LogMessage($"Updating AliasName Value to 'Run' & MemberDetails Value to 'Exit1' for EntryPoint Node");
            // Only the first DynamicPropertyInfo under the exit point is examined; the Result
            // check below applies to that one node.
            XElement dynamicPropInfoNode = exitPointNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DYNAMIC_PROPERTY_INFO);
            if (dynamicPropInfoNode == null)
            {
                return;
            }
            XAttribute typeAttribute = dynamicPropInfoNode.Attribute(TYPE_PARAM);
            mUpdateTypeReference.ReplaceTypeValue(typeAttribute, DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, DesignCompXmlConsts.MESSAGE_DETAILS);

            XAttribute typeAssemblyAttribute = dynamicPropInfoNode.Attribute("typeAssembly");
            mUpdateTypeReference.ReplaceTypeValue(typeAssemblyAttribute, "RaltaRix.ApplicationFramework, Version=19.1.0.0", DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY);
            // Read after ReplaceTypeValue so the proxy built below uses the value left by that
            // call.
            string typeAttributeValue = typeAttribute?.Value;
            if (string.IsNullOrWhiteSpace(typeAttributeValue))
            {
                return;
            }
            // A proxy is added only for a property named exactly 'Result' whose type does not
            // contain 'Void'; e.g. 'System.Void' returns here, while a message-details type
            // continues.
            if (dynamicPropInfoNode.Attribute(NAME_ATTRIBUTE)?.Value != RESULT_PARAM || typeAttributeValue.Contains(RETURN_TYPE))
            {
                return;
            }
            LogMessage($"Adding HiddenTypeProxy Node for 'Result' param inside EntryPoint Block");
            AutomationHiddenTypeProxy paramBlockUsingSerialization = new AutomationHiddenTypeProxy();
            var aliasNameValue = dynamicPropInfoNode.Attribute(ALIAS_NAME_ATTRIBUTE)?.Value;
            CreateHiddenTypeProxyBlock(paramBlockUsingSerialization, hiddenTypeProxyCounter, aliasNameValue, typeAttributeValue);
            // When a Controls content exists, the proxy goes into its first Items descendant; if
            // that Items is absent, nothing is added.
            if (controlContentNode!=null && controlContentNode.Attribute(CONTENT_NAME_ATTRIBUTE)?.Value == CONTROL_ATTRIBUTE)
            {
                var controlContentNodeItems = controlContentNode.Descendants().FirstOrDefault(n => n.Name.LocalName == ENTRY_POINT_ITEMS);
                if (controlContentNodeItems != null) { controlContentNodeItems.Add(SerializeToXElement(paramBlockUsingSerialization)); }
            }
            else
            {
                // Otherwise a complete Controls content is serialized with the proxy as its only
                // item and appended to the entry point, with the Capacity value set to 4 here.
                var content = new ContentControl()
                {
                    Name = CONTROL_ATTRIBUTE,
                    Capacity = new Capacity() { Value = 4 },
                    Items = new ContentItems() { AutomationHiddenTypeProxy = paramBlockUsingSerialization }
                };
                entryPointNode?.Add(SerializeToXElement(content));
            }
        }

        /// <summary>
        /// Updates ReadWrite properties inside the EntryPoint block
        /// </summary>
        /// <param name="entryPointNode">XElement Node</param>
        /// <param name="value">Name of param</param>
        /// <param name="isOut">boolean</param>
        private void UpdateReadWriteProperties(XElement entryPointNode, string value, bool isOut)
        {
            if (entryPointNode == null)
            {
                return;
            }
            // Every DynamicPropertyInfo under the entry point whose name equals the param name is
            // updated, not just the first.
            IEnumerable<XElement> dynamicPropInfoNodes = entryPointNode.Descendants().Where(n => n.Name.LocalName == DYNAMIC_PROPERTY_INFO);
            foreach (var dynamicPropInfoNode in dynamicPropInfoNodes)
            {
                if (dynamicPropInfoNode.Attribute(NAME_ATTRIBUTE)?.Value != value)
                {
                    continue;
                }
                // Output gets canRead and canWrite 'True'; input gets canRead 'True' and canWrite
                // 'False'. The attributes are assigned directly, so nodes missing them make the
                // assignment throw and fail the whole file through Run's catch.
                if (isOut)
                {
                    dynamicPropInfoNode.Attribute(WRITE_ATTRIBUTE).Value = "True";
                    dynamicPropInfoNode.Attribute(READ_ATTRIBUTE).Value = "True";
                    LogMessage($"Inside DynamicPropertyInfo block, Updating OUTPUT param-'{dynamicPropInfoNode.Attribute(NAME_ATTRIBUTE)?.Value}', Read value -'{dynamicPropInfoNode.Attribute(READ_ATTRIBUTE).Value}' & Write value -'{dynamicPropInfoNode.Attribute(WRITE_ATTRIBUTE).Value}' and Visiblity to '{VISIBILITY_DEFAULT_ON}' ");
                }
                else
                {
                    dynamicPropInfoNode.Attribute(READ_ATTRIBUTE).Value = "True";
                    dynamicPropInfoNode.Attribute(WRITE_ATTRIBUTE).Value = "False";
                    LogMessage($"Inside DynamicPropertyInfo block, Updating INPUT param-'{dynamicPropInfoNode.Attribute(NAME_ATTRIBUTE)?.Value}', Read value -'{dynamicPropInfoNode.Attribute(READ_ATTRIBUTE).Value}' & Write value -'{dynamicPropInfoNode.Attribute(WRITE_ATTRIBUTE).Value}' and Visiblity  to '{VISIBILITY_DEFAULT_ON}' ");
                }
                // Visibility is set to 'DefaultOn' in both cases, replacing any previous value.
                dynamicPropInfoNode.Attribute(VISIBILITY_ATTRIBUTE).Value = VISIBILITY_DEFAULT_ON;
            }
        }

        /// <summary>
        /// Updates connection block node value
        /// </summary>
        /// <param name="rootNode">root nodeof the file</param>
        /// <param name="connectionBlocksDictionary">dictionary</param>
        private void UpdateConnectionBlock(XElement rootNode, Dictionary<string, string> connectionBlocksDictionary)
        {
            // For each ConnectionBlock, only its first ConnectableUniqueId is compared against
            // every dictionary key.
            IEnumerable<XElement> connectionBlocks = rootNode.Descendants().Where(n => n.Name.LocalName == CONNECTION_BLOCK);
            foreach (var connectionBlock in connectionBlocks)
            {
                XElement connectableUniqueIDNode = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == CONNECTABLE_UNIQUE_ID);
                foreach (var blockConnectionUnqiueId in connectionBlocksDictionary)
                {
                    // Matching is by substring, so a key 'P1' also matches an id value 'P10', and
                    // a block whose id contains several keys is processed once per matching key.
                    if (connectableUniqueIDNode != null && connectableUniqueIDNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE).Value.Contains(blockConnectionUnqiueId.Key))
                    {
                        XElement instanceNameNode = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == INSTANCE_NAME_ELEMENT);
                        if (instanceNameNode != null)
                        {
                            // The element named 'This' gets the instance name as its ActualText
                            // and is then renamed to the member name recorded for the key; once
                            // renamed, a later key's search for 'This' no longer finds it.
                            XElement fittingBlockThis = connectionBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == FITTING_BLOCK_THIS_ATTRIBUTE);
                            if (fittingBlockThis != null)
                            {
                                string instanceNameNodeValue = instanceNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                                // Without an instance name value, the rest of this key's handling,
                                // including the instance name rewrite, is skipped and the next key
                                // is tried.
                                if (instanceNameNodeValue == null) {continue;}
                                fittingBlockThis.Attribute(ACTUAL_TEXT_ATTRIBUTE).Value = instanceNameNodeValue;
                                fittingBlockThis.Name = blockConnectionUnqiueId.Value;
                                LogMessage($"Updating Connection Block - Fitting block '{ACTUAL_TEXT_ATTRIBUTE}' value with {instanceNameNodeValue} and '{fittingBlockThis.Name}' with {blockConnectionUnqiueId.Value}");
                            }
                            // The instance name is overwritten with 'Run' only after its old value
                            // was copied into ActualText; swapping these steps would copy 'Run'
                            // instead.
                            instanceNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE).Value = ENTRY_POINT_NAME;
                            LogMessage($"Updating Connection Block - instance name '{instanceNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value}' with Run");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the connectable properties
        /// </summary>
        /// <param name="rootNode">root node of the file</param>
        /// <param name="connectionBlocksDictionary">dictionary</param>
        private void UpdateConnectableProperties(XElement rootNode, Dictionary<string, string> connectionBlocksDictionary)
        {

            // Only ConnectableProperties whose InstanceUniqueId value contains the proxy prefix
            // are touched.
            IEnumerable<XElement> connectablePropertiesNodes = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES);
            foreach (var connectablePropertyNode in connectablePropertiesNodes)
            {
                XElement instanceUniqueIdNode = connectablePropertyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == CONNECTABLE_PROPERTIES_INSTANCE_UNIQUE_ID);
                var instanceUniqueIdNodeValue = instanceUniqueIdNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (instanceUniqueIdNodeValue != null && instanceUniqueIdNodeValue.Contains(HIDDEN_TYPE_PROXY))
                {
                    XElement memberNameNode = connectablePropertyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == MEMBER_NAME);
                    if (memberNameNode != null)
                    {
                        var memberName = memberNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        // A member named 'This' also gets InstanceTypeName set to the entry point
                        // type name; every matching node gets ComponentName 'Run'.
                        if (memberName == FITTING_BLOCK_THIS_ATTRIBUTE)
                        {
                            XElement instanceTypeNameNode = connectablePropertyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == INSTANCE_TYPE_NAME_ELEMENT);
                            instanceTypeNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENTRY_POINT);
                        }
                        XElement componentNameNode = connectablePropertyNode.Descendants().FirstOrDefault(n => n.Name.LocalName == COMPONENT_NAME);
                        componentNameNode?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ENTRY_POINT_NAME);
                        LogMessage($"Updating Connectable Properties - ComponentName value with Run");
                        // Maps the node's Id attribute to its member name; Dictionary.Add throws
                        // on a repeated Id, which fails the file through Run's catch, and a
                        // missing Id adds no entry, so no connection block is rewritten for that
                        // node.
                        var connectablePropertiesId = connectablePropertyNode.Attribute(CONNECTABLE_PROPERTIES_UNIQUE_ID)?.Value;
                        if (connectablePropertiesId != null)
                        {
                            connectionBlocksDictionary.Add(connectablePropertiesId, memberName);
                        }
                    }
                }
            }
        }

        private XElement SerializeToXElement<T>(T value)
        {
            // An empty prefix-to-namespace entry stops XmlSerializer from writing its default xsi
            // and xsd namespace declarations on the root.
            var xmlSerializerNameSpaces = new XmlSerializerNamespaces(new[]
            {
                new XmlQualifiedName("")
            });

            // The runtime type is used, so the serializer follows the actual object rather than T.
            var xmlSerializer = new XmlSerializer(value.GetType());

            // No XML declaration is written, so the string parses as a plain element; indentation
            // uses STEP_RUN_LOGGING_MARGIN, and with CheckCharacters off the writer does not
            // reject invalid XML characters.
            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = STEP_RUN_LOGGING_MARGIN,
                OmitXmlDeclaration = true,
                CheckCharacters = false
            };

            // Create an empty string output for the XML writer - this will hold our
            // serialized object outputs.
            using (var stringWriter = new StringWriter())
            // Create ourselves an XML Writer with our format settings
            using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
            {
                // Go do the actual XML Serialization of our class instance
                xmlSerializer.Serialize(xmlWriter, value, xmlSerializerNameSpaces);
                
                // Parse the serialized string and return its root element.
                return new XDocument().Parse(stringWriter.ToString()).Root;
            }
        }
        #endregion
    }
}
