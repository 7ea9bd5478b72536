/*
 * Reads and edits design component XML documents rooted at RaltaRixDesignDocument. ComponentInfo
 * holds Assembly and Type entries, and the Type's Value names the child of Component that holds
 * the component's data, so most methods first resolve that type name and then build the path
 * Component/<type>. Documents are read either straight from disk through GetDocument or through
 * the IPersistenceService found on the service provider, and every write goes back through that
 * service as an XmlDocument. The reference getters prefer a live instance from
 * IComponentIndexService and parse the file only when none is found. The class also keeps version
 * stamps, renames components and caches DesignComponent's design-time extension in static state.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Solution;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.Exceptions;
using Environment = System.Environment;

namespace RaltaRix.Design
{
	/// <summary>
	/// Helper class for dealing with DesignComponents.
	/// </summary>
	public static class DesignComponentHelper
	{
		#region Fields
		/// <summary>
		/// Caches the design-time extension declared on DesignComponent once GetTypeExtension
		/// resolves it through its fallback path; while it is null, the attribute lookup runs
		/// again.
		/// </summary>
		private static string mDesignComponentPrimaryExtension;
		#endregion //Fields

		#region Constants
		//element names
		public const string DOCUMENT_ELEMENT = "/RaltaRixDesignDocument";
		/// <summary>
		/// These paths are absolute from the document root; COMP_XPATH plus "/" plus a type name,
		/// e.g. "Widget", gives "/RaltaRixDesignDocument/Component/Widget", the element that holds
		/// that component's data.
		/// </summary>
		public const string COMP_INFO_XPATH = DOCUMENT_ELEMENT + "/ComponentInfo";
		public const string COMP_INFO_TYPE_XPATH = COMP_INFO_XPATH + "/Type";
		public const string COMP_XPATH = DOCUMENT_ELEMENT + "/Component";
		/// <summary>
		/// These are the ComponentInfo children read by GetDesignComponentType and the reference
		/// getters; each one is expected to carry its data in a Value attribute.
		/// </summary>
		private const string COMP_INFO_ASSEMBLY_XPATH = COMP_INFO_XPATH + "/Assembly";
		private const string DYNAMIC_ASSEMBLY_REFERENCES_XPATH = COMP_INFO_XPATH + "/DynamicAssemblyReferences";
		private const string ASSEMBLY_REFERENCES_XPATH = COMP_INFO_XPATH + "/AssemblyReferences";
		private const string FILE_REFERENCES_XPATH = COMP_INFO_XPATH + "/FileReferences";
		//attibute names
		public const string VERSION_ATTRIB = "Version";
		public const string VALUE_ATTRIB = "Value";
		public const string NAME_ATTRIB = "Name";
		/// <summary>
		/// Used as an element name: the reference lists are scanned for child elements with this
		/// name.
		/// </summary>
		private const string ASSEMBLY_ATTRIB = "Assembly";
		private const string ID_ATTRIB = "Id";

		//misc
		private const string DC_NOT_FOUND = "Design file '{0}' not found.";
		private const string ASSEMBLY_INFO_NOT_FOUND =
			"Design file assembly references information not found.";
		#endregion //Constants

		#region Document methods
		/// <summary>
		/// Loads the file straight from disk rather than through IPersistenceService. Both
		/// arguments are required, and a missing file either throws FileNotFoundException or yields
		/// null, depending on throwOnError.
		/// </summary>
		private static XPathNavigator GetDocument(string fileName, IServiceProvider serviceProvider, bool throwOnError)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));

			if (!System.IO.File.Exists(fileName))
			{
				if (throwOnError)
					throw new System.IO.FileNotFoundException(fileName);
				return null;
			}

			XPathDocument document = XmlHelper.LoadXPathDocumentFromFilePre452(fileName);
			XPathNavigator navigator = document.CreateNavigator();

			return navigator;
		}
		/// <summary>
		/// All three outputs start as null, so callers get null when a node is missing and
		/// throwOnError is false. throwOnError covers only the Assembly and Type nodes; a missing
		/// data element or Id attribute just leaves dcId null.
		/// </summary>
		private static void GetDesignComponentType(string fileName, XPathNavigator nav, bool throwOnError,
			out string assemblyName, out string typeName, out ComponentIdentity dcId)
		{
			assemblyName = null;
			typeName = null;
			dcId = null;
			XPathNavigator assemblyNav = nav.SelectSingleNavigator(COMP_INFO_ASSEMBLY_XPATH);
			if (assemblyNav == null || !assemblyNav.HasAttributes)
			{
				if (throwOnError)
				{
					string exceptionMessage = $"Could not get node for XPath: {COMP_INFO_ASSEMBLY_XPATH} in file: {fileName}";
					throw new Exception(exceptionMessage);
				}

				return;
			}
			XPathNavigator typeNav = nav.SelectSingleNavigator(COMP_INFO_TYPE_XPATH);
			if (typeNav == null || !typeNav.HasAttributes)
			{
				if (throwOnError)
				{
					string exceptionMessage = $"Could not get node for XPath: {COMP_INFO_TYPE_XPATH} in file: {fileName}";
					throw new Exception(exceptionMessage);
				}

				return;
			}

			typeName = typeNav.GetAttributeValue(VALUE_ATTRIB, null);
			assemblyName = assemblyNav.GetAttributeValue(VALUE_ATTRIB, null);
			int indexOfComma = assemblyName.IndexOf(",", 0, assemblyName.Length);

			if (indexOfComma > 0)
				assemblyName = assemblyName.Substring(0, indexOfComma);

			if (!string.IsNullOrEmpty(typeName))
			{
				// The Id is read from the data element Component/<typeName>, not from
				// ComponentInfo.
				string tName = $"{COMP_XPATH}/{typeName}";
				XPathNavigator rootNav = nav.SelectSingleNavigator(tName);
				if (rootNav != null)
				{
					string dcIdStr = rootNav.GetAttributeValue(ID_ATTRIB, null);
					if (!string.IsNullOrEmpty(dcIdStr))
					{
						dcId = new ComponentIdentity(dcIdStr);
					}
				}
			}
		}
		#endregion //Document methods
		#region Static Methods
		/// <summary>
		/// Reads the Version attribute of whatever the root element is, and returns 1.0 when the
		/// attribute is absent. A value that doesn't parse as a Version makes the constructor
		/// throw.
		/// </summary>
		public static Version GetVersionStamp(XmlDocument document)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));

			Version version;
			XmlAttribute attrib = document.DocumentElement.Attributes[VERSION_ATTRIB];
			if (attrib != null)
			{
				version = new Version(attrib.Value);
				//re-baseline to 7.1.49 to get things back on track
				if (version == new Version("7.1.605.0"))
					version = new Version("7.1.49.0");
			}
			else
			{
				version = new Version(1, 0);
			}
			return version;
		}

		public static void UpdateVersionStamp(XmlDocument document, Version newVersion)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));
			if (newVersion == null)
				throw new ArgumentNullException(nameof(newVersion));
			// Unlike GetVersionStamp, this finds the root by name, so a document whose root isn't
			// RaltaRixDesignDocument is left unchanged. The attribute is created on the first
			// stamp and overwritten after that.
			XmlElement documentElement = document.SelectSingleNode(DOCUMENT_ELEMENT) as XmlElement;
			if (documentElement != null)
			{
				XmlAttribute attrib = documentElement.Attributes[VERSION_ATTRIB];
				if (attrib == null)
				{
					attrib = document.CreateAttribute(VERSION_ATTRIB);
					documentElement.Attributes.Append(attrib);
				}
				attrib.Value = newVersion.ToString();
			}
		}

		public static string GetRaslName(IDesignComponent designComponent)
		{
			if (designComponent == null)
				throw new ArgumentNullException(nameof(designComponent));

			// Only spaces are replaced, e.g. "Order Entry" becomes "Order_Entry"; a null Name
			// yields an empty string.
			return (designComponent.Name?.Replace(" ", "_") ?? string.Empty);
		}

		/// <summary>
		/// A supplied document takes priority over the file, and without one the file must exist.
		/// Missing Assembly or Type info throws, but the result is null when the data element has
		/// no Id.
		/// </summary>
		public static ComponentIdentity GetDesignComponentId(string fileName,
			IServiceProvider serviceProvider, XmlDocument document)
		{
			XPathNavigator nav;
			if (document == null)
			{
				nav = GetDocument(fileName, serviceProvider, true);
			}
			else
			{
				nav = document.CreateNavigator();
			}
			GetDesignComponentType(fileName, nav, true, out _, out _, out ComponentIdentity dcId);
			return dcId;
		}
		public static void GetDesignComponentType(string fileName, IServiceProvider serviceProvider,
			out string assemblyName, out string typeName, out ComponentIdentity dcId)
		{
			XPathNavigator nav = GetDocument(fileName, serviceProvider, true);
			GetDesignComponentType(fileName, nav, true, out assemblyName, out typeName, out dcId);
		}

		/// <summary>
		/// Parses dcDoc when it is given and otherwise loads fileName from disk; both paths throw
		/// when type info is missing.
		/// </summary>
		public static void GetDesignComponentType(XPathDocument dcDoc, string fileName, IServiceProvider serviceProvider,
			out string assemblyName, out string typeName, out ComponentIdentity dcId)
		{
			if (dcDoc != null)
			{
				XPathNavigator nav = dcDoc.CreateNavigator();
				GetDesignComponentType(fileName, nav, true, out assemblyName, out typeName, out dcId);
			}
			else
			{
				GetDesignComponentType(fileName, serviceProvider, out assemblyName, out typeName, out dcId);
			}
		}

		public static XPathNavigator GetDesignComponentContents(string fileName, IServiceProvider serviceProvider)
		{
			return DesignComponentHelper.GetDesignComponentContents(fileName, null, serviceProvider);
		}

		/// <summary>
		/// Never throws over content: a missing file, missing Type info or a missing data element
		/// each return null. Without propertyName the whole data element is returned; with it, the
		/// first element the "//" search finds by that name, or null.
		/// </summary>
		public static XPathNavigator GetDesignComponentContents(string fileName, string propertyName, IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));

			XPathNavigator nav = GetDocument(fileName, serviceProvider, false);
			if (nav == null)
				return null;

			// Passes throwOnError false so that missing type info ends in a null result instead of
			// an exception.
			GetDesignComponentType(fileName, nav, false, out _, out string typeName, out _);
			if (string.IsNullOrEmpty(typeName))
				return null;
			string dataXPath = COMP_XPATH + "/" + typeName;
			XPathNavigator data = nav.SelectSingleNavigator(dataXPath);

			if (data == null)
				return null;

			if (string.IsNullOrEmpty(propertyName))
				return data;

			dataXPath = "//" + propertyName;
			XPathNavigator result = data.SelectSingleNavigator(dataXPath);
			return result;
		}
		/// <summary>
		/// Returns every element under Component whose name is typeName, searched only in the
		/// supplied document; the array can be empty.
		/// </summary>
		public static XPathNavigator[] GetDesignComponentNavigators(string fileName, string typeName, IServiceProvider serviceProvider, XmlDocument document)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));

			string dataXPath = COMP_XPATH + "/" + typeName;
			return document.CreateNavigator().SelectNavigators(dataXPath);
		}
		[Description("Renames the component.")]
		public static bool RenameComponent(IComponent component, string name)
		{
			// Every failure is caught, published and shown to the user, including null arguments
			// and names that INameValidationService rejects, so callers only ever see false.
			bool success = true;
			try
			{
				if (component == null)
					throw new ArgumentNullException(nameof(component));
				if (component.Site == null)
					throw new NullReferenceException("Component.Site cannot be null.");
				INameValidationService defaultHandler = component.Site.GetService(typeof(INameValidationService)) as INameValidationService;
				if (defaultHandler == null)
				{
					throw new ServiceNotAvailableException(typeof(IDesignerHost));
				}
				// The name is validated against the site's container before it is assigned, so a
				// rejected name leaves Site.Name unchanged.
				defaultHandler.ValidateName(component.Site.Container, name);

				component.Site.Name = name;
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
				IUIService uiService = null;
				// The error goes through the designer's IUIService when a site provides one; a
				// plain MessageBox is the fallback.
				if (component != null && component.Site != null)
					uiService = component.Site.GetService(typeof(IUIService)) as IUIService;
				if (uiService != null)
				{
					uiService.ShowError("Invalid Component Name." + Environment.NewLine + Environment.NewLine + ex.Message);
				}
				else
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, "Invalid Component Name");
				}
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Read-modify-write through IPersistenceService: finds the data element through the Type
		/// value, sets its Name attribute and, when a DesignName descendant exists, that element's
		/// Value, then writes the document back. A document without ComponentInfo is never written.
		/// </summary>
		public static void UpdateNameProp(IDesignComponentSolutionItem dcItem, IServiceProvider serviceProvider,
			string newName)
		{
			IPersistenceService persistenceService = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}
			persistenceService.ReadXmlDocumentEx(false, dcItem.FileNameWithPath, out XmlDocument document);
			XmlNode rootNode = document.SelectSingleNode(COMP_INFO_XPATH);
			if (rootNode == null)
				return;
			XmlNode typeNode = rootNode.SelectSingleNode("//Type");
			string dataXPath = "//Component/" + typeNode.Attributes[VALUE_ATTRIB].Value;
			XmlNode data = document.SelectSingleNode(dataXPath);
			XmlNode nameNode = document.SelectSingleNode(dataXPath + "//DesignName");
			data.Attributes[NAME_ATTRIB].Value = newName;
			if (nameNode != null)
				nameNode.Attributes[VALUE_ATTRIB].Value = newName;
			persistenceService.WriteXmlDocumentEx(true, dcItem.FileNameWithPath, document);
		}

		/// <summary>
		/// The file is read as an XmlDocument because its navigator is editable; AppendChildElement
		/// and setting InnerXml fail on the read-only navigators of an XPathDocument.
		/// </summary>
		public static void UpdateDesignComponentContents(string fileName, XmlElement propertyElement, IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));
			if (propertyElement == null)
				throw new ArgumentNullException(nameof(propertyElement));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IPersistenceService persistenceService = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}
			persistenceService.ReadXmlDocumentEx(false, fileName, out XmlDocument document);
			XPathNavigator docNav = document.CreateNavigator();
			GetDesignComponentType(fileName, docNav, false, out _, out string typeName, out _);
			// When type info or the data element is missing, the method returns before the write,
			// so the file stays untouched.
			if (string.IsNullOrEmpty(typeName))
				return;
			string dataXPath = COMP_XPATH + "/" + typeName;
			XPathNavigator data = docNav.SelectSingleNavigator(dataXPath);
			if (data == null)
				return;

			dataXPath = ".//" + propertyElement.Name;
			XPathNavigator result = data.SelectSingleNavigator(dataXPath);
			// If the property element doesn't exist yet, an empty one is appended to the data
			// element and selected again, so result is non-null for the copy below.
			if (result == null)
			{
				data.AppendChildElement(null, propertyElement.Name, null, null);
				result = data.SelectSingleNavigator(dataXPath);
			}
			// Only the inner XML is copied; attributes on propertyElement itself are not carried
			// over.
			result.InnerXml = propertyElement.InnerXml;
			persistenceService.WriteXmlDocumentEx(true, fileName, document);
		}

		/// <summary>
		/// Gets an extension to use for a design time or runtime design component.
		/// </summary>
		/// <param name="type">Component type.</param>
		/// <param name="extensionType">Extension type desired.</param>
		/// <returns>
		/// Extension to use for the requested file type.
		/// </returns>
		public static string GetTypeExtension(Type type, ExtensionType extensionType)
		{
			// Attributes are read with inheritance. A type with no attribute of its own borrows
			// DesignComponent's; for DesignTime that borrowed answer is cached in
			// mDesignComponentPrimaryExtension and returned directly on later calls once it is
			// non-null. The first attribute whose ExtensionType matches wins, and no match returns
			// null.
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			string extension = null;
			object[] attrs = type.GetCustomAttributes(typeof(ExtensionAttribute), true);
			bool queryForRoot = false;
			if (attrs == null || attrs.Length == 0)
			{
				if (type != typeof(DesignComponent))
				{
					//hit static cache first for designtime
					if (extensionType == ExtensionType.DesignTime)
					{
						if (mDesignComponentPrimaryExtension != null)
							return mDesignComponentPrimaryExtension;
						queryForRoot = true;
					}

					attrs = typeof(DesignComponent).GetCustomAttributes(typeof(ExtensionAttribute), true);
				}
			}
			if (attrs != null)
			{
				for (int i = 0; i < attrs.Length; i++)
				{
					ExtensionAttribute e = (ExtensionAttribute)attrs[i];
					if (e.ExtensionType == extensionType)
					{
						extension = e.Extension;
						break;
					}
				}
			}
			//populate static cache
			if (queryForRoot)
				mDesignComponentPrimaryExtension = extension;
			return extension;
		}
		public static System.Collections.Generic.IEnumerable<string> GetTypeExtensions(Type type, params ExtensionType[] extensionTypes)
		{
			// Calls GetTypeExtension for each requested kind in order and drops null, empty and
			// repeated results, so two kinds that declare the same extension yield one entry.
			var extensions = new System.Collections.Generic.List<string>();
			foreach (ExtensionType et in extensionTypes)
			{
				string ext = DesignComponentHelper.GetTypeExtension(type, et);
				if (!string.IsNullOrEmpty(ext) && !extensions.Contains(ext))
					extensions.Add(ext);
			}
			return extensions;
		}

		/// <summary>
		/// Configures the paths and file extension to load the appropriate design and runtime files.
		/// Used at Design and Run time.
		/// </summary>
		/// <param name="path">Runtime design component path.</param>
		public static XPathDocument[] GetDesignComponentDocuments(string path, IServiceProvider serviceProvider)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IPersistenceService persistenceService = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}

			string fileExtension;
			persistenceService.ReadXmlDocument(path, out XPathDocument xpd);
			XPathDocument designXpd;
			// The companion file is the same path with its extension replaced by DesignComponent's
			// design-time extension; without that attribute no companion can be found, hence the
			// throw.
			fileExtension = GetTypeExtension(typeof(DesignComponent), ExtensionType.DesignTime);
			if (fileExtension == null)
			{
				throw new Exception($"Design time extension is not set on {typeof(DesignComponent)} type.");
			}
			path = PathEx.ChangeExtension(path, fileExtension);
			if (System.IO.File.Exists(path))
			{
				persistenceService.ReadXmlDocument(path, out designXpd);
			}
			else
			{
				designXpd = null;
			}

			XPathDocument[] documents;
			// The runtime document is always element 0, and the design-time document is element 1
			// when its file exists, so the array holds one or two entries.
			if (null != designXpd)
			{
				documents = new XPathDocument[] { xpd, designXpd };
			}
			else
			{
				documents = new XPathDocument[] { xpd };
			}
			return documents;
		}
		#endregion //Static Methods

		#region Helper Methods
		/// <summary>
		/// Gets references to dynamic assembly files in a specified design component.
		/// </summary>
		/// <param name="dcItem">Design component item.</param>
		/// <param name="serviceProvider">IServiceProvider</param>
		/// <returns>An array of assembly name strings.</returns>
		public static IDynamicAssemblyReferences GetDynamicAssemblyReferences(IDesignComponentSolutionItem dcItem, IServiceProvider serviceProvider)
		{
			if (dcItem == null)
				throw new ArgumentNullException(nameof(dcItem));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IComponentIndexService componentIndexService =
				serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			// A live instance registered under the item's Id takes precedence; the file is parsed
			// only when there is no index service or no instance.
			if (null != componentIndexService)
			{
				if (componentIndexService.GetInstance(dcItem.Id) is IDesignComponent dc)
				{
					return dc.DynamicAssemblyReferences;
				}
			}

			IPersistenceService persistenceService =
				serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}

			DynamicAssemblyReferenceCollection result =
				new DynamicAssemblyReferenceCollection(serviceProvider);
			try
			{
				persistenceService.ReadXmlDocument(dcItem.FileNameWithPath, out XPathDocument xpd);
				XPathNavigator nav = xpd.CreateNavigator();
				XPathNavigator assembliesNav = nav.SelectSingleNavigator(DYNAMIC_ASSEMBLY_REFERENCES_XPATH);
				// Walks the children of DynamicAssemblyReferences and turns each Assembly
				// element's Value into an AssemblyName; other elements are skipped, and a missing
				// list gives an empty collection.
				if (null != assembliesNav && assembliesNav.MoveToFirstChild())
				{
					do
					{
						if (assembliesNav.Name == ASSEMBLY_ATTRIB)
						{
							string assemblyName = assembliesNav.GetAttributeValue(VALUE_ATTRIB, null);
							AssemblyName an = new AssemblyName(assemblyName);
							result.Add(an);
						}
					} while (assembliesNav.MoveToNext());
					assembliesNav.MoveToParent();
				}
			}
			catch (Exception ex)
			{
				// Any failure, whether reading the file or parsing an assembly name, is published
				// and then surfaces as FileNotFoundException.
				Diagnostic.PublishException(ex);
				throw new System.IO.FileNotFoundException(string.Format(DesignComponentHelper.DC_NOT_FOUND, dcItem.FileNameWithPath, ex));
			}
			return result;
		}
		public static IAssemblyReferences GetAssemblyReferences(IDesignComponentSolutionItem dcItem, IServiceProvider serviceProvider)
		{
			if (dcItem == null)
				throw new ArgumentNullException(nameof(dcItem));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IComponentIndexService componentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			// Same order as the dynamic references: a live instance first, then the saved file by
			// path.
			if (null != componentIndexService)
			{
				if (componentIndexService.GetInstance(dcItem.Id) is IDesignComponent dc)
				{
					return dc.AssemblyReferences;
				}
			}
			return DesignComponentHelper.GetAssemblyReferences(dcItem.FileNameWithPath, serviceProvider);
		}

		/// <summary>
		/// Failures while reading become FileNotFoundException here, while failures while parsing
		/// in the XPathDocument overload become BaseApplicationException, so callers see a
		/// different type for each stage.
		/// </summary>
		public static IAssemblyReferences GetAssemblyReferences(string dcFileName, IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(dcFileName))
				throw new ArgumentNullException(nameof(dcFileName));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IPersistenceService persistenceService = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}
			XPathDocument xpd;
			try
			{
				persistenceService.ReadXmlDocument(dcFileName, out xpd);
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
				throw new System.IO.FileNotFoundException(string.Format(DesignComponentHelper.DC_NOT_FOUND, dcFileName, ex));
			}

			return DesignComponentHelper.GetAssemblyReferences(xpd, serviceProvider);
		}

		public static IAssemblyReferences GetAssemblyReferences(XPathDocument dcDoc, IServiceProvider serviceProvider)
		{
			if (dcDoc == null)
				throw new ArgumentNullException(nameof(dcDoc));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			AssemblyReferenceCollection result = new AssemblyReferenceCollection(serviceProvider);
			try
			{
				XPathNavigator nav = dcDoc.CreateNavigator();
				XPathNavigator assembliesNav = nav.SelectSingleNavigator(ASSEMBLY_REFERENCES_XPATH);
				// A missing AssemblyReferences node yields an empty collection, not an error.
				if (null != assembliesNav && assembliesNav.MoveToFirstChild())
				{
					do
					{
						if (assembliesNav.Name == ASSEMBLY_ATTRIB)
						{
							string assemblyName = assembliesNav.GetAttributeValue(VALUE_ATTRIB, null);
							AssemblyName an = new AssemblyName(assemblyName);
							result.Add(an);
						}
					} while (assembliesNav.MoveToNext());
					assembliesNav.MoveToParent();
				}
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
				throw new BaseApplicationException(DesignComponentHelper.ASSEMBLY_INFO_NOT_FOUND);
			}
			return result;
		}

		public static IFileReferences GetFileReferences(IDesignComponentSolutionItem dcItem, IServiceProvider serviceProvider)
		{
			if (dcItem == null)
				throw new ArgumentNullException(nameof(dcItem));
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			IComponentIndexService componentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			// Same live-instance-then-file order. Entries under FileReferences are also matched by
			// the element name in ASSEMBLY_ATTRIB, and each one becomes a FileReferenceItem.
			if (null != componentIndexService)
			{
				if (componentIndexService.GetInstance(dcItem.Id) is IDesignComponent dc)
				{
					return dc.FileReferences;
				}
			}

			IPersistenceService persistenceService = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
			if (persistenceService == null)
			{
				throw new ServiceNotAvailableException(typeof(IPersistenceService));
			}

			FileReferenceCollection result = new FileReferenceCollection(serviceProvider);
			try
			{
				persistenceService.ReadXmlDocument(dcItem.FileNameWithPath, out XPathDocument xpd);
				XPathNavigator nav = xpd.CreateNavigator();
				XPathNavigator filesNav = nav.SelectSingleNavigator(FILE_REFERENCES_XPATH);
				if (null != filesNav && filesNav.MoveToFirstChild())
				{
					do
					{
						if (filesNav.Name == ASSEMBLY_ATTRIB)
						{
							string fileName = filesNav.GetAttributeValue(VALUE_ATTRIB, null);
							FileReferenceItem file = new FileReferenceItem(fileName);
							result.Add(file);
						}
					} while (filesNav.MoveToNext());
					filesNav.MoveToParent();
				}
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
				throw new System.IO.FileNotFoundException(string.Format(DesignComponentHelper.DC_NOT_FOUND, dcItem.FileNameWithPath), ex);
			}
			return result;
		}
		#endregion //Helper Methods
	}
}
