/*
 * Upgrades legacy global containers and automations by moving their global items into one shared
 * Globals document, then rewriting every reference to those items. ProcessGlobals and
 * ProcessGlobalsInAutomation read each source file and merge its assembly info into the globals
 * root. They append one folder per source container under the given items node, and rename
 * clashing names. They give moved items new ids and record each old-to-new pair in ReplaceIDs and,
 * for scripts, in the script file information service. The ReplaceIds methods and
 * UpdateScriptFiles read those records, so they must run after processing. A failing file is
 * logged, clears mIsStepSuccessful, and the loop moves on to the next file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;
using System.Xml.Linq;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utility;
using Torrovio.Core;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using IPersistenceService = Torrovio.Shared.IPersistenceService;
using Torrovio.Tools.Services;
using DesignCompXmlConsts = Torrovio.LegacyUpgrade.Shared.Services.DesignCompXmlConsts;


namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// A <see cref="IGlobalsStep"/> that handling globals renaming during an automation/global container upgrade.
    /// </summary>
    /// <seealso cref="Torrovio.LegacyUpgrade.Shared.Steps.BaseGlobalsStep" />
    [Service(typeof(IGlobalsStep))]
    public class GlobalsStep : BaseGlobalsStep, IGlobalsStep
    {
        /// <summary>
        /// Shared lookup between script file names and their ids. UpdateScriptId writes new ids
        /// into it, and UpdateScriptFiles later reads them back to rename the script files on disk.
        /// </summary>
        private readonly IScriptFileInformationService mScriptFileInformationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalsStep"/> class.
        /// </summary>
        /// <param name="projectHelper">The project helper.</param>
        /// <param name="persistenceService">The persistence service.</param>
        /// <param name="knownFolderService">The known folder service.</param>
        /// <param name="upgradeHelper">The upgrade helper.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="logger">The logger service.</param>
        /// <param name="scriptFileInformationService">The script file information service instance.</param>
        /// <param name="xslTransformationService">The xslt transformation service instance.</param>
        public GlobalsStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IKnownFolderService knownFolderService, IUpgradeHelper upgradeHelper, IFileService fileService, IConsoleLogger logger, IScriptFileInformationService scriptFileInformationService, IXslTransformationService xslTransformationService) : base(projectHelper, persistenceService, knownFolderService, upgradeHelper, fileService, logger, xslTransformationService)
        {
            mScriptFileInformationService = scriptFileInformationService;
        }

        /// <summary>
        /// Processes globals in to the GlobalContainer project file.
        /// </summary>
        /// <param name="parentFolderName">Name of the parent folder.</param>
        /// <param name="globalsFiles">The global files.</param>
        /// <param name="globalsRootNode">A <see cref="XElement"/> of the Globals root node.</param>
        /// <param name="itemsNode">A <see cref="XElement"/> of the Globals Items node.</param>
        /// <returns>
        ///   True if xsd entries are removed from the globalContainer else False.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// globalsRootNode
        /// or
        /// itemsNode
        /// </exception>
        public override bool ProcessGlobals(string parentFolderName, IList<string> globalsFiles, ref XElement globalsRootNode, ref XElement itemsNode)
        {
            // Set once any element loses its schema entries, and never reset inside the loop. The
            // result is therefore true if any file in the list had entries removed.
            var schemaRemoved = false;
            if (itemsNode == null)
            {
                throw new ArgumentNullException(nameof(itemsNode));
            }

            if (globalsRootNode == null)
            {
                throw new ArgumentNullException(nameof(globalsRootNode));
            }

            // Both node arguments are checked before this point, so a null node throws even when
            // there is nothing to process. A null folder name or file list returns false without
            // touching any file. An empty folder name is still processed, just without a prefix.
            if (parentFolderName == null || globalsFiles == null)
            {
                return schemaRemoved;
            }
            // Each file is handled in its own try block, so one bad file does not stop the others.
            // A file that throws skips the delete below and stays on disk.
            foreach (var file in globalsFiles)
            {
                try
                {
                    this.LogDebug<GlobalsStep>($"Started processing global file '{file}' for the upgrade");
                    // First() throws when the component info or component node is missing. The
                    // catch below then marks the step unsuccessful for this file.
                    var content = mPersistenceService.Load(file);
                    var xDoc = new XDocument().Parse(content);

                    // Pull out the root element.
                    #region Process Assembly nodes
                    var docRootNode = xDoc.Root;
                    // ProcessAssemblyNodes receives the globals root by ref, so assembly info from
                    // every globals file builds up in the same shared root.
                    var assemblyNodes = docRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);
                    ProcessAssemblyNodes(ref globalsRootNode, assemblyNodes);
                    #endregion

                    // Process Component Node.
                    var componentNode = docRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                    // The global container element carries the folder name and the id used as the
                    // key prefix in ReplaceIDs. Every other sibling under the component node is
                    // treated as a global item.
                    var globalContainerNode = componentNode.Elements().First(n => n.Name.LocalName == GLOBAL_CONTAINER);

                    // Create the GlobalContainer Folder.
                    #region Create GlobalContainer folder
                    var globalContainerFolderName = globalContainerNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                    // The name is cleaned by GetValidName before the prefix is added. For example,
                    // parent "Proj" and container "Main" give "Proj_Main". An empty parent name
                    // leaves just "Main".
                    globalContainerFolderName = GetValidName(globalContainerFolderName);
                    if (!string.IsNullOrEmpty(parentFolderName))
                    {
                        globalContainerFolderName = $"{parentFolderName}_{globalContainerFolderName}";
                    }
                    #endregion

                    // Later joined with each item id to form the ReplaceIDs key. This is the same
                    // "container\\item" form that automation links and configuration names use to
                    // refer to the item.
                    var idAttribute = globalContainerNode.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;

                    // Now move the ProjectElement into the GlobalContainer.
                    var elementNodes = componentNode.Elements().Except(new List<XElement> { globalContainerNode }).ToList();
                    var itemsList = new List<XElement>();

                    foreach (var elementNode in elementNodes)
                    {
                        // The name can be null when the attribute is missing.
                        // UpdateElementNodeName then finds no match in mGlobalElements and returns
                        // it unchanged.
                        var elementNodeValue = elementNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).FirstOrDefault()?.Value;
                        var elementNodeName = UpdateElementNodeName(elementNodeValue, elementNode);
                        this.LogInformation<GlobalsStep>($"Added global element '{elementNodeName}' into Globals file for the upgrade");
                        var currentComponentId = elementNode.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;
                        // For example, container id "C1" and item id "Item-7" give the key
                        // "C1\\Item-7". The ReplaceIds methods look up exactly this form later.
                        var replaceId = idAttribute + "\\" + currentComponentId;
                        // Takes the part before the first '-', so "Item-7" gives "Item". An id
                        // without a dash is returned whole, so only an empty or blank id skips the
                        // item.
                        var itemName = ExtractSubElement(currentComponentId, '-', 0);
                        if (string.IsNullOrWhiteSpace(itemName)) { continue; }

                        // The new id is generated from the name prefix alone. The old suffix plays
                        // no part in it.
                        string updatedId = $"{ComponentIdentity.Generate(itemName)}";
                        // Recording the possibly renamed name here lets later items with the same
                        // name count it. That count is what UpdateElementNodeName uses to add a
                        // numeric suffix.
                        mGlobalElements.Add(elementNodeName);
                        // Legacy script items are not copied. They are replaced by a fresh script
                        // item element that carries only the name and id.
                        if (elementNode.Name.LocalName == LEGACY_SCRIPT_ITEM)
                        {
                            // Returns false when no registered script file matches. The item then
                            // keeps its old id in both the new element and ReplaceIDs, so the
                            // script file and its references stay consistent.
                            var status = UpdateScriptId(parentFolderName, file, elementNodeValue, currentComponentId, updatedId);
                            var itemNode = new XElement(SCRIPT_ITEM);
                            itemNode.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, elementNodeName);
                            // The same id choice is written to the element, ReplaceIDs and the
                            // log, so the three always agree.
                            itemNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, status ? updatedId : currentComponentId);
                            ReplaceIDs[replaceId] = status ? updatedId : currentComponentId;
                            itemsList.Add(itemNode);
                            this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.ID_ATTRIBUTE}' value with {(status ? updatedId : currentComponentId)} for '{elementNodeName}' node.");

                        }
                        else
                        {
                            // Reset for each element, so the warning below names only the
                            // component that actually lost entries.
                            var xsdRemove = false;

                            // XML document components keep their original id and get no ReplaceIDs
                            // entry. Only their schema-related content is cleaned before they are
                            // moved.
                            if (elementNode.Name.LocalName == DesignCompXmlConsts.XML_DOCUMENT_COMPONENT)
                            {
                                foreach (var itemNode in elementNode.Elements())
                                {
                                    // The list is built with ToList before any removal. This
                                    // collects the dynamic method and property info descendants of
                                    // every child, whatever that child's name.
                                    var provider = itemNode.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.DYNAMIC_METHOD_INFO || e.Name.LocalName == DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO).ToList();
                                    // A child whose Name attribute equals the schema provider
                                    // constant is itself added to the removal list, along with its
                                    // descendants found above.
                                    if ((string)itemNode.Attribute("Name") == DesignCompXmlConsts.SCHEMA_PROVIDER)
                                    {
                                        provider.Add(itemNode);
                                    }

                                    foreach (var sch in provider)
                                    {
                                        sch.Remove();
                                        xsdRemove = true;
                                    }
                                }

                                // The element still belongs to the globals document here. When it
                                // is added to the new items node, LINQ to XML copies it rather
                                // than moving it.
                                itemsList.Add(elementNode);
                                if (xsdRemove)
                                {
                                    this.LogWarning<GlobalsStep>($"Xsd entries were removed from {elementNode.Attribute("Name").Value}");
                                    schemaRemoved = true;
                                }
                            }
                            else
                            {
                                // Every other element type gets the generated id in place. It is
                                // mapped in ReplaceIDs so that references to it can be rewritten
                                // later.
                                elementNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, updatedId);
                                this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.ID_ATTRIBUTE}' value with {updatedId} for '{elementNodeName}' node.");
                                ReplaceIDs[replaceId] = updatedId;
                                itemsList.Add(elementNode);
                            }
                        }
                    }

                    // Check to see if anything in the globals file should be globally scoped.
                    #region Check globals in the global file
                    if (itemsList.Any())
                    {
                        // A folder is built only when at least one item survived. Its content node
                        // gets the controls name and holds an items node with every collected
                        // element, and the folder is appended to the shared items node.
                        var project = CreateGlobalContainerFolder(globalContainerFolderName, idAttribute);
                        var component = new XElement(DesignCompXmlConsts.CONTENT);
                        component.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROLS);
                        project.Add(component);
                        var items = new XElement(DesignCompXmlConsts.ITEMS);
                        component.Add(items);
                        items.Add(itemsList);
                        itemsNode.Add(project);
                    }
                    #endregion
                    // Runs even when no folder was created, so every globals file that processes
                    // without error is removed from disk.
                    mFileService.DeleteFile(file);
                    this.LogInformation<GlobalsStep>($"Processed Global container '{file}' for the current upgrade");
                }
                catch (Exception e)
                {
                    // The caught exception is not logged beyond the file name. The step result is
                    // cleared and the loop continues with the next file.
                    mIsStepSuccessful = false;
                    this.LogError<GlobalsStep>($"Error processing global items in {file}.");
                }
            }

            // Tells the caller whether any XML document component lost schema entries in any file.
            return schemaRemoved;

        }        

        /// <summary>
        /// Processes globals in any Automation for globally scoped item and adds it in to the GlobalContainer project file.
        /// </summary>
        /// <param name="parentFolderName">Name of the parent folder.</param>
        /// <param name="automationFiles">The automation files.</param>
        /// <param name="globalsRootNode">A <see cref="XElement"/> of the Globals root node.</param>
        /// <param name="itemsNode">A <see cref="XElement"/> of the Globals Items node.</param>
        /// <exception cref="System.ArgumentNullException">
        /// globalsRootNode
        /// or
        /// itemsNode
        /// </exception>
        public override void ProcessGlobalsInAutomation(string parentFolderName, IList<string> automationFiles, ref XElement globalsRootNode, ref XElement itemsNode)
        {
            // Same argument rules as ProcessGlobals. Null nodes throw, and a null folder name or
            // file list returns without reading any file.
            if (itemsNode == null)
            {
                throw new ArgumentNullException(nameof(itemsNode));
            }

            if (globalsRootNode == null)
            {
                throw new ArgumentNullException(nameof(globalsRootNode));
            }

            if (automationFiles == null || parentFolderName == null)
            {
                return;
            }

            foreach (var file in automationFiles)
            {
                try
                {
                    var content = mPersistenceService.Load(file);
                    var xDoc = new XDocument().Parse(content);

                    // Pull out the root element.
                    #region Process Assembly Nodes
                    var docRootNode = xDoc.Root;
                    // Assembly info from every automation is merged into the globals root, even
                    // when nothing in that automation ends up global.
                    var assemblyNodes = docRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);
                    ProcessAssemblyNodes(ref globalsRootNode, assemblyNodes);
                    #endregion

                    // Process Component Node.
                    var componentNode = docRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                    // The automation node may have either of two element names. First() throws
                    // when neither is present, which marks this file as failed.
                    var automatorNode = componentNode.Elements().First(n => n.Name.LocalName == AUTOMATOR || n.Name.LocalName == DesignCompXmlConsts.PUBLIC_AUTOMATION);
                    // Connection blocks refer to components by "container\\component" ids. Their
                    // components are collected here so that they can be left local below.
                    var componentIds = automatorNode.Descendants().Where(n => n.Name.LocalName == CONNECTION_BLOCK).Elements().Where(n => n.Name.LocalName == CONNECTABLE_UNIQUE_ID).ToList();
                    var projectIds = new List<string>();

                    #region Find download component and get project name Id.
                    // For example, a value "A1\\Item-3" adds "Item-3". A value with no backslash
                    // or more than one adds an empty string, which matches no element id.
                    foreach (var element in componentIds)
                    {
                        var idProject = element.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                        var idSplit = idProject.Split('\\');
                        var projectDescendedUniqueID = string.Empty;
                        // Only an exact two-part value with a non-empty second part counts as a
                        // reference.
                        if (idSplit.Length == 2 && !string.IsNullOrEmpty(idSplit[1]))
                        {
                            projectDescendedUniqueID = idSplit[1];
                        }
                        projectIds.Add(projectDescendedUniqueID);
                    }
                    #endregion
                    
                    // Built the same way as the container folder name in ProcessGlobals. It names
                    // the new globals folder that holds items taken from this automation.
                    var automatorFolderName = automatorNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                    automatorFolderName = GetValidName(automatorFolderName);
                    if (!string.IsNullOrEmpty(parentFolderName))
                    {
                        automatorFolderName = $"{parentFolderName}_{automatorFolderName}";
                    }

                    // Now move the ProjectElement into the GlobalContainer.
                    var elementNodes = componentNode.Elements().Except(new List<XElement> { automatorNode }).ToList();
                    // An automation with nothing beside its own node is skipped without saving it.
                    if (!elementNodes.Any()) { continue; }

                    #region Gather globally scoped and remove from original container
                    this.LogDebug<GlobalsStep>($"Started processing automation file '{file}' to check for globally scoped elements and add them to Globals");
                    var itemsList = new List<XElement>();
                    foreach (var elementNode in elementNodes)
                    {
                        // First() throws when an element has no id attribute. The whole file is
                        // then treated as failed.
                        var idValue = elementNode.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;
                        // Components used by connection blocks stay in the automation. So do those
                        // the base type check rejects.
                        if (projectIds.Contains(idValue) || IsNonGlobalComponentType(elementNode, idValue))
                        {
                            continue;
                        }

                        // Legacy script items are always moved, whatever scope they declare.
                        var isGlobal = elementNode.Name.LocalName == LEGACY_SCRIPT_ITEM;
                        var scopeElement = elementNode.Elements().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.SCOPE_ATTRIBUTE);
                        // An element moves when it has no scope child, or its scope value is not
                        // exactly "Local" (case-sensitive), or it is a script item.
                        if (scopeElement == null || scopeElement.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value != "Local" || isGlobal)
                        {
                            var elementNodeValue = elementNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).FirstOrDefault()?.Value;

                            this.LogInformation<GlobalsStep>($"Added global element '{elementNodeValue}' into Globals file for the upgrade");
                            
                            // The duplicate check counts names gathered from earlier files and
                            // earlier items in this call. An element called "Timer" that clashes
                            // once becomes "Timer_1".
                            var elementNodeName = UpdateElementNodeName(elementNodeValue, elementNode);
                            mGlobalElements.Add(elementNodeName);
                            // Detaching first lets the element be moved rather than copied when it
                            // is added to the new items node. It also drops it from the automation
                            // saved below.
                            elementNode.Remove();
                            this.LogInformation<GlobalsStep>($"Removed global element '{elementNodeName}' from '{file}'");

                            // The key uses the automation node's id as prefix, so links inside
                            // this automation can find the moved item by their "container\\item"
                            // form.
                            var replaceId = $"{automatorNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE).Value}\\{idValue}";
                            var itemName = ExtractSubElement(idValue, '-', 0);
                            // This check runs after the element has been removed, so an element
                            // with a blank id is taken out of the automation but not added to
                            // Globals.
                            if (string.IsNullOrWhiteSpace(itemName)) { continue; }

                            string updatedId = $"{ComponentIdentity.Generate(itemName)}";
                            if (isGlobal)
                            {
                                // Uses the same script lookup as ProcessGlobals. The old id is
                                // kept when no script file matches.
                                var status = UpdateScriptId(parentFolderName, file, elementNodeValue, idValue, updatedId);

                                var itemNode = new XElement(SCRIPT_ITEM);
                                itemNode.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, elementNodeName);
                                itemNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, status ? updatedId : idValue);
                                ReplaceIDs[replaceId] = status ? updatedId : idValue;
                                itemsList.Add(itemNode);
                                this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.ID_ATTRIBUTE}' value with {(status ? updatedId : idValue)} for '{elementNodeName}' node.");

                            }
                            else
                            {
                                // Non-script elements keep all of their content and only change
                                // id. The new id is written before the element joins the items
                                // list.
                                elementNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, updatedId);
                                this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.ID_ATTRIBUTE}' value with {updatedId} for '{elementNodeName}' node.");

                                itemsList.Add(elementNode);
                                ReplaceIDs[replaceId] = updatedId;
                            }
                        }
                    }

                    // When nothing moved, the automation file is left unsaved and no folder is
                    // created.
                    if (!itemsList.Any()) { continue; }

                    // The automation is saved with its global elements removed before the matching
                    // Globals folder is built. If building the folder throws afterwards, the file
                    // is already saved.
                    content = xDoc.Serialize();
                    mPersistenceService.Save(file, content);
                    this.LogDebug<GlobalsStep>($"Removed globally scoped items in {file} and added them to Globals.");

                    // Check to see if anything in the globals file should be globally scoped.
                    #region Add globally scoped items to Globals.
                    var globalContainerId = ComponentIdentity.Generate("GlobalContainerFolder");
                    // Each automation gets a freshly generated folder id, unlike ProcessGlobals,
                    // which reuses the source container's id.
                    var globalContainerFolder = CreateGlobalContainerFolder(automatorFolderName, globalContainerId.ToString());
                    var component = new XElement(DesignCompXmlConsts.CONTENT);
                    component.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROLS);
                    globalContainerFolder.Add(component);
                    var items = new XElement(DesignCompXmlConsts.ITEMS);
                    component.Add(items);
                    // The folder is attached to the shared items node before its items are filled
                    // in. Because the items node is reached by reference, the result is the same.
                    itemsNode.Add(globalContainerFolder);
                    items.Add(itemsList);
                    this.LogInformation<GlobalsStep>($"Updated Globals with globally scoped items in {file}");
                    #endregion
                    #endregion
                }
                catch (Exception e)
                {
                    // Any earlier save of this file has already happened. Only the Globals side of
                    // a failed file can be incomplete.
                    mIsStepSuccessful = false;
                    this.LogError<GlobalsStep>($"Error processing globally scoped items in {file}.");
                }
            }
        }

        /// <summary>
        /// Replaces the ids for any use of global element in an automation with the upgraded Globals Id.
        /// </summary>
        /// <param name="automationFiles">The automation files.</param>
        public override void ReplaceIdsInAutomation(List<string> automationFiles)
        {
            // Reads ReplaceIDs, so it finds nothing to replace unless one of the Process methods
            // has already filled it for this run.
            if (automationFiles == null)
            {
                return;
            }

            foreach (var file in automationFiles)
            {
                try
                {
                    this.LogDebug<GlobalsStep>($"Started processing automation file '{file}' to check for use of global elements and replace their ids with upgraded Globals Id");
                    var content = mPersistenceService.Load(file);
                    var xDoc = new XDocument().Parse(content);

                    // Pull out the root element.
                    var docRootNode = xDoc.Root;
                    // Type names of XML element and document components are rewritten first,
                    // across the whole document, before any id is changed.
                    UpdateXmlDocumentComponent(docRootNode);

                    // Every node whose local name matches the catch instance constant has the
                    // typeAssembly attribute of its first dynamic property info set to
                    // "RaltaRix.Automation".
                    UpdateTypeAssemblyValue(docRootNode, CATCH_INSTANCE_NAME, "RaltaRix.Automation");

                    // Process Component Node.
                    var componentNode = docRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                    var automatorNode = componentNode.Elements().First(n => n.Name.LocalName == AUTOMATOR || n.Name.LocalName == DesignCompXmlConsts.PUBLIC_AUTOMATION);

                    // Links hold "From" and "To" children whose member component ids use the same
                    // "container\\item" keys that the Process methods stored.
                    var links = automatorNode.Descendants().Where(n => n.Name.LocalName == LINK).ToList();
                    foreach (var link in links)
                    {
                        var fromElement = link.Elements().FirstOrDefault(n => n.Name.LocalName == "From");
                        // First() throws when a "From" element has no member component id. The
                        // file is then logged as failed and left unsaved.
                        var memberComponentId = fromElement.Attributes(MEMBER_COMPONENT_ID).First().Value;
                        // For example, "C1\\Item-7" mapped to "Item-9" becomes
                        // "<GlobalsId>\\Item-9". A key that is not in ReplaceIDs is left as it is.
                        if (ReplaceIDs.TryGetValue(memberComponentId, out var replaceId))
                        {
                            var updatedId = GlobalsId + "\\" + replaceId;
                            fromElement.Attributes(MEMBER_COMPONENT_ID).First().Value = updatedId;
                            this.LogInformation<GlobalsStep>($"Updated '{MEMBER_COMPONENT_ID}' value with {updatedId} for 'Link-From' node.");
                        }

                        var toElement = link.Elements().FirstOrDefault(n => n.Name.LocalName == "To");
                        // The "To" side is matched on its own, so a link can be rewritten on one
                        // end, on both, or on neither.
                        var toMemberComponentId = toElement.Attributes(MEMBER_COMPONENT_ID).First().Value;
                        if (ReplaceIDs.TryGetValue(toMemberComponentId, out var replaceToId))
                        {
                            var updatedId = GlobalsId + "\\" + replaceToId;
                            toElement.Attributes(MEMBER_COMPONENT_ID).First().Value = updatedId;
                            this.LogInformation<GlobalsStep>($"Updated '{MEMBER_COMPONENT_ID}' value with {updatedId} for 'Link-To' node.");
                        }
                    }

                    // Rebuilt here because connection block references decide which components
                    // below need their instance ids rewritten.
                    var componentIds = automatorNode.Descendants().Where(n => n.Name.LocalName == CONNECTION_BLOCK).Elements().Where(n => n.Name.LocalName == CONNECTABLE_UNIQUE_ID).ToList();
                    var projectIds = new List<string>();
                    // With no connection blocks there is nothing more to rewrite. The file is
                    // saved with only its type names and links updated.
                    if (!componentIds.Any())
                    {
                        content = xDoc.Serialize();
                        mPersistenceService.Save(file, content);
                        this.LogInformation<GlobalsStep>($"Updated ids of global items in {file}");
                        continue;
                    }

                    #region Find download component and get project name Id.
                    // Same parsing as in ProcessGlobalsInAutomation. Only the second part of a
                    // two-part value is kept, and any other value adds an empty string.
                    foreach (var element in componentIds)
                    {
                        var idProject = element.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                        var idSplit = idProject.Split('\\');
                        var projectDescendedUniqueID = string.Empty;
                        if (idSplit.Length == 2 && !string.IsNullOrEmpty(idSplit[1]))
                        {
                            projectDescendedUniqueID = idSplit[1];
                        }

                        projectIds.Add(projectDescendedUniqueID);
                    }
                    #endregion
                    // Includes every sibling of the automation node. The check below limits the
                    // work to those named in a connection block.
                    var elementNodes = componentNode.Elements().Except(new List<XElement> { automatorNode }).ToList();

                    #region Replace ids if it is in ReplaceIds dictionary
                    foreach (var elementNode in elementNodes)
                    {
                        var idValue = elementNode.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;
                        // Components not referenced by a connection block keep their instance id.
                        if (!projectIds.Contains(idValue)) { continue; }

                        // Components without an instance id child are left untouched.
                        var instanceIdNode = elementNode.Elements().FirstOrDefault(p => p.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                        if (instanceIdNode != null)
                        {
                            var instanceIdValue = instanceIdNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;

                            // A known old id is replaced by "<GlobalsId>\\<new id>", using the
                            // value mapped in ReplaceIDs.
                            if (ReplaceIDs.TryGetValue(instanceIdValue, out var replaceIdsValue))
                            {
                                var elementNodeValue = elementNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                                var updatedId = GlobalsId + "\\" + replaceIdsValue;
                                instanceIdNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value = updatedId;
                                this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.INSTANCE_ID_NODE}' value with {updatedId} for '{elementNodeValue}' node.");

                            }
                            else if (instanceIdValue.IndexOf("GlobalContainer", StringComparison.OrdinalIgnoreCase) >= 0
                                && !instanceIdValue.Equals(GlobalsId, StringComparison.OrdinalIgnoreCase))
                            {
                                var elementNodeValue = elementNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                                // An id that names some global container but is not the new
                                // Globals id itself is rebuilt. Only its child part is kept and it
                                // is reattached under GlobalsId.
                                var globalComponent = new ComponentIdentity(instanceIdValue);
                                var updatedId = $"{GlobalsId}\\{globalComponent.ChildId}";
                                instanceIdNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value = updatedId;
                                this.LogInformation<GlobalsStep>($"Updated '{DesignCompXmlConsts.INSTANCE_ID_NODE}' value with {updatedId} for '{elementNodeValue}' node.");

                            }
                        }
                    }
                    #endregion

                    // The file is always saved after the connection block pass, even when no id
                    // changed.
                    content = xDoc.Serialize();
                    mPersistenceService.Save(file, content);
                    this.LogInformation<GlobalsStep>($"Updated ids of global items in {file}");
                }
                catch (Exception e)
                {
                    mIsStepSuccessful = false;
                    this.LogError<GlobalsStep>($"Error updating ids of global items in {file}.");
                }
            }
        }

        /// <summary>
        /// Replaces the ids for any use of global element in an configurations with the upgraded Globals Id.
        /// </summary>
        /// <param name="configurationFiles">The configuration files.</param>
        public override void ReplaceIdsInConfigurations(IList<string> configurationFiles)
        {
            // Configuration names are matched against ReplaceIDs, so this must also run after
            // globals processing.
            if (configurationFiles == null)
            {
                return;
            }

            foreach (var file in configurationFiles)
            {
                try
                {
                    this.LogDebug<GlobalsStep>($"Started processing configuration file '{file}' to check for use of global elements and replace their ids with upgraded Globals Id");
                    var content = mPersistenceService.Load(file);
                    var xDoc = new XDocument().Parse(content);
                    // First() throws when the configuration element is missing. The file then
                    // counts as a failure and is not saved.
                    var mainNode = xDoc.Root.Descendants().First(e => e.Name.LocalName == "RaltaRix.Design.ProjectConfiguration");
                    var propertyNodes = mainNode.Descendants().Where(e => e.Name.LocalName == "Property").ToList();


                    // A configuration with no property nodes is skipped without being saved.
                    if (!propertyNodes.Any()) { continue; }

                    foreach (var node in propertyNodes)
                    {
                        // Property names take the form "<id>.<member>", where the id itself can be
                        // "folder\\component".
                        var nameValue = node.Attributes("name").First().Value;
                        // Only a name with exactly one dot yields an id. "F1\\Item-7.Text" gives
                        // "F1\\Item-7", and any other shape leaves the id empty.
                        var nameValues = nameValue.Split('.');
                        var idValue = string.Empty;
                        if (nameValues.Length == 2 && !string.IsNullOrEmpty(nameValues[1]))
                        {
                            idValue = nameValues[0];
                        }

                        // Splitting on the backslash gives folder "F1" and component "Item-7". A
                        // single-part id is used whole as the folder, with an empty component.
                        var ids = idValue.Split('\\');
                        var folderId = idValue;
                        var componentId = string.Empty;
                        if (ids.Length == 2)
                        {
                            folderId = ids[0];
                            componentId = ids[1];
                        }

                        // Keys in ReplaceIDs use the same "folder\\component" form, so a full-id
                        // match maps both parts to their upgraded values.
                        if (ReplaceIDs.TryGetValue(idValue, out var replaceId))
                        {
                            // replace id with globals id for the duplicate elements
                            var updatedId = nameValue.Replace(folderId, GlobalsId).Replace(componentId, replaceId);
                            node.Attributes("name").First().Value = updatedId;
                            this.LogInformation<GlobalsStep>($"Updated '{nameValue}' value with {updatedId}.");
                        }
                        else if (folderId.IndexOf("GlobalContainer", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // No mapping was found, but the folder part names a global container.
                            // Only the folder part is swapped for GlobalsId and the component part
                            // is kept.
                            var updatedId = nameValue.Replace(folderId, GlobalsId);
                            node.Attributes("name").First().Value = updatedId;
                            this.LogInformation<GlobalsStep>($"Updated '{nameValue}' value with {updatedId}.");
                        }

                    }

                    content = xDoc.Serialize();
                    mPersistenceService.Save(file, content);
                    this.LogInformation<GlobalsStep>($"Updated ids of global items in {file}");
                }
                catch (Exception e)
                {
                    mIsStepSuccessful = false;
                    this.LogError<GlobalsStep>($"Error updating ids of global items in {file}.");
                }
            }
        }

        /// <summary>
        /// Replaces the ids for any use of global element in an winform with the upgraded Globals Id.
        /// </summary>
        /// <param name="winFormFiles">The winform files.</param>
        public override void ReplaceIdsInWinform(List<string> winFormFiles)
        {
            if (winFormFiles == null) { return; }

            foreach (var file in winFormFiles)
            {
                try
                {
                    this.LogDebug<GlobalsStep>($"Started processing configuration file '{file}' to check for use of global elements and replace their ids with upgraded Globals Id");
                    var content = mPersistenceService.Load(file);
                    var xDoc = new XDocument().Parse(content);
                    // Id rewriting is left to the base helper, limited to table view block and
                    // table provider nodes, with GlobalsId as the target.
                    UpdateGlobalContainerId(xDoc.Root, GlobalsId, DesignCompXmlConsts.TABLE_VIEW_BLOCK, DesignCompXmlConsts.TABLE_PROVIDER);
                    content = xDoc.Serialize();
                    mPersistenceService.Save(file, content);
                    this.LogInformation<GlobalsStep>($"Updated ids of global items in {file}");
                }
                catch (Exception e)
                {
                    mIsStepSuccessful = false;
                    this.LogError<GlobalsStep>($"Error updating ids of global items in {file}.");
                }
            }
        }

        /// <summary>
        /// Updates the script file name for script files.
        /// </summary>
        /// <param name="scriptsFiles">The script files.</param>
        public override void UpdateScriptFiles(List<string> scriptsFiles)
        {
            // Renames the script files whose ids UpdateScriptId recorded during processing.
            if (scriptsFiles == null) { return; }

            foreach (var fileName in scriptsFiles)
            {
                // Lookups in the script file table use the bare file name, so the folder part is
                // split off and kept for the new path.
                var partName = Path.GetFileName(fileName);
                var parentFolderPath = Path.GetDirectoryName(fileName);
                // Script files not known to the table keep their current name.
                if (!mScriptFileInformationService.GetScriptFiles().TryGetValue(partName, out var ids))
                {
                    continue;
                }
                // Takes the part after the first '-' of the recorded id. "Script-42" gives "42",
                // and an id without a dash is used whole.
                var itemId = ExtractSubElement(ids, '-', 1);
                // A file given without a folder, or with a blank id part, is not moved.
                if (!string.IsNullOrWhiteSpace(parentFolderPath) && !string.IsNullOrWhiteSpace(itemId))
                {
                    // The new name follows one fixed pattern built from the id part and placed in
                    // the same folder. For example, "42" gives "Globals.pGlobals.Script-42.cs".
                    var updatedPath = Path.Combine(parentFolderPath, $"Globals.pGlobals.Script-{itemId}.cs") ?? "";
                    this.LogDebug<GlobalsStep>($"Started updating file name of script file : from '{partName}' to '{ids}'.");
                    // Unlike the other methods, this loop has no try block, so a failing move
                    // stops the remaining renames.
                    mFileService.MoveFile(fileName, updatedPath);
                    this.LogInformation<GlobalsStep>($"Updated file path of script file with updated script id: '{updatedPath}'.");
                }
            }
        }

        /// <summary>
        /// Updates the XML document component.
        /// </summary>
        /// <param name="automationRootNode">A <see cref="XElement"/> of the AutomationRoot root node.</param>
        private void UpdateXmlDocumentComponent(XElement automationRootNode)
        {

            // Looks at connectable method, property and type proxy nodes anywhere in the
            // automation. ToArray fixes the set before any attribute changes.
            var connectableNodes = automationRootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD || n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES || n.Name.LocalName == "RaltaRix.Automation.ConnectableTypeProxy").ToArray();

            foreach (var connectableNode in connectableNodes)
            {
                // Only the first instance type node under each connectable is checked.
                var instanceNode = connectableNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var attributeValue = instanceNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (!(string.IsNullOrWhiteSpace(attributeValue)))
                {
                    // The element check comes first, so a value that mentions both component names
                    // is treated as an element. Its type name is then replaced with the full
                    // controls type name.
                    if (attributeValue.IndexOf(DesignCompXmlConsts.XML_ELEMENT_COMPONENT, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        instanceNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "RaltaRix.Controls.XML.XmlElementComponent, RaltaRix.Controls");
                        this.LogInformation<GlobalsStep>($"Updated 'InstanceTypeName' for '{DesignCompXmlConsts.XML_ELEMENT_COMPONENT}' node.");
                        UpdateContentBlock(connectableNode);
                    }
                    else if (attributeValue.IndexOf(DesignCompXmlConsts.XML_DOCUMENT_COMPONENT, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Document components keep their instance type and only have their content
                        // blocks updated.
                        UpdateContentBlock(connectableNode);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the content block.
        /// </summary>
        /// <param name="connectableBlock">The connectable block.</param>
        private void UpdateContentBlock(XElement connectableBlock)
        {
            // Every content node under the block is updated, including nested ones.
            var contentNodes = connectableBlock.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONTENT).ToArray();
            foreach (var contentNode in contentNodes)
            {
                // TypeName and ReturnType get the same list type fix. Each call changes only the
                // first matching descendant of that name.
                UpdatePropertyAttributeValue(contentNode, "TypeName");
                UpdatePropertyAttributeValue(contentNode, "ReturnType");
                // Dynamic info inside the content is left to the base helper.
                UpdateDynamicInfoComponent(contentNode);
            }
        }

        /// <summary>
        /// Updates the property attribute value.
        /// </summary>
        /// <param name="contentBlock">The content block.</param>
        /// <param name="typename">The typename.</param>
        private void UpdatePropertyAttributeValue(XElement contentBlock, string typename)
        {
            // A missing element or a missing or blank value ends the method without changes.
            var typeNameElement = contentBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == typename);
            var nodeValue = typeNameElement?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (string.IsNullOrWhiteSpace(nodeValue))
            {
                return;
            }
            // Only values that contain the list-of-XML-element prefix, in any case, are rewritten.
            if (nodeValue.IndexOf("System.Collections.Generic.IList`1[[RaltaRix.Controls.XML.XmlElementComponent, RaltaRix.Controls", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            // The whole value is replaced with the closed type name. Any text after
            // "RaltaRix.Controls" in the old value is dropped.
            typeNameElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "System.Collections.Generic.IList`1[[RaltaRix.Controls.XML.XmlElementComponent, RaltaRix.Controls]]");
        }

        /// <summary>
        /// Updates the name of the element node.
        /// </summary>
        /// <param name="elementNodeValue">The element node value.</param>
        /// <param name="elementNode">A <see cref="XElement"/> element node.</param>
        /// <returns>A updated element node name.</returns>
        private string UpdateElementNodeName(string elementNodeValue, XElement elementNode)
        {
            // Keeps a name unique among all elements added to Globals so far, and writes the new
            // name back into the element.
            var elementNodeTempValue = string.Empty;
            // Counts exact, case-insensitive matches among names already added to Globals. A name
            // seen for the first time is returned unchanged and the element is not touched.
            var count = mGlobalElements.Count(s => string.Equals(s, elementNodeValue, StringComparison.OrdinalIgnoreCase));
            if (count == 0)
            {
                return elementNodeValue;
            }

            // A name already used to build a suffix is handled with the extra check below, so it
            // does not reuse a suffix that is already taken.
            if (mDuplicateGlobalElements.Any(g => g.StartsWith(elementNodeValue, StringComparison.OrdinalIgnoreCase)))
            {
                elementNodeTempValue = elementNodeValue + "_" + count;
                // For example, the second clash on "Timer" would build "Timer_1" again. Counting
                // every recorded name that starts with "Timer" ("Timer" and "Timer_1") gives
                // "Timer_2" instead.
                if (mDuplicateGlobalElements.Any(x => x.Equals(elementNodeTempValue, StringComparison.OrdinalIgnoreCase)))
                {
                    count = mGlobalElements.Count(s => s.StartsWith(elementNodeValue, StringComparison.OrdinalIgnoreCase));
                    elementNodeTempValue = elementNodeValue + "_" + count;
                }

                elementNodeValue = elementNodeTempValue;
                mDuplicateGlobalElements.Add(elementNodeValue);
            }
            else
            {
                // The first clash on a name just adds the count. "Timer" seen once before becomes
                // "Timer_1", which is recorded as a duplicate.
                elementNodeValue = elementNodeValue + "_" + count;
                mDuplicateGlobalElements.Add(elementNodeValue);
            }

            // The new name is written into the element itself, so the name saved to Globals
            // matches the name the caller records.
            elementNode.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value = elementNodeValue;
            return elementNodeValue;
        }

        /// <summary>
        /// Updates the type assembly value of given node.
        /// </summary>
        /// <param name="automationRootNode">The AutomationRoot root node.</param>
        /// <param name="compName">The component name.</param>
        /// <param name="typeAssemblyValue">The type assembly value.</param>
        private void UpdateTypeAssemblyValue(XElement automationRootNode, string compName, string typeAssemblyValue)
        {
            // ToArray takes a snapshot of the matching nodes before their attributes are changed.
            var connectableNodes = automationRootNode.Descendants().Where(n => n.Name.LocalName == compName).ToArray();

            foreach (var connectableNode in connectableNodes)
            {
                // Only the first dynamic property info under each matching node is considered.
                var instanceNode = connectableNode.Descendants().FirstOrDefault(n => n.Name.LocalName == "RaltaRix.DynamicMembers.DynamicPropertyInfo");
                // Nodes without that child, or whose child has no typeAssembly attribute, are
                // skipped, so no attribute is ever added.
                if (instanceNode?.Attribute("typeAssembly") == null)
                {
                    continue;
                }

                // An existing typeAssembly value is overwritten, whatever it held before.
                instanceNode.SetAttributeValue("typeAssembly", typeAssemblyValue);
                this.LogInformation<GlobalsStep>($"Updated 'typeAssembly' value for DynamicPropertyInfo of '{compName}' node - '{connectableNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)}'");
            }
        }

        /// <summary>
        /// Updates the script identifier.
        /// </summary>
        /// <param name="parentFolderName">The parent folder name.</param>
        /// <param name="file">The file name.</param>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="updatedId">The updated identifier.</param>
        /// <returns>The bool value for id update status.</returns>
        private bool UpdateScriptId(string parentFolderName, string file, string itemName, string itemId, string updatedId)
        {
            // Connects an element's new id to its script file. It returns true only when a
            // matching file was found and recorded.
            var scriptName = string.Empty;
            // When the project reports folders, the filter is the part of the folder name before
            // its first '_', so "Proj_Main" gives "Proj". Otherwise the source file's name without
            // extension is used.
            if (mProjectHelper.GetProjectFolders().Any())
            {
                var name = ExtractSubElement(parentFolderName, '_', 0);
                scriptName = GetScriptFileName(name, itemName, itemId);
            }
            else
            {
                // If architecture does not support folder.
                scriptName = GetScriptFileName(Path.GetFileNameWithoutExtension(file), itemName, itemId);
            }

            // No matching script file leaves the lookup unchanged. The false result makes the
            // callers keep the old id.
            if (string.IsNullOrWhiteSpace(scriptName))
            {
                return false;
            }

            // The new id recorded here is what UpdateScriptFiles later uses to build the renamed
            // file path.
            mScriptFileInformationService.UpdateScriptFileInfo(scriptName, updatedId);
            return true;
        }

        /// <summary>
        /// Gets the name of the script file matching the given item.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>The script file name, or null when no script file matches.</returns>
        private string GetScriptFileName(string parent, string itemName, string itemId)
        {
            // Picks the first entry whose key contains the parent text and whose value ends the
            // item id. The item name only has to be non-blank. With no match, the default entry's
            // null key is returned.
            return mScriptFileInformationService.GetScriptFiles().FirstOrDefault(kvp => !string.IsNullOrWhiteSpace(parent) && kvp.Key.IndexOf(parent, StringComparison.OrdinalIgnoreCase) >= 0 &&
                                                                               !string.IsNullOrWhiteSpace(itemName) && itemName.IndexOf(itemName, StringComparison.OrdinalIgnoreCase) >= 0 &&
                                                                               itemId.EndsWith(kvp.Value, StringComparison.OrdinalIgnoreCase)).Key;
        }

        /// <summary>
        /// Extracts the part at the given index of a delimited string.
        /// </summary>
        /// <param name="input">The delimited string.</param>
        /// <param name="delimiter">The delimiter.</param>
        /// <param name="itemIndex">The index of the part.</param>
        /// <returns>The part at the index, or the whole input when the index is out of range.</returns>
        private string ExtractSubElement(string input, char delimiter, int itemIndex)
        {
            // Split keeps empty parts, so "A--B" split on '-' at index 1 gives an empty string
            // rather than "B".
            var parts = input.Split(delimiter);
            // An out-of-range index returns the whole input, so callers get the full string back
            // when it has no delimiter.
            if (itemIndex < 0 || itemIndex >= parts.Length)
            {
                return input;
            }

            return parts[itemIndex];
        }
    }
}
