/*
 * Reads and edits design component XML files, the kind whose root is RaltaRixDesignDocument with a
 * ComponentInfo section and a Component section. Read-only queries get the text through the file
 * service and use either a forward-only XmlTextReader or LINQ to XML. Edits load the document
 * through the persistence service, change it with XmlDocument and XPath, write it back with
 * WriteXmlToString and save it. After saving, each edit calls TrySignalDirectFileChangeService,
 * which parses the component Id from the new text and reports the change if a direct file change
 * service is registered. The instance keeps no state between calls apart from its injected
 * services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Torrovio.Core.Extensions;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Registered as a singleton across containers, so one instance serves every caller and it must
    /// not hold per-call state in fields.
    /// </summary>
    [RaltaRix.ServiceAttribute(typeof(IDesignComponentHelperService), RaltaRix.ServiceType.SingletonService, RaltaRix.SupportedContainers.CrossContainer)]
    public class DesignComponentHelperService : IDesignComponentHelperService
    {
        /// <summary>
        /// Element and attribute names shared by the readers and writers below. Some XPath strings
        /// spell the same names inline, so a rename must change both places.
        /// </summary>
        private const string DOCUMENT_NODE = "RaltaRixDesignDocument";
        private const string COMPONENT_NODE = "Component";
        private const string VALUE_ATTRIB = "Value";
        private const string PROJECT_ID_ATTRIB = "ProjectId";
        private const string ID_ATTRIB = "Id";
        private const string ISUSED_ATTRIB = "IsUsed";

        /// <summary>
        /// Reads and writes go through different services. Edits load and save through
        /// mPersistenceService, while the query methods read through mFileService.ReadAllText.
        /// </summary>
        private readonly Torrovio.Shared.IPersistenceService mPersistenceService;
        private readonly Torrovio.Shared.IFileService mFileService;
        private readonly Torrovio.Shared.IDIProvider mDiProvider;
        private readonly Torrovio.Shared.ILogger mLogger;

        public DesignComponentHelperService(Torrovio.Shared.IPersistenceService persistenceService, Torrovio.Shared.IFileService fileService, Torrovio.Shared.IDIProvider diProvider, Torrovio.Shared.ILogger logger)
        {
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mDiProvider = diProvider;
            mLogger = logger;
        }

        /// <summary>
        /// Reads the file and returns its component Id. If parsing fails it logs the reason and
        /// returns null rather than throwing.
        /// </summary>
        public global::RaltaRix.Design.ComponentIdentity GetFileComponentId(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");

            global::RaltaRix.Design.ComponentIdentity result;
            string errorMessage;

            // On failure TryParseFileComponentId has already set result to null, and that null is
            // what gets returned.
            if (!TryParseFileComponentId(mFileService.ReadAllText(uri), out result, out errorMessage))
                 mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "Failed to parse Id from '" + uri + "'. " + errorMessage);

            return result;
        }

        /// <summary>
        /// Streams the XML up to the first Component element, moves on to the element after it, and
        /// reads that element's Id attribute. For example, a Component element followed by a design
        /// element with Id "abc" gives ComponentIdentity("abc"). Each failure returns false with a
        /// short message and leaves id as null.
        /// </summary>
        public bool TryParseFileComponentId(string designComponentXml, out global::RaltaRix.Design.ComponentIdentity id, out string errorMessage)
        {
            id = null;

            using (XmlTextReader xtr = new XmlTextReader(new StringReader(designComponentXml)))
            {
                // Setting XmlResolver to null stops the reader from loading external DTDs or
                // entities while it parses.
                xtr.Normalization = false;
                xtr.XmlResolver = null;

                if (xtr.ReadToElement(COMPONENT_NODE) == false)
                {
                    errorMessage = "No Component node found.";
                    return false;
                }

                // The element reached after Component is taken to be the design component, and its
                // Id is the one that is read.
                if (xtr.ReadToNextElement() == false)
                {
                    errorMessage = "No DesignComponent node found.";
                    return false;
                }

                string sId = xtr.GetAttribute(ID_ATTRIB);

                // An empty Id attribute is handled the same as a missing one.
                if (string.IsNullOrEmpty(sId))
                {
                    errorMessage = "No Id found.";
                    return false;
                }

                errorMessage = null;
                id = new global::RaltaRix.Design.ComponentIdentity(sId);

                return true;
            }
        }

        /// <summary>
        /// Renames the component. It finds the element under Component whose name is the Value of
        /// the Type entry, then sets that element's Name attribute and the Value of its DesignName
        /// child if there is one. If the file has no ComponentInfo section, the method returns
        /// without saving or signalling.
        /// </summary>
        public void UpdateDesignComponentName(string uri, string name)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");

            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            XmlDocument doc = LoadXmlDocument(uri);

            XmlNode compInfo = doc.SelectSingleNode("/RaltaRixDesignDocument/ComponentInfo");

            if (compInfo == null)
                return;

            // The leading // makes XPath search from the document root, so this takes the first
            // Type element anywhere in the document, not only inside ComponentInfo.
            XmlNode typeProperty = compInfo.SelectSingleNode("//Type");

            // For example, a Type Value of "Foo.Bar" gives the path "//Component/Foo.Bar", which
            // selects that child element of Component.
            string xpath = "//Component/" + typeProperty.Attributes[VALUE_ATTRIB].Value;

            XmlNode mainElement = doc.SelectSingleNode(xpath);
            mainElement.Attributes["Name"].Value = name;

            // CR 8.2 -- "Component.DesignName" -- we can't treat it as a normal attribute because it can be null
            XmlNode designName = doc.SelectSingleNode(xpath + "//DesignName");
            if (designName != null)
                designName.Attributes[VALUE_ATTRIB].Value = name;

            // The steps run in order: serialize, save, then signal. Listeners are told about the
            // change only after the file has been written.
            string newXml = WriteXmlToString(doc);
            mPersistenceService.Save(uri, newXml);

            TrySignalDirectFileChangeService(uri, newXml);
        }

        /// <summary>
        /// Sets or clears the external flag in two places: an External element in ComponentInfo and
        /// an IsExternal element inside the main component element. Both are written as "True", the
        /// result of true.ToString(). When value is false, both elements are removed if they exist.
        /// The file is saved and signalled even if nothing changed.
        /// </summary>
        public void UpdateDesignComponentIsExternal(string uri, bool value)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");

            XmlDocument doc = LoadXmlDocument(uri);

            XmlNode compInfo = doc.SelectSingleNode("/RaltaRixDesignDocument/ComponentInfo");

            if (compInfo == null)
                return;

            XmlNode typeProperty = compInfo.SelectSingleNode("//Type");

            string xpath = "//Component/" + typeProperty.Attributes[VALUE_ATTRIB].Value;

            XmlNode mainElement = doc.SelectSingleNode(xpath);
            // IsExternal is looked up anywhere below the main element, but a new one is always
            // added as a direct child of it.
            XmlNode isExternal = doc.SelectSingleNode(xpath + "//IsExternal");

            // Because the XPath starts with //, this finds an External element anywhere in the
            // document.
            XmlNode externalNode = compInfo.SelectSingleNode("//External");

            if (value)
            {
                // Add the External property to the 'ComponentInfo' section.

                if (externalNode == null)
                {
                    XmlElement xe = doc.CreateElement("External");

                    xe.SetAttribute(VALUE_ATTRIB, true.ToString());

                    compInfo.AppendChild(xe);
                }
                else
                {
                    externalNode.Attributes[VALUE_ATTRIB].Value = true.ToString();
                }

                // Also add the IsExternal property within the section of the design component concerned

                if (isExternal == null)
                {
                    XmlElement xe = doc.CreateElement("IsExternal");

                    xe.SetAttribute(VALUE_ATTRIB, true.ToString());

                    mainElement.AppendChild(xe);
                }
                else
                {
                    isExternal.Attributes[VALUE_ATTRIB].Value = true.ToString();
                }
            }
            else
            {
                // Remove the External property to the 'ComponentInfo' section.
                if (externalNode != null)
                    compInfo.RemoveChild(externalNode);

                // Also remove the IsExternal property within the section of the design component concerned

                if (mainElement != null && isExternal != null)
                    mainElement.RemoveChild(isExternal);
            }

            string newXml = WriteXmlToString(doc);
            mPersistenceService.Save(uri, newXml);

            TrySignalDirectFileChangeService(uri, newXml);
        }

        /// <summary>
        /// Changes a parameter's default value from oldValue to newValue. It walks
        /// ConnectableMethod elements whose InstanceUniqueId Value equals instanceUniqueId, then
        /// the Content named MemberPrototypes, the first MemberPrototype with MemberName equal to
        /// methodName, its MethodSignature Content named ParameterPrototype, and finally the
        /// ParameterPrototype items. The file is saved and signalled only if at least one
        /// DefaultValue was replaced.
        /// </summary>
        public void UpdateMethodParamValue(string uri, string instanceUniqueId, string methodName, string paramName, string oldValue, string newValue)
        {
            // All six arguments must contain something other than white space, so this method
            // cannot set a default value to empty or whitespace-only text.
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException("uri");
            if (string.IsNullOrWhiteSpace(instanceUniqueId))
                throw new ArgumentNullException("instanceUniqueId");
            if (string.IsNullOrWhiteSpace(methodName))
                throw new ArgumentNullException("methodName");
            if (string.IsNullOrWhiteSpace(paramName))
                throw new ArgumentNullException("paramName");
            if (string.IsNullOrWhiteSpace(oldValue))
                throw new ArgumentNullException("oldValue");
            if (string.IsNullOrWhiteSpace(newValue))
                throw new ArgumentNullException("newValue");

            // This flag is set once any DefaultValue changes. If it stays false, the file is left
            // untouched and no change event is raised.
            bool modified = false;

            XmlDocument uriXmlDoc = LoadXmlDocument(uri);

            XmlNode componentNode = uriXmlDoc.SelectSingleNode("/RaltaRixDesignDocument/Component");

            if (componentNode == null)
                return;            

            XmlNodeList connectableMethods = componentNode.SelectNodes("RaltaRix.Automation.ConnectableMethod");                                  

            // The loop keeps going after a match, so every connectable method on this instance
            // that meets the conditions gets updated, not just the first one.
            for (int i = 0; i < (connectableMethods?.Count ?? 0); i++)
            {

                // retrieves the InstanceUniqueId node
                XmlNode instUniqueIdNode = connectableMethods[i].SelectSingleNode("InstanceUniqueId");                

                if (instUniqueIdNode == null || instUniqueIdNode.Attributes?[VALUE_ATTRIB].Value != instanceUniqueId)
                    continue;               

                XmlNodeList contentList = connectableMethods[i].SelectNodes("Content");

                XmlNode prototypesNode = null;
                for (int j = 0; j < (contentList?.Count ?? 0); j++)
                {                    
                    if (contentList[j].Attributes?["Name"].Value == "MemberPrototypes")
                    {
                        prototypesNode = contentList[j];
                        break;
                    }
                }

                if (prototypesNode == null)
                    continue;                        

                // retrieves the method name node
                XmlNode methodNameNode = prototypesNode.SelectSingleNode("Items/RaltaRix.Automation.MemberPrototype");
               
                string memberName = methodNameNode?.SelectSingleNode("MemberName")?.Attributes?[VALUE_ATTRIB]?.Value;
                
                if (memberName != methodName)
                    continue;                
               
                XmlNodeList cList = methodNameNode.SelectNodes("Content/RaltaRix.Automation.MethodSignature/Content");

                XmlNode parameterPrototypesNode = null;
                for (int c = 0; c < (cList?.Count ?? 0); c++)
                {
                    if (cList[c].Attributes?["Name"].Value == "ParameterPrototype")
                    {
                        parameterPrototypesNode = cList[c];
                        break;
                    }
                }

                if (parameterPrototypesNode == null)
                    continue;                

                XmlNodeList paramItemsNode = parameterPrototypesNode.SelectNodes("Items/RaltaRix.Automation.ParameterPrototype");

                // Within one method, the break after a replacement means at most one parameter is
                // changed, namely the first whose name matches and whose current default equals
                // oldValue.
                for (int k = 0; k < (paramItemsNode?.Count ?? 0); k++)
                {                    
                    // retrieves the param name node
                    XmlNode paramNameNode = paramItemsNode[k].SelectSingleNode("ParamName");

                    XmlNode defaultValueNode = paramItemsNode[k].SelectSingleNode("DefaultValue");

                    if (paramNameNode?.Attributes?[VALUE_ATTRIB].Value == paramName)
                    {
                        // The current default must match oldValue exactly. If it does not, that
                        // parameter is skipped, so a stale oldValue leaves the file unchanged.
                        if (defaultValueNode?.Attributes?[VALUE_ATTRIB].Value == oldValue)
                        {
                            defaultValueNode.Attributes[VALUE_ATTRIB].Value = newValue;
                            modified = true;
                            break;
                        }
                    }                    
                }
            }
                                 
            if (!modified)
                return;

            string xmlString = WriteXmlToString(uriXmlDoc);            
            mPersistenceService.Save(uri, xmlString);

            TrySignalDirectFileChangeService(uri, xmlString);
        }

        /// <summary>
        /// Adds a Dependency element for each given dependency whose Id is not already present. It
        /// returns false for null or empty input, for a missing ComponentInfo section, or when
        /// every Id already exists. Otherwise it returns what the persistence service's Save
        /// returns, and it signals listeners only when that save succeeds.
        /// </summary>
        public bool AddDependencies(string uri, IEnumerable<global::RaltaRix.DesignComponentDependency> dependencies)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException("uri");
            if (dependencies == null)
                return false;

            // Copied into a list so that already present Ids can be removed without changing the
            // caller's sequence.
            List<global::RaltaRix.DesignComponentDependency> tmpList = dependencies.ToList();
            if (tmpList.Count == 0)
                return false;

            string xml = mPersistenceService.Load(uri);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNode compInfo = doc.SelectSingleNode("/RaltaRixDesignDocument/ComponentInfo");
            if (compInfo == null)
                return false;

            XmlNode dependenciesNode = compInfo.SelectSingleNode("//Dependencies");
            if (dependenciesNode == null)
            {
                dependenciesNode = doc.CreateNode(XmlNodeType.Element, "Dependencies", string.Empty);
                compInfo.AppendChild(dependenciesNode);
            }
            else
            {
                // Remove existing items that are already in this file
                XmlNodeList existingDependencyNodes = dependenciesNode.SelectNodes("//Dependency");
                // For example, if the file lists Id "A" and the input is A and B, A is removed
                // from the list and only B gets a new element. The lookup starts with //, so it
                // compares against Dependency elements anywhere in the document.
                if(existingDependencyNodes != null)
                {
                    for (int i = 0; i < existingDependencyNodes.Count; i++)
                    {
                        var idAttribute = existingDependencyNodes[i].Attributes?[ID_ATTRIB];
                        if (idAttribute?.Value != null)
                        {
                            tmpList.RemoveAll(id => id.Id.ToString() == idAttribute.Value);
                        }                       
                    }
                }
            }

            bool modifed = false;
            foreach (global::RaltaRix.DesignComponentDependency dep in tmpList)
            {
                XmlElement depNode = doc.CreateElement("Dependency");

                // ProjectId is written only when it is not null or empty. Id is always written,
                // and IsUsed always starts as "False".
                if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(dep.ProjectId) == false)
                    depNode.SetAttribute(PROJECT_ID_ATTRIB, dep.ProjectId.ToString());

                depNode.SetAttribute(ID_ATTRIB, dep.Id.ToString());
                depNode.SetAttribute(ISUSED_ATTRIB, false.ToString());

                dependenciesNode.AppendChild(depNode);

                modifed = true;
            }

            if (!modifed)
                return false;

            string newXml = WriteXmlToString(doc);
            bool isSuccessful = mPersistenceService.Save(uri, newXml);

            if (isSuccessful)
                TrySignalDirectFileChangeService(uri, newXml);

            return isSuccessful;
        }

        /// <summary>
        /// Removes each Dependency element whose Id equals the Id of one of the given dependencies,
        /// using the first match for each one. The return value follows the same pattern as
        /// AddDependencies: false when there is nothing to remove or nothing matched, otherwise the
        /// result of Save.
        /// </summary>
        public bool RemoveDependencies(string uri, IEnumerable<global::RaltaRix.DesignComponentDependency> dependencies)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException("uri");
            if (dependencies == null)
                return false;

            // Make a local copy because entries will be removed. The parameter is an IEnumerable so we don't want to modify it.
            List<global::RaltaRix.DesignComponentDependency> tmpList = dependencies.ToList();
            if (tmpList.Count == 0)
                return false;

            string xml = mPersistenceService.Load(uri);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNode compInfo = doc.SelectSingleNode("/RaltaRixDesignDocument/ComponentInfo");
            // Null-conditional access carries a missing ComponentInfo or Dependencies element
            // through to the null check below, so the method returns false instead of throwing.
            XmlNode dependenciesNode = compInfo?.SelectSingleNode("//Dependencies");
            XmlNodeList existingDependencies = dependenciesNode?.SelectNodes("//Dependency");
            if (existingDependencies == null || existingDependencies.Count == 0)
                return false;

            bool modifed = false;

            foreach (global::RaltaRix.DesignComponentDependency dep in tmpList)
            {
                for (int i = 0; i < existingDependencies.Count; i++)
                {
                    var idAttribute = existingDependencies[i].Attributes?[ID_ATTRIB];
                    // Dependency elements without an Id attribute are skipped and never removed.
                    if ((idAttribute?.Value != null) && (idAttribute.Value == dep.Id.ToString()))
                    {
                        // Matching dependency found.  Remove it from the dest list.
                        dependenciesNode.RemoveChild(existingDependencies[i]);
                        modifed = true;
                        break;
                    }
                }
            }

            if (!modifed)
                return false;

            string newXml = WriteXmlToString(doc);
            bool isSuccessful = mPersistenceService.Save(uri, newXml);

            if (isSuccessful)
                TrySignalDirectFileChangeService(uri, newXml);

            return isSuccessful;
        }

        /// <summary>
        /// Returns the Value attribute of the direct child named propertyName under the design
        /// element, which is the first descendant of Component. It logs and returns null when any
        /// of those pieces is missing. If the property element exists but has no Value, it returns
        /// null without logging.
        /// </summary>
        public string GetDesignComponentValues(string fileName, string propertyName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            string xml = mFileService.ReadAllText(fileName);
            XDocument doc = XDocument.Parse(xml);


            // SingleOrDefault throws if the document has more than one element whose local name is
            // Component. The match ignores namespaces.
            XElement component = doc.Descendants().SingleOrDefault(e => e.Name.LocalName == COMPONENT_NODE);

            if (component == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, $"No {COMPONENT_NODE} found in '{fileName}'.");
                return null;
            }

            XElement firstChild = component.Descendants().FirstOrDefault();

            if (firstChild == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "No DesignComponent node found in '" + fileName + "'.");
                return null;
            }

            // Element looks only at direct children, unlike GetDesignComponentPropertyValues,
            // which searches at any depth.
            XElement compProperty = firstChild.Element(propertyName);

            if (compProperty == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, $"No property: '{propertyName}' found in '{fileName}'.");
                return null;
            }

            return compProperty.Attribute(VALUE_ATTRIB)?.Value;
        }

        /// <summary>
        /// Returns the given Id followed by a composite Id for every other Id attribute found under
        /// Component. For example, design Id "X" with descendants carrying Id "X" and "Y" gives
        /// ["X", "X\Y"]. If the XML cannot be parsed or has no Component, the result is just the
        /// given Id.
        /// </summary>
        public IEnumerable<global::RaltaRix.Design.ComponentIdentity> GetComponentIds(global::RaltaRix.Design.ComponentIdentity designCompId, string designCompFile)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException("designCompId");

            if (string.IsNullOrEmpty(designCompFile))
                throw new ArgumentNullException("designCompFile");

            // The design component's own Id is always the first item, even when reading fails.
            var ids = new List<global::RaltaRix.Design.ComponentIdentity>() { designCompId };

            string xml = mFileService.ReadAllText(designCompFile);

            XDocument doc;
            try
            {
                doc = XDocument.Parse(xml);
            }
            catch (XmlException ex)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, ex, "Error parsing designComponent file: '" + designCompFile + "'");
                return ids;
            }

            XElement component = doc.Descendants().SingleOrDefault(e => e.Name.LocalName == COMPONENT_NODE);

            if (component == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, $"No '{COMPONENT_NODE}' in designComponent file: '{designCompFile}'");
                return ids;
            }

            var descs = component.Descendants().Where(e => !string.IsNullOrEmpty(e.Attribute(ID_ATTRIB)?.Value));

            IEnumerable<string> strIds = descs.Select(e => e.Attribute(ID_ATTRIB).Value);

            foreach (string strId in strIds)
            {
                // The comparison ignores case, so an element Id of "x" is treated as the design
                // component itself and is not added.
                if (strId.Equals(designCompId.ToString(), StringComparison.OrdinalIgnoreCase) == false)
                {
                    ids.Add(new global::RaltaRix.Design.ComponentIdentity($"{designCompId}\\{strId}"));
                }
            }

            return ids;
        }

        /// <summary>
        /// Like GetDesignComponentValues, but it gathers every element named propertyName at any
        /// depth under the design element and returns their Value attributes. Entries without a
        /// Value come back as null.
        /// </summary>
        public IEnumerable<string> GetDesignComponentPropertyValues(string uri, string propertyName)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            string xml = mFileService.ReadAllText(uri);
            XDocument doc = XDocument.Parse(xml);

            XElement component = doc.Descendants().SingleOrDefault(e => e.Name.LocalName == COMPONENT_NODE);

            if (component == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "Component is not found: " + uri);
                return null;
            }

            XElement firstChild = component.Descendants().FirstOrDefault();

            if (firstChild == null)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "DesignComponent node is not found: " + uri);
                return null;
            }

            IEnumerable<XElement> designProperty = firstChild?.Descendants(propertyName);

            if (designProperty == null || designProperty.Count() == 0)
            {
                mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "Property '" + propertyName + "' is not found: " + uri);
                return null;
            }

            // The result is a lazy projection over the loaded document. It is evaluated each time
            // the caller enumerates it.
            return designProperty.Select(e => e.Attribute(VALUE_ATTRIB)?.Value);
        }

        public string GetDesignComponentTypeName(global::RaltaRix.Design.ComponentIdentity designComponentId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designComponentId))
                throw new ArgumentNullException("designComponentId");

            // The reader is resolved from the DI provider on every call rather than stored in a
            // field.
            IComponentInfoReader mComponentInfoReader = mDiProvider.GetInstance<IComponentInfoReader>();

            return mComponentInfoReader.GetTypeName(designComponentId);
        }

        public string GetDesignComponentFullTypeName(global::RaltaRix.Design.ComponentIdentity designComponentId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designComponentId))
                throw new ArgumentNullException("designComponentId");

            IComponentInfoReader mComponentInfoReader = mDiProvider.GetInstance<IComponentInfoReader>();

            string typeName = mComponentInfoReader.GetTypeName(designComponentId);
            string assemblyName = mComponentInfoReader.GetAssemblyName(designComponentId);

            // Produces an assembly-qualified form, for example "Ns.Widget, WidgetAssembly", which
            // GetDesignComponentType passes to the type resolution service.
            return $"{typeName}, {assemblyName}";
        }

        /// <summary>
        /// Uses GetDesignComponentFullTypeName, so an empty Id throws ArgumentNullException
        /// whatever throwOnError is set to. throwOnError only affects how the type resolution
        /// service handles a name it cannot resolve.
        /// </summary>
        public Type GetDesignComponentType(global::RaltaRix.Design.ComponentIdentity designComponentId, bool throwOnError = true)
        {
            string componentName = GetDesignComponentFullTypeName(designComponentId);

            ITypeResolutionService mTypeResolutionService = mDiProvider.GetInstance<ITypeResolutionService>();

            return mTypeResolutionService.GetType(componentName, throwOnError);
        }

        /// <summary>
        /// Reads the Version attribute of the root document element. It returns null, after
        /// logging, when the root or the attribute is missing.
        /// </summary>
        public Version GetDesignComponentVersion(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");

            string xml = mFileService.ReadAllText(uri);

            using (XmlTextReader xtr = new XmlTextReader(new StringReader(xml)))
            {
                xtr.Normalization = false;
                xtr.XmlResolver = null;

                if (xtr.ReadToElement(DOCUMENT_NODE) == false)
                {
                    mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, "No RaltaRixDesignDocument found.");
                    return null;
                }

                string vers = xtr.GetAttribute("Version");

                if (string.IsNullOrEmpty(vers))
                {
                    mLogger.LogError<DesignComponentHelperService>(RuntimeLoggerConsts.CONTROLS, $"No {"Version"} found in '{uri}'.");
                    return null;
                }

                // A version made only of white space passes the empty check but still gives null
                // here, without any log entry.
                if (string.IsNullOrWhiteSpace(vers))
                    return null;

                // new Version throws for text that is not a valid version string, such as "abc",
                // and that exception is not caught here.
                return new Version(vers);
            }
        }

        /// <summary>
        /// Overwrites the root element's existing Version attribute with version.ToString(), then
        /// saves and signals like the other edits.
        /// </summary>
        public void UpdateDesignComponentVersion(string uri, Version version)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");
            if (version == null)
                throw new ArgumentNullException("version");

            XmlDocument doc = LoadXmlDocument(uri);

            XmlNode mainElement = doc.SelectSingleNode("/RaltaRixDesignDocument");
            mainElement.Attributes["Version"].Value = version.ToString();

            string newXml = WriteXmlToString(doc); ;
            mPersistenceService.Save(uri, newXml);

            TrySignalDirectFileChangeService(uri, newXml);
        }

        /// <summary>
        /// Counts elements by calling ReadToElement repeatedly until it returns false. Each success
        /// moves the reader further on, so every matching element is counted once.
        /// </summary>
        public int GetNodeCount(string uri, string nodeName)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException("uri");
            if (string.IsNullOrWhiteSpace(nodeName))
                throw new ArgumentNullException("nodeName");

            using (XmlTextReader xtr = new XmlTextReader(new StringReader(mFileService.ReadAllText(uri))))
            {
                xtr.Normalization = false;
                xtr.XmlResolver = null;

                int count = 0;
                while (xtr.ReadToElement(nodeName))
                    ++count;

                return count;
            }
        }

        /// <summary>
        /// Serializes through a ShortEndTagXmlTextWriter. The builder is read only after both
        /// writers are disposed, so everything written has been flushed into it.
        /// </summary>
        private string WriteXmlToString(XmlDocument doc)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter tw = new StringWriter(sb))
            using (global::RaltaRix.Services.ShortEndTagXmlTextWriter xtw = new global::RaltaRix.Services.ShortEndTagXmlTextWriter(tw))
            {
                // PreserveWhitespace = true makes sure there is no \r\n between these:
                //    <RaltaRix.Project.Configurations ... >
                //    <RaltaRix.Project.Configurations ... />
                if (doc.PreserveWhitespace == false)
                    xtw.Formatting = Formatting.Indented;

                // Write the document.
                doc.WriteTo(xtw);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Loads through the persistence service, the same store that the edit methods save back
        /// to.
        /// </summary>
        private XmlDocument LoadXmlDocument(string uri)
        {
            string xml = mPersistenceService.Load(uri);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            return doc;
        }

        /// <summary>
        /// Raises the change notification only if a direct file change service is registered. The
        /// Id sent with it is parsed again from the text that was just saved.
        /// </summary>
        private void TrySignalDirectFileChangeService(string fileUri, string fileContents)
        {
            IDirectFileChangeService mDirectFileChangeService = mDiProvider.TryGetInstance<IDirectFileChangeService>();

            if (mDirectFileChangeService != null)
            {
                global::RaltaRix.Design.ComponentIdentity id;
                string unused;

                TryParseFileComponentId(fileContents, out id, out unused);

                mDirectFileChangeService.OnFileChanged(new Shared.FileInformation(fileUri, id.ToString(), Shared.DesignerType.Component));
            }
        }

        /// <summary>
        /// Returns the Value of the first element named propertyName. Because of the // prefix,
        /// that search covers the whole document, not only ComponentInfo. The result is an empty
        /// string when there is no ComponentInfo section, and null when the element or its Value is
        /// missing.
        /// </summary>
        public string GetDesignComponentInfoPropertyValue(string uri, string propertyName)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException("uri");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            XmlDocument doc = LoadXmlDocument(uri);

            XmlNode compInfo = doc.SelectSingleNode("/RaltaRixDesignDocument/ComponentInfo");

            if (compInfo == null)
                return string.Empty;

            XmlNode compProperty = compInfo.SelectSingleNode("//" + propertyName);

            return compProperty?.Attributes?[VALUE_ATTRIB]?.Value;
        }
    }
}
