/*
 * Wraps a System.Xml XmlDocument as a designer component that scripts can load, query, edit and
 * save, and exposes its root element through a dynamic DocumentElement property and a
 * GetDocumentElement method. Every load first resets the source fields in
 * InitializeDocumentSourceInformation and then parses into the lazily created WorkingDocument. It
 * records LoadMode and calls UpdateDocumentElement, which rebuilds the cached root wrapper and the
 * XPath namespace manager. Save without arguments uses LoadMode to write back to the same file or
 * stream. Each editing method first asks XmlComponentHelper.VerifyMethodSupported whether the
 * component is in FreeForm mode, and assigning a SchemaProvider switches the component to
 * StronglyTyped mode, where the root wrapper is built from a type in the provider's assembly. At
 * design time, removing this component also destroys the components whose types are named in the
 * complex type list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using RaltaRix.Controls;
using RaltaRix.Controls.XML;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Security;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace RaltaRix.Controls.XML
{
    /// <summary>
    /// Acts both as the document node of the XML tree, overriding the XmlNodeComponent navigation
    /// members, and as a dynamic member provider that supplies DocumentElement and
    /// GetDocumentElement. All XPath work goes through mXmlNamespaceManager, so prefixes declared
    /// on the root element can be used in queries.
    /// </summary>
    [AutomationDisplayName("XmlDocument")]
    [RaltaRix.Design.Scope(RaltaRix.Design.ConnectableScope.Local | RaltaRix.Design.ConnectableScope.Global, true)]
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    [ToolboxBitmap(typeof(XmlDocumentComponent), "Xml.ico")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [Designer("RaltaRix.Controls.Design.XML.XmlDocumentComponentDesigner, RaltaRix.Controls.Design")]
    public class XmlDocumentComponent : XmlNodeComponent, IPostDeserialization, IPostInitialization, IDynamicMemberProvider, IDynamicMethodHandler, IDynamicPropertyProvider, IDynamicPropertyHandler
    {
        #region Member Variables
        private const string DOCUMENT_ELEMENT_PROPERTY_NAME = "DocumentElement";
        private const string GET_DOCUMENT_ELEMENT_DYNAMIC_METHOD_NAME = "GetDocumentElement";
        private const string EXCEPTION_ALREADY_HAS_DOCUMENT_NODE = "This document already has a DocumentElement node";
        private const string XPATH_NAVIGATOR_EXCEPTION_FMT = "Failure creating XPathNavigator for xpath {0}";
        private const string XML_SAVE_EXCEPTION = "Document was loaded from XML string, please using the Save(string file) or Save(Stream stream) methods to specify a save destination";

        /// <summary>
        /// Created on first use by WorkingDocument. ClearDocument and the internal XmlDocument
        /// property read this field directly, so they see null until WorkingDocument has run at
        /// least once.
        /// </summary>
        private XmlDocument mXmlDocument;
        /// <summary>
        /// Replaced by AddDocumentElementNamespaces each time the root element changes through
        /// UpdateDocumentElement, and passed to every XPath selection in this class.
        /// </summary>
        private XmlNamespaceManager mXmlNamespaceManager;
        /// <summary>
        /// Only one of the stream and the file name describes the current source.
        /// InitializeDocumentSourceInformation clears both, and each Load overload then sets its
        /// own field. Save() reads them according to mDocumentLoadMode.
        /// </summary>
        private Stream mDocumentStream;
        private string mDocumentFileName;
        /// <summary>
        /// Assigning SchemaProvider sets this to StronglyTyped. UpdateDocumentElement, the
        /// InnerText and InnerXml setters and the editing methods all branch on this value.
        /// </summary>
        private XmlDocumentMode mDocumentMode;
        /// <summary>
        /// InitializeDocumentSourceInformation resets this to File, and each InternalLoad method
        /// sets it only after its parse succeeds. A failed load therefore leaves File, together
        /// with whatever file name was stored.
        /// </summary>
        private XmlLoadMode mDocumentLoadMode;
        private XmlSchemaProvider mSchemaProvider;
        private bool mUpdateRequired;

        /// <summary>
        /// Built only when CreateDynamicMethods runs in FreeForm mode; otherwise it stays null, and
        /// DynamicMembers returns null.
        /// </summary>
        private DynamicMemberCollection mDynamicMembers;
        /// <summary>
        /// Loaded from an embedded icon in the constructor and disposed in Dispose.
        /// </summary>
        private Bitmap mComplexTypeBitmap;

        /// <summary>
        /// Cached root wrapper. In FreeForm mode it comes from XmlComponentHelper; in StronglyTyped
        /// mode it is an instance of mDocumentElementType constructed over the root node.
        /// InitializeDocumentSourceInformation sets it to null, and GetDynamicDocumentElement
        /// rebuilds it on demand in typed mode.
        /// </summary>
        private object mDocumentElement;

        /// <summary>
        /// Set to XmlElementComponent by PopulateNativeDynamicMembers. The StronglyTyped branch of
        /// UpdateDocumentElement creates nothing while this is null.
        /// </summary>
        private Type mDocumentElementType;

        /// <summary>
        /// Returned by GetDynamicProperty for the name DocumentElement; it is replaced each time
        /// the dynamic members are rebuilt.
        /// </summary>
        private DynamicPropertyInfo mDocumentElementProperty;

        /// <summary>
        /// Held only at design time, between OnInitializationComplete, which subscribes to
        /// ComponentRemoving, and Dispose, which unsubscribes.
        /// </summary>
        private IComponentChangeService mComponentChangeService;

        /// <summary>
        /// Full type names that ComponentChangeService_ComponentRemoving resolves in the schema
        /// provider's assembly.
        /// </summary>
        private List<string> mComplexTypeNames = new List<string>();
        #endregion Member Variables

        #region Construction & Dispose
        /// <summary>
        /// CreateDynamicMethods runs here with the mode fields at their initial values.
        /// OnDeserializationComplete runs it again after the designer has restored properties, and
        /// each run replaces the collection instead of adding to it.
        /// </summary>
        public XmlDocumentComponent()
            : base()
        {
            CreateDynamicMethods();

            mComplexTypeBitmap = ImageHelper.GetIconFromEmbeddedFile(this.GetType().Assembly,
                                                                     "RaltaRix.Controls.XML.ComplexType.ico").ToBitmap();
        }

        /// <summary>
        /// Releases the bitmap and detaches the ComponentRemoving handler, so that a disposed
        /// instance no longer reacts to designer removals.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mDynamicMembers = null;

                if (mComplexTypeBitmap != null)
                {
                    mComplexTypeBitmap.Dispose();
                    mComplexTypeBitmap = null;
                }

                if (mComponentChangeService != null)
                {
                    mComponentChangeService.ComponentRemoving -= ComponentChangeService_ComponentRemoving;
                    mComponentChangeService = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion Construction & Dispose

        #region Properties
        /// <summary>
        /// May return null before the first access through WorkingDocument.
        /// </summary>
        internal XmlDocument XmlDocument
        {
            get { return mXmlDocument; }
        }

        internal XmlNamespaceManager XmlNameSpaceManager
        {
            get { return mXmlNamespaceManager; }
        }

        /// <summary>
        /// Serialized by content with a constructor injected into generated code. Setting a
        /// non-null provider also sets the provider's Document back-reference and the document
        /// mode.
        /// </summary>
        [Browsable(false),
        Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        RefreshProperties(RefreshProperties.All),
        CodeDomInjectConstructor(true)]
        public XmlSchemaProvider SchemaProvider
        {
            get { return mSchemaProvider; }
            set
            {
                mSchemaProvider = value;

                // A null value only clears the field; DocumentMode keeps its current value.
                if (mSchemaProvider != null)
                {
                    mSchemaProvider.Document = this;
                    // Every provider forces typed mode, so after deserialization
                    // CreateDynamicMethods sees StronglyTyped and skips the FreeForm members.
                    DocumentMode = XmlDocumentMode.StronglyTyped;
                }
            }
        }

        /// <summary>
        /// Follows the designer ShouldSerialize naming convention: the provider is written only
        /// when one is assigned.
        /// </summary>
        private bool ShouldSerializeSchemaProvider()
        {
            if (SchemaProvider != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read-only in the property grid. Changing it at runtime does not rebuild mDocumentElement
        /// until the next call to UpdateDocumentElement.
        /// </summary>
        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.MEMBERS), Browsable(true), ReadOnly(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public XmlDocumentMode DocumentMode
        {
            get { return mDocumentMode; }
            set { mDocumentMode = value; }
        }

        /// <summary>
        /// Only the InternalLoad methods change this value through the private setter.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public XmlLoadMode LoadMode
        {
            get { return mDocumentLoadMode; }
            private set { mDocumentLoadMode = value; }
        }

        /// <summary>
        /// Stored and returned only; nothing else in this class reads the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        [DefaultValue(false)]
        public bool UpdateRequired
        {
            get { return mUpdateRequired; }
            set { mUpdateRequired = value; }
        }

        #endregion Properties

        #region Document Methods

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Displays the current document content in a modal tool window")]
        public void ViewDocument()
        {
            if (mXmlDocument != null && mXmlDocument.DocumentElement != null)
            {
                XmlDocumentViewer viewer = new XmlDocumentViewer(mXmlDocument.OuterXml);
                viewer.Text = "Xml Document Content";
                viewer.Show();
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Initializes an XmlDocumentComponent to a blank state")]
        public void ClearDocument()
        {
            // Forgets the source, but LoadMode keeps its previous value. A later Save() therefore
            // still switches on the old mode, now with an empty file name or a null stream.
            mDocumentStream = null;
            mDocumentFileName = string.Empty;
            
            // Empties the root first and then removes every top-level node, which includes
            // declarations and comments as well as the root.
            if (mXmlDocument.DocumentElement != null)
            {
                mXmlDocument.DocumentElement.RemoveAll();
            }

            mXmlDocument.RemoveAll();

            // In FreeForm mode this wraps a null root. In typed mode, if mDocumentElementType is
            // set, a fresh default root is serialized and appended, so the document is not left
            // empty.
            UpdateDocumentElement();
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Loads an XML document from the designated file.")]
        public bool Load(string file)
        {
            bool result = false;

            try
            {
                InitializeDocumentSourceInformation();
                // The name is stored before parsing, so Save() after a failed load still targets
                // this path.
                mDocumentFileName = file;

                InternalLoadDocument(file);

                result = true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Loads an XML document from a stream.")]
        public bool Load(Stream stream)
        {
            bool result = false;

            try
            {
                InitializeDocumentSourceInformation();

                mDocumentStream = stream;

                InternalLoadDocument(stream);

                result = true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Loads an XML document from a string.")]
        public bool LoadXml(string xml)
        {
            bool result = false;

            try
            {
                InitializeDocumentSourceInformation();

                InternalLoadXml(xml);

                result = true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }            
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Saves the document.")]
        public bool Save()
        {
            bool result = false;

            switch (mDocumentLoadMode)
            {
                case XmlLoadMode.File:
                    result = Save(mDocumentFileName);
                    break;

                case XmlLoadMode.Stream:
                    // Truncating a seekable, writable stream first prevents old bytes from being
                    // left behind. For example, if 500 bytes were loaded and the new output is 300
                    // bytes, bytes 300 to 499 would otherwise remain. A stream that cannot seek is
                    // written from its current position.
                    if (mDocumentStream != null && mDocumentStream.CanSeek && mDocumentStream.CanWrite)
                    {
                        mDocumentStream.Position = 0;
                        mDocumentStream.SetLength(0);
                    }
                    result = Save(mDocumentStream);
                    break;

                case XmlLoadMode.Xml:
                    // Unlike the other failures, this exception is not caught here and reaches the
                    // caller.
                    throw new ApplicationException(XML_SAVE_EXCEPTION);

            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Saves the XML document to the specified file.")]
        public bool Save(string file)
        {
            bool result = false;

            try
            {
                InternalSaveDocument(file);

                result = true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Saves the XML document to the specified stream.")]
        public bool Save(Stream stream)
        {
            bool result = false;

            try
            {
                InternalSaveDocument(stream);

                result = true;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }
            
            return result;
        }

        #endregion
        
        #region Utility Methods

        /// <summary>
        /// Every public member goes through this property, so the document and its namespace
        /// manager exist before use. The manager is built on the same NameTable as the document, as
        /// XmlNamespaceManager expects.
        /// </summary>
        private XmlDocument WorkingDocument
        {
            get
            {
                if (mXmlDocument == null)
                {
                    mXmlDocument = new XmlDocument();
                    mXmlNamespaceManager = new XmlNamespaceManager(mXmlDocument.NameTable);
                }

                return mXmlDocument;
            }
        }

        /// <summary>
        /// Shared reset for all three loaders. It defaults LoadMode to File and clears the cached
        /// root wrapper, so nothing from the previous document survives even when the new parse
        /// fails.
        /// </summary>
        private void InitializeDocumentSourceInformation()
        {
            mDocumentFileName = string.Empty;
            mDocumentStream = null;
            mDocumentLoadMode = XmlLoadMode.File;
            mDocumentElement = null;
            if (WorkingDocument.DocumentElement != null)
            {
                WorkingDocument.RemoveAll();
            }
        }

        /// <summary>
        /// LoadMode changes only after Load returns, so a parse exception leaves the File value set
        /// by the reset.
        /// </summary>
        private void InternalLoadDocument(string file)
        {
            WorkingDocument.Load(file);
            LoadMode = XmlLoadMode.File;
            UpdateDocumentElement();
        }

        private void InternalLoadDocument(Stream stream)
        {
            WorkingDocument.Load(stream);
            LoadMode = XmlLoadMode.Stream;
            UpdateDocumentElement();
        }

        /// <summary>
        /// Parses markup held in memory, so there is no source for Save() to write back to.
        /// </summary>
        private void InternalLoadXml(string xml)
        {
            WorkingDocument.LoadXml(xml);
            LoadMode = XmlLoadMode.Xml;
            UpdateDocumentElement();
        }

        private void InternalSaveDocument(string file)
        {
            WorkingDocument.Save(file);
        }

        private void InternalSaveDocument(Stream stream)
        {
            WorkingDocument.Save(stream);
        }

        /// <summary>
        /// Only FreeForm mode gets the built-in GetDocumentElement method and DocumentElement
        /// property; otherwise mDynamicMembers keeps its previous value.
        /// </summary>
        private void CreateDynamicMethods()
        {
            if (mDocumentMode == XmlDocumentMode.FreeForm)
            {
                PopulateNativeDynamicMembers();
            }
        }

        /// <summary>
        /// The element type is set before UpdateDocumentElement so that both the cached wrapper and
        /// the registered members use XmlElementComponent.
        /// </summary>
        private void PopulateNativeDynamicMembers()
        {
            mDynamicMembers = new DynamicMemberCollection(this);

            mDocumentElementType = typeof(XmlElementComponent);
            UpdateDocumentElement();
            
            // Registers GetDocumentElement with no parameters. InvokeMethod intercepts this name
            // before it consults the collection.
            mDynamicMembers.AddDynamicMethod(GET_DOCUMENT_ELEMENT_DYNAMIC_METHOD_NAME,
                                             new DynamicParameterInfo[] {}, mDocumentElementType, true,
                                             MemberVisibilityLevel.BUILTIN, null);

            mDocumentElementProperty = new DynamicPropertyInfo(DOCUMENT_ELEMENT_PROPERTY_NAME, mDocumentElementType,
                                                               true, false, false, MemberVisibilityLevel.BUILTIN);
            mDynamicMembers.AddProperty(mDocumentElementProperty);

            // Adds the XML category only when the new property info does not already carry one.
            object[] categoryAttribute = mDocumentElementProperty.GetCustomAttributes(typeof (CategoryAttribute), false);

            if (categoryAttribute == null || categoryAttribute.Length == 0)
            {
                mDynamicMembers.AddCustomAttribute(mDocumentElementProperty, new CategoryAttribute("XML"));
            }
        }

        /// <summary>
        /// Reacts only to the removal of this component, and only when a schema provider exists and
        /// at least one complex type name is listed. It needs the designer host and throws when the
        /// site cannot supply one.
        /// </summary>
        private void ComponentChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            if (e.Component != this)
            {
                return;
            }

            if (mSchemaProvider == null || mComplexTypeNames.Count == 0)
            {
                return;
            }

            IDesignerHost host = Site.GetService(typeof (IDesignerHost)) as IDesignerHost;

            if (host == null)
            {
                throw new ServiceNotAvailableException(typeof (IDesignerHost));
            }

            ComponentCollection components = host.Container.Components;
            List<IComponent> componentsToRemove = new List<IComponent>();

            foreach (string typeName in mComplexTypeNames)
            {
                // Returns null when the name is not in the assembly. A component's runtime type is
                // never null, so such a name matches nothing.
                Type componentType = mSchemaProvider.Assembly.GetType(typeName);

                foreach (IComponent component in components)
                {
                    if (component.GetType() == componentType)
                    {
                        // A component is queued only once, even if several listed names resolve to
                        // its type.
                        if (!componentsToRemove.Contains(component))
                        {
                            componentsToRemove.Add(component);
                        }
                    }
                }
            }

            // Destruction happens after both loops have finished, so the container's component
            // collection is not changed while it is being enumerated.
            foreach (IComponent component in componentsToRemove)
            {
                host.DestroyComponent(component);
            }
        }
        
        /// <summary>
        /// Rebuilds the manager from scratch, which discards prefixes registered for a previous
        /// root. It then registers the root's own namespace and every xmlns declaration on the
        /// root; declarations on deeper elements are not added.
        /// </summary>
        private void AddDocumentElementNamespaces()
        {
            if (WorkingDocument != null && WorkingDocument.DocumentElement != null)
            {
                mXmlNamespaceManager = new XmlNamespaceManager(WorkingDocument.NameTable);

                if (!string.IsNullOrEmpty(WorkingDocument.DocumentElement.NamespaceURI))
                {
                    // The root's prefix is used as is. It is empty when the root is in a default
                    // namespace.
                    mXmlNamespaceManager.AddNamespace(WorkingDocument.DocumentElement.Prefix,
                                                      WorkingDocument.DocumentElement.NamespaceURI);
                }

                if (WorkingDocument.DocumentElement.HasAttributes)
                {
                    foreach (XmlAttribute a in WorkingDocument.DocumentElement.Attributes)
                    {
                        if (a.Name.StartsWith("xmlns"))
                        {
                            string uri = a.Value;
                            string prefix = string.Empty;

                            // For "xmlns:a" the split yields ["xmlns", "a"] and the prefix is "a".
                            // A plain "xmlns" has no colon and keeps the empty prefix, mapping the
                            // default namespace.
                            if (a.Name.Contains(":"))
                            {
                                string[] elements = a.Name.Split(new string[]{":"}, StringSplitOptions.RemoveEmptyEntries);

                                if (elements.Length > 1)
                                {
                                    prefix = elements[1];
                                }
                            }

                            mXmlNamespaceManager.AddNamespace(prefix, uri);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps mDocumentElement consistent with the current root. Every load, ClearDocument and
        /// each structural edit at document level calls it afterwards.
        /// </summary>
        private void UpdateDocumentElement()
        {
            if (mDocumentMode == XmlDocumentMode.FreeForm)
            {
                // The root may be null here, for example after ClearDocument, and it is passed to
                // the helper unchanged.
                mDocumentElement = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.DocumentElement);
                AddDocumentElementNamespaces();
            }
            else
            {
                // In typed mode an empty document receives a default root. That root comes from an
                // instance of the element type built with the arguments (this, null) and then
                // serialized under its ElementName.
                if (WorkingDocument.DocumentElement == null && mDocumentElementType != null)
                {
                    // Requires mSchemaProvider to be set, because the type is created by its full
                    // name (case-insensitive) from the provider's assembly.
                    object documentElement = mSchemaProvider.Assembly.CreateInstance(mDocumentElementType.FullName, true,
                                                                                     BindingFlags.CreateInstance, null,
                                                                                     new object[]
                                                                                     {
                                                                                         this,
                                                                                         null
                                                                                     }, null, null);


                    XmlElementComponent element = documentElement as XmlElementComponent;

                    if (element != null)
                    {
                        XmlElement de = element.Serialize(mXmlDocument, element.ElementName, Site);

                        WorkingDocument.AppendChild(de);
                    }
                }

                if (mDocumentElementType != null)
                {
                    // Builds the cached wrapper with the arguments (this, root), so the element
                    // type needs a constructor taking the document component and the node.
                    mDocumentElement = mSchemaProvider.Assembly.CreateInstance(mDocumentElementType.FullName, true,
                                                                               BindingFlags.CreateInstance, null,
                                                                               new object[]
                                                                               {
                                                                                   this, WorkingDocument.DocumentElement
                                                                               }, null, null);

                    AddDocumentElementNamespaces();
                }
            }
        }
        #endregion Utility Methods

        #region Inherited XmlNode

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets all the child nodes of the node.")]
        public override IList<XmlElementComponent> ChildNodes
        {
            get
            {
                if (WorkingDocument.HasChildNodes)
                {
                    return XmlComponentHelper.XmlNodeListToElementList(this, WorkingDocument.ChildNodes);
                }
                else
                {
                    return null;
                }
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the first child of the node.")]
        public override bool GetFirstChild(out XmlElementComponent element)
        {
            bool result = false;

            if (WorkingDocument.HasChildNodes)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.FirstChild);
                result = true;
            }
            else
            {
                element = null;
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets a value indicating whether this node as any child nodes.")]
        public override bool HasChildNodes
        {
            get { return WorkingDocument.HasChildNodes; }
        }

        /// <summary>
        /// In any mode other than FreeForm the helper is asked to throw for the setter.
        /// mDocumentElement is not refreshed after a set.
        /// </summary>
        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets or sets the concatenated values of the node and all its child nodes.  Note that strongly typed documents do not support set operations."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string InnerText
        {
            get { return WorkingDocument.InnerText; }
            set
            {
                if (mDocumentMode == XmlDocumentMode.FreeForm)
                {
                    WorkingDocument.InnerText = value;
                }
                else
                {
                    XmlComponentHelper.ThrowNotSupportedException("set_InnerText");
                }
            }
        }

        /// <summary>
        /// Replaces the whole document in FreeForm mode, but it does not call
        /// UpdateDocumentElement. The cached root wrapper and the namespace manager keep describing
        /// the old root until the next load or edit at document level.
        /// </summary>
        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets or sets the markup representing only the child nodes of this node.  Note that strongly typed documents do not support set operations."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string InnerXml
        {
            get { return WorkingDocument.InnerXml; }
            set
            {
                if (mDocumentMode == XmlDocumentMode.FreeForm)
                {
                    WorkingDocument.InnerXml = value;
                }
                else
                {
                    XmlComponentHelper.ThrowNotSupportedException("set_InnerXml");
                }
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the last child of the node.")]
        public override bool GetLastChild(out XmlElementComponent element)
        {
            bool result = false;

            if (WorkingDocument.HasChildNodes)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.LastChild);
                result = true;
            }
            else
            {
                element = null;
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the local name of the node.")]
        public override string LocalName
        {
            // For a System.Xml document node this is "#document".
            get { return WorkingDocument.LocalName; }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the qualified name of the node.")]
        public override string NodeName
        {
            get { return WorkingDocument.Name; }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the node immediately following this node.")]
        public override bool GetNextSibling(out XmlElementComponent element)
        {
            bool result = false;

            if (WorkingDocument.NextSibling != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.NextSibling);
                result = true;
            }
            else
            {
                element = null;
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the parnet of this node (for nodes that can have parents).")]
        public override bool GetParentNode(out XmlElementComponent element)
        {
            bool result = false;

            if (WorkingDocument.ParentNode != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.ParentNode);
                result = true;
            }
            else
            {
                element = null;
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the markup representing this node and all its child nodes.")]
        public override string OuterXml
        {
            get { return WorkingDocument.OuterXml; }
        }

        /// <summary>
        /// The component is its own document, which ends the upward walk for nodes that ask for
        /// their owning document.
        /// </summary>
        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public override XmlDocumentComponent Document
        {
            get { return this; }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public override bool GetDocument(out XmlDocumentComponent document)
        {
            document = this;
            return true;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the namespace prefix of this node.")]
        public override string Prefix
        {
            // For a document node this is an empty string.
            get { return WorkingDocument.Prefix; }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN), Browsable(false),
        Description("Gets the element immediately preceding this node.")]
        public override bool GetPreviousSibling(out XmlElementComponent element)
        {
            bool result = false;

            if (WorkingDocument.PreviousSibling != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(this, WorkingDocument.PreviousSibling);
                result = true;
            }
            else
            {
                element = null;
            }

            return result;
        }

        #endregion Inherited XmlNode

        #region Inherited XmlElement

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public override void AppendChild(string xml)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "AppendChild(string xml)", true))
            {
                if (WorkingDocument.DocumentElement == null)
                {
                    XPathNavigator nav = WorkingDocument.CreateNavigator();

                    if (nav != null)
                    {
                        nav.AppendChild(xml);
                        // Refreshes the cached wrapper and the namespace prefixes so that they
                        // describe the new root.
                        UpdateDocumentElement();
                    }
                }
                else
                {
                    throw new InvalidOperationException(EXCEPTION_ALREADY_HAS_DOCUMENT_NODE);
                }
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public override void AppendChild(XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "AppendChild(XmlElementComponent element", true))
            {
                AppendChild(element.OuterXml);
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Gets the value of an attribute on the root element.")]
        public override string GetAttribute(string attribute)
        {
            string result = string.Empty;

            try
            {
                result = WorkingDocument.DocumentElement.Attributes[attribute].Value;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);   
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts a child of the node at the given index.  For the document this index must be 0")]
        public override bool Insert(int index, string xml)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "Insert(int index, string xml)", true))
            {
                if (WorkingDocument.DocumentElement == null)
                {
                    XPathNavigator nav = WorkingDocument.CreateNavigator();

                    if (nav != null)
                    {
                        nav.AppendChild(xml);
                        UpdateDocumentElement();
                        result = true;
                    }
                }
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts the specified node as a child of this node at the given index.")]
        public override bool Insert(int index, XmlElementComponent element)
        {
            return XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                            "Insert(int index, XmlElementComponent element)", true) &&
                   Insert(index, element.OuterXml);
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts an element after the node selected by the xpath.")]
        public override bool InsertAfter(string xpath, string xml)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                         "InsertAfter(string xpath, string xml)", true))
            {
                XPathNavigator nav = WorkingDocument.CreateNavigator();

                if (nav != null)
                {
                    // The namespace manager lets the XPath use prefixes declared on the root
                    // element.
                    XPathNavigator target = nav.SelectSingleNode(xpath, mXmlNamespaceManager);

                    if (target != null)
                    {
                        target.InsertAfter(xml);
                        result = true;
                    }
                    else
                    {
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    }
                }
                else
                {
                    throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts an element after the node selected by the xpath.")]
        public override bool InsertAfter(string xpath, XmlElementComponent element)
        {
            return XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                            "InsertAfter(string xpath, XmlElementComponent element)",
                                                            true) && InsertAfter(xpath, element.OuterXml);
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts an element before the node selected by the xpath.")]
        public override bool InsertBefore(string xpath, string xml)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                         "InsertBefore(string xpath, string xml)", true))
            {
                XPathNavigator nav = WorkingDocument.CreateNavigator();

                if (nav != null)
                {
                    XPathNavigator target = nav.SelectSingleNode(xpath, mXmlNamespaceManager);

                    if (target != null)
                    {
                        target.InsertBefore(xml);
                        result = true;
                    }
                    else
                    {
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    }
                }
                else
                {
                    throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Inserts an element before the node selected by the xpath.")]
        public override bool InsertBefore(string xpath, XmlElementComponent element)
        {
            return XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                            "InsertBefore(string xpath, XmlElementComponent element)",
                                                            true) && InsertBefore(xpath, element.OuterXml);
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public override void PrependChild(string xml)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "PrependChild(string xml)", true))
            {
                if (WorkingDocument.DocumentElement == null)
                {
                    XPathNavigator nav = WorkingDocument.CreateNavigator();

                    if (nav != null)
                    {
                        nav.PrependChild(xml);
                        UpdateDocumentElement();
                    }
                }
                else
                {
                    throw new InvalidOperationException(EXCEPTION_ALREADY_HAS_DOCUMENT_NODE);
                }
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public override void PrependChild(XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "PrependChild(XmlElementComponent element)", true))
            {
                PrependChild(element.OuterXml);
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Removes the immediate child of the node at the given index, if applicable.  For elements which do not support indexing, the index value is ignored.")]
        public override void Remove(int index)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "Remove(int index)", true) && 
                WorkingDocument.DocumentElement != null)
            {
                WorkingDocument.RemoveAll();
                UpdateDocumentElement();                
            }
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Removes all nodes selected by the xpath.")]
        public override bool RemoveNodes(string xpath)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                         "RemoveNodes(string xpath)", true))
            {
                XmlNodeList list = WorkingDocument.SelectNodes(xpath, mXmlNamespaceManager);

                if (list != null && list.Count > 0)
                {
                    result = true;

                    foreach (XmlNode node in list)
                    {
                        try
                        {
                            XmlNode parent = node.ParentNode;

                            // Nodes without a parent are skipped silently; in System.Xml an
                            // attribute's ParentNode is null, so selected attributes are not
                            // removed.
                            if (parent != null)
                            {
                                parent.RemoveChild(node);
                            }
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.PublishException(ex);   
                        }
                        
                    }
                }
            }
            return result;
        }
        
        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Removes the node selected by the xpath.")]
        public override bool RemoveSingleNode(string xpath)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm,
                                                         "RemoveSingleNode(string xpath)", true))
            {
                XmlNode node = WorkingDocument.SelectSingleNode(xpath, mXmlNamespaceManager);

                if (node != null)
                {
                    XmlNode parent = node.ParentNode;

                    if (parent != null)
                    {
                        parent.RemoveChild(node);
                        result = true;
                    }
                }
            }

            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Replaces the node selected by the xpath with the given XML.")]
        public override bool Replace(string xpath, string xml)
        {
            bool result = false;

            if (XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "Replace(string xpath, string xml)", true))
            {
                XPathNavigator nav = WorkingDocument.CreateNavigator();

                if (nav != null)
                {
                    XPathNavigator target = nav.SelectSingleNode(xpath, mXmlNamespaceManager);

                    if (target != null)
                    {
                        target.ReplaceSelf(xml);
                        result = true;
                    }
                    else
                    {
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    }
                }
                else
                {
                    throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            
            return result;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Replaces the node selected by the xpath with the given XmlElementComponent content.")]
        public override bool Replace(string xpath, XmlElementComponent element)
        {
            return XmlComponentHelper.VerifyMethodSupported(mDocumentMode, XmlDocumentMode.FreeForm, "Replace(string xpath, XmlElementComponent element)", true) && Replace(xpath, element.OuterXml);
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Selects the first element matching the xpath as an XmlElementComponent object.")]
        public override XmlElementComponent SelectSingleNode(string xpath)
        {
            XmlNode node = WorkingDocument.SelectSingleNode(xpath, mXmlNamespaceManager);

            XmlElementComponent element = null;

            if (node != null)
            {
                element = new XmlElementComponent(this, node);
            }

            return element;
        }

        [Category("XML"),
        MemberVisibility(MemberVisibilityLevel.BUILTIN),
        Description("Returns list of nodes as XmlElementComponent objects matching the xpath.")]
        public override IList<XmlElementComponent> SelectNodes(string xpath)
        {
            XmlNodeList nodeList = WorkingDocument.SelectNodes(xpath, mXmlNamespaceManager);

            if (nodeList != null)
            {
                List<XmlElementComponent> elementList = XmlComponentHelper.XmlNodeListToElementList(this, nodeList);

                return elementList;
            }
            else
            {
                return null;
            }
        }

        #endregion Inherited XmlElement

        #region System.Object
        /// <summary>
        /// The full markup of the document, an empty string when it has no content.
        /// </summary>
        public override string ToString()
        {
            return OuterXml;
        }
        #endregion System.Object

        #region Implements IPostDeserialization
        /// <summary>
        /// Runs after the designer restores properties. By then a deserialized SchemaProvider has
        /// already switched the mode, which decides whether the FreeForm members are built.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public void OnDeserializationComplete(object sender)
        {
            CreateDynamicMethods();
        }
        #endregion Implements IPostDeserialization

        #region Implements IPostInitialization
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public void OnInitializationComplete(object sender)
        {
            // Only a designer-sited instance listens for removals, and such an instance throws
            // when the site cannot supply the change service.
            if (DesignMode)
            {
                mComponentChangeService = Site.GetService(typeof (IComponentChangeService)) as IComponentChangeService;

                if (mComponentChangeService == null)
                {
                    throw new ServiceNotAvailableException(typeof (IComponentChangeService));
                }

                mComponentChangeService.ComponentRemoving += ComponentChangeService_ComponentRemoving;
            }
        }
        #endregion Implements IPostInitialization

        #region Implements IDynamicMemberProvider
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public virtual DynamicMemberCollection DynamicMembers
        {
            get { return mDynamicMembers; }
        }
        #endregion

        #region Implements IDynamicMethodHandler

        /// <summary>
        /// In typed mode the cached wrapper is rebuilt on demand after a reset. In FreeForm mode it
        /// returns whatever the last UpdateDocumentElement stored.
        /// </summary>
        private object GetDynamicDocumentElement()
        {
            if (mDocumentMode == XmlDocumentMode.StronglyTyped)
            {
                if (mDocumentElement == null)
                {
                    UpdateDocumentElement();
                }

                XmlElementComponent element = mDocumentElement as XmlElementComponent;

                if (element != null)
                {
                    XmlNode node = element.Node;
                }

                return mDocumentElement;
            }
            else
            {
                return mDocumentElement;
            }
        }

        /// <summary>
        /// Searches every type in the schema provider's assembly for a public method whose
        /// parameter types exactly match the runtime types of the arguments. The first type that
        /// has one wins. Each argument must be non-null because its GetType is read. For example,
        /// ("Parse", ["x", 3]) looks for Parse(string, int).
        /// </summary>
        private MethodInfo GetDynamicMethod(string methodName, object[] parameters)
        {
            MethodInfo result = null;

            if (mSchemaProvider != null && mSchemaProvider.Assembly != null)
            {
                Type[] allTypes = mSchemaProvider.Assembly.GetTypes();

                Type[] parameterTypes = new Type[parameters.Length];

                int count = 0;

                foreach (object instance in parameters)
                {
                    parameterTypes[count] = instance.GetType();
                    count++;
                }

                foreach (Type type in allTypes)
                {
                    MethodInfo info = type.GetMethod(methodName, parameterTypes);

                    if (info != null)
                    {
                        result = info;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// GetDocumentElement is answered directly. Any other name must be registered in
        /// mDynamicMembers and must also match a method in the schema assembly; otherwise the
        /// result is null. Name comparison is ordinal and case-sensitive.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public virtual object InvokeMethod(string methodName, object[] parameters, string source)
        {
            if (methodName.Equals(GET_DOCUMENT_ELEMENT_DYNAMIC_METHOD_NAME))
            {
                return GetDynamicDocumentElement();
            }
            else
            {
                DynamicMethodInfo info = mDynamicMembers.GetMethod(methodName);

                if (info != null)
                {
                    MethodInfo dynamicMethod = GetDynamicMethod(methodName, parameters);

                    if (dynamicMethod != null)
                    {
                        // Calls the method by name on its declaring type with the original
                        // arguments and returns its result unchanged.
                        object result = dynamicMethod.DeclaringType.InvokeMember(dynamicMethod.Name,
                                                                                BindingFlags.InvokeMethod, null,
                                                                                dynamicMethod.DeclaringType,
                                                                                parameters);

                        return result;
                    }
                }
            }

            return null;
        }

        #endregion Implements IDynamicMethodHandler

        #region Implements IDynamicPropertyProvider

        /// <summary>
        /// Only DocumentElement is known here; any other name gives null.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public PropertyInfo GetDynamicProperty(string name)
        {
            if (name.Equals(DOCUMENT_ELEMENT_PROPERTY_NAME))
            {
                return mDocumentElementProperty;
            }

            return null;
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public object GetPropertyValue(string propertyName, string source)
        {
            if (propertyName.Equals(DOCUMENT_ELEMENT_PROPERTY_NAME))
            {
                return GetDynamicDocumentElement();
            }

            return null;
        }

        /// <summary>
        /// Writes through the dynamic property interface are ignored, so DocumentElement changes
        /// only when the document is loaded or edited.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BUILTIN | MemberVisibilityLevel.MEMBERS)]
        public void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // do nothing
        }
        #endregion Implements IDynamicPropertyProvider
    }
}
