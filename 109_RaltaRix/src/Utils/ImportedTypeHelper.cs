/*
 * Reads and writes an XML map of what a project imports from its referenced projects, and lists,
 * instantiates and reconciles the imported form and design component types. The map is a single
 * string stored under one resource key. LoadImportsDocument turns it into an XmlDocument, the Get,
 * Is and Find methods read that document, and the Update, Replace and Remove methods edit it.
 * Methods that take only an XmlDocument leave saving to the caller, who must pass it to
 * SaveImportsDocument. Methods that take an owner project load, edit and save the map themselves.
 * Reflection over instance fields ties each import node's children to the component-valued fields
 * of the imported type.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Solution;
using RaltaRix.Design;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using RaltaRix.Services;
using RaltaRix.Diagnostics;
using RaltaRix.Runtime;
using System.ComponentModel.Design;
using RaltaRix.Reflection;

namespace RaltaRix.Utils
{
	/// <summary>
	/// Contains helper methods for working with the Import area of a project.
	/// </summary>
	public static class ImportedTypeHelper
	{
		/// <summary>
		/// Base types passed as the filter to type discovery whenever the caller supplies no filter
		/// of its own; only types matching them are offered for import.
		/// </summary>
		private static readonly Type[] IMPORTABLE_TYPES = { typeof(Form), typeof(IDesignComponent) };

		/// <summary>
		/// Pairs the name of a component-valued field with the component instance that field holds,
		/// so a child node can be matched to its component by identity and then renamed after the
		/// field.
		/// </summary>
		private class ComponentInfo
		{
			public string Name { get; private set; }
			public IComponent Component { get; private set; }

			public ComponentInfo(string name, IComponent component)
			{
				this.Name = name;
				this.Component = component;
			}
		}

		#region XML Constants

		/// <summary>
		/// Name of the document element; every XPath here either starts at this element or searches
		/// below it with "//Imports".
		/// </summary>
		private const string ROOT_NODE = "Imports";

		// Children under root node
		private const string IMPORTED_PROJECTS_NODE = "ImportedProjects";
		/// <summary>
		/// Key under which the whole imports document is stored as one string in the ImportTypeMap
		/// resource.
		/// </summary>
		private const string RESOURCE_KEY = "_ImportInfo";
		/// <summary>
		/// Prepended to a reference id to form its element name, so id 42 becomes element "ID-42".
		/// This keeps the name starting with a letter, which XML requires even when the id begins
		/// with a digit.
		/// </summary>
		internal const string PROJECT_REF_PREFIX = "ID-";

		// Children under "ImportedTypes" node
		private const string IMPORTED_TYPES_NODE = "ImportedTypes";

		// Children must either be attributes of a <reference> or other import node
		private const string TYPE_ATTRIB = "type";

		// Attribute of an import node (<reference> or other)
		private const string ID_ATTRIB = "id";

		// Attribute of subnode, or child of import node above
		private const string ORIGINAL_ID_ATTRIB = "originalId";

		// Attribute of a project rererence node (<reference>)
		private const string ASSEMBLY_NAME_ATTRIB = "assemblyName";

		#endregion

		private const string RESOURCE_FILE_ERROR = "Project resource file is either not available or cannot be modified.";

		/// <summary>
		/// Gets a collection of project types available for import.
		/// </summary>
		/// <param name="project">The project for which available types are obtained.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>A collection of Type objects.</returns>
		public static ICollection<Type> GetTypes(IProject project, IServiceProvider serviceProvider)
		{
			// Fails with ServiceNotAvailableException instead of returning an empty collection, so
			// callers can tell a missing service apart from a project that has no importable
			// types.
			ITypeDiscoveryHelper typeDiscoveryHelper = serviceProvider.GetService(typeof(ITypeDiscoveryHelper)) as ITypeDiscoveryHelper;
			if (typeDiscoveryHelper == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeDiscoveryHelper));
			}
			// Always filters by the importable base types; use the params overloads to pass a
			// different filter.
			return typeDiscoveryHelper.GetProjectTypes(project, IMPORTABLE_TYPES, true, true);
		}

		/// <summary>
		/// Same lookup as the project overload, but the project is identified by its Guid.
		/// </summary>
		public static ICollection<Type> GetTypes(Guid projectGuid, IServiceProvider serviceProvider)
		{
			ITypeDiscoveryHelper typeDiscoveryHelper = serviceProvider.GetService(typeof(ITypeDiscoveryHelper)) as ITypeDiscoveryHelper;
			if (typeDiscoveryHelper == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeDiscoveryHelper));
			}
			return typeDiscoveryHelper.GetProjectTypes(projectGuid, IMPORTABLE_TYPES, true, true);
		}

		/// <summary>
		/// Gets a collection of reference types available for import.
		/// </summary>
		/// <param name="referenceItem">The reference for which available types are obtained.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>A collection of Type objects.</returns>
		public static ICollection<Type> GetTypes(IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider)
		{
			// Delegates to the filtered overload with the default importable base types.
			return GetTypes(referenceItem, serviceProvider, IMPORTABLE_TYPES);
		}

		/// <summary>
		/// Gets a collection of reference types available for import.
		/// </summary>
		/// <param name="referenceItem">The reference for which available types are obtained.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <param name="filterTypes">One or more types that serve as a filter on the selection of exported types.</param>
		/// <returns>A collection of Type objects.</returns>
		public static ICollection<Type> GetTypes(IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider, params Type[] filterTypes)
		{
			ITypeDiscoveryHelper typeDiscoveryHelper = serviceProvider.GetService(typeof(ITypeDiscoveryHelper)) as ITypeDiscoveryHelper;
			if (typeDiscoveryHelper == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeDiscoveryHelper));
			}
			return typeDiscoveryHelper.GetProjectTypes(referenceItem, filterTypes, true, true);
		}

		/// <summary>
		/// Gets a collection of local project types.
		/// </summary>
		/// <param name="project">The project for which the local types are obtained.</param>
		/// <param name="filterTypes">One or more types that serve as a filter on the selection of exported types.</param>
		/// <returns>A collection of Type objects.</returns>
		public static ICollection<Type> GetTypes(IProject project, params Type[] filterTypes)
		{
			// The project itself serves as the service provider here, so the type discovery
			// service must be registered on the project.
			ITypeDiscoveryHelper typeDiscoveryHelper = project.GetService(typeof(ITypeDiscoveryHelper)) as ITypeDiscoveryHelper;
			if (typeDiscoveryHelper == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeDiscoveryHelper));
			}
			return typeDiscoveryHelper.GetProjectTypes(project, filterTypes, true, true);
		}

		/// <summary>
		/// Gets a specific type from a given project reference.
		/// </summary>
		/// <param name="referenceItem">The reference that serves as the collection of available types.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <param name="typeName">The fully qualified type name.</param>
		/// <returns>The type (or null if non-existent).</returns>
		public static Type GetType(IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider, string typeName)
		{
			// Linear scan of every importable type from the reference, compared by exact,
			// case-sensitive full name. The first match wins, and null is returned when nothing
			// matches, including when the type exists but does not derive from an importable base
			// type.
			foreach (Type type in GetTypes(referenceItem, serviceProvider))
			{
				if (type.FullName == typeName)
				{
					return type;
				}
			}

			return null;
		}

		/// <summary>
		/// Loads the XML imports document from the project.
		/// </summary>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>An XmlDocument.</returns>
		public static XmlDocument LoadImportsDocument(IServiceProvider serviceProvider)
		{
			// Unlike the save method, this resolves the resource service from any provider, so a
			// project or a designer host can be passed.
			IProjectResourceService resourceService = serviceProvider.GetService(typeof(IProjectResourceService)) as IProjectResourceService;
			if (resourceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IProjectResourceService));
			}
			// A null resource manager is not an error here: the caller gets a fresh document
			// holding only an empty Imports element.
			IProjectResourceManager resourceManager = resourceService.GetResourceManager(ResourceType.ImportTypeMap);
			XmlDocument doc = new XmlDocument();
			if (resourceManager != null)
			{
				// An empty or missing stored value also yields a fresh document. Malformed stored
				// text makes LoadXml throw an XmlException, which reaches the caller.
				string imports = resourceManager.ReadValue(RESOURCE_KEY);
				if (!string.IsNullOrEmpty(imports))
				{
					doc.LoadXml(imports);
				}
			}
			// Only a document with no nodes at all gets the root added; a stored document whose
			// single element has another name is left as it is, which is the case ValidateXml
			// repairs.
			if (doc.ChildNodes.Count == 0)
			{
				XmlNode rootNode = doc.CreateElement(ROOT_NODE);
				doc.AppendChild(rootNode);
			}

			return doc;
		}

		/// <summary>
		/// Wraps an imports document whose single top node is not the root node into a root node, and saves it.
		/// </summary>
		/// <param name="ownerProject">The project holding the imports document.</param>
		public static void ValidateXml(IProject ownerProject)
		{
			// The project doubles as the service provider for loading.
			XmlDocument doc = LoadImportsDocument(ownerProject);
			// Only the case of exactly one top node with the wrong name is handled. A document
			// that also has an XML declaration has two child nodes and is left unchanged.
			if (doc.ChildNodes.Count == 1 && doc.ChildNodes[0].Name != ROOT_NODE)
			{
				XmlNode importsNode = doc.ChildNodes[0];
				// RemoveAll detaches the old top node but it still belongs to this document, so it
				// can be appended again under the new Imports element.
				doc.RemoveAll();
				XmlNode rootNode = doc.CreateElement(ROOT_NODE);
				doc.AppendChild(rootNode);
				rootNode.AppendChild(importsNode);
				SaveImportsDocument(doc, ownerProject);
			}
		}

		/// <summary>
		/// Saves the xml document within a resource.  
		/// Locks, then Unlocks when done
		/// </summary>
		/// <param name="doc">The xml document.</param>
		/// <param name="ownerProject">The project holding the imports resource.</param>
		public static void SaveImportsDocument(XmlDocument doc, IProject ownerProject)
		{
			// Saving resolves the resource service from the project. If no resource manager
			// exists, the method returns without storing anything and without signalling it.
			IProjectResourceService resourceService = ownerProject.GetService(typeof(IProjectResourceService)) as IProjectResourceService;
			if (resourceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IProjectResourceService));
			}
			IProjectResourceManager resourceManager = resourceService.GetResourceManager(ResourceType.ImportTypeMap);
			if (resourceManager != null)
			{
				// BeginUpdate and EndUpdate bracket the write. The finally block ensures EndUpdate
				// runs even if serializing or writing throws, so the manager is never left in
				// update mode.
				resourceManager.BeginUpdate();
				try
				{
					using (StringWriter stringWriter = new StringWriter())
					{
						using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
						{
							// The document is written as indented text. Flush must run before
							// reading the StringWriter, or buffered output would be missing from
							// the stored string.
							xmlWriter.Formatting = Formatting.Indented;
							doc.WriteTo(xmlWriter);
							xmlWriter.Flush();
							resourceManager.WriteValue(RESOURCE_KEY, stringWriter.ToString());
						}
					}
				}
				finally
				{
					resourceManager.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Gets a collection of project references.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <returns>An array of project references.</returns>
		public static ICollection<ReferenceInfo> GetImportedProjects(XmlDocument doc)
		{
			// The descendant axes also find an ImportedProjects element nested deeper than
			// directly under Imports.
			XmlNode importedProjects = doc.SelectSingleNode("//Imports//ImportedProjects");
			if (importedProjects == null || importedProjects.ChildNodes.Count == 0)
				return new List<ReferenceInfo>();

			List<ReferenceInfo> references = new List<ReferenceInfo>(importedProjects.ChildNodes.Count);
			foreach (XmlNode refNode in importedProjects.ChildNodes)
			{
				// Every child must carry an assemblyName attribute; if one is missing, the indexer
				// returns null and the Value access throws.
				string assemblyName = refNode.Attributes[ASSEMBLY_NAME_ATTRIB].Value;
				references.Add(new ReferenceInfo(refNode.Name, assemblyName));
			}
			return references;
		}

		/// <summary>
		/// Convenience overload that loads the map from the owner project, then checks for the
		/// project-import entry.
		/// </summary>
		public static bool IsProjectImported(IProject ownerProject, object projectId)
		{
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			return IsProjectImported(xmlDoc, projectId);
		}

		/// <summary>
		/// True when the reference has an entry under ImportedTypes, meaning individual types were
		/// imported from it. Project imports under ImportedProjects are checked separately.
		/// </summary>
		public static bool IsTypeImported(XmlDocument doc, object projectId)
		{
			XmlNode rootNode = doc.SelectSingleNode(ROOT_NODE);
			if (rootNode == null)
			{
				return false;
			}
			XmlNode typesNode = rootNode.SelectSingleNode(IMPORTED_TYPES_NODE);
			if (typesNode == null)
			{
				return false;
			}
			// The id is prefixed without checking whether it already begins with the prefix, so
			// pass the bare reference id.
			return typesNode.SelectSingleNode(PROJECT_REF_PREFIX + projectId) != null;
		}

		/// <summary>
		/// True when the reference appears under ImportedProjects, meaning the whole project is
		/// imported.
		/// </summary>
		public static bool IsProjectImported(XmlDocument doc, object projectId)
		{
			XmlNode refNode = GetProjectImportNode(doc, projectId);
			return refNode != null;
		}

		/// <summary>
		/// Walks Imports, then ImportedProjects, then the prefixed reference element. A missing
		/// element at any level yields null rather than an exception.
		/// </summary>
		private static XmlNode GetProjectImportNode(XmlDocument doc, object projectId)
		{
			XmlNode rootNode = doc.SelectSingleNode(ROOT_NODE);
			if (rootNode == null)
			{
				return null;
			}
			XmlNode projectsNode = rootNode.SelectSingleNode(IMPORTED_PROJECTS_NODE);
			if (projectsNode == null)
			{
				return null;
			}
			return projectsNode.SelectSingleNode(PROJECT_REF_PREFIX + projectId);
		}

		/// <summary>
		/// Removes only the whole-project import entry and saves. Any type imports recorded for the
		/// same reference under ImportedTypes stay in place.
		/// </summary>
		public static void RemoveReferencedProjectImports(IProject ownerProject, object referencedProjectId)
		{
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			XmlNode xmlRefNode = GetProjectImportNode(xmlDoc, referencedProjectId);
			if (xmlRefNode == null)
			{
				return;
			}
			// The parent is captured before removal, because after RemoveChild the removed node no
			// longer has one.
			XmlNode projsNode = xmlRefNode.ParentNode;
			xmlRefNode.ParentNode.RemoveChild(xmlRefNode);
			// An ImportedProjects element left empty is removed too, so the map never keeps an
			// empty container.
			if (!projsNode.HasChildNodes)
			{
				projsNode.ParentNode.RemoveChild(projsNode);
			}
			SaveImportsDocument(xmlDoc, ownerProject);
		}


		/// <summary>
		/// Replaces the referenced projects in the xml document with the specified referenced projects.
		/// </summary>
		/// <param name="doc">The xml document.</param>
		/// <param name="projectRefs">The project references to record as imported projects.</param>
		public static void UpdateImportedProjects(XmlDocument doc, IEnumerable<IReferenceSolutionItem> projectRefs)
		{
			// Requires a document that already has its Imports root, such as one returned by
			// LoadImportsDocument.
			XmlNode rootNode = doc.SelectSingleNode(ROOT_NODE);
			if (rootNode == null)
			{
				throw new NullReferenceException("Xml does not have root node defined.");
			}

			XmlNode importedprojectsNode = rootNode.SelectSingleNode(IMPORTED_PROJECTS_NODE);
			if (importedprojectsNode == null)
			{
				importedprojectsNode = doc.CreateElement(IMPORTED_PROJECTS_NODE);
				rootNode.AppendChild(importedprojectsNode);
			}
			else
			{
				// Clears all existing project entries, so the result lists exactly the given
				// references. Passing an empty sequence leaves an empty ImportedProjects element.
				// Nothing is saved here.
				importedprojectsNode.RemoveAll();
			}
			foreach (IReferenceSolutionItem refItem in projectRefs)
			{
				// Each reference becomes an element named from its id, for example "ID-42", with
				// no child nodes.
				XmlNode refNode = doc.CreateElement(PROJECT_REF_PREFIX + refItem.ReferenceId);
				XmlAttribute assemblyAttr = doc.CreateAttribute(ASSEMBLY_NAME_ATTRIB);
				// Only the file name without extension is kept, so an output path ending in
				// "Lib.dll" is stored as "Lib".
				assemblyAttr.Value = Path.GetFileNameWithoutExtension(refItem.OutputPath);
				refNode.Attributes.Append(assemblyAttr);
				importedprojectsNode.AppendChild(refNode);
			}
		}

		/// <summary>
		/// Lists type-import references first, then project-import references. A reference recorded
		/// in both sections appears twice, because nothing removes duplicates.
		/// </summary>
		public static ICollection<ReferenceInfo> GetAllReferences(XmlDocument doc)
		{
			List<ReferenceInfo> references = new List<ReferenceInfo>(GetReferences(doc));
			XmlNode importedprojectsNode = doc.SelectSingleNode("//Imports//ImportedProjects");
			if (importedprojectsNode != null)
			{
				foreach (XmlNode refNode in importedprojectsNode.ChildNodes)
				{
					string assemblyName = refNode.Attributes[ASSEMBLY_NAME_ATTRIB].Value;
					references.Add(new ReferenceInfo(refNode.Name, assemblyName));
				}
			}
			return references;
		}


		/// <summary>
		/// Gets a collection of project references.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <returns>An array of project references.</returns>
		public static ICollection<ReferenceInfo> GetReferences(XmlDocument doc)
		{
			// Returns one entry per reference element under ImportedTypes. The name passed on is
			// the element name, which already carries the "ID-" prefix.
			XmlNode importedTypesNode = doc.SelectSingleNode("//Imports//ImportedTypes");
			if (importedTypesNode == null || importedTypesNode.ChildNodes.Count == 0)
				return new List<ReferenceInfo>();

			List<ReferenceInfo> references = new List<ReferenceInfo>(importedTypesNode.ChildNodes.Count);
			foreach (XmlNode refNode in importedTypesNode.ChildNodes)
			{
				// Reference elements under ImportedTypes are created with an assemblyName
				// attribute by ReplaceImports; an element without one makes this line throw.
				string assemblyName = refNode.Attributes[ASSEMBLY_NAME_ATTRIB].Value;
				references.Add(new ReferenceInfo(refNode.Name, assemblyName));
			}
			return references;
		}

		/// <summary>
		/// Gets a collection of project imports of a specific reference.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="referenceProjectId">A guid identifier for the reference.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>An array of project imports, or zero length array.</returns>
		public static ICollection<ImportInfo> GetReferenceImports(XmlDocument doc, object referenceProjectId, IServiceProvider serviceProvider)
		{
			string refNodeName;
			// Accepts the id with or without the prefix, so ids taken from element names, such as
			// those read by GetReferences, are not prefixed twice: "42" and "ID-42" both select
			// element "ID-42".
			if (referenceProjectId.ToString().StartsWith(PROJECT_REF_PREFIX))
			{
				refNodeName = referenceProjectId.ToString();
			}
			else
			{
				refNodeName = PROJECT_REF_PREFIX + referenceProjectId;
			}
			// Import nodes are the direct children of the reference element. Their type and id
			// attributes are required, while originalId is optional.
			XmlNode importedTypesNode = doc.SelectSingleNode("//Imports//ImportedTypes//" + refNodeName);
			if (importedTypesNode == null || importedTypesNode.ChildNodes.Count == 0)
				return new List<ImportInfo>();

			List<ImportInfo> imports = new List<ImportInfo>(importedTypesNode.ChildNodes.Count);
			foreach (XmlNode importNode in importedTypesNode.ChildNodes)
			{
				string typeName = importNode.Attributes[TYPE_ATTRIB].Value;

				// A missing id attribute makes the indexer return null and this line throw.
				ComponentIdentity id = new ComponentIdentity(importNode.Attributes[ID_ATTRIB].Value);
				// An originalId attribute exists only for imports of design components; otherwise
				// the Empty identity stands in.
				XmlAttribute originalIdAttr = importNode.Attributes[ORIGINAL_ID_ATTRIB];
				ComponentIdentity originalId;
				if (originalIdAttr != null)
				{
					originalId = new ComponentIdentity(originalIdAttr.Value);
				}
				else
				{
					originalId = ComponentIdentity.Empty;
				}

				// This overload keeps the type only as its stored name and resolves no types, so
				// no service is consulted for it.
				ImportInfo import = new ImportInfo(importNode.Name, referenceProjectId, id, originalId, typeName);
				imports.Add(import);
			}
			return imports;
		}

		/// <summary>
		/// Gets a collection of project imports of a specific reference.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="referenceItem">The reference to obtain the imports for.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>An array of project imports, or zero length array.</returns>
		public static ICollection<ImportInfo> GetReferenceImports(XmlDocument doc, IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider)
		{
			return GetReferenceImports(doc, referenceItem, serviceProvider, true);
		}

		/// <summary>
		/// Gets a collection of project imports of a specific reference.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="referenceItem">The reference to obtain the imports for.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <param name="loadTypes">Whether to load assembly types for reference item</param>
		/// <returns>An array of project imports, or zero length array.</returns>
		public static ICollection<ImportInfo> GetReferenceImports(XmlDocument doc, IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider,
			bool loadTypes)
		{
			// This overload always prefixes the reference's own id, since it comes from the
			// reference item rather than from an element name.
			string refNodeName = PROJECT_REF_PREFIX + referenceItem.ReferenceId;
			XmlNode importedTypesNode = doc.SelectSingleNode("//Imports//ImportedTypes//" + refNodeName);
			if (importedTypesNode == null || importedTypesNode.ChildNodes.Count == 0)
				return new List<ImportInfo>();

			ICollection<Type> types;
			// Loading types asks the discovery service for every importable type in the reference,
			// which can be costly. Passing false keeps the imports but leaves their types as names
			// only.
			if (loadTypes)
			{
				types = GetTypes(referenceItem, serviceProvider);
			}
			else
			{
				types = new Type[0];
			}
			// Full names serve as the lookup key. Two discovered types with the same full name
			// would make Dictionary.Add throw.
			Dictionary<string, Type> typesMap = new Dictionary<string, Type>(types.Count);
			foreach (Type type in types)
			{
				typesMap.Add(type.FullName, type);
			}

			List<ImportInfo> imports = new List<ImportInfo>(importedTypesNode.ChildNodes.Count);
			foreach (XmlNode importNode in importedTypesNode.ChildNodes)
			{
				string typeName = importNode.Attributes[TYPE_ATTRIB].Value;

				Type type;
				// When the stored type name is not among the discovered types, or types were not
				// loaded, type stays null and the import falls back to the name-only constructor
				// below.
				typesMap.TryGetValue(typeName, out type);

				ImportInfo import;
				ComponentIdentity id = new ComponentIdentity(importNode.Attributes[ID_ATTRIB].Value);
				XmlAttribute originalIdAttr = importNode.Attributes[ORIGINAL_ID_ATTRIB];
				ComponentIdentity originalId;
				if (originalIdAttr != null)
				{
					originalId = new ComponentIdentity(originalIdAttr.Value);
				}
				else
				{
					originalId = ComponentIdentity.Empty;
				}
				// Imports whose type resolved carry the Type object; the others carry only the
				// type name read from the node.
				if (type != null)
				{
					import = new ImportInfo(importNode.Name, referenceItem.ReferenceId, id, originalId, type);
				}
				else
				{
					import = new ImportInfo(importNode.Name, referenceItem.ReferenceId, id, originalId, importNode.Attributes[TYPE_ATTRIB].Value);
				}

				imports.Add(import);
			}
			return imports;
		}

		/// <summary>
		/// Gets a collection of child controls of a specified import.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="referencedProjectId">The identifier of the reference containing the import.</param>
		/// <param name="importName">The import whose child controls are to be obtained.</param>
		/// <returns>An array of control import infos, or a zero length array.</returns>
		public static ICollection<ImportInfo> GetChildControls(XmlDocument doc,
			object referencedProjectId, string importName)
		{
			string refNodeName;
			// Child control nodes sit one level below the import node: Imports, ImportedTypes, the
			// reference element, the import, then the control.
			if (referencedProjectId.ToString().StartsWith(PROJECT_REF_PREFIX))
			{
				refNodeName = referencedProjectId.ToString();
			}
			else
			{
				refNodeName = PROJECT_REF_PREFIX + referencedProjectId;
			}
			// Returns an empty list when the import does not exist or has no recorded child
			// controls.
			XmlNode importTypeNode = doc.SelectSingleNode("//Imports//ImportedTypes//" + refNodeName + "//" + importName);
			if (importTypeNode == null || importTypeNode.ChildNodes.Count == 0)
				return new List<ImportInfo>();

			List<ImportInfo> controlInfos = new List<ImportInfo>(importTypeNode.ChildNodes.Count);
			foreach (XmlNode controlNode in importTypeNode.ChildNodes)
			{
				ComponentIdentity controlId = new ComponentIdentity(controlNode.Attributes[ID_ATTRIB].Value);
				string typeName = controlNode.Attributes[TYPE_ATTRIB].Value;
				XmlAttribute originalIdAttr = controlNode.Attributes[ORIGINAL_ID_ATTRIB];
				ComponentIdentity originalId;
				if (originalIdAttr != null)
				{
					originalId = new ComponentIdentity(originalIdAttr.Value);
				}
				else
				{
					originalId = ComponentIdentity.Empty;
				}
				controlInfos.Add(new ImportInfo(controlNode.Name, referencedProjectId, controlId, originalId, typeName));
			}
			return controlInfos;
		}

		/// <summary>
		/// Loads the map from the project and returns a single child control's info, or null when
		/// any element on the path is missing.
		/// </summary>
		public static ImportInfo GetControlInfo(IProject project, object referenceProjectId, string importName, string controlName)
		{
			XmlDocument doc = LoadImportsDocument(project);

			// Here the reference id is prefixed unconditionally, so it must be given without the
			// prefix.
			XmlNode controlNode = doc.SelectSingleNode("//Imports//ImportedTypes//" + PROJECT_REF_PREFIX + referenceProjectId + "//" + importName + "//" + controlName);
			if (controlNode == null)
				return null;

			ComponentIdentity controlId = new ComponentIdentity(controlNode.Attributes[ID_ATTRIB].Value);
			string typeName = controlNode.Attributes[TYPE_ATTRIB].Value;
			XmlAttribute originalIdAttr = controlNode.Attributes[ORIGINAL_ID_ATTRIB];
			ComponentIdentity originalId;
			if (originalIdAttr != null)
			{
				originalId = new ComponentIdentity(originalIdAttr.Value);
			}
			else
			{
				originalId = ComponentIdentity.Empty;
			}
			return new ImportInfo(controlName, referenceProjectId, controlId, originalId, typeName);
		}

		/// <summary>
		/// Removes an imported project reference from the import collection.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="referenceProjectId">A project reference identifier.</param>
		public static void RemoveProjectReferenceNode(XmlDocument doc, object referenceProjectId)
		{
			// Removes the reference's type-import entry from the given document only; nothing is
			// saved. Ids with or without the prefix are accepted.
			string refNodeName;
			if (referenceProjectId.ToString().StartsWith(PROJECT_REF_PREFIX))
			{
				refNodeName = referenceProjectId.ToString();
			}
			else
			{
				refNodeName = PROJECT_REF_PREFIX + referenceProjectId;
			}
			// A reference that has no entry leaves the document unchanged.
			XmlNode refNode = doc.SelectSingleNode("//Imports//ImportedTypes//" + refNodeName);
			if (refNode == null)
			{
				return;
			}
			refNode.ParentNode.RemoveChild(refNode);
		}

		/// <summary>
		/// Persisting counterpart of the document overload: it loads from the owner project,
		/// removes the type-import entry and saves, but skips the save when there was no entry.
		/// </summary>
		public static void RemoveProjectReferenceNode(IReferenceSolutionItem referenceItem, IProject ownerProject)
		{
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			// Looked up with the item's bare id, which is prefixed here.
			XmlNode xmlRefNode = xmlDoc.SelectSingleNode("//Imports//ImportedTypes//" + PROJECT_REF_PREFIX + referenceItem.ReferenceId);
			if (xmlRefNode == null)
			{
				return;
			}
			xmlRefNode.ParentNode.RemoveChild(xmlRefNode);
			SaveImportsDocument(xmlDoc, ownerProject);
		}

		/// <summary>
		/// Removes an import from the import collection.
		/// </summary>
		/// <param name="referenceItem">The reference defining the import.</param>
		/// <param name="importName">The import name.</param>
		/// <param name="ownerProject">The project where the import is defined.</param>
		public static void RemoveImport(IReferenceSolutionItem referenceItem, string importName, IProject ownerProject)
		{
			// Removes one named import of a reference and saves the map; if the import is not
			// recorded, nothing is written.
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			XmlNode importNode = xmlDoc.SelectSingleNode("//Imports//ImportedTypes//" + PROJECT_REF_PREFIX + referenceItem.ReferenceId + "//" + importName);
			if (importNode == null)
			{
				return;
			}
			XmlNode refNode = importNode.ParentNode;
			refNode.RemoveChild(importNode);
			// Removing the last import of a reference also removes the reference element, so
			// GetReferences no longer lists it.
			if (refNode.ChildNodes.Count == 0)
			{
				refNode.ParentNode.RemoveChild(refNode);
			}
			SaveImportsDocument(xmlDoc, ownerProject);
		}

		/// <summary>
		/// Removes an imported component from the stored set of imports.
		/// </summary>
		/// <param name="referenceItem">The reference.</param>
		/// <param name="comp">The component.</param>
		/// <param name="ownerProject">The project where the import is defined.</param>
		public static void RemoveImportedComponent(IReferenceSolutionItem referenceItem, IComponent comp, IProject ownerProject)
		{
			// Removes, from every import of the reference whose stored type equals the type of the
			// owning design component, the child node named after the component's site name.
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			IComponent designComp = HierarchyHelper.GetDesignComponentForInstance(comp);
			string xmlSearch = string.Format(
				"{0}/{1}/{2}/*[@{3}='{4}']",
				ROOT_NODE,
				IMPORTED_TYPES_NODE,
				PROJECT_REF_PREFIX + referenceItem.ReferenceId,
				TYPE_ATTRIB,
				Reflector.GetTypeFromInstance(designComp, false).FullName);
			// Several imports of the same type can exist under one reference, so each matching
			// node is checked.
			foreach (XmlNode importNode in xmlDoc.SelectNodes(xmlSearch))
			{
				// Child nodes are named after the component's field name, which is expected to
				// equal its site name; the component must be sited for this lookup.
				XmlNode childImportNode = importNode.SelectSingleNode(comp.Site.Name);
				if (childImportNode != null)
				{
					importNode.RemoveChild(childImportNode);
				}
			}
			// The map is saved even when no node was removed.
			SaveImportsDocument(xmlDoc, ownerProject);
		}

		/// <summary>
		/// Returns the non-null component values of the import's instance fields, using the same
		/// binding rules that GetFields applies to the type.
		/// </summary>
		public static ICollection<IComponent> GetChildComponents(IDesignComponent importComp)
		{
			IList<IComponent> childComps = new List<IComponent>();
			foreach (FieldInfo field in GetFields(importComp.GetType()))
			{
				IComponent fieldComp = field.GetValue(importComp) as IComponent;
				if (fieldComp != null)
				{
					childComps.Add(fieldComp);
				}
			}
			return childComps;
		}

		/// <summary>
		/// Same walk as GetChildComponents, but it keeps each field's name so a child node can be
		/// renamed to match its component.
		/// </summary>
		private static ICollection<ComponentInfo> GetChildCompInfos(IDesignComponent importComp)
		{
			IList<ComponentInfo> childComps = new List<ComponentInfo>();
			foreach (FieldInfo field in GetFields(importComp.GetType()))
			{
				IComponent fieldComp = field.GetValue(importComp) as IComponent;
				if (fieldComp != null)
				{
					childComps.Add(new ComponentInfo(field.Name, fieldComp));
				}
			}
			return childComps;
		}

		/// <summary>
		/// XML element names cannot be changed in place, so a new element with the new name takes
		/// over the old one's attributes and children, then replaces it in the parent.
		/// </summary>
		private static void RenameChildImportNode(XmlNode importNode, string newName)
		{
			// The new element has to be created by the same document so it can be inserted into
			// the tree.
			XmlNode newNode = importNode.OwnerDocument.CreateElement(newName);
			// An attribute belongs to one element at a time, so each is removed before being
			// appended. Walking from the end keeps the remaining indices valid while items are
			// removed.
			for (int i = importNode.Attributes.Count - 1; i >= 0; i--)
			{
				XmlAttribute attr = importNode.Attributes[i];
				importNode.Attributes.Remove(attr);
				newNode.Attributes.Append(attr);
			}
			// Children are moved the same way, from the last index down, because every removal
			// shrinks the live ChildNodes collection.
			for (int i = importNode.ChildNodes.Count - 1; i >= 0; i--)
			{
				XmlNode childNode = importNode.ChildNodes[i];
				importNode.RemoveChild(childNode);
				newNode.AppendChild(childNode);
			}
			// The parent is captured before removal. The replacement is appended as the last child
			// of that parent rather than at the old position.
			XmlNode parentNode = importNode.ParentNode;
			parentNode.RemoveChild(importNode);
			parentNode.AppendChild(newNode);
		}

		/// <summary>
		/// Decides whether a stored child node still matches a component field of the imported
		/// type, and may rename the node as a side effect.
		/// </summary>
		private static bool ChildCompExists(IComponent importComp, XmlNode childImportNode, out bool nodeRenamed)
		{
			nodeRenamed = false;
			if (importComp is IDesignComponent)
			{
				IDesignComponent importDesignComp = (IDesignComponent)importComp;
				// For design components, every child node must carry originalId; a node without it
				// stops the update with an XmlException.
				if (childImportNode.Attributes[ORIGINAL_ID_ATTRIB] == null)
				{
					throw new XmlException("Could not find 'orignalId' attribute for RaltaRix Import: " + childImportNode.ParentNode.Name);
				}
				ComponentIdentity id = new ComponentIdentity(childImportNode.Attributes[ORIGINAL_ID_ATTRIB].Value);
				// First tries the field whose name equals the node name, and accepts it when that
				// field's component has the stored original id.
				FieldInfo field = GetField(importComp.GetType(), childImportNode.Name);
				if (field != null)
				{
					IComponent fieldComp = field.GetValue(importComp) as IComponent;
					if (fieldComp != null && importDesignComp.GetId(fieldComp) == id)
					{
						return true;
					}
				}
				// If the name no longer matches, any component field with the same original id
				// counts as the same child. The node is renamed after that field and nodeRenamed
				// is set, so the caller knows the map changed.
				foreach (ComponentInfo childCompInfo in GetChildCompInfos(importDesignComp))
				{
					if (importDesignComp.GetId(childCompInfo.Component) == id)
					{
						RenameChildImportNode(childImportNode, childCompInfo.Name);
						nodeRenamed = true;
						return true;
					}
				}
				return false;
			}
			else
			{
				// For other components only the field name matters: the child exists when the type
				// still declares a field with the node's name, and no rename is attempted.
				FieldInfo field = GetField(importComp.GetType(), childImportNode.Name);
				return field != null;
			}
		}

		/// <summary>
		/// Updates the type of an import that's already persisted.
		/// </summary>
		/// <param name="referenceItem">The reference where the import is defined.</param>
		/// <param name="currentTypeName">The current name of the imported type.</param>
		/// <param name="newType">The type that is about to be applied to the import.</param>
		/// <param name="ownerProject">The project where the import is defined.</param>
		/// <returns>True/False depending on whether an update was made or not.</returns>
		public static bool UpdateImportType(IReferenceSolutionItem referenceItem, string currentTypeName, Type newType, IProject ownerProject)
		{
			// The flag stays true until a missing child, a renamed child or any component-typed
			// field is met. The map is saved only after the flag has been cleared.
			bool noUpdates = true;
			XmlDocument xmlDoc = LoadImportsDocument(ownerProject);
			// The new type must have a public parameterless constructor and implement IComponent.
			// The instance supplies design ids and field values and is disposed when the method
			// ends.
			using (IComponent importComp = (IComponent)Activator.CreateInstance(newType))
			{
				string xmlSearch;
				// Design components are found by their original id, so an import is matched even
				// when its stored type name differs from currentTypeName. Other types are matched
				// by currentTypeName.
				if (importComp is IDesignComponent)
				{
					xmlSearch = string.Format(
						"{0}/{1}/{2}/*[@{3}='{4}']",
												ROOT_NODE,
												IMPORTED_TYPES_NODE,
												PROJECT_REF_PREFIX + referenceItem.ReferenceId,
												ORIGINAL_ID_ATTRIB,
												((IDesignComponent)importComp).Id
												);
				}
				else
				{
					xmlSearch = string.Format(
													"{0}/{1}/{2}/*[@{3}='{4}']",
													ROOT_NODE,
													IMPORTED_TYPES_NODE,
													PROJECT_REF_PREFIX + referenceItem.ReferenceId,
													TYPE_ATTRIB,
													currentTypeName
													);
				}
				foreach (XmlNode importNode in xmlDoc.SelectNodes(xmlSearch))
				{
					// Every matched import is retyped to the new full name before its children are
					// checked.
					importNode.Attributes[TYPE_ATTRIB].Value = newType.FullName;
					// The children are copied into a list first, because ChildCompExists may
					// rename nodes, and renaming removes and appends elements in the live
					// ChildNodes collection being walked.
					List<XmlNode> childImportNodes = new List<XmlNode>();
					foreach (XmlNode node in importNode.ChildNodes)
					{
						childImportNodes.Add(node);
					}
					foreach (XmlNode childImportNode in childImportNodes)
					{
						bool nodeRenamed;
						// A child that no longer exists is only flagged and stays in the map; a
						// renamed child counts as a change as well.
						if (!ChildCompExists(importComp, childImportNode, out nodeRenamed) || nodeRenamed)
						{
							noUpdates = false;
							// For non-design types, one change is enough, so the remaining
							// children are not examined.
							if (!(importComp is IDesignComponent))
							{
								break;
							}
						}
					}
					// Next, a child node is added for every component-typed field that has no node
					// yet.
					foreach (FieldInfo field in GetFields(newType))
					{
						if (typeof(IComponent).IsAssignableFrom(field.FieldType))
						{
							// Clearing the flag before the existence check means a matched import
							// with any component-typed field always causes a save and a true
							// result.
							noUpdates = false;
							ComponentIdentity fieldOriginalId = ComponentIdentity.Empty;
							if (importComp is IDesignComponent)
							{
								IComponent fieldComp = (IComponent)field.GetValue(importComp);
								fieldOriginalId = ((IDesignComponent)importComp).GetId(fieldComp);
								// For design components, an existing child is recognised by its
								// originalId attribute, which equals the field component's id
								// within the import.
								if (importNode.SelectSingleNode(string.Format("*[@{0}='{1}']", ORIGINAL_ID_ATTRIB, fieldOriginalId)) != null)
								{
									continue;
								}
							}
							else
							{
								// For other types, an existing child is recognised by an element
								// named after the field.
								if (importNode.SelectSingleNode(field.Name) != null)
								{
									continue;
								}
							}
							XmlNode childCompNode = xmlDoc.CreateElement(field.Name);
							importNode.AppendChild(childCompNode);
							XmlAttribute childAttr = xmlDoc.CreateAttribute(TYPE_ATTRIB);
							childAttr.Value = field.FieldType.FullName;
							childCompNode.Attributes.Append(childAttr);
							childAttr = xmlDoc.CreateAttribute(ID_ATTRIB);
							// The new child gets a freshly generated id seeded with the field
							// type's short name; originalId is added only when a design id was
							// found.
							childAttr.Value = ComponentIdentity.Generate(field.FieldType.Name).ToString();
							childCompNode.Attributes.Append(childAttr);
							if (fieldOriginalId != ComponentIdentity.Empty)
							{
								childAttr = xmlDoc.CreateAttribute(ORIGINAL_ID_ATTRIB);
								childAttr.Value = fieldOriginalId.ToString();
								childCompNode.Attributes.Append(childAttr);
							}
						}

					}
				}
			}
			// The map is written back only when something changed, and the return value reports
			// exactly that.
			if (!noUpdates)
			{
				SaveImportsDocument(xmlDoc, ownerProject);
			}
			return !noUpdates;
		}

		/// <summary>
		/// Replaces the imports in the xml document with the specified imports.
		/// </summary>
		/// <param name="doc">The xml document.</param>
		/// <param name="referenceItem">The reference defining the imports.</param>
		/// <param name="imports">A collection of import infos.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		public static void ReplaceImports(XmlDocument doc, IReferenceSolutionItem referenceItem, ICollection<ImportInfo> imports, IServiceProvider serviceProvider)
		{
			// Assumes the document has its Imports root, as returned by LoadImportsDocument.
			XmlNode rootNode = doc.SelectSingleNode(ROOT_NODE);

			// The ImportedTypes and reference elements are created on demand, so a first import
			// into an empty map works.
			XmlNode importsNode = rootNode.SelectSingleNode(IMPORTED_TYPES_NODE);
			if (importsNode == null)
			{
				importsNode = doc.CreateElement(IMPORTED_TYPES_NODE);
				rootNode.AppendChild(importsNode);
			}

			// An existing reference element keeps its assemblyName. Only a newly created one gets
			// it, taken from the output file name without extension, so "bin\Lib.dll" becomes
			// "Lib".
			XmlNode refNode = importsNode.SelectSingleNode(PROJECT_REF_PREFIX + referenceItem.ReferenceId);
			if (refNode == null)
			{
				refNode = doc.CreateElement(PROJECT_REF_PREFIX + referenceItem.ReferenceId);
				importsNode.AppendChild(refNode);
				XmlAttribute assemblyAttr = doc.CreateAttribute(ASSEMBLY_NAME_ATTRIB);
				assemblyAttr.Value = Path.GetFileNameWithoutExtension(referenceItem.OutputPath);
				refNode.Attributes.Append(assemblyAttr);

			}

			// Iterate through existing children and remove those that are no longer  
			// present in the specified imports collection.
			for (int i = refNode.ChildNodes.Count - 1; i >= 0; i--)
			{
				// Walking from the end lets nodes be removed, or renamed and moved to the end,
				// without disturbing the indices still to be visited.
				XmlNode importNode = refNode.ChildNodes[i];
				bool existsInImportsList = false;
				ComponentIdentity id = new ComponentIdentity(importNode.Attributes[ID_ATTRIB].Value);
				foreach (ImportInfo info in imports)
				{
					// Existing imports are matched by their stored id only. An ImportInfo with an
					// Empty id is treated as new and never keeps an existing node alive.
					if (info.Id != ComponentIdentity.Empty && id == info.Id)
					{
						if (importNode.Name != info.Name)
						{
							RenameChildImportNode(importNode, info.Name);
						}
						existsInImportsList = true;
						break;
					}
				}
				if (!existsInImportsList)
				{
					// A stored import whose id is absent from the given collection is deleted
					// along with all its child nodes.
					refNode.RemoveChild(importNode);
				}
			}

			// Iterate through specified imports, adding those that do not exist
			// in the import xml nodes.
			foreach (ImportInfo info in imports)
			{
				// Infos that already have an id were handled in the first pass, so only those with
				// an Empty id create new nodes.
				if (info.Id != ComponentIdentity.Empty)
				{
					// The import already exists
					continue;
				}
				else
				{
					// The element is named after the import name, so that name must be a valid XML
					// element name.
					XmlNode newImportNode = doc.CreateElement(info.Name);
					refNode.AppendChild(newImportNode);
					XmlAttribute typeAttribNode = doc.CreateAttribute(TYPE_ATTRIB);
					typeAttribNode.Value = info.Type.FullName;
					newImportNode.Attributes.Append(typeAttribNode);
					typeAttribNode = doc.CreateAttribute(ID_ATTRIB);
					typeAttribNode.Value = ComponentIdentity.Generate(info.Type.Name).ToString();
					newImportNode.Attributes.Append(typeAttribNode);
					// The import type is instantiated to read its design id and the ids of its
					// child components, then disposed. It therefore needs a public parameterless
					// constructor and must implement IComponent.
					using (IComponent impObj = (IComponent)Activator.CreateInstance(info.Type))
					{
						IDesignComponent desObj = impObj as IDesignComponent;
						if (desObj != null)
						{
							typeAttribNode = doc.CreateAttribute(ORIGINAL_ID_ATTRIB);
							typeAttribNode.Value = desObj.Id.ToString();
							newImportNode.Attributes.Append(typeAttribNode);
						}
						// Every component-typed field becomes a child node named after the field,
						// with the field type's full name and a newly generated id.
						foreach (FieldInfo field in GetFields(info.Type))
						{
							if (typeof(IComponent).IsAssignableFrom(field.FieldType))
							{
								XmlNode childCompNode = doc.CreateElement(field.Name);
								newImportNode.AppendChild(childCompNode);
								typeAttribNode = doc.CreateAttribute(TYPE_ATTRIB);
								typeAttribNode.Value = field.FieldType.FullName;
								childCompNode.Attributes.Append(typeAttribNode);
								typeAttribNode = doc.CreateAttribute(ID_ATTRIB);
								typeAttribNode.Value = ComponentIdentity.Generate(field.FieldType.Name).ToString();
								childCompNode.Attributes.Append(typeAttribNode);
								// originalId is written only for design components whose field
								// actually holds a component; a null field value leaves the child
								// without it.
								if (desObj != null)
								{
									IComponent fieldComp = field.GetValue(impObj) as IComponent;
									if (fieldComp != null)
									{
										ComponentIdentity originalId = desObj.GetId(fieldComp);
										typeAttribNode = doc.CreateAttribute(ORIGINAL_ID_ATTRIB);
										typeAttribNode.Value = originalId.ToString();
										childCompNode.Attributes.Append(typeAttribNode);
									}
								}
							}
						}
					}
				}
			}
			// A reference left without any import is dropped, so an empty imports collection
			// removes the reference from the map entirely.
			if (refNode.ChildNodes.Count == 0)
			{
				importsNode.RemoveChild(refNode);
			}
		}

		/// <summary>
		/// Instantiates an import instance.
		/// </summary>
		/// <param name="importType">The type of the import.</param>
		/// <param name="importTypeMapDoc">The XML imports document.</param>
		/// <param name="referencedProjectId">The identifier of the reference containing the import.</param>
		/// <param name="importName">The import name.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>The import component with its child components sited.</returns>
		public static IComponent CreateImportInstance(Type importType, XmlDocument importTypeMapDoc, object referencedProjectId,
			string importName, IServiceProvider serviceProvider)
		{
			// One extender service instance is registered under both extender interfaces, so
			// providers added through it are the ones listed.
			ImportExtenderService extenderService = new ImportExtenderService();

			// The container wraps the caller's provider. Services it registers itself are answered
			// before those of the parent, so components sited through it see the import's own
			// extender service.
			ServiceContainer importSite = new ServiceContainer(serviceProvider);
			importSite.RemoveService(typeof(IExtenderProviderService));
			importSite.RemoveService(typeof(IExtenderListService));
			importSite.AddService(typeof(IExtenderProviderService),
													 extenderService);
			importSite.AddService(typeof(IExtenderListService),
													 extenderService);

			// The import instance becomes the root of the container, and its child components are
			// added after it.
			IsolatedContainer serializationContainer = new IsolatedContainer(importSite);
			IComponent importComp = (IComponent)Activator.CreateInstance(importType);
			serializationContainer.Add(importComp);
			serializationContainer.RootComponent = importComp;
			// Children come from the map, not from the type, so only controls recorded for this
			// import are sited. Problems with a single child are traced and skipped instead of
			// aborting the whole instance.
			foreach (ImportInfo componentInfo in GetChildControls(importTypeMapDoc, referencedProjectId, importName))
			{
				// The field is looked up by the recorded name with the same binding flags used
				// when the map was written.
				FieldInfo childField = GetField(importType, componentInfo.Name);
				if (childField == null)
				{
					string message = String.Format("Could not find field on Import: '{0}' named '{1}'", importName, componentInfo.Name);
					Diagnostic.TraceError(message);
					continue;
				}
				object childCompObj = childField.GetValue(importComp);
				if (childCompObj == null)
				{
					string message = String.Format("Field named '{0}' on Import: '{1}' contains no value.", componentInfo.Name, importName);
					Diagnostic.TraceError(message);
					continue;
				}
				IComponent childComp = childCompObj as IComponent;
				if (childComp == null)
				{
					string message = String.Format("Field named '{0}' on Import: '{1}' is not a Component.", componentInfo.Name, importName);
					Diagnostic.TraceError(message);
					continue;
				}
				// Adding to the container must come before the next two lines, which rely on the
				// component being sited.
				serializationContainer.Add(childComp);
				// The child is tagged with the id stored in the map, so identity lookups such as
				// FindComponentImport can match it.
				ExtendedProperty.SetValue(childComp, ExtendedProperty.Id, componentInfo.Id);
				// The site name is set to the field name, so it matches the child node name that
				// RemoveImportedComponent later searches for.
				childComp.Site.Name = childField.Name;
			}
			return importComp;
		}

		/// <summary>
		/// Gets a collection of currently imported referenced project assemblies.
		/// </summary>
		/// <param name="project">The owner project that may import other projects.</param>
		/// <returns>A collection of strings.</returns>
		public static ICollection<string> GetImportedAssemblyPaths(IProject project)
		{
			// The solution service is checked up front; GetProject resolves it again for each
			// imported reference.
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			ISolutionService solution = project.GetService(typeof(ISolutionService)) as ISolutionService;
			if (solution == null)
			{
				throw new ServiceNotAvailableException(typeof(ISolutionService));
			}

			// Iterate through the imported project data,
			// append each type (including name translation), to
			// the referenced assemblies collection
			List<string> assemblyList = new List<string>();
			// Collects type imports as well as whole-project imports, following whole-project
			// imports transitively.
			List<IReferenceSolutionItem> projectRefList = new List<IReferenceSolutionItem>();
			ImportedTypeHelper.GetProjectImports(project, projectRefList, true);
			foreach (IReferenceSolutionItem refItem in projectRefList)
			{
				// The same output path can be reached through several references, so each path is
				// listed once, in first-seen order.
				if (!assemblyList.Contains(refItem.OutputPath))
				{
					assemblyList.Add(refItem.OutputPath);
				}
			}
			return assemblyList;
		}

		/// <summary>
		/// Checks whether the specified reference item respresents an RaltaRix
		/// project.
		/// </summary>
		/// <param name="referenceItem">The reference item.</param>
		/// <param name="serviceProvider">A service provider for looking up services.</param>
		/// <returns>True if the reference is an RaltaRix project; False otherwise.</returns>
		public static bool HasRaltaRixProject(IReferenceSolutionItem referenceItem, IServiceProvider serviceProvider)
		{
			// Both arguments are required; null throws ArgumentNullException instead of returning
			// false.
			if (referenceItem == null)
			{
				throw new ArgumentNullException("referenceItem");
			}
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

			ITypeResolutionService typeResolutionService = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (typeResolutionService == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}

			// Passing true makes the type resolution service throw when the runtime project type
			// cannot be resolved, rather than returning null.
			Type runtimeProjectType = typeResolutionService.GetType("RaltaRix.Runtime.RuntimeProject", true);

			// The reference counts as such a project when it exports at least one type assignable
			// to the runtime project type.
			ICollection<Type> types = GetTypes(referenceItem, serviceProvider, runtimeProjectType);
			return types.Count > 0;
		}

		/// <summary>
		/// Populates a project reference list of all of the imports for a project.
		/// </summary>
		/// <param name="project">The owner project with the imports.</param>
		/// <param name="projectRefList">A list of project references.</param>
		/// <param name="includeTypeImports">Whether references from which only types are imported are included.</param>
		public static void GetProjectImports(IProject project, List<IReferenceSolutionItem> projectRefList, bool includeTypeImports)
		{
			// Appends to the caller's list rather than replacing it, so entries already in the
			// list are never added again.
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			XmlDocument importsDoc = LoadImportsDocument(project);
			// Only references the project actually declares are considered; map entries for other
			// ids are ignored.
			foreach (IReferenceSolutionItem refItem in project.References)
			{
				// A whole-project import takes precedence, so the type-import check runs only when
				// that is absent and type imports were requested.
				bool projectImported = IsProjectImported(importsDoc, refItem.ReferenceId);
				bool typeImported = false;
				if (!projectImported && includeTypeImports)
				{
					typeImported = IsTypeImported(importsDoc, refItem.ReferenceId);
				}
				if (projectImported || typeImported)
				{
					// The reference is resolved by name among the loaded solution projects;
					// references without a matching project are skipped silently.
					IProject refProject = GetProject(refItem.Name, project);
					if (refProject != null)
					{
						bool exists = false;
						// Duplicates are detected by reference id. Because a reference is added
						// before recursing, a cycle of project imports ends instead of recursing
						// forever.
						foreach (IReferenceSolutionItem existingRef in projectRefList)
						{
							if (existingRef.ReferenceId.Equals(refItem.ReferenceId))
							{
								exists = true;
								break;
							}
						}
						if (!exists)
						{
							projectRefList.Add(refItem);
							// Only whole-project imports are followed into the referenced
							// project's own imports; a type import adds just the reference itself.
							if (projectImported)
							{
								GetProjectImports(refProject, projectRefList, includeTypeImports);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches projects by exact, case-sensitive name and returns the first match, or null when
		/// none exists.
		/// </summary>
		private static IProject GetProject(string projectName, IServiceProvider serviceProvider)
		{
			ISolutionService solutionService = serviceProvider.GetService(typeof(ISolutionService)) as ISolutionService;
			if (solutionService == null)
			{
				throw new ServiceNotAvailableException(typeof(ISolutionService));
			}

			foreach (IProject project in solutionService.Solution.Projects)
			{
				if (project.Name == projectName)
				{
					return project;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches all type-import references for an import, or a child control, whose identity
		/// equals the given one. Out values stay null when it returns false.
		/// </summary>
		public static bool FindComponentImport(IServiceProvider serviceProvider, ComponentIdentity componentIdentity, out ReferenceInfo referenceData, out ImportInfo importData)
		{
			referenceData = null;
			importData = null;
			XmlDocument doc = LoadImportsDocument(serviceProvider);
			ICollection<ReferenceInfo> references = GetReferences(doc);
			foreach (ReferenceInfo reference in references)
			{
				// The reference's element name is passed on, and GetReferenceImports accepts it
				// whether or not it already has the prefix.
				ICollection<ImportInfo> imports = GetReferenceImports(doc, reference.ReferenceProjectId, serviceProvider);
				foreach (ImportInfo import in imports)
				{
					if (import.Id.Equals(componentIdentity))
					{
						referenceData = reference;
						importData = import;
						return true;
					}
					// Child controls are matched by a composite identity. An import with id A and
					// child with id B form the string "A\B", so callers must pass the full
					// path-like identity.
					ICollection<ImportInfo> children = GetChildControls(doc, reference.ReferenceProjectId, import.Name);
					foreach (ImportInfo child in children)
					{
						// The composite is built from the ids' string forms joined by a backslash.
						ComponentIdentity childId = new ComponentIdentity(import.Id + @"\" + child.Id);
						if (childId.Equals(componentIdentity))
						{
							referenceData = reference;
							importData = child;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same search as FindComponentImport, but it compares original ids, which come from the
		/// design component. It therefore finds imports by the id the component has in its source
		/// project.
		/// </summary>
		public static bool FindOriginalComponentImport(IServiceProvider serviceProvider, ComponentIdentity componentIdentity, out ReferenceInfo referenceData, out ImportInfo importData)
		{
			referenceData = null;
			importData = null;
			XmlDocument doc = LoadImportsDocument(serviceProvider);
			ICollection<ReferenceInfo> references = GetReferences(doc);
			foreach (ReferenceInfo reference in references)
			{
				ICollection<ImportInfo> imports = GetReferenceImports(doc, reference.ReferenceProjectId, serviceProvider);
				foreach (ImportInfo import in imports)
				{
					if (import.OriginalId.Equals(componentIdentity))
					{
						referenceData = reference;
						importData = import;
						return true;
					}
					ICollection<ImportInfo> children = GetChildControls(doc, reference.ReferenceProjectId, import.Name);
					foreach (ImportInfo child in children)
					{
						// Composite original ids are joined the same way, so the child's original
						// id follows the import's original id after a backslash.
						ComponentIdentity childId = new ComponentIdentity(import.OriginalId + @"\" + child.OriginalId);
						if (childId.Equals(componentIdentity))
						{
							referenceData = reference;
							importData = child;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null when no instance field of that name is visible under the binding flags for
		/// the type.
		/// </summary>
		public static FieldInfo GetField(Type type, string name)
		{
			if (type == null)
			{
				throw new ArgumentNullException(TYPE_ATTRIB);
			}

			// The constant's value "type" serves as the parameter name in the exception above.
			return type.GetField(name, GetBindingFlags(type));
		}

		/// <summary>
		/// Returns instance fields only; static fields are never treated as child components.
		/// </summary>
		public static FieldInfo[] GetFields(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(TYPE_ATTRIB);
			}

			return type.GetFields(GetBindingFlags(type));
		}

		/// <summary>
		/// Chooses which instance fields count as child component fields for a type.
		/// </summary>
		private static BindingFlags GetBindingFlags(Type type)
		{
			// Plain Form subclasses also expose non-public fields, such as the private control
			// fields the Windows Forms designer generates. DesignForm subclasses and all other
			// types expose public fields only.
			if (typeof(Form).IsAssignableFrom(type) &&
					!typeof(DesignForm).IsAssignableFrom(type))
			{
				return BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			}
			return BindingFlags.Instance | BindingFlags.Public;
		}
	}
}
