/*
 * Binds a component object to one element of an XML document so that typed properties, collections
 * and scripted edits stay in step with the DOM. Deserialize walks the bound node's child elements
 * and fills matching properties, while Serialize does the reverse and builds a fresh element tree
 * from the properties. The collection callbacks (OnInsertChild, OnReplaceChild, OnRemoveChild,
 * OnClearChildren) mirror list edits into the children of the bound node. The overridden node
 * members wrap the underlying XmlNode, and their editing methods work only when the document is in
 * free-form mode. The owning document component must be set before the node, because binding a
 * node deserializes only when a document is already present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using RaltaRix.Reflection;
using RaltaRix.ComponentModel;
using RaltaRix.Reflection.SystemMembers;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;



namespace RaltaRix.Controls.XML
{
    /// <summary>
    /// A component wrapping one XML element, whose public properties declared on the concrete
    /// subclass map to child elements by name or by their XmlElementAttribute.
    /// </summary>
    [Serialization.SerializeFullTypeNameAttribute(true)]
    [ToolboxItem(true),    
    ToolboxItemFilterAttribute("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    ToolboxBitmap(typeof(XmlElementComponent), "Xml.ico")]
    [DynamicType]
    public class XmlElementComponent : XmlNodeComponent , ICustomSerialization
    {
        #region Field Declarations

        /// <summary>
        /// Format for XPathExceptions raised when an xpath selects nothing or no navigator can be
        /// made. The placeholder receives the xpath text.
        /// </summary>
        private const string XPATH_NAVIGATOR_EXCEPTION_FMT = "Failure creating XPathNavigator for xpath {0}";
        /// <summary>
        /// Format for XPathExceptions raised when a navigator cannot be made over the bound node.
        /// The placeholder receives that node's OuterXml.
        /// </summary>
        private const string XPATH_NAVIGATOR_NODE_EXCEPTION_FMT = "Failure creating XPathNavigator for node {0}";

        /// <summary>
        /// The owning document component, which supplies the XmlDocument, the namespace manager,
        /// the document mode and the schema assembly. Most members return null, false or do nothing
        /// while it is null.
        /// </summary>
        private XmlDocumentComponent mXmlDocumentComponent;

        /// <summary>
        /// The DOM node this component reads from and writes to. It may be null, and then most
        /// accessors return empty values.
        /// </summary>
        private System.Xml.XmlNode mXmlNode;

        /// <summary>
        /// True only while Deserialize runs, so that OnPropertyChanged ignores values being loaded
        /// from the node.
        /// </summary>
        private bool mDeserializing;

        #endregion

        #region Constructor/Init Methods

        /// <summary>
        /// Leaves both the document and the node null until SetXmlDocumentComponent and SetXmlNode
        /// are called.
        /// </summary>
        public XmlElementComponent()
        {
        }

        /// <summary>
        /// Sets the document first so that any later SetXmlNode call can deserialize.
        /// </summary>
        public XmlElementComponent(XmlDocumentComponent documentComponent): this()
        {
            SetXmlDocumentComponent(documentComponent);
        }

        /// <summary>
        /// Chains to the document constructor before binding the node, so SetXmlNode sees a
        /// document and deserializes the node into this instance's properties.
        /// </summary>
        public XmlElementComponent(XmlDocumentComponent documentComponent, XmlNode node):this(documentComponent)
        {
            SetXmlNode(node);
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Name used for this element, taken from the bound node when possible.
        /// </summary>
        [Browsable(false),
        MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public string ElementName
        {
            // NodeName is null with no document and empty with no node, and either case drops
            // through to the type-based name.
            get
            {
                string elementName = this.NodeName;
                if (string.IsNullOrEmpty(elementName))
                {
                    // If we fail to get the node name, lets get the object name
                    elementName = GetTypeElementName(this, true);                    
                }
                return elementName;
            }
        }


        #endregion

        #region Method Definitions

        // Returns the property that has its ElementName attribute matching elementName
        // Having the annotations allows us to use a different element name than Object name as in case of attributes beginning with  an '_'
        private System.Reflection.PropertyInfo GetElementProperty(string elementName)
        {
            // Null is returned when no property of the concrete type maps to elementName.
            System.Reflection.PropertyInfo elementProperty = null;
            // Only properties declared on the runtime type itself are candidates, so inherited
            // XmlNodeComponent members can never match a child tag.
            System.Reflection.MemberInfo [] members = Reflector.GetMembers(this, System.Reflection.MemberTypes.Property);
            List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>();
            Type currentType = this.GetType();
            foreach (System.Reflection.MemberInfo info in members)
            {
                // Members of type ThisPropertyInfo are skipped here as they are in Serialize, so
                // the two passes use the same set of properties.
                if(info is ThisPropertyInfo)
                    continue;
                if(info.DeclaringType.Equals(currentType))
                {
                    if(info is System.Reflection.PropertyInfo)
                        properties.Add(info as System.Reflection.PropertyInfo);
                }
            }
            // is it a local property
            foreach(System.Reflection.PropertyInfo propInfo in properties)
            {
                // Compares against the XmlElementAttribute name when one is present, else the
                // property name, with case-sensitive ordinal equality. For example, a property
                // Items marked [XmlElement("item")] matches the tag "item" but not "Items".
                string propertyElementName = GetPropertyElementName(propInfo.Name);
                if (propertyElementName.Equals(elementName))
                {
                    elementProperty = propInfo;
                    // The first match in reflection order wins if two properties map to the same
                    // element name.
                    break;
                }
            }
            return elementProperty;
        }

        /// <summary>
        /// Pushes a changed scalar property value into the bound node's matching child element.
        /// </summary>
        protected void OnPropertyChanged(XmlElementComponent  element, string propertyName)
        {
            // Values being assigned by Deserialize came from the node, so they are not written
            // back.
            if(mDeserializing)
                return;
            string nameSpace = string.Empty;
            // The namespace from XmlElementAttribute is needed because MoveToChild matches on both
            // local name and namespace URI. With no attribute both name and namespace default to
            // the property name and an empty string.
            string elementName = GetPropertyElementName(propertyName, out nameSpace);
            System.Reflection.PropertyInfo propInfo = Reflector.GetProperty(propertyName, this);
            if(propInfo != null)
            {
                object propertyValue = propInfo.GetValue(this, null);
                // Nested elements and collections keep their own nodes and update them through
                // their own callbacks, so only plain values are written as text here.
                if((propertyValue is XmlElementComponent == false) 
                    && (propertyValue is XmlCollectionBase == false) 
                    && (mXmlNode != null))
                {
                    XPathNavigator rootNavigator = mXmlNode.CreateNavigator();
                    if(rootNavigator!= null)
                    {
                        // Only the first existing child with that name is updated, and if none
                        // exists nothing is created. For example, Title = 3 with
                        // [XmlElement("title")] sets the first <title> child's text to "3".
                        if(rootNavigator.MoveToChild(elementName, nameSpace))
                        {
                            // Null is written as empty text rather than removing the element.
                            rootNavigator.SetValue(propertyValue != null ? propertyValue.ToString() : string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the XmlTypeAttribute TypeName of the instance's type, or the CLR type name when
        /// the attribute is absent and the flag is true. Otherwise it returns an empty string.
        /// </summary>
        protected static string GetTypeElementName(object instance, bool useTypeNameIfNoAttribute)
        {
            string elementName = string.Empty;
            // Get the elementName from the attributes of the object first
            System.Reflection.MemberInfo info = Reflector.GetTypeFromInstance(instance, false);
            // If the Reflector cannot resolve a type, the result stays empty even when
            // useTypeNameIfNoAttribute is true.
            if (info != null)
            {
                // The attribute lookup includes inherited attributes, and only the first attribute
                // found is consulted.
                object [] attributes = info.GetCustomAttributes(typeof(XmlTypeAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    XmlTypeAttribute att = attributes[0] as XmlTypeAttribute;
                    if (att != null && string.IsNullOrEmpty(att.TypeName) == false)
                        elementName = att.TypeName;
                }
                if(string.IsNullOrEmpty(elementName))
                    if (useTypeNameIfNoAttribute == true)
                        elementName = instance.GetType().Name;
            }
            return elementName; 
        }

        /// <summary>
        /// Looks up a non-public instance field by name and returns the PropertyName of its
        /// XmlPropertyCollectionAttribute. It returns an empty string when the field or the
        /// attribute is missing.
        /// </summary>
        protected static string GetCollectionPropertyName(XmlElementComponent component, string fieldName)
        {
            string propName = string.Empty;
            System.Reflection.MemberInfo[] members = Reflector.GetMember(fieldName, System.Reflection.MemberTypes.Field, component, false, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (members != null && members.Length > 0)
            {
                object[] attributes = members[0].GetCustomAttributes(typeof(XmlPropertyCollectionAttribute),true);
                if(attributes != null && attributes.Length > 0)
                {
                    XmlPropertyCollectionAttribute att = attributes[0] as XmlPropertyCollectionAttribute;
                    if (att != null)
                        propName = att.PropertyName;
                }
            }
            return propName;
        }

        /// <summary>
        /// Returns the XML element name for a property and, through the out parameter, the element
        /// namespace. Both come from XmlElementAttribute when it supplies them.
        /// </summary>
        protected string GetPropertyElementName(string propertyName, out string elementNameSpace)
        {
            string elementName = string.Empty;
            // The namespace stays empty unless the attribute gives one, which makes MoveToChild
            // match only un-namespaced children.
            elementNameSpace = string.Empty;
            // Get the elementName from the attributes of the object first
            System.Reflection.PropertyInfo info = Reflector.GetProperty(propertyName, this);
            if (info != null)
            {
                object [] attributes = info.GetCustomAttributes(typeof(XmlElementAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    XmlElementAttribute att = attributes[0] as XmlElementAttribute;
                    if (att != null)
                    {
                        if(!string .IsNullOrEmpty(att.ElementName))
                            elementName = att.ElementName;
                        if(!string.IsNullOrEmpty(att.Namespace))
                            elementNameSpace = att.Namespace;
                    }
                }
                // The property name is the fallback only when the property exists. An unknown
                // propertyName yields an empty string, not the name itself.
                if(string.IsNullOrEmpty(elementName))
                    elementName = propertyName;
            }
            return elementName;
        }

        /// <summary>
        /// Same naming rule as the overload above but without the namespace. For example, Items
        /// with [XmlElement("item")] gives "item", and Count with no attribute gives "Count".
        /// </summary>
        protected string GetPropertyElementName(string propertyName)
        {
            string elementName = string.Empty;
            // Get the elementName from the attributes of the object first
            System.Reflection.PropertyInfo info = Reflector.GetProperty(propertyName, this);
            if (info != null)
            {
                object [] attributes = info.GetCustomAttributes(typeof(XmlElementAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    XmlElementAttribute att = attributes[0] as XmlElementAttribute;
                    if (att != null && string.IsNullOrEmpty(att.ElementName) == false)
                        elementName = att.ElementName;
                }
                if(string.IsNullOrEmpty(elementName))
                    elementName = propertyName;
            }
            return elementName;
        }

        /// <summary>
        /// Creates an empty element with no namespace in the owning XmlDocument. It returns null
        /// when there is no document component or XmlDocument.
        /// </summary>
        private XmlElement CreateBlankElement(string elementName)
        {
            XmlElement element = null;
            if (mXmlDocumentComponent != null && mXmlDocumentComponent.XmlDocument != null)
                element = mXmlDocumentComponent.XmlDocument.CreateElement(elementName);
            return element;
        }

        #region Callback Method Definitions

        /// <summary>
        /// Called when a mapped collection is cleared. It removes every child matching the
        /// property's element name but leaves one empty element in their place.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]
        internal void OnClearChildren(XmlCollectionBase collection, string propertyName, XmlElementComponent container)
        {
            if (mXmlDocumentComponent != null)
            {
                string propElementName = GetPropertyElementName(propertyName);

                // The navigator only serves as a guard. The work below is done through the DOM.
                XPathNavigator rootNavigator = mXmlNode.CreateNavigator();
                if (rootNavigator != null)
                {
                    // The property's element name is used as a relative xpath, so only direct
                    // children with that name are matched.
                    XmlNodeList nodes = mXmlNode.SelectNodes(propElementName, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (nodes != null && nodes.Count > 0)
                    {
                        XmlNode neighborNode = nodes[0];
                        // The empty placeholder is inserted before the first match so that it
                        // keeps the collection's position among sibling elements. A later
                        // OnInsertChild finds it and replaces it because it is empty.
                        XmlNode newnode = CreateBlankElement(propElementName);
                        mXmlNode.InsertBefore(newnode, neighborNode);
                        // remove all the element nodes
                        foreach (XmlNode node in nodes)
                        {
                            // Each matched node is removed from mXmlNode. The placeholder was not
                            // among the matches, so it survives.
                            mXmlNode.RemoveChild(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when an item is inserted into a mapped collection. It serializes the new
        /// component and places its element among the existing children of the same name at the
        /// given index.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]
        internal void OnInsertChild(int index, XmlElementComponent newElement, 
                                            XmlCollectionBase collection, 
                                            string propertyName, XmlElementComponent container)
        {
            if (mXmlDocumentComponent != null)
            {
                string propElementName = GetPropertyElementName(propertyName);
                // Serialize builds a detached element named after the property, filled from the
                // new component's properties.
                XmlElement serialized = newElement.Serialize(mXmlDocumentComponent.XmlDocument, propElementName, base.Site);
                // Only the inner markup is copied into a new element of the same name, so the node
                // that is attached is one this method owns.
                XmlElement componentNode = mXmlDocumentComponent.XmlDocument.CreateElement(serialized.Name);
                componentNode.InnerXml = serialized.InnerXml;
                
                // Binds the component to the node that will sit in the tree, so its later property
                // changes edit the live document. SetXmlNode deserializes only if newElement
                // already has a document, and the document is assigned next.
                newElement.SetXmlNode(componentNode);
                newElement.SetXmlDocumentComponent(this.Document);
                
                XPathNavigator rootNavigator = mXmlNode.CreateNavigator();
                if (rootNavigator != null)
                {
                    // We need to make sure we point to the right node, only for saving
                    // Loaded  components should have the right parent node set where they came from
                    XmlNodeList existingNodes = mXmlNode.SelectNodes(propElementName, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (existingNodes != null)
                    {
                        if (existingNodes.Count > 0)
                        {
                            // An index inside the existing range targets the node currently at
                            // that position. For example, with three <item> children and index 1,
                            // the new node goes before the second one.
                            if ((index >= 0) && (index < existingNodes.Count))
                            {
                                XmlElement existingElement = existingNodes[index] as XmlElement;
                                if (existingElement != null)
                                {
                                    // if the element is a container, its going to be rendered like
                                    // <element></element>
                                    // ReplaceChild works for such blank nodes, and preserves 
                                    // formatting of raw xml as well
                                    // Otherwise its going to be something like
                                    // <element><componentNode></element>. In which case ReplaceChild causes the data
                                    // to go haywire
                                    if (existingElement.IsEmpty)
                                    {
                                        // An empty match is taken to be the placeholder left by
                                        // OnClearChildren or OnRemoveChild, so it is replaced
                                        // instead of kept beside the new item.
                                        mXmlNode.ReplaceChild(componentNode, existingElement);
                                    }
                                    else
                                        mXmlNode.InsertBefore(componentNode, existingElement);
                                    // Returns after the first placement so that the fall-through
                                    // cases cannot add the node a second time.
                                    return;
                                }
                            }
                            else if (index == existingNodes.Count)
                            {
                                // An index equal to the count appends after the last same-named
                                // child. For example, index 3 with three children inserts after
                                // the third.
                                XmlElement lastElement = existingNodes[existingNodes.Count - 1] as XmlElement;
                                if (lastElement != null)
                                {
                                    // if the element is a container, its going to be rendered like
                                    // <element></element>
                                    // ReplaceChild works for such blank nodes, and preserves 
                                    // formatting of raw xml as well
                                    // Otherwise its going to be something like
                                    // <element><componentNode></element>. In which case ReplaceChild causes the data
                                    // to go haywire
                                    if (lastElement.IsEmpty)
                                    {
                                        // An empty last element is again treated as a placeholder
                                        // and replaced.
                                        mXmlNode.ReplaceChild(componentNode, lastElement);
                                    }
                                    else
                                        mXmlNode.InsertAfter(componentNode, lastElement);
                                    // Any other index (negative or beyond the count) leaves the
                                    // new node detached even though newElement is now bound to it.
                                    return;
                                }
                                
                            }
                        }
                        else
                        {
                            // The new node must be added after</LastNonCollectionElement>
                            // The problem is that each collection
                            // property may not map to a single element on the root
                            // For example
                            // CollectionProperty<MyType> Children -> hence its not an element
                            // In the case where Children is the last property we wouldn't know where the
                            // collection element ends - because an element is basically is a collection
                            // of 1 or more sub elements and not the collection itself
                            // So, we'll append it as the LAST Child of the tree, which is OK for the Data element
                            // Because of its simple format
                            mXmlNode.AppendChild(componentNode);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Called when a collection item is overwritten. It serializes the new component the same
        /// way as OnInsertChild and swaps it in for the same-named child at index.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]
        internal void OnReplaceChild(int index, XmlElementComponent newElement, 
                                            XmlCollectionBase collection, 
                                            string propertyName, XmlElementComponent container)
        {
            if (mXmlDocumentComponent != null)
            {
                string propElementName = GetPropertyElementName(propertyName);
                // Serialization and binding happen before the index check, so newElement ends up
                // bound to componentNode even when nothing in the tree is replaced.
                XmlElement serialized = newElement.Serialize(mXmlDocumentComponent.XmlDocument, propElementName, base.Site);
                XmlElement componentNode = mXmlDocumentComponent.XmlDocument.CreateElement(serialized.Name);
                componentNode.InnerXml = serialized.InnerXml;
                
                newElement.SetXmlNode(componentNode);
                newElement.SetXmlDocumentComponent(this.Document);
                
                XPathNavigator rootNavigator = mXmlNode.CreateNavigator();
                if (rootNavigator != null)
                {
                    // We need to make sure we point to the right node, only for saving
                    // Loaded  components should have the right parent node set where they came from
                    XmlNodeList existingNodes = mXmlNode.SelectNodes(propElementName, mXmlDocumentComponent.XmlNameSpaceManager);
                    if ((existingNodes != null) && (existingNodes.Count > 0))
                    {
                        // Out-of-range indexes or an empty match list leave the document
                        // unchanged.
                        if ((index >= 0) && (index < existingNodes.Count))
                        {
                            XmlElement existingElement = existingNodes[index] as XmlElement;
                            if (existingElement != null)
                                mXmlNode.ReplaceChild(componentNode, existingElement);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Called when an item is removed from a mapped collection. It deletes the same-named child
        /// at index and keeps a placeholder when the last one goes.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]
        internal void OnRemoveChild(int index, XmlCollectionBase collection, string propertyName, XmlElementComponent container)
        {
            if (mXmlDocumentComponent != null)
            {
                string propElementName = GetPropertyElementName(propertyName);

                XPathNavigator rootNavigator = mXmlNode.CreateNavigator();
                if (rootNavigator != null)
                {
                    XmlNodeList nodes = mXmlNode.SelectNodes(propElementName, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (nodes != null && nodes.Count > 0)
                    {
                        // When exactly one matching child exists, an empty element is inserted
                        // before it first, so removing it still leaves an element marking where
                        // the collection lives. For example, with one <item>, index 0 leaves a
                        // single empty <item />.
                        if (nodes.Count == 1)                        
                        {
                            XmlNode neighborNode = nodes[0];
                            XmlNode newnode = CreateBlankElement(propElementName);
                            mXmlNode.InsertBefore(newnode, neighborNode);
                        }
                        // An out-of-range index removes nothing, though with a single match the
                        // placeholder has already been added.
                        if (index >= 0 && index < nodes.Count)
                        {
                            XmlElement existingElement = nodes[index] as XmlElement;
                            if (existingElement != null)
                                mXmlNode.RemoveChild(existingElement);
                        }
                    }
                }
            }
        }


        #endregion Callback Method Definitions

        #region Property Method Definitions

        /// <summary>
        /// Selects one node by xpath and wraps it in a new instance of requestedType created from
        /// the schema assembly. It returns null when nothing matches or the wrapping fails.
        /// </summary>
        protected object OnSelectTypedSingleNode(string xpath, XmlElementComponent element, Type requestedType)
        {
            // Cant create new element-> as this would cause a typed list to have 
            // a null node as one of its objects, which would cause even FOREACH to fail
            object newObject = null;
            if (mXmlNode != null)
            {
                // The namespace manager is dereferenced here, so a bound node with no document
                // component cannot be queried.
                XmlNode node = mXmlNode.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                if (node != null)
                {
                    // The type is created through the constructor that takes a document and a
                    // node, so it binds and deserializes the node during construction. The
                    // case-insensitive lookup uses requestedType.FullName within the schema
                    // assembly only.
                    newObject = mXmlDocumentComponent.SchemaProvider.Assembly.CreateInstance(requestedType.FullName, true, System.Reflection.BindingFlags.CreateInstance, null, 
                        new object[] {mXmlDocumentComponent, node}, null, null);
                    if (newObject != null && newObject is XmlElementComponent)
                    {
                        XPathNavigator navigator = node.CreateNavigator();
                        if (navigator != null)
                        {
                            try
                            {
                                XmlElementComponent newElement = newObject as XmlElementComponent;
                                // Deserializes again from a fresh navigator, then rebinds the
                                // document and node, which deserializes once more through
                                // SetXmlNode.
                                newElement.Deserialize(navigator, Site);
                                newElement.SetXmlDocumentComponent(mXmlDocumentComponent);
                                newElement.SetXmlNode(node);
                            }
                            catch (Exception error)
                            {
                                Diagnostic.PublishException(error);
                                // Any failure while loading is published and turned into a null
                                // result, so callers never receive a half-loaded element.
                                newObject = null;
                            }
                        }
                    }
                }
            }
            return newObject;
        }



        /// <summary>
        /// Wraps every node matched by xpath in a new requestedType instance. The result is always
        /// a list, possibly empty, and is never null.
        /// </summary>
        protected IList<object> OnSelectTypedNodes(string xpath, XmlElementComponent element, Type requestedType)
        {
            IList<object> list = new List<object>();
            if (mXmlNode != null)
            {
                XmlNodeList nodes = mXmlNode.SelectNodes(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                if (nodes == null)
                    return list;
                foreach (XmlNode node in nodes)
                {
                    if (node != null)
                    {
                        // The node argument is null here, so construction only sets the document
                        // and the node is loaded by the calls below.
                        object newObject = mXmlDocumentComponent.SchemaProvider.Assembly.CreateInstance(requestedType.FullName, true, System.Reflection.BindingFlags.CreateInstance, null, 
                            new object[] {mXmlDocumentComponent, null}, null, null);
                        if (newObject != null && newObject is XmlElementComponent)
                        {
                            XPathNavigator navigator = node.CreateNavigator();
                            if (navigator != null)
                            {
                                try
                                {
                                    XmlElementComponent newElement = newObject as XmlElementComponent;
                                    newElement.Deserialize(navigator, Site);
                                    newElement.SetXmlDocumentComponent(mXmlDocumentComponent);
                                    newElement.SetXmlNode(node);
                                    // An element is added only after it has loaded without error.
                                    // Failed nodes are published and skipped, so the list can be
                                    // shorter than the match count.
                                    list.Add(newElement);
                                }
                                catch (Exception error)
                                {
                                    Diagnostic.PublishException(error);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }
        #endregion Property Methods

        /// <summary>
        /// Raw access to the bound DOM node.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public XmlNode Node
        {
            get
            {
                // mXmlNode is a reference, which allow us to 
                // replace it
                return mXmlNode;
            }
            set
            {
                // Unlike SetXmlNode, assigning here does not deserialize, so property values keep
                // whatever they held before.
                mXmlNode = value;
            }
        }

        /// <summary>
        /// Binds the node and, when a document is already set, immediately loads the node's
        /// children into this instance's properties. Callers set the document first for this
        /// reason.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public void SetXmlNode(XmlNode node)
        {
            mXmlNode = node;
            if(mXmlNode != null && mXmlDocumentComponent != null)
            {
                XPathNavigator navigator = mXmlNode.CreateNavigator();
                if (navigator != null)
                {
                    // The document component's Site is the service provider used during
                    // deserialization.
                    Deserialize(navigator, mXmlDocumentComponent.Site);
                }
            }
        }

        /// <summary>
        /// Stores the owning document and pushes it down to every nested element and collection
        /// property.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public void SetXmlDocumentComponent(XmlDocumentComponent documentComponent)
        {
            mXmlDocumentComponent = documentComponent;
            // A null document is stored but not propagated, so children keep whatever document
            // they had.
            if(mXmlDocumentComponent != null)
                SetChildrenDocument(documentComponent);
        }

        /// <summary>
        /// True for properties that SetChildrenDocument must not read. These are inherited members
        /// and names of the node-navigation overrides.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        private bool ExcludeChildProperty(System.Reflection.PropertyInfo info)
        {
            // Only properties declared on the concrete type are mapped data, and every inherited
            // one is skipped.
            if(this.GetType().Equals(info.DeclaringType) == false)
                return true;
            // These names match the XmlNodeComponent members, whose getters build new wrapper
            // components or return the owning document rather than a mapped child.
            string [] excludeProperties = new string[] {
                                                                    "ChildNodes",
                                                                    "FirstChild",
                                                                    "HasChildNodes",   
                                                                    "InnerText" ,     
                                                                    "InnerXml",
                                                                    "LastChild",
                                                                    "LocalName" , 
                                                                    "Name",
                                                                    "NextSibling" , 
                                                                    "OuterXml",   
                                                                    "ParentNode",  
                                                                    "Document",
                                                                    "Prefix",
                                                                    "PreviousSibling"
                                                                };
            foreach(string name in excludeProperties)
            {
                if(info.Name.Equals(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks this component's data properties and sets the document on nested collections and
        /// elements, which recurse into their own children.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public void SetChildrenDocument(XmlDocumentComponent documentComponent)
        {
            // lets get all the children and set the document
            System.Reflection.MemberInfo [] members = Reflector.GetMembers(this, System.Reflection.MemberTypes.Property);
            foreach (System.Reflection.MemberInfo info in members)
            {
                System.Reflection.PropertyInfo propertyInfo = info as System.Reflection.PropertyInfo;
                if (propertyInfo != null )
                {
                    if (ExcludeChildProperty(propertyInfo) == true)
                        continue;
                    if(propertyInfo is ThisPropertyInfo)
                        continue;
                    // Each getter is invoked here, so a property that builds its value lazily will
                    // do so during this pass.
                    object value = propertyInfo.GetValue(this, null);
                    if(value is XmlCollectionBase)
                    {
                        XmlCollectionBase col = value as XmlCollectionBase;
                        col.SetXmlDocumentComponent(documentComponent);
                    }
                    if(value is XmlElementComponent)
                    {
                        XmlElementComponent current = value as XmlElementComponent;
                         current.SetXmlDocumentComponent(documentComponent);
                    }
                }
            }
        }
        #endregion

        #region Overriden XmlNodeComponent Methods


        /// <summary>
        /// Wraps each DOM child through XmlComponentHelper. It returns null, not an empty list,
        /// when there is no document, no node, or no children.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets all the child nodes of the node.")]
        public override IList<XmlElementComponent> ChildNodes
        {
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null && mXmlNode.HasChildNodes)
                {
                    List<XmlElementComponent> children = 
                        XmlComponentHelper.XmlNodeListToElementList(mXmlDocumentComponent, mXmlNode.ChildNodes);
                
                    return children;
                }
                return null;
            }

        }


        /// <summary>
        /// Each Get* method below returns true with a wrapped node when the DOM relation exists,
        /// and false with null otherwise, including when no document is set.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the first child of the node.")]
        public override bool GetFirstChild(out XmlElementComponent element)
        {
            bool retVal = false;
            if (mXmlDocumentComponent == null) { element = null; return false; }
            if(mXmlNode != null && mXmlNode.FirstChild != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(mXmlDocumentComponent, mXmlNode.FirstChild);
                retVal = true;
            }
            else
            {
                element = null;
            }
            return retVal;
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets a value indicating whether this node as any child nodes.")]
        public override bool HasChildNodes
        {
            get
			{
                // False with no document even if a node with children is bound.
                if (mXmlDocumentComponent == null) return false;
                if(mXmlNode != null && mXmlNode.HasChildNodes)
                {
                    return true;
                }
                return false;
            }
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets or sets the concatenated values of the node and all its child nodes.  Note that strongly typed documents do not support set operations.")]
        public override string InnerText
        {
            // Returns null with no document. In free-form mode it returns an empty string when no
            // node is bound.
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlDocumentComponent.DocumentMode == XmlDocumentMode.FreeForm)
                {
                    if(mXmlNode != null)
                        return mXmlNode.InnerText;
                    return string.Empty;
                }
                return mXmlNode.InnerText;
            }
            // Only free-form documents accept a new value, and other modes throw
            // NotSupportedException. In free-form mode with no bound node the value is silently
            // dropped.
            set
            {
                if (mXmlDocumentComponent == null) return;
                if(mXmlDocumentComponent.DocumentMode == XmlDocumentMode.FreeForm)
                {
                    if(mXmlNode != null)
                    {
                        mXmlNode.InnerText = value;
                        return;
                    }
                }
                else
                    throw new NotSupportedException();
            }
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets or sets the markup representing only the child nodes of this node.  Note that strongly typed documents do not support set operations.")]
        public override string InnerXml
        {
            // Readable in any document mode. It returns null with no document and empty with no
            // node.
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null)
                    return mXmlNode.InnerXml;
                return string.Empty;
            }
            // Follows the same rules as the InnerText setter: free-form only, and a no-op without
            // a node.
            set
            {
                if (mXmlDocumentComponent == null) return;
                if(mXmlDocumentComponent.DocumentMode == XmlDocumentMode.FreeForm)
                {
                    if(mXmlNode != null)
                    {
                        mXmlNode.InnerXml = value;
                        return;
                    }
                }
                else
                    throw new NotSupportedException();
            }
        }


        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the last child of the node.")]
        public override bool GetLastChild(out XmlElementComponent element)
        {
            bool retVal = false;
            if (mXmlDocumentComponent == null) { element = null; return false; }
            if(mXmlNode != null && mXmlNode.LastChild != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(mXmlDocumentComponent, mXmlNode.LastChild);
                retVal = true;
            }
            else
            {
                element = null;
            }
            return retVal;
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the local name of the node.")]
        public override string LocalName
        {
            get
            {
                // Returns null with no document and empty with no node, which NodeName and Prefix
                // also follow.
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null)
                    return mXmlNode.LocalName;
                return string.Empty;
            }
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the qualified name of the node.")]
        public override string NodeName
        {
            // Used by ElementName, which treats both null and empty as "no name" and falls back to
            // the type name.
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null)
                    return mXmlNode.Name;
                return string.Empty;
            }
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the node immediately following this node.")]
        public override bool GetNextSibling(out XmlElementComponent element)
        {
            bool retVal = false;
            if (mXmlDocumentComponent == null) { element = null; return false; }
            if(mXmlNode != null && mXmlNode.NextSibling != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(mXmlDocumentComponent, mXmlNode.NextSibling);
                retVal = true;
            }
            else
            {
                element = null;
            }
            return retVal;
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the markup representing this node and all its child nodes.")]
        public override string OuterXml
        {
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null)
                    return mXmlNode.OuterXml;
                return string.Empty;
            }
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the parent of this node (for nodes that can have parents).")]
        public override bool GetParentNode(out XmlElementComponent element)
        {
            bool retVal = false;
            if (mXmlDocumentComponent == null) { element = null; return false; }
            if(mXmlNode != null && mXmlNode.ParentNode != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(mXmlDocumentComponent, mXmlNode.ParentNode);
                retVal = true;
            }
            else
            {
                element = null;
            }
            return retVal;
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public override XmlDocumentComponent Document
        {
            get
            {
                return mXmlDocumentComponent;
            }
        }

        /// <summary>
        /// Returns the document through the out parameter even when it is null. The boolean tells
        /// whether one is set.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public override bool GetDocument(out XmlDocumentComponent document)
        {
            bool retVal = false;
            document = mXmlDocumentComponent;
            if(mXmlDocumentComponent != null)
                retVal = true;
            return retVal;
        }

        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the namespace prefix of this node.")]
        public override string Prefix
        {
            get
            {
                if (mXmlDocumentComponent == null) return null;
                if(mXmlNode != null)
                    return mXmlNode.Prefix;
                return string.Empty;
            }
        }


        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
		[Category("XML"), Description("Gets the element immediately preceding this node.")]
        public override bool GetPreviousSibling(out XmlElementComponent element)
        {
            bool retVal = false;
            if (mXmlDocumentComponent == null) { element = null; return false; }
            if(mXmlNode != null && mXmlNode.PreviousSibling != null)
            {
                element = XmlComponentHelper.XmlNodeToXmlElementComponent(mXmlDocumentComponent, mXmlNode.PreviousSibling);
                retVal = true;
            }
            else
            {
                element = null;
            }
            return retVal;
        }


        /// <summary>
        /// Parses xml as a fragment and adds it as the last child through the navigator. It
        /// requires a document component, and the edit happens only when VerifyMethodSupported
        /// accepts free-form mode.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public override void AppendChild(string xml)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm,"AppendChild(string xml)", true))
            {
                if(mXmlNode != null)
                {
                    XPathNavigator navigator = mXmlNode.CreateNavigator();
                    if (navigator != null)                                
                        navigator.AppendChild(xml);
                    else
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_NODE_EXCEPTION_FMT, mXmlNode.OuterXml));
                }
            }
        }

        /// <summary>
        /// Appends a copy of the element's markup, and the passed component stays bound to its own
        /// node.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public override void AppendChild(XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm,"AppendChild(XmlElementComponent element)", true))
            {
                AppendChild(element.OuterXml);
            }
        }

        /// <summary>
        /// Returns the attribute's value, or an empty string when there is no node, the node has no
        /// attributes, or the attribute is absent.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Gets the value of an attribute on the root element.")]
        public override string GetAttribute(string attribute)
        {
            string retVal = string.Empty;
            if(mXmlNode != null && mXmlNode.Attributes != null)
            {
                XmlAttribute xmlAttribute = mXmlNode.Attributes[attribute];
                if (xmlAttribute != null)
                    retVal = xmlAttribute.Value;
            }
            return retVal;
        }

        /// <summary>
        /// Inserts an xml fragment so that it becomes the child at the given index. Indexes count
        /// every child node, including text nodes.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts a child of the node at the given index.")]
        public override bool Insert(int index, string xml)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "Insert(int index, string xml)", true))
            {
                if(mXmlNode != null)
                {
                    if(mXmlNode.HasChildNodes == true)
                    {
                        // The count comes from the DOM, and index 0 or index == count are handled
                        // by prepend and append.
                        int count = mXmlNode.ChildNodes.Count;
                        XPathNavigator navigator = mXmlNode.CreateNavigator();
                        if (navigator != null)
                        {                
                            if (index == 0)
                            {
                                navigator.PrependChild(xml);
                                retVal = true;
                            }
                            else if (index == count)
                            {
                                navigator.AppendChild(xml);
                                retVal = true;
                            }
                            else if (index > 0 && index < count)
                            {
                                // For example, with count 3 and index 2 the navigator moves to the
                                // first child, then MoveToNext twice, reaching the third child
                                // with counter at 2. The fragment is then inserted before it.
                                int counter = 0;
                                bool nextNodeExists = navigator.MoveToFirstChild();
                                if (nextNodeExists == true)
                                {
                                    for (; counter < index && nextNodeExists == true; counter++)
                                    {
                                        nextNodeExists = navigator.MoveToNext();
                                    }
                                    // If the navigator runs out of siblings before reaching index,
                                    // nothing is inserted and false is returned.
                                    if (counter == index)
                                    {
                                        navigator.InsertBefore(xml);
                                        retVal = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (index == 0)
                    {
                        XPathNavigator navigator = mXmlNode.CreateNavigator();
                        if (navigator != null)
                        {
                            navigator.AppendChild(xml);
                            retVal = true;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Inserts a copy of the element's OuterXml through the string overload.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts the specified node as a child of this node at the given index.")]
        public override bool Insert(int index, XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "Insert(int index, XmlElementComponent element)", true))
            {
                return Insert(index, element.OuterXml);
            }
            return false;
        }

        /// <summary>
        /// Inserts the fragment as the next sibling of the first node that xpath selects, relative
        /// to this node.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts an element after the node selected by the xpath.")]
        public override bool InsertAfter(string xpath, string xml)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "InsertAfter(string xpath, string xml)", true))
            {
                if(mXmlNode != null)
                {
                    XPathNavigator navigator = mXmlNode.CreateNavigator();
                    // A missing match throws rather than returning false, so false means only that
                    // no node is bound or the mode check refused.
                    if (navigator == null) throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    XPathNavigator selectedNavigator = navigator.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (selectedNavigator != null)
                    {
                        selectedNavigator.InsertAfter(xml);
                        retVal = true;
                    }
                    else
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            return retVal;
        }

        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts an element after the node selected by the xpath.")]
        public override bool InsertAfter(string xpath, XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "InsertAfter(string xpath, XmlElementComponent element)", true))
            {
                return InsertAfter(xpath, element.OuterXml);
            }
            return false;
        }

        /// <summary>
        /// Inserts the fragment as the previous sibling of the first node that xpath selects. It
        /// throws the same way as InsertAfter.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts an element before the node selected by the xpath.")]
        public override bool InsertBefore(string xpath, string xml)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "InsertBefore(string xpath, string xml)", true))
            {
                if(mXmlNode != null)
                {
                    XPathNavigator navigator = mXmlNode.CreateNavigator();
                    if (navigator == null) throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    XPathNavigator selectedNavigator = navigator.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (selectedNavigator != null)
                    {
                        selectedNavigator.InsertBefore(xml);
                        retVal = true;
                    }
                    else
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            return retVal;
        }

        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Inserts an element before the node selected by the xpath.")]
        public override bool InsertBefore(string xpath, XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "InsertBefore(string xpath, XmlElementComponent element)", true))
            {
                return InsertBefore(xpath, element.OuterXml);
            }
            return false;
        }

        /// <summary>
        /// Adds the xml fragment as the first child of the bound node, in free-form mode only.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public override void PrependChild(string xml)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "PrependChild(string xml)", true))
            {
                if(mXmlNode != null)
                {
                    XPathNavigator navigator = mXmlNode.CreateNavigator();
                    if (navigator != null)                                
                        navigator.PrependChild(xml);
                    else
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_NODE_EXCEPTION_FMT, mXmlNode.OuterXml));
                }
            }
        }

        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public override void PrependChild(XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "PrependChild(XmlElementComponent element)", true))
            {
                PrependChild(element.OuterXml);
            }
        }

        /// <summary>
        /// Removes the child at index among all child nodes, text included. An out-of-range or
        /// negative index is ignored.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Removes the immediate child of the node at the given index, if applicable.  For elements which do not support indexing, the index value is ignored.")]
        public override void Remove(int index)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "Remove(int index)", true))
            {
                if(mXmlNode != null && mXmlNode.HasChildNodes && index >= 0 && mXmlNode.ChildNodes.Count > index)
                {
                    XmlNode node = mXmlNode.ChildNodes[index];
                    mXmlNode.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Removes every node that xpath matches, wherever it sits below this node.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Removes all nodes selected by the xpath.")]
        public override bool RemoveNodes(string xpath)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "RemoveNodes(string xpath)", true))
            {
                if(mXmlNode != null && mXmlNode.HasChildNodes == true)
                {
                    XmlNodeList nodes = mXmlNode.SelectNodes(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (nodes != null && nodes.Count > 0)
                    {
                        // True once anything matches, even if some removals then fail. Each
                        // failure is published and the loop continues with the rest.
                        retVal = true;
                        foreach (XmlNode node in nodes)
                        {
                            try
                            {
                                XmlNode parentNode = node.ParentNode;
                                if (parentNode != null)
                                    parentNode.RemoveChild(node);
                            }
                             catch (Exception error)
                            {
                                Diagnostic.PublishException(error);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes the first node that xpath matches. It returns false when nothing matches or the
        /// match has no parent, as with an attribute node in the DOM.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Removes the node selected by the xpath.")]
        public override bool RemoveSingleNode(string xpath)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "RemoveSingleNode(string xpath)", true))
            {
                if(mXmlNode != null)
                {
                    XmlNode node = mXmlNode.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (node != null)
                    {
                        XmlNode parentNode = node.ParentNode;
                        if (parentNode != null)
                        {
                            parentNode.RemoveChild(node);
                            retVal = true;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the first node that xpath selects with the parsed fragment. It throws
        /// XPathException when nothing matches.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Replaces the node selected by the xpath with the given XML.")]
        public override bool Replace(string xpath, string xml)
        {
            bool retVal = false;
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "Replace(string xpath, string xml)", true))
            {
                if(mXmlNode != null)
                {
                    XPathNavigator navigator = mXmlNode.CreateNavigator();
                    if (navigator == null) throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                    XPathNavigator selectedNavigator = navigator.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                    if (selectedNavigator != null)
                    {
                        selectedNavigator.ReplaceSelf(xml);
                        retVal = true;
                    }
                    else
                        throw new XPathException(string.Format(XPATH_NAVIGATOR_EXCEPTION_FMT, xpath));
                }
            }
            return retVal;
        }

        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Replaces the node selected by the xpath with the given XmlElementComponent content.")]
        public override bool Replace(string xpath, XmlElementComponent element)
        {
            if (XmlComponentHelper.VerifyMethodSupported(mXmlDocumentComponent.DocumentMode, XmlDocumentMode.FreeForm, "Replace(string xpath, XmlElementComponent element)", true))
            {
                return Replace(xpath, element.OuterXml);
            }
            return false;
        }

        /// <summary>
        /// Wraps the first match in a plain XmlElementComponent. The constructor binds the document
        /// and then deserializes the node.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Selects the first element matching the xpath as an XmlElementComponent object.")]
        public override XmlElementComponent SelectSingleNode(string xpath)
        {
            XmlElementComponent component = null;
            if(mXmlNode != null)
            {
                XmlNode node = mXmlNode.SelectSingleNode(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                if (node != null)                
                    component = new XmlElementComponent(Document, node);
            }
                return component;
        }

        /// <summary>
        /// Returns null, not an empty list, when no node is bound.
        /// </summary>
        [MemberVisibilityAttribute(MemberVisibilityLevel.Designer), 
		Category("XML"), Description("Returns list of nodes as XmlElementComponent objects matching the xpath.")]
        public override IList<XmlElementComponent> SelectNodes(string xpath)
        {
            if(mXmlNode != null)
            {
                XmlNodeList nodes = mXmlNode.SelectNodes(xpath, mXmlDocumentComponent.XmlNameSpaceManager);
                if (nodes != null)
                {
                    return XmlComponentHelper.XmlNodeListToElementList(this.Document, nodes);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the element's markup, which is null when no document is set.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Designer)]
        public override String ToString()
        {
           return OuterXml;
        }
        #endregion

        #region ICustomSerialization Members
       
        
        /// <summary>
        /// Loads property values from the child elements under the navigator's current node. The
        /// navigator is returned to that node at the end.
        /// </summary>
        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            if(navigator == null)
                throw new  ArgumentNullException("navigator");
            // Set before any property is assigned so that OnPropertyChanged cannot write loaded
            // values back into the node.
            mDeserializing = true;
            if (navigator.HasChildren)
            {
                navigator.MoveToFirstChild();
                do 
                {
                    string tagName = navigator.LocalName;
                    // Children with no matching writable property on the concrete type are skipped
                    // silently.
                    PropertyInfo prop = GetElementProperty(tagName);
                    if (prop != null && prop.CanWrite)
                    {                       
                        // The current value is read first because nested elements and collections
                        // are filled in place rather than replaced.
                        object value = prop.GetValue(this, null);
                        if (value is ICustomSerialization)
                        {
                            if (value is XmlCollectionBase)
                            {
                                XmlCollectionBase collection = value as XmlCollectionBase;
                                collection.SetXmlDocumentComponent(mXmlDocumentComponent);
                                collection.SetParentElementComponent(this);
                                collection.SetCollectionPropertyName(prop.Name);
                                // The collection receives the navigator positioned on this child,
                                // along with its parent and property name so that its callbacks
                                // can route edits back through this component.
                                collection.Deserialize(navigator, serviceProvider);
                            }
                            else if (value is XmlElementComponent)
                            {
                                XmlNode node = null;
                                // DOM-backed navigators expose their node through IHasXmlNode, so
                                // the nested component binds to the real child element. Other
                                // navigators leave node null.
                                IHasXmlNode hasXmlNode = navigator as IHasXmlNode;
                                if (hasXmlNode != null)
                                    node = hasXmlNode.GetNode();
                                XmlElementComponent element = value as XmlElementComponent;
                                element.SetXmlDocumentComponent(mXmlDocumentComponent);
                                element.SetXmlNode(node);
                            }
                        }
                        else
                        {
                            try
                            {
                                Type propertyType =  prop.PropertyType;
                                // navigator.Value is the element's string content, so this checks
                                // whether a string can be converted to the property type. For
                                // example, "5" with an int property is converted to 5.
                                bool canConvert = ConvertHelper.CanConvert(navigator.Value.GetType(), propertyType);
                                object convertedValue;
                                if(canConvert)
                                    convertedValue =  ConvertHelper.ConvertTo(navigator.Value, propertyType, true);
                                else
                                    convertedValue = navigator.TypedValue;
                                prop.SetValue(this, convertedValue, null);
                            }
                            catch (Exception error)
                            {
                                // A value that cannot be converted or assigned is published and
                                // skipped, and the remaining children still load.
                                Diagnostic.PublishException(error);
                            }
                        }
                    }
                } while (navigator.MoveToNext());
                // Restores the navigator to the element it started on, since callers such as
                // collections keep using it.
                navigator.MoveToParent();
            }
             // Cleared only after all children have been processed, so setters running during the
             // loop see the flag set.
             mDeserializing = false;
        }


        [Browsable(false),MemberVisibilityAttribute(MemberVisibilityLevel.Framework)]	
        public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            XmlElement current = document.CreateElement(name);
            MemberInfo [] members = Reflector.GetMembers(this, System.Reflection.MemberTypes.Property);
            List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>();
            Type currentType = this.GetType();
            foreach (System.Reflection.MemberInfo info in members)
            {
                // The same property filter as GetElementProperty, so elements written here can be
                // read back by Deserialize.
                if(info is ThisPropertyInfo)
                    continue;
                if(info.DeclaringType.Equals(currentType))
                {
                    if(info is System.Reflection.PropertyInfo)
                        properties.Add(info as System.Reflection.PropertyInfo);
                }
            }
            foreach (PropertyInfo info in properties)
            {
                if (info != null)
                {
                    string propertyElementName = GetPropertyElementName(info.Name);
                    
                    // Properties that cannot be read get an element created but never appended, so
                    // they are left out of the output.
                    XmlElement propElement = document.CreateElement(propertyElementName);
                    if (info.CanRead)
                    {                        
                        object value = info.GetValue(this, null);                         
                        if (value is ICustomSerialization)
                        {                      
                            if(value is XmlElementComponent)
                            {
                                XmlElementComponent element = value as XmlElementComponent;
                                // Nested components and collections receive this document before
                                // they serialize, keeping their callbacks tied to the same
                                // document.
                                element.SetXmlDocumentComponent(mXmlDocumentComponent);
                            }
                            else if(value is XmlCollectionBase)
                            {
                                XmlCollectionBase col = value as XmlCollectionBase;
                                col.SetXmlDocumentComponent(mXmlDocumentComponent);
                                col.SetParentElementComponent(this);
                                col.SetCollectionPropertyName(info.Name);
                            }

                            ICustomSerialization data = (value as ICustomSerialization);
                            // Nested values produce their own element under the property's element
                            // name, replacing the placeholder created above.
                            propElement = data.Serialize(document, propertyElementName, serviceProvider);
                        }                       
                        else
                        {
                            // Scalars are written as ToString text and null as an empty element.
                            // For example, Count = 5 becomes <Count>5</Count>.
                            if(value != null)
                               propElement.InnerText = (value.ToString());
                            else
                               propElement.InnerText =  string.Empty;
                        }
                        // Elements are appended in reflection order of the properties, which is
                        // the order Deserialize will meet them in.
                        current.AppendChild(propElement);
                    }                    
                }
            }
            return current;
        }
        #endregion
    } // -- End Class XmlElementComponent
} // -- End Namespace
