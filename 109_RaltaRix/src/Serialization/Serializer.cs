/*
 * Converts a designer host's component tree to and from XML. The write path starts at the root
 * design component and emits a root element with format, serializer and culture stamps, a
 * ComponentInfo node and a Component node. WriteObject, WriteProperties, WriteValue, WriteList and
 * the instance-descriptor writers then walk properties recursively into that Component node. The
 * read path mirrors this: Deserialize checks the root and its two required children, indexes the
 * non-root component nodes as tray components, and rebuilds the root through ReadObject,
 * ReadProperty, ReadValue and ReadListItem. It then creates the remaining tray components and
 * resolves the name-based component references collected while reading. Per-call state lives in
 * one SerializerWriteData or SerializerReadData shared by every recursive call: written
 * components, instance-descriptor ids, the optional design-time-only side document, pending
 * references and the error list.
 */
namespace RaltaRix.Serialization
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Windows;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;

    using Torrovio.Exceptions;
    using Torrovio.RaltaRix.Services;

    using RaltaRix;
    using RaltaRix.ComponentModel;
    using RaltaRix.Design;	
    using RaltaRix.Diagnostics;
    using RaltaRix.DynamicMembers;
    using RaltaRix.Reflection;
    using RaltaRix.Reflection.SystemMembers;
    using RaltaRix.TypeManagement;
    using RaltaRix.Utils;
    using RaltaRix.Utils.Extensions;

    using Reference = RaltaRix.Serialization.ComponentReference;

    #endregion Using Directives

    /// <summary>
    /// This class provides design time serialization services for the RaltaRix.
    /// </summary>
    /// <remarks>
    /// Each node inside the <see cref="DOCUMENT_ELEMENT"/> is identified by three Xml attributes:
    /// <list type="table">
    ///		<listheader>
    ///			<term>Attribute</term>
    ///			<description>Description</description>
    ///		</listheader>
    ///		<item>
    ///			<term><seealso cref="TYPE_ATTRIBUTE"/></term>
    ///			<description>Defines a design-time type of the node. Each value must represent one of the constants defined by the Serializer class.</description>
    ///		</item>
    ///		<item>
    ///			<term><seealso cref="VALUE_ATTRIBUTE"/></term>
    ///			<description>Defines a run-time type of the node. The name of this attribute can be choosen and does not 
    ///              have to be omitted by any <see cref="ICustomSerialization"/> class. In most cases, however,  the 
    ///              value of this attribute represents the value of the node. For instance, if a <see cref="String"/> 
    ///              object is being serialized, the attribute will contain value of the <see cref="String"/> 
    ///              object.</description>
    ///		</item>
    ///		<item>
    ///			<term><seealso cref="NAME_ATTRIBUTE"/></term>
    ///			<description>Defines a name of the property this object is a value of. The value of this attribute must exist
    ///              as in instance property.</description>
    ///		</item>
    ///	</list>
    /// Since the <see cref="Serializer"/> supports the design-time data as well,
    /// the data has to include DesignComponent information. This information is
    ///represented by the <see cref="DesignComponent"/> node with the following attributes:
    /// <list type="table">
    ///		<listheader>
    ///			<term>Attribute</term>
    ///			<description>Description</description>
    ///		</listheader>
    ///		<item>
    ///			<term><seealso cref="NAME_ATTRIBUTE"/></term>
    ///			<description>Specifies the DesignComponent type.</description>
    ///		</item>
    /// </list>
    /// </remarks>
    public static class Serializer
    {
        #region Public Constants

        /// <summary>
        /// Determines the root node name.
        /// </summary>
        public const string DOCUMENT_ELEMENT = "RaltaRixDesignDocument";

        /// <summary>
        /// Content node.
        /// </summary>
        public const string CONTENT_NODE = "Content";

        /// <summary>
        /// Items node.
        /// </summary>
        public const string ITEMS_NODE = "Items";

        #endregion Public Constants

        #region Private Constants

        // 1.0: Full initial verion.

        /// <summary>
        /// Component version.
        /// </summary>
        private const string COMPONENT_VERSION_STAMP = "1.0";

        /// <summary>
        /// ComponentInfo node name.
        /// </summary>
        private const string COMPONENT_INFO_ELEMENT = "ComponentInfo";

        /// <summary>
        /// Component node name.
        /// </summary>
        public const string COMPONENT_ELEMENT = "Component";

        /// <summary>
        /// Version attribute name.
        /// </summary>
        private const string VERSION_ATTRIBUTE = "Version";

        /// <summary>
        /// Culture attribute name.
        /// </summary>
        private const string CULTURE_ATTRIBUTE = "Culture";

        /// <summary>
        /// Serializer version attribute name.
        /// </summary>
        public const string SERIALIZER_ATTRIB = "Serializer";

        /// <summary>
        /// Serializer version.
        /// </summary>
        public const string SERIALIZER_VERSION = "2.0";

        /// <summary>
        /// DesignComponent node name.
        /// </summary>
        private const string DESIGN_COMPONENT_REFERENCE = "DesignComponent";

        /// <summary>
        /// Name attribute name.
        /// </summary>
        private const string NAME_PROPERTY = "Name";

        /// <summary>
        /// List.Capacity property name.
        /// </summary>
        private const string NAME_CAPACITY = "Capacity";

        /// <summary>
        /// List.Count property name.
        /// </summary>
        private const string NAME_COUNT = "Count";

        /// <summary>
        /// Binary data type name.
        /// </summary>
        private const string TYPE_BINARY = "Binary";

        /// <summary>
        /// Object instance type name.
        /// </summary>
        private const string TYPE_OBJECT_INSTANCE = "ObjectInstance";

        /// <summary>
        /// Instance descriptor type name.
        /// </summary>
        private const string TYPE_INSTANCE_DESCRIPTOR = "InstanceDescriptor";

        /// <summary>
        /// Instance descriptor properties node name.
        /// </summary>
        private const string INSTANCE_DESCRIPTOR_PROPERTIES = "Properties";

        /// <summary>
        /// Instance descriptor arguments node name.
        /// </summary>
        private const string INSTANCE_DESCRIPTOR_ARGUMENTS = "Arguments";

        /// <summary>
        /// Instance descriptor argument node name.
        /// </summary>
        private const string INSTANCE_DESCRIPTOR_ARGUMENT = "Argument";

        /// <summary>
        /// Value attribute name.
        /// </summary>
        public const string VALUE_ATTRIBUTE = "Value";

        /// <summary>
        /// Name attribute name.
        /// </summary>
        public const string NAME_ATTRIBUTE = "Name";

        /// <summary>
        /// Component identity attribute name.
        /// </summary>
        public const string ID_ATTRIBUTE = "Id";

        /// <summary>
        /// Component connectable scope attribute name.
        /// </summary>
        public const string SCOPE_ATTRIBUTE = "Scope";

        /// <summary>
        /// Nested component owner attribute name.
        /// </summary>
        private const string OWNER_ATTRIBUTE = "Owner";

        /// <summary>
        /// Assembly full name attribute name.
        /// </summary>
        private const string ASSEMBLY_ATTRIBUTE = "Assembly";

        /// <summary>
        /// Extended attribute name.
        /// </summary>
        private const string EXTENDED_ATTRIBUTE = "Extended";

        /// <summary>
        /// DesignId attribute name.
        /// </summary>
        public const string DESIGN_ID_ATTRIBUTE = "DesignId";

        /// <summary>
        /// Compressed attribute name.
        /// </summary>
        private const string COMPRESSED_ATTRIBUTE = "Compressed";

        /// <summary>
        /// Encryption attribute name.
        /// </summary>
        private const string ENCRYPTION_ATTRIBUTE = "Encryption";

        /// <summary>
        /// Type attribute name.
        /// </summary>
        private const string TYPE_ATTRIBUTE = "Type";

        /// <summary>
        /// Complete attribute name.
        /// </summary>
        private const string COMPLETE_ATTRIBUTE = "Complete";

        /// <summary>
        /// InstanceId attribute name.
        /// </summary>
        private const string INSTANCE_ID_ATTRIBUTE = "InstanceId";

        /// <summary>
        /// Array length attribute name.
        /// </summary>
        private const string ARRAY_LENGTH_ATTRIBUTE = "Length";

        /// <summary>
        /// Component reference.
        /// </summary>
        private const string COMPONENT_REFERENCE = "ComponentReference";

        /// <summary>
        /// Error message.
        /// </summary>
        private const string COMPONENT_ALREADY_WRITTEN = "Component '{0}' already written.";

        /// <summary>
        /// Error message.
        /// </summary>
        private const string NOT_A_LIST_OR_ARRAY = "List or array was expected but {0} provided instead";

        /// <summary>
        /// Error message.
        /// </summary>
        private const string GENERICS_METHOD_NOT_FOUND = "Generics list {0} {1}({2}) method is not found";

        /// <summary>
        /// Error message.
        /// </summary>
        private const string TYPE_NOT_FOUND = "Could not resolve type {0}.";

        #endregion Private Constants

        #region Serialization part

        /// <summary>
        /// This class indicates that node provided is valid child node, which can be added to the parent node.
        /// </summary>
        /// <param name="childNode">A child node.</param>
        /// <returns>True if valid, False otherwise.</returns>
        /// <remarks>
        /// This method is introduced as a workaround of the inability to exclude empty Component node while serializing.
        /// This method returns False if node is null or has no attributes and no children, True otherwise.
        /// </remarks>
        private static bool ValidChildNode(XmlNode childNode)
        {
            // A null child comes from a writer that declined to emit anything, such as a skipped
            // undo-only type, an unsited component or a nested component already referenced, so it
            // must never be appended to the parent.
            if (childNode == null)
            {
                return false;
            }

            // An element with neither attributes nor children carries nothing, for example an
            // Items or Properties element created eagerly and then left unfilled, so it is
            // filtered out. Non-element nodes pass through whatever their content.
            if (childNode is XmlElement &&
                childNode.Attributes.Count == 0 && childNode.ChildNodes.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method returns a collection of properties for the specified object.
        /// </summary>
        /// <param name="obj">Object to about to.</param>
        /// <param name="converter">Type converter.</param>
        /// <returns>The collection of properties.</returns>
        private static PropertyDescriptorCollection GetProperties(object obj, TypeConverter converter)
        {
            // A null object yields an empty collection, so callers can iterate the result without
            // a null check.
            if (obj == null)
            {
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            }

            if (converter == null)
            {
                // With no converter supplied, one is resolved from the object alone because no
                // property descriptor is passed to GetConverter.
                converter = GetConverter(obj, null);
            }

            PropertyDescriptorCollection properties;

            // ComponentConverter is excluded even when it reports property support, so components
            // always go through TypeDescriptor. Other converters that expose properties, such as
            // those of expandable value types, decide which members get written. Both paths filter
            // with mPropertyAttributes.
            if (converter != null && converter.GetType() != typeof(ComponentConverter) &&
                converter.GetPropertiesSupported())
            {
                properties = converter.GetProperties(null, obj, mPropertyAttributes);
            }
            else
            {
                properties = TypeDescriptor.GetProperties(obj, mPropertyAttributes);
            }

            // Sorting by name gives a stable order, so two serializations of an unchanged object
            // produce their value nodes in the same sequence.
            return properties.Sort();
        }

        /// <summary>
        /// This method determines if the given property is set to the default value based on a 
        /// <see cref="DefaultValueAttribute"/> declared on this property.
        /// </summary>
        /// <param name="prop">Property descriptor.</param>
        /// <param name="obj">Object owning the property.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns></returns>
        private static bool IsSetToDefault(PropertyDescriptor prop, object obj, out object defaultValue)
        {
            // defaultValue is cleared first, so callers see null whenever the property has no
            // DefaultValueAttribute.
            defaultValue = null;
            DefaultValueAttribute attr = prop.Attributes[typeof(DefaultValueAttribute)]
                                              as DefaultValueAttribute;
            if (attr == null)
            {
                // Without the attribute there is no reference value, so the property never counts
                // as being at its default.
                return false;
            }

            object value = prop.GetValue(obj);

            defaultValue = attr.Value;

            // Two nulls match and exactly one null never matches; otherwise Equals on the
            // attribute value decides. For example, DefaultValue(0) on an int property holding 0
            // returns true and hands back 0 as defaultValue.
            if (value == null && defaultValue == null)
            {
                return true;
            }
            else if (value == null || defaultValue == null)
            {
                return false;
            }
            else
            {
                return defaultValue.Equals(value);
            }
        }

        /// <summary>
        /// This method returns True if provided type is <see cref="IList"/> and false otherwise.
        /// </summary>
        /// <param name="type">Type to examine.</param>
        /// <returns>True if provided type is <see cref="IList"/>.</returns>
        private static bool IsList(Type type)
        {
            // A null type is never a list.
            if (type == null)
            {
                return false;
            }

            // The non-generic IList check covers arrays and most framework collections in one
            // test.
            if (typeof(IList).IsAssignableFrom(type))
            {
                return true;
            }

            // An IList<T> interface type itself is accepted, which matters when the declared type
            // of a property is the interface.
            if (type.IsGenericType &&
                type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return true;
            }

            // Classes that implement only IList<T> also count as lists. AddListItem reaches them
            // through reflection on their public Add and Contains methods. Structs that implement
            // only IList<T> do not count.
            if (type.IsClass && type.GetInterfaces().Any(c => c.IsGenericType && c.GetGenericTypeDefinition() == typeof(IList<>)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method returns True if provided obj is <see cref="IList"/> array and false otherwise.
        /// </summary>
        /// <param name="obj">Object to examine.</param>
        /// <returns>True if provided type is <see cref="IList"/>.</returns>
        private static bool IsList(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The instance check comes first and avoids reflection on the common path; otherwise
            // the runtime type goes through the type-based rules.
            if (obj is IList)
            {
                return true;
            }

            return IsList(obj.GetType());
        }

        /// <summary>
        /// This method clears the list by invoking public Clear method if present on the instance.
        /// </summary>
        /// <param name="instance">List to clear.</param>
        private static void ClearList(object instance)
        {
            if (instance == null)
            {
                return;
            }

            // A public parameterless Clear is looked up by reflection, so IList implementations
            // and generic collections are both emptied. Objects without one keep their contents.
            MethodInfo clear = instance.GetType().GetMethod("Clear", new Type[] { });

            if (clear != null && clear.IsPublic)
            {
                // ReadProperty calls this before refilling a content list, so items present from
                // construction are not kept beside the deserialized ones.
                clear.Invoke(instance, null);
            }
        }

        /// <summary>
        /// This method operates on both, List and Array objects. Since the IList interface <see cref="IList"/> does not 
        /// provide a means of adding items to the plain Array, the delegate <see cref="AddListItemDelegate"/> provides the 
        /// means of doing so.
        /// </summary>
        /// <param name="obj">List or array.</param>
        /// <param name="item">Item to add.</param>
        /// <param name="index">Case where the array, but not the collection, this parameter must be specified. It determines the index of the array member.</param>	
        private static void AddListItem(object obj, object item, int index)
        {
            // Null items are dropped silently, for arrays and lists alike.
            if (item == null)
            {
                return;
            }

            // The typical bug: Designer would fail with GDI exception, as it tried to add double-null member into the
            // arry of four members (instead of five).
            if (obj.GetType().IsArray)
            {
                // Arrays are allocated up front from the Length attribute, so items are placed
                // into slots rather than appended.
                Array array = (Array)obj;

                // Index -1 means the position is unknown and the first null slot is used. For an
                // array of length 3 holding [a, null, null], the item goes into slot 1. If no slot
                // is null, SetValue receives -1 and throws.
                if (index == -1)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array.GetValue(i) == null)
                        {
                            index = i;
                            break;
                        }
                    }
                }

                array.SetValue(item, index);
                return;
            }

            // Reference-type items other than strings are added once only. Value types and strings
            // may repeat, so a list of ints [1, 1] keeps both entries, while adding the same
            // component twice keeps one.
            bool checkForDupe = !item.GetType().IsValueType && item.GetType() != typeof(string);

            // For non-generic lists the duplicate test is the list's own Contains.
            if (obj is IList)
            {
                IList list = (IList)obj;
                if (checkForDupe)
                {
                    if (!list.Contains(item))
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    list.Add(item);
                }

                return;
            }

            // Support generic collections which have strongly typed add method
            MethodInfo add = obj.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.Public);
            // Collections without non-generic IList are driven through their public instance Add
            // found by reflection. If there is none, an ApplicationException names the collection
            // type, the method and the item type.
            if (add == null)
            {
                throw new ApplicationException(string.Format(GENERICS_METHOD_NOT_FOUND, obj.GetType(), "Add",
                    item.GetType()));
            }

            if (checkForDupe)
            {
                // The duplicate check mirrors the IList branch, using the collection's public
                // Contains. A missing Contains throws in the same way as a missing Add.
                MethodInfo contains = obj.GetType().GetMethod("Contains", BindingFlags.Instance | BindingFlags.Public);
                if (contains == null)
                {
                    throw new ApplicationException(string.Format(GENERICS_METHOD_NOT_FOUND, obj.GetType(), "Contains",
                      item.GetType()));
                }

                bool contained = (bool)contains.Invoke(obj, new object[] { item });
                if (!contained)
                {
                    add.Invoke(obj, new object[] { item });
                }
            }
            else
            {
                add.Invoke(obj, new object[] { item });
            }

            return;
        }

        /// <summary>
        /// Serializes an object to an <see cref="XmlDocument"/>. The object should be a component or an object 
        /// that implements <see cref="IComponent"/> or a class/structure that has a 
        /// <see cref="TypeConverter"/> specified. More complex types of objects would get serialized
        /// recursively.
        /// </summary>
        /// <param name="host">Component designer host (<see cref="IDesignerHost"/>).</param>
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>
        /// <returns>Serialized object.</returns>
        /// <remarks>
        /// Serializer supports <see cref="DefaultValueAttribute"/> attributes. The property marked with this
        /// attribute will be serialized only if its value is different from one provided as an argument
        /// for the constructor. For instance:
        /// <example>
        /// <code>
        ///[DefaultValue(DesignEntityActionType.RECORD)] 
        ///public DesignEntityActionType ActionType
        ///{
        ///  get { return actionType; }
        ///  set { actionType = value; }
        ///} 
        ///private DesignEntityActionType actionType = DesignEntityActionType.RECORD;
        ///</code>
        /// </example>
        /// In this case ActionType property will be serialized only if the actionType is set to a not
        /// default value. Property descriptor has a built-in mechanism to figure out if the property should 
        /// be serialized; however, the <see cref="Serializer"/> implements its own mechaniasm, which relies 
        /// on the DefaultValueAttribute.
        /// <para />
        /// Property can be declared as a <see cref="DesignerSerializationVisibility.Content"/> without having
        /// a <see cref="SerializeAsReferenceAttribute"/> declared. In this case, the serialization of the
        /// property will succeed and fail when the property is deserialized. See 
        /// <see cref="ObjectExtenderProvider"/> COnverter property as the example of this.
        /// </remarks>
        public static XmlDocument Serialize(IDesignerHost host, string logCategory, string logMessage)
        {
            // Single-document mode keeps design-time-only properties in the main document, and the
            // design document output is discarded.
            return Serialize(host, true, logCategory, logMessage, out XmlDocument dd);
        }

        /// <summary>
        /// Serializes an object to an <see cref="XmlDocument"/>, accumulating <see cref="DesignTimeOnly"/> properties
        /// into one XmlDocument.
        /// </summary>
        /// <param name="host">Component designer host (<see cref="IDesignerHost"/>).</param>
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>
        /// <param name="designDocument">Design time properties document. If document is not found, the
        /// method will return null.</param>
        /// <returns>Serialized object.</returns>
        /// <remarks>
        /// Serializer supports <see cref="DefaultValueAttribute"/> attributes. The property marked with this
        /// attribute will be serialized only if its value is different from one provided as an argument
        /// for the constructor. For instance:
        /// <example>
        /// <code>
        ///[DefaultValue(DesignEntityActionType.RECORD)] 
        ///public DesignEntityActionType ActionType
        ///{
        ///  get { return actionType; }
        ///  set { actionType = value; }
        ///} 
        ///private DesignEntityActionType actionType = DesignEntityActionType.RECORD;
        ///</code>
        /// </example>
        /// In this case ActionType property will be serialized only if the actionType is set to a not
        /// default value. Property descriptor has a built-in mechanism to figure out if the property should 
        /// be serialized; however, the <see cref="Serializer"/> implements its own mechaniasm, which relies 
        /// on the DefaultValueAttribute.
        /// <para />
        /// Property can be declared as a <see cref="DesignerSerializationVisibility.Content"/> without having
        /// a <see cref="SerializeAsReferenceAttribute"/> declared. In this case, the serialization of the
        /// property will succeed and fail when the property is deserialized. See 
        /// <see cref="ObjectExtenderProvider"/> COnverter property as the example of this.
        /// </remarks>
        public static XmlDocument Serialize(IDesignerHost host, string logCategory, string logMessage, out XmlDocument designDocument)
        {
            // Split mode sends properties marked SerializeDesignTimeOnly to a side document
            // returned through designDocument. The out value is null when no such property was
            // written.
            return Serialize(host, false, logCategory, logMessage, out designDocument);
        }

        
        /// <summary>
        /// Gets a list of components that should be excluded from serialization
        /// </summary>
        /// <param name="designerHost">Component designer host.</param>
        /// <returns>List of components</returns>
        /// <remarks>
        /// This method iterates through the container components and excludes "root" sub components
        /// </remarks>
        static List<IComponent> GetExcludedComponents(IDesignerHost designerHost)
        {
            // Children of every non-root component are collected, and the top-level loop in
            // Serialize skips them. They are then written only if some component's recursion
            // reaches them.
            List<IComponent> excludedComponents = new List<IComponent>();

            IComponent rootComponent = designerHost.RootComponent;

            foreach (IComponent component in designerHost.Container.Components)
            {
                // The root's own children are not excluded here. Either the root's recursion
                // writes them and marks them in writeData.Components, or they are emitted later as
                // top-level siblings.
                if (component != rootComponent)
                {
                    IComponent[] children = HierarchyHelper.GetChildren(component);

                    foreach (IComponent child in children)
                    {
                        // A component listed under two parents appears twice; the caller only uses
                        // Contains, so duplicates are harmless.
                        excludedComponents.Add(child);
                    }
                }
            }

            return excludedComponents;
        }

        /// <summary>
        /// Serializes an object to an <see cref="XmlDocument"/>, accumulating <see cref="DesignTimeOnly"/> properties into one XmlDocument
        /// or creating separate document per design-time only property.
        /// </summary>
        /// <param name="designerHost">Component designer host (<see cref="IDesignerHost"/>).</param>
        /// <param name="singleDocument">True if accumulating design time properties into one document, false otherwise.</param>
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>
        /// <param name="designDocument">Design time properties document. If document is not found or singleDocument is false, the method will return null.</param>
        /// <returns>Serialized object.</returns>
        /// <remarks>
        /// Serializer supports <see cref="DefaultValueAttribute"/> attributes. The property marked with this
        /// attribute will be serialized only if its value is different from one provided as an argument
        /// for the constructor. For instance:
        /// <example>
        /// <code>
        ///[DefaultValue(DesignEntityActionType.RECORD)] 
        ///public DesignEntityActionType ActionType
        ///{
        ///  get { return actionType; }
        ///  set { actionType = value; }
        ///} 
        ///private DesignEntityActionType actionType = DesignEntityActionType.RECORD;
        ///</code>
        /// </example>
        /// In this case ActionType property will be serialized only if the actionType is set to a not
        /// default value. Property descriptor has a built-in mechanism to figure out if the property should 
        /// be serialized; however, the <see cref="Serializer"/> implements its own mechaniasm, which relies 
        /// on the DefaultValueAttribute.
        /// <para />
        /// Property can be declared as a <see cref="DesignerSerializationVisibility.Content"/> without having
        /// a <see cref="SerializeAsReferenceAttribute"/> declared. In this case, the serialization of the
        /// property will succeed and fail when the property is deserialized. See 
        /// <see cref="ObjectExtenderProvider"/> COnverter property as the example of this.
        /// </remarks>
        static XmlDocument Serialize(IDesignerHost designerHost, bool singleDocument, string logCategory, string logMessage, out XmlDocument designDocument)
        {
            if (designerHost == null)
            {
                throw new ArgumentNullException("designerHost");
            }

            IComponent rootComponent = designerHost.RootComponent;

            // Only a root implementing IDesignComponent can be saved, because its ComponentInfo
            // and its designer are used below.
            if (!(rootComponent is IDesignComponent))
            {
                throw new ArgumentException("designerHost.RootComponent is not IDesignComponent");
            }

            // The wall-clock start time is used only for the optional trace message at the end.
            DateTime start = DateTime.Now;

            IDesignComponent designComponent = (IDesignComponent)rootComponent;
            IDesigner designer = designerHost.GetDesigner(designComponent);
            // A designer implementing IPreSerialization is notified before any property is read
            // from the components.
            if (designer is IPreSerialization)
            {
                ((IPreSerialization)designer).OnPreSerialization();
            }

            XmlDocument dataDocument = new XmlDocument();

            // Root node
            XmlElement rootNode = dataDocument.CreateElement(DOCUMENT_ELEMENT);
            dataDocument.AppendChild(rootNode);

            // The file format version is the one which changed when the FMT changed. It's used only 
            // for writing.
            XmlAttribute attr = dataDocument.CreateAttribute(VERSION_ATTRIBUTE);
            // Version records the file format reported by Transformer, and the Serializer
            // attribute carries SERIALIZER_VERSION. Deserialize reads only Version back, into
            // ComponentInfo.DocumentVersion.
            attr.Value = Transformer.GetFileFormatVersion().ToString();
            rootNode.Attributes.Append(attr);

            attr = dataDocument.CreateAttribute(SERIALIZER_ATTRIB);
            attr.Value = SERIALIZER_VERSION;
            rootNode.Attributes.Append(attr); 

            attr = dataDocument.CreateAttribute(CULTURE_ATTRIBUTE);
            // Culture is recorded for information only; values are always converted with the
            // invariant culture when written and parsed.
            attr.Value = System.Globalization.CultureInfo.CurrentCulture.Name;
            rootNode.Attributes.Append(attr);

            // Design component node
            XmlElement componentInfoNode = designComponent.ComponentInfo.Serialize(dataDocument, null, designerHost);
            // Deserialize locates this node by the absolute path from the document element and
            // throws when it is missing.
            dataDocument.DocumentElement.AppendChild(componentInfoNode);

            // The Component element holds the root first and every other top-level component after
            // it. ReadTrayComponentsData depends on that order, because it skips the first child
            // as the root.
            XmlElement componentRoot = dataDocument.CreateElement(COMPONENT_ELEMENT);
            dataDocument.DocumentElement.AppendChild(componentRoot);
            attr = dataDocument.CreateAttribute(VERSION_ATTRIBUTE);
            attr.InnerText = COMPONENT_VERSION_STAMP;
            componentRoot.Attributes.Append(attr);

            // Object data...
            SerializerWriteData writeData = new SerializerWriteData(
          designerHost, dataDocument, singleDocument,
          designerHost.RootComponent, designerHost.Container);

            // The root is written first, so its recursion registers every component it reaches in
            // writeData.Components. The loop below then skips those.
            XmlNode child = WriteObject(rootComponent, false, writeData);
            if (child != null)
            {
                componentRoot.AppendChild(child);
            }

            // Sited components not reached by the root's recursion and not children of some other
            // component are written as top-level siblings. These are the tray components read back
            // later.
            List<IComponent> excludedComponents = GetExcludedComponents(designerHost);

            foreach (IComponent component in designerHost.Container.Components)
            {
                if (component != designComponent && !writeData.Components.ContainsKey(component) 
                    && !excludedComponents.Contains(component))
                {
                    child = WriteObject(component, false, writeData);
                    if (child != null)
                    {
                        componentRoot.AppendChild(child);
                    }

                }
            }

            // designDocument is non-null only in split mode, and only when at least one
            // design-time-only property was actually redirected.
            if (writeData.IsDesignTimeOnlyDataPresent)
            {
                designDocument = writeData.DesignTimeOnlyDocument;
            }
            else
            {
                designDocument = null;
            }

            // The side document reference is taken out of writeData before it is disposed.
            writeData.Dispose();

            TimeSpan duration = DateTime.Now - start;

            // Timing is traced only when a log message is supplied; a null category falls back to
            // the serialization trace category.
            if (logMessage != null)
            {
                if (logCategory == null)
                {
                    logCategory = TraceCategory.SERIALIZATION;
                }

                Diagnostic.TraceInfo(logCategory,
                  string.Format("Serialized '{0}' in {1:F2} seconds", logMessage, duration.TotalSeconds));
            }

            return dataDocument;
        }

        /// <summary>
        /// Writes an object to an XmlNode using specified XmlDocument.
        /// </summary>
        /// <param name="obj">Object to write.</param>
        /// <param name="host">Designer host (can be null).</param>        
        /// <returns>Serialized object.</returns>
        public static XmlNode WriteObject(object obj, IDesignerHost host)
        {
            // Each call gets a fresh XmlDocument, so the returned node belongs to that document
            // and must be imported before it is appended to another one.
            XmlDocument document = new XmlDocument();
            return WriteObject(obj, host, document);
        }

        /// <summary>
        /// Writes an object to the XmlNode using specified XmlDocument.
        /// </summary>
        /// <param name="obj">Object to write.</param>
        /// <param name="host">Designer host (can be null).</param>
        /// <param name="document">XmlDocument.</param>
        /// <returns>Serialized object.</returns>
        public static XmlNode WriteObject(object obj, IDesignerHost host, XmlDocument document)
        {
            // host must be non-null here, because its RootComponent and Container are read
            // directly. The write always runs in single-document mode.
            return WriteObject(obj, host, document, true, host.RootComponent, host.Container);
        }

        /// <summary>
        /// Writes an object to the XmlNode using specified XmlDocument.
        /// </summary>
        /// <param name="obj">Object to write.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="isContent">True if object should be continued, false otherwise.</param>
        /// <returns>Serialized object.</returns>
        public static XmlNode WriteObject(object obj, IServiceProvider serviceProvider, XmlDocument document, bool isContent)
        {
            // The designer host obtained from the provider supplies the root component and
            // container. These decide which components become references in WriteValue.
            IDesignerHost dh = serviceProvider.GetService<IDesignerHost>(true);

            return WriteObject(obj, serviceProvider, document, isContent, dh.RootComponent, dh.Container);
        }

        /// <summary>
        /// Writes an object to the XmlNode using specified XmlDocument.
        /// </summary>
        /// <param name="obj">Object to write.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="isContent">True if object should be continued, false otherwise.</param>
        /// <param name="rootComponent">Root component.</param>
        /// <param name="container">Container.</param>
        /// <returns>Serialized object.</returns>
        public static XmlNode WriteObject(object obj, IServiceProvider serviceProvider, XmlDocument document,
          bool isContent, IComponent rootComponent, IContainer container)
        {
            // A single-document SerializerWriteData for this call alone tracks written components
            // and instance ids and is disposed on return. Separate calls therefore never share
            // ids.
            using (SerializerWriteData data = new SerializerWriteData(serviceProvider, document, true,
              rootComponent, container))
            {
                XmlNode node= WriteObject(obj, isContent, data);
                return node;
            }
        }

        /// <summary>
        /// This method recursively serializes an Object. The object should
        /// be a component or an object that implements IComponent
        /// or a class/structure that has a TypeConverter specified. More
        /// complex types of objects would get serialized recursively.
        /// </summary>
        /// <exception>SerializerException</exception>
        /// <param name="obj">Object to be serialized. The object has to
        /// be either a Component or an object for which a TypeConverter
        /// exists.
        /// </param>
        /// <param name="isContent">True if the object is serialized as content.</param>
        /// <param name="data"><see cref="SerializerReadData"/> storing all the needed data.</param>        
        /// <returns>Serialized object.</returns>
        public static XmlNode WriteObject(object obj, bool isContent, SerializerWriteData data)
        {
            // A null object produces no node, and callers skip appending it.
            if (obj == null)
            {
                return null;
            }

            XmlNode node;

            // Unless SerializeUndoOnlyObjects is set, types carrying SerializeForUndoOnly with
            // UndoOnly true are skipped entirely. They are written only when that flag is present.
            if ((data.Flags & SerializationFlags.SerializeUndoOnlyObjects) !=
              SerializationFlags.SerializeUndoOnlyObjects)
            {
                Attribute undoOnlyAttribute = HierarchyHelper.GetSingleAttribute(obj.GetType(),
                  typeof(SerializeForUndoOnlyAttribute), true);
                if (undoOnlyAttribute != null && ((SerializeForUndoOnlyAttribute)undoOnlyAttribute).UndoOnly)
                {
                    return null;
                }
            }

            // A component that failed to resolve on load kept its original XML in ComponentXml
            // (set by ReadTrayComponents). That XML is copied back verbatim, so an unknown type
            // survives a load and save unchanged.
            if (obj is UnresolvedComponent)
            {
                XmlDocument document = new XmlDocument();

                if (string.IsNullOrEmpty(((UnresolvedComponent)obj).ComponentXml))
                {
                    return null;
                }

                document.LoadXml(((UnresolvedComponent)obj).ComponentXml);

                if (document.DocumentElement == null)
                {
                    return null;
                }

                // The element is rebuilt inside data.Document because nodes from the temporary
                // document cannot be appended there directly. Attributes are copied one by one and
                // children through InnerXml.
                node = data.Document.CreateElement(document.DocumentElement.Name);

                foreach (XmlAttribute attr in document.DocumentElement.Attributes)
                {
                    XmlAttribute newAttr = data.Document.CreateAttribute(attr.Name);
                    newAttr.Value = attr.Value;
                    node.Attributes.Append(newAttr);
                }

                node.InnerXml = document.DocumentElement.InnerXml;

                return node;
            }

            // Objects with custom serialization write their own element, named after their full
            // type name, unless IgnoreCustomSerialization is set.
            if (obj is ICustomSerialization && (data.Flags & SerializationFlags.IgnoreCustomSerialization) !=
              SerializationFlags.IgnoreCustomSerialization)
            {
                node = ((ICustomSerialization)obj).Serialize(data.Document, obj.GetType().FullName, data.ServiceProvider);
            }
            else
            {
                IComponent comp = obj as IComponent;
                IDesignComponent dc = obj as IDesignComponent;
                bool requestedContent = false;
                bool serializeAsComponent = false;

                SerializeAsComponentAttribute serializeAsComponentAttr = Attribute.GetCustomAttribute(obj.GetType(),
                  typeof(SerializeAsComponentAttribute)) as SerializeAsComponentAttribute;

                if (serializeAsComponentAttr != null && serializeAsComponentAttr.ShouldSerializeAsComponent)
                {
                    serializeAsComponent = true;
                }

                // Only the root may be an IDesignComponent. Any other design component found
                // during the walk throws NotSupportedException.
                if (comp != null && comp != data.RootComponent && dc != null)
                {
                    throw new NotSupportedException(string.Format("Not supported: {0}", comp));
                }

                // The element name is the full type name, XML-encoded so that characters such as
                // '+' in nested type names or '`' in generic names are legal. ReadCreateInstance
                // decodes it back before resolving the type.
                node = data.Document.CreateElement(XmlConvert.EncodeName(obj.GetType().FullName));

                // For example, a string array of three elements gets Length="3", which
                // ReadCreateInstance passes to the array constructor.
                if (obj.GetType().IsArray)
                {
                    // The IList interface does not support writing to an array that was allocated with fixed size.
                    // The deserialization process had to use proxy class RaltaRix Collection<T> as a design-time
                    // equivalent of the array. In this case the serialization process has to allocate the array
                    // of appropriate length when creating the run-time array instance.
                    SerializationHelper.AddAttribute(node, ARRAY_LENGTH_ATTRIBUTE,
                      ((Array)obj).Length.ToString());
                }

                // WriteComponent adds Name and either Id or Owner for sited components. A false
                // result means a nested component that must not be written at this point, so the
                // whole node is dropped.
                if (!WriteComponent(comp, node, data))
                {
                    return null;
                }

                // The Assembly attribute lets the reader resolve the type through
                // componentCreator.GetType with an assembly name as well as the type name.
                SerializeFullTypeNameAttribute t = Attribute.GetCustomAttribute(obj.GetType(),
                  typeof(SerializeFullTypeNameAttribute), true) as SerializeFullTypeNameAttribute;
                if (t != null && t.FullTypeName)
                {
                    SerializationHelper.AddAttribute(node, ASSEMBLY_ATTRIBUTE, obj.GetType().Assembly.FullName);
                }

                // An unsited component is dropped unless its type asks to be serialized as a
                // component. This check runs after WriteComponent, which returns true for unsited
                // components.
                if (!serializeAsComponent && comp != null && comp.Site == null)
                {
                    return null;
                }

                // Recursion...
                PropertyDescriptorCollection properties = GetProperties(obj, null);

                // Components, serialize-as-component objects and content values get their
                // properties written as child nodes. Anything else becomes a single value node
                // through WriteValue.
                if (comp != null || serializeAsComponent || isContent)
                {
                    WriteProperties(obj, data.Document, properties, node, requestedContent, data);
                }
                else
                {
                    // properties[name] looks up a property named after the full type name, which
                    // normally finds nothing. WriteValue then runs without a descriptor and takes
                    // its converter from the object.
                    string name = obj.GetType().FullName;

                    WriteValue(obj, data.Document, properties[name], name, node, false, data, null);
                }
            }

            return node;
        }

        /// <summary>
        /// Writes a component on the passed in node.
        /// </summary>
        /// <param name="comp">Component to write.</param>
        /// <param name="compNode">Node to which the component will be added.</param>        
        /// <param name="data">Serialization data.</param>        
        /// <returns></returns>
        private static bool WriteComponent(IComponent comp, XmlNode compNode, SerializerWriteData data)
        {
            // Unsited or unnamed components get no identity attributes, but true still lets the
            // caller write their properties.
            if (comp == null || comp.Site == null || comp.Site.Name == null)
            {
                return true;
            }

            // Nested components are treated differently than root level components. Root level components are actually
            // components. However, a tree can be "populated" by nested components (also of IComponent type), which are
            // not written as root references.

            bool isNested = comp.Site.Container != data.Container && (comp.Site.Container is INestedContainer);

            // A root-level component seen before is written again in full. A nested component is
            // written only once, and a second encounter returns false.
            if (data.Components.ContainsKey(comp))
            {
                if (isNested)
                {
                    // nested components must be referenced only one per object
                    return false;
                }
            }
            else if (isNested && !data.Components.ContainsKey(((INestedContainer)
                             comp.Site.Container).Owner))
            {
                // This is nested component, serialized withing another component's tree. Components included in
                // the tree are serialized first, and they can reference a "root" component, which will be 
                // serialized later.
                return false;
            }

            // The first component written is the top-level one; its id may be left out.
            bool suppressId = data.Components.Count == 0 &&
              (data.Flags & SerializationFlags.SuppressTopLevelId) == SerializationFlags.SuppressTopLevelId;
            // Recording the site name marks the component as written, and Serialize uses this map
            // to skip it in the top-level loop. The first entry also decides suppressId above.
            data.Components[comp] = comp.Site.Name;
            SerializationHelper.AddAttribute(compNode, NAME_ATTRIBUTE, comp.Site.Name);

            // Root-level components carry their ComponentIdentity, and a missing identity throws.
            // Nested components instead record their owner's site name.
            if (!isNested && !suppressId)
            {
                ComponentIdentity id = ExtendedProperty.GetId(comp);
                if (id != null)
                {
                    SerializationHelper.AddAttribute(compNode, ID_ATTRIBUTE, id.ToString());
                }
                else
                {
                    throw new ApplicationException(string.Format("{0} property is not found on {1}",
                      ExtendedProperty.Id, comp));
                }
            }
            else if (isNested)
            {
                // The owner is the site name of the INestedContainer's owner. The check above
                // ensured that owner was already written.
                string ownerId = ((INestedContainer)comp.Site.Container).Owner.Site.Name;
                SerializationHelper.AddAttribute(compNode, OWNER_ATTRIBUTE, ownerId);
            }

            return true;
        }

        /// <summary>
        /// Writes a collection of properties into the specified node.
        /// </summary>
        /// <param name="obj">Object the properties are about to.</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="properties">Collection of properties.</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="reference">If true, then the object is being serialized only
        /// as a reference in a list of items.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void WriteProperties(object obj, XmlDocument document, PropertyDescriptorCollection properties,
          XmlNode parentNode, bool reference, SerializerWriteData data)
        {
            bool isComponent = obj is IComponent;

            bool isList = IsList(obj);

            // Content nodes are held back and appended after the loop, so every simple value node
            // of an object precedes its Content blocks in the output.
            ArrayList contentNodes = new ArrayList(4);

            foreach (PropertyDescriptor prop in properties)
            {
                // With SpecifiedPropertiesOnly, only names listed in data.SpecifiedProperties are
                // written; everything else is skipped.
                if ((data.Flags & SerializationFlags.SpecifiedPropertiesOnly) != SerializationFlags.SpecifiedPropertiesOnly ||
                  data.SpecifiedProperties.Contains(prop.Name))
                {
                    // A component's Name property is skipped because WriteComponent already stored
                    // the site name as an attribute.
                    if (!isComponent || prop.Name != NAME_PROPERTY)
                    {
                        // Skip Capacity if we're in a list component (deserialization failed as Capacity > Count)
                        // the descriptors contained are always in the same order (dependency), meaning that
                        // we can do skip Capacity list property descriptor
                        if (isList && prop.Name == NAME_CAPACITY)
                        {
                            // Capacity is skipped only when the list's Count property reads 0. A
                            // list with Count 2 and Capacity 4 still writes Capacity.
                            PropertyDescriptor cv = properties[NAME_COUNT];
                            if (cv != null)
                            {
                                object clCapncity = cv.GetValue(obj);
                                if (clCapncity != null && clCapncity is int && (int)clCapncity == 0)
                                {
                                    continue;
                                }
                            }
                        }

                        XmlNode newNode = null;

                        // switchedDocument true means the property stays in the current document.
                        // In single-document mode it starts true and never changes. In split mode
                        // it turns false only for a property marked SerializeDesignTimeOnly while
                        // no redirect is already active.
                        bool switchedDocument = data.SingleDocument;
                        bool newComponentNodeCreated = false;
                        XmlNode originalParentNode = parentNode;
                        bool isSetToDefault = false;
                        object defaultValue = null;

                        // Determine if the property has the default value
                        if ((data.Flags & SerializationFlags.SerializeUndoOnlyObjects) ==
                          SerializationFlags.SerializeUndoOnlyObjects)
                        {
                            // Default detection runs only for undo-only serialization. There,
                            // properties at their declared default are written too; otherwise
                            // ShouldSerializeValue alone decides.
                            isSetToDefault = IsSetToDefault(prop, obj, out defaultValue);
                        }

                        if (prop.ShouldSerializeValue(obj) || isSetToDefault)
                        {
                            if (!switchedDocument)
                            {
                                SerializeDesignTimeOnlyAttribute designTimeOnlyAttribute =
                                  prop.Attributes[typeof(SerializeDesignTimeOnlyAttribute)]
                                    as SerializeDesignTimeOnlyAttribute;

                                if (designTimeOnlyAttribute == null || !designTimeOnlyAttribute.DesignTimeOnly)
                                {
                                    switchedDocument = true;
                                }

                                // Design-time-only properties met inside a subtree that is already
                                // being redirected stay in the side document being filled, instead
                                // of opening a second redirect.
                                if (!switchedDocument && data.DesignTimeOnlyMode)
                                {
                                    switchedDocument = true;
                                }

                                if (!switchedDocument)
                                {
                                    // Redirect: this property is written into a fresh node from
                                    // data.GetNewNode in the design-time-only document.
                                    // DesignTimeOnlyMode blocks further redirects until it is
                                    // reset after the property.
                                    data.DesignTimeOnlyMode = true;

                                    newComponentNodeCreated = true;

                                    document = data.DesignTimeOnlyDocument;

                                    parentNode = data.GetNewNode();
                                }
                            }

                            SerializeAsReferenceAttribute dataAttr = prop.Attributes[typeof(SerializeAsReferenceAttribute)]
                                                                    as SerializeAsReferenceAttribute;
                            bool requestComponentReference = (dataAttr != null && dataAttr.ShouldSerializeAsReference);

                            // The cast needs a DesignerSerializationVisibilityAttribute; the
                            // attribute collection supplies the default Visible when none is
                            // declared.
                            DesignerSerializationVisibility visibility =
                                ((DesignerSerializationVisibilityAttribute)prop.Attributes[typeof(DesignerSerializationVisibilityAttribute)]).Visibility;

                            switch (visibility)
                            {
                                // Hidden properties are never written, even when
                                // ShouldSerializeValue reports true.
                                case DesignerSerializationVisibility.Hidden:
                                    break;

                                case DesignerSerializationVisibility.Visible:
                                    {
                                        object val;

                                        // Under undo-only serialization, a property at its default
                                        // writes the declared default value.
                                        if (isSetToDefault)
                                        {
                                            val = defaultValue;
                                        }
                                        else
                                        {
                                            // A throwing getter is traced, and the default (null
                                            // when there is no DefaultValueAttribute) is written
                                            // instead, so one bad property does not abort the
                                            // object.
                                            try
                                            {
                                                val = prop.GetValue(obj);
                                            }
                                            catch (Exception ee)
                                            {
                                                Diagnostic.TraceVerbose(TraceCategory.SERIALIZATION, SERIALIZER_ATTRIB + "."
                                                    + nameof(WriteProperties)
                                                    + " - Failed to retrieve property value: " + ee.Message);
                                                val = defaultValue;
                                            }
                                        }

                                        // Self-references and read-only properties are not written
                                        // as values. Reading sets Visible properties through the
                                        // descriptor, which a read-only property would refuse.
                                        if (val == obj || prop.IsReadOnly)
                                        {
                                            // The recursion is generally not supported.
                                            break;
                                        }

                                        // Special condition for Extender Providers (with this check you can see the serializaton
                                        // in a more readable way, by adding the propery name as a node rather than "Value")
                                        bool extended = false;
                                        // Extender-provided properties are marked Extended="True".
                                        // ReadProperty can then locate the providing component
                                        // before it sets the value.
                                        for (int i = 0; i < prop.Attributes.Count; i++)
                                        {
                                            if (prop.Attributes[i].GetType() == typeof (ExtenderProvidedPropertyAttribute))
                                            {
                                                extended = true;
                                                break;
                                            }
                                        }

                                        // newNode is kept so that, for a redirected property, a
                                        // DesignId stub can be added to the main document after
                                        // the switch statement.
                                        newNode = WriteValue(val, document, prop, prop.Name, parentNode, extended, data, obj);
                                    }
                                    break;

                                case DesignerSerializationVisibility.Content:
                                    {
                                        // When the enclosing object is written as references only,
                                        // nested Content is not written.
                                        if (reference)
                                        {
                                            // The code can't handle the lists of lists at the moment.
                                            break;
                                        }

                                        // Content is written as a Content element with a Name
                                        // attribute, wrapping either a list body or a full object.
                                        // ReadProperty recognizes that element by name.
                                        XmlNode child = document.CreateElement(CONTENT_NODE);
                                        SerializationHelper.AddAttribute(child, NAME_ATTRIBUTE, prop.Name);

                                        object val = prop.GetValue(obj);

                                        // List-typed content is written through WriteList: the
                                        // list's own properties, then an Items node. References
                                        // are forced when the property is marked
                                        // SerializeAsReference.
                                        if (IsList(prop.PropertyType) && val != null)
                                        {
                                            WriteList((IEnumerable)val, document,
                                              true, child, requestComponentReference, data);
                                        }
                                        else
                                        {
                                            // Non-list content is written as a nested object with
                                            // isContent true, so its properties are written even
                                            // when it is not a component.
                                            XmlNode valueChildNode = WriteObject(val, true, data);
                                            if (ValidChildNode(valueChildNode))
                                            {
                                                child.AppendChild(valueChildNode);
                                            }
                                        }

                                        // An empty Content wrapper is dropped.
                                        if (child.ChildNodes.Count > 0)
                                        {
                                            // In redirect mode the Content node first goes under
                                            // the side-document node. It is then replaced, for the
                                            // main document, by a DesignId stub. If that node has
                                            // no id, the Content node itself is used.
                                            if (!switchedDocument)
                                            {
                                                parentNode.AppendChild(child);

                                                child = CreateDesignTimeOnlyPropertyNode(data.Document,
                                                  child, parentNode, prop.Name, data);
                                            }

                                            contentNodes.Add(child);
                                        }
                                    }
                                break;
                            }
                        }
                        else
                        {
                            // Write content list properties even if not set with values
                            if (IsList(prop.PropertyType))
                            {
                                // Visible list properties whose value would not otherwise be
                                // serialized are still written here. This applies only when the
                                // property's converter supports InstanceDescriptor and the owner
                                // is not being written as references only.
                                DesignerSerializationVisibilityAttribute visibility = (DesignerSerializationVisibilityAttribute)
                                  prop.Attributes[typeof(DesignerSerializationVisibilityAttribute)];

                                if (visibility.Visibility != DesignerSerializationVisibility.Hidden)
                                {
                                    // Writing custom list object from the design time only properties.
                                    TypeConverter proptConverter = GetConverter(obj, prop);

                                    // The same Content wrapper and design-time redirect handling
                                    // as the Content branch above applies to these lists.
                                    if (ConvertHelper.ConversionSupported(proptConverter,
                                      typeof(InstanceDescriptor), data.TypeDescriptorContext) && !reference)
                                    {
                                        SerializeAsReferenceAttribute dataAttr = prop.Attributes[typeof(SerializeAsReferenceAttribute)]
                                                                                 as SerializeAsReferenceAttribute;
                                        bool requestComponentReference = (dataAttr != null && dataAttr.ShouldSerializeAsReference);

                                        XmlNode child = document.CreateElement(CONTENT_NODE);
                                        SerializationHelper.AddAttribute(child, NAME_ATTRIBUTE, prop.Name);

                                        object val = prop.GetValue(obj);

                                        WriteList((IEnumerable)val, document, true, child,
                                          requestComponentReference, data);

                                        if (child.ChildNodes.Count > 0)
                                        {
                                            if (!switchedDocument)
                                            {
                                                parentNode.AppendChild(child);
                                                
                                                child = CreateDesignTimeOnlyPropertyNode(
                                                  data.Document, child, parentNode, prop.Name, data);
                                            }

                                            contentNodes.Add(child);
                                        }
                                    }
                                }
                            }
                        }

                        // The redirect is undone after every property, restoring the main document
                        // and original parent so that the next property starts in the main
                        // document.
                        if (newComponentNodeCreated)
                        {
                            data.DesignTimeOnlyMode = false;

                            document = data.Document;

                            parentNode = originalParentNode;

                            // For a redirected Visible property, an element named after the
                            // property and carrying DesignId is added to the main document.
                            // ReadProperty follows that id back to data.LastNode in the side
                            // document.
                            if (newNode != null)
                            {
                                newNode = CreateDesignTimeOnlyPropertyNode(document, parentNode,
                                  data.LastNode, prop.Name, data);
                                parentNode.AppendChild(newNode);
                            }
                        }
                    }
                }
            }

            // Deferred Content nodes are appended last. parentNode is the original parent here
            // because every redirect was undone inside the loop.
            foreach (XmlNode child in contentNodes)
            {
                parentNode.AppendChild(child);
            }
        }

        /// <summary>
        /// Writes a value to the specified node (operates on object instances only).
        /// </summary>
        /// <param name="obj">Value object to write (could be a primitive type or an instance of the class 
        /// providing a type converter).</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="property">Property descriptor (if specified).</param>
        /// <param name="name">Name of the property the value for (note the method does not check if the name 
        /// provided is valid).</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="extended">True if the value descriptor provided is a part of the extended set of properties.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <param name="ownerObject">The object that holds the property being written. Required to support encryption.</param>
        private static XmlNode WriteValue(object obj, XmlDocument document, PropertyDescriptor property,
          string name, XmlNode parentNode, bool extended, SerializerWriteData data, object ownerObject)
        {
            // Null values produce no node, so on reading the property keeps whatever value its
            // owner already has.
            if (obj == null)
            {
                return null;
            }

            XmlElement node;

            // Custom-serialized values write their own element named after the property; it is
            // attached at the end of the method.
            if (obj is ICustomSerialization)
            {
                node = ((ICustomSerialization)obj).Serialize(document, name, data.ServiceProvider);
            }
            else
            {
                // The node is attached at once with an empty Value attribute. Each branch fills it
                // with either the converted text or a marker: ComponentReference, ObjectInstance,
                // InstanceDescriptor or Binary.
                node = document.CreateElement(name);

                XmlAttribute attr = document.CreateAttribute(VALUE_ATTRIBUTE);
                node.Attributes.Append(attr);
                parentNode.AppendChild(node);

                // The property can be stored in compressed format in which case we will write Binary data
                // even if TypeConverter exists. This is so because we cannot compress any arbitrary string.
                bool isCompressed = false;

                // Compression is requested per property through SerializeCompressedAttribute with
                // Compress true.
                bool useCompression = false;

                if (property != null)
                {
                    SerializeCompressedAttribute compressedAttr = property.Attributes[typeof(SerializeCompressedAttribute)]
                                                                  as SerializeCompressedAttribute;
                    if (compressedAttr != null && compressedAttr.Compress)
                    {
                        useCompression = true;
                    }
                }

                // Encryption and compression are mutually exclusive.
                bool isEncrypted = false;

                // The encryption method comes from EncryptionAttribute on the property. When
                // compression is also requested, compression is applied and encryption is not.
                EncryptionMethod encryptionMethod = EncryptionMethod.None;

                if (property != null)
                {
                    EncryptionAttribute encryptionAttr = property.Attributes[typeof(EncryptionAttribute)] as
                                                      EncryptionAttribute;
                    if (encryptionAttr != null)
                    {
                        encryptionMethod = encryptionAttr.Method;
                    }

                    // The owner can decide per instance through a method named ShouldEncrypt
                    // followed by the property name, public or not. True forces the Simple method
                    // and false disables encryption. For example, ShouldEncryptPassword returning
                    // false writes a Password property in clear text.
                    if (ownerObject != null && encryptionMethod != EncryptionMethod.None)
                    {
                        MethodInfo shouldEncrypt = ownerObject.GetType().GetMethod("ShouldEncrypt" +
                            property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                        if (shouldEncrypt != null)
                        {
                            // The method must be parameterless and return bool; otherwise the
                            // invoke or the cast throws.
                            bool should = (bool)shouldEncrypt.Invoke(ownerObject, null);
                            if (should)
                            {
                                encryptionMethod = EncryptionMethod.Simple;
                            }
                            else
                            {
                                encryptionMethod = EncryptionMethod.None;
                            }
                        }
                    }
                }

                // The property's converter takes precedence over the one registered for the
                // value's type.
                TypeConverter propConverter = GetConverter(obj, property);

                IContainer owner;
                if (obj is IComponent && ((IComponent)obj).Site != null)
                {
                    owner = ((IComponent)obj).Site.Container;
                }
                else
                {
                    owner = null;
                }

                // The shared type descriptor context is pointed at the value and its container for
                // the converter calls below. It is reset in finally because the same context
                // object serves the whole write.
                ISerializationTypeDescriptorContext context = data.TypeDescriptorContext;

                context.UpdateContext(obj, owner, data.ServiceProvider);

                try
                {
                    // A component sited in the serialized container is written as a reference:
                    // Value="ComponentReference" plus a Name attribute holding the site name.
                    // ReadProperty queues these, and FixupComponentReferences assigns them once
                    // all components exist.
                    if (obj is IComponent && ((IComponent)obj).Site != null &&
                      ((IComponent)obj).Site.Container == data.Container)
                    {
                        attr.InnerText = COMPONENT_REFERENCE;
                        XmlAttribute nameAttr = document.CreateAttribute(NAME_PROPERTY);
                        node.Attributes.Append(nameAttr);
                        nameAttr.InnerText = ((IComponent)obj).Site.Name;

                        return node;
                    }
                    // Non-components whose converter is a ReferenceConverter are written as a
                    // nested object under the ObjectInstance marker. If WriteObject yields
                    // nothing, the node keeps only the marker.
                    if (!(obj is IComponent) && propConverter is ReferenceConverter)
                    {
                        attr.InnerText = TYPE_OBJECT_INSTANCE;
                        XmlNode objectNode = WriteObject(obj, true, data);
                        if (objectNode != null)
                        {
                            node.AppendChild(objectNode);
                            return node;
                        }
                    }
                    else if (ConvertHelper.ConversionSupported(propConverter, typeof(string),
                      data.TypeDescriptorContext))
                    {
                        // There is a bug with deserializing flags enums which are not anded and an and
                        // isn't valid; just convert to the first value in this case.
                        if (obj is Enum && !Enum.IsDefined(obj.GetType(), obj))
                        {
                            // The Flags attribute is taken from the property when a descriptor
                            // exists, otherwise from the enum type. For a non-flags enum holding
                            // an undefined value, such as 42 on a three-member enum, the first
                            // value from Enum.GetValues is written instead. An enum with no
                            // members yields no node value.
                            FlagsAttribute flags = property != null
                                ? (FlagsAttribute)property.Attributes[typeof(FlagsAttribute)]
                                : (FlagsAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(FlagsAttribute));
                            if (flags == null) // Not a flags enum
                            {
                                Array vals = Enum.GetValues(obj.GetType());
                                if (vals != null && vals.Length > 0)
                                {
                                    obj = vals.GetValue(0);
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }

                        // Call ConvertTo to ensure that the string will always be invariant culture
                        string valueText = (string)propConverter.ConvertTo(context,
                          CultureInfo.InvariantCulture, obj, typeof(string));

                        // Converter output is always invariant-culture text. Compression takes
                        // precedence over encryption, and whichever transform was applied is
                        // flagged by an attribute added after the try block.
                        if (useCompression)
                        {
                            valueText = Compressor.CompressToString(valueText);
                            isCompressed = true;
                        }
                        else if (encryptionMethod != EncryptionMethod.None)
                        {
                            valueText = Encryptor.Encrypt(valueText, name, encryptionMethod);
                            isEncrypted = true;
                        }

                        attr.InnerText = valueText;

                        // Extended is added only when true, and its text is "True".
                        if (extended)
                        {
                            XmlAttribute objAttr = document.CreateAttribute(EXTENDED_ATTRIBUTE);
                            objAttr.InnerText = extended.ToString();
                            node.Attributes.Append(objAttr);
                        }
                    }
                    else if (ConvertHelper.ConversionSupported(propConverter, typeof(InstanceDescriptor),
                      data.TypeDescriptorContext))
                    {
                        // The InstanceDescriptor branch writes the descriptor's constructor
                        // arguments and, when it is incomplete, its remaining properties as
                        // children, so the reader can rebuild the value.
                        attr.InnerText = TYPE_INSTANCE_DESCRIPTOR;

                        InstanceDescriptor obtained = (InstanceDescriptor)propConverter.ConvertTo(
                          context, CultureInfo.InvariantCulture, obj, typeof(InstanceDescriptor));

                        XmlNode objectNode = WriteInstanceDescriptor(obj, propConverter, document, obtained,
                          node, data);

                        if (objectNode != null)
                        {
                            node.AppendChild(objectNode);
                        }
                    }
                    else if (ConvertHelper.ConversionSupported(propConverter, typeof(byte[]),
                      data.TypeDescriptorContext))
                    {
                        // A converter producing byte arrays has its bytes written as Base64 in a
                        // Binary child. No compression or encryption is applied on this path.
                        attr.InnerText = TYPE_BINARY;
                        byte[] objectData = (byte[])propConverter.ConvertTo(context,
                          CultureInfo.InvariantCulture, obj, typeof(byte[]));

                        node.AppendChild(WriteBinary(document, objectData));
                    }
                    else if (Attribute.IsDefined(obj.GetType(), typeof(SerializableAttribute)) ||
                      obj.GetType().IsArray)
                    {
                        // Writes binary data either for property with a custom TypeConverter that is able
                        // to convert into a byte array or as a last resort when the type is declared as
                        // serializable.
                        XmlNode childNode = WriteBinary(obj, document, node, useCompression, encryptionMethod, name, data);
                        // Serializable types and arrays fall back to the binary formatter service.
                        // The child holds the Base64 payload, compressed or encrypted as
                        // requested, and the flags below record which.
                        node.AppendChild(childNode);
                        if (useCompression)
                        {
                            isCompressed = true;
                        }
                        else if (encryptionMethod != EncryptionMethod.None)
                        {
                            isEncrypted = true;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    context.ResetContext();
                }

                // Compressed="True" and Encryption, holding the numeric method, tell ReadValue and
                // ReadBinary which inverse to apply before conversion.
                if (isCompressed)
                {
                    XmlAttribute objAttr = document.CreateAttribute(COMPRESSED_ATTRIBUTE);
                    objAttr.Value = true.ToString();
                    node.Attributes.Append(objAttr);
                }

                if (isEncrypted)
                {
                    XmlAttribute objAttr = document.CreateAttribute(ENCRYPTION_ATTRIBUTE);
                    // The method is stored as its byte value, which matches the int.Parse and byte
                    // cast in ReadValue.
                    objAttr.Value = ((byte)encryptionMethod).ToString();
                    node.Attributes.Append(objAttr);
                }
            }

            // Appending a node already under parentNode moves it to the last position. For
            // custom-serialized nodes this is their first append.
            if (node != null)
            {
                parentNode.AppendChild(node);
            }

            return node;
        }

        /// <summary>
        /// Writes binary data to the specified document.
        /// </summary>
        /// <param name="obj">Object to serialize.</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="parentNode">Parent node (optional). If provided, TYPE_ATTRIBUTE is set
        /// to TYPE_BINARY.</param>
        /// <param name="compressed">True if should compress data prior writing, false otherwise.</param>
        /// <param name="encryptionMethod">Encryption method.</param>
        /// <param name="encryption">True if should encrypt data prior writing, false otherwise.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <returns>Serialized object.</returns>
        private static XmlNode WriteBinary(object obj, XmlDocument document, XmlNode parentNode, bool compressed,
          EncryptionMethod encryptionMethod, string encryption, SerializerWriteData data)
        {
            if (obj == null)
            {
                return null;
            }

            // The parent's Value attribute is reused or created, and always set to the Binary
            // marker.
            XmlAttribute attr = parentNode.Attributes[VALUE_ATTRIBUTE];

            if (attr == null)
            {
                attr = document.CreateAttribute(VALUE_ATTRIBUTE);
                parentNode.Attributes.Append(attr);
            }

            attr.InnerText = TYPE_BINARY;

            IBinaryFormatterSerializer binSer = data.ServiceProvider.GetService<IBinaryFormatterSerializer>(
              true);

            byte[] objData = binSer.Serialize(obj);

            // Compression and encryption are exclusive here, as in WriteValue; the caller records
            // which one applied.
            if (compressed)
            {
                objData = Compressor.Compress(objData);
            }
            else if (encryptionMethod != EncryptionMethod.None)
            {
                objData = Encryptor.Encrypt(objData, encryption, encryptionMethod);
            }

            XmlNode node = WriteBinary(document, objData);

            return node;
        }

        /// <summary>
        /// Writes binary data to the specified document.
        /// </summary>
        /// <param name="document">XmlDocument.</param>
        /// <param name="data">Binary data.</param>
        /// <returns>Serialized object.</returns>
        private static XmlNode WriteBinary(XmlDocument document, byte[] data)
        {
            // The bytes become Base64 text inside a Binary element, which ReadBinary reads back
            // with Convert.FromBase64String.
            XmlNode node = document.CreateElement(TYPE_BINARY);
            node.InnerText = Convert.ToBase64String(data);
            return node;
        }

        /// <summary>
        /// Writes a list into the specified node.
        /// </summary>
        /// <param name="list">List (should be an object compatible with IEnumerable, simple Enumerator won't do).</param>
        /// <param name="document">Document.</param>
        /// <param name="isContent">True if the list should be marked isCotent, false otherwise.</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="forceReference">If specified, then the list contains only references to various components
        /// rather than serialized components. In this case the <see cref="SerializeAsReferenceAttribute"/> needs to be declared row
        /// the host component</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void WriteList(IEnumerable list, XmlDocument document, bool isContent,
          XmlNode parentNode, bool forceReference, SerializerWriteData data)
        {
            // Only objects passing IsList are accepted. A plain IEnumerable that implements
            // neither IList nor IList<T> throws ApplicationException.
            if (!IsList(list))
            {
                throw new ApplicationException(string.Format(NOT_A_LIST_OR_ARRAY, list.GetType()));
            }

            // The list's own properties, such as Capacity, are written first; WriteProperties
            // drops Capacity when Count is 0. forceReference keeps nested Content out of them.
            PropertyDescriptorCollection listProps = GetProperties(list, null);
            WriteProperties(list, document, listProps, parentNode, forceReference, data);

            XmlNode child = null;
            foreach (object item in list)
            {
                // The Items element is created lazily on the first item, so an empty list produces
                // no Items node and ValidChildNode rejects the null.
                if (child == null)
                {
                    // Don't allocate memory unless necessary
                    child = document.CreateElement(ITEMS_NODE);
                }

                // Each item is written by the first strategy that applies: string conversion to a
                // value node, InstanceDescriptor conversion, a component reference when forced, or
                // a full object.
                TypeConverter itemConverter = GetConverter(item, null);

                if (ConvertHelper.ConversionSupported(itemConverter, typeof(string),
                  typeof(ComponentConverter), data.TypeDescriptorContext))
                {
                    WriteValue(item, document,
                      null, item.GetType().FullName, child, false, data, null);
                }
                else if (ConvertHelper.ConversionSupported(itemConverter,
                  typeof(InstanceDescriptor), typeof(ComponentConverter), data.TypeDescriptorContext))
                {
                    // WriteInstanceDescriptor may add Name and Id to this item element through
                    // WriteComponent before the descriptor node is appended under it.
                    XmlNode listItemNode = document.CreateElement(item.GetType().FullName);

                    IContainer owner;
                    if (item is IComponent && ((IComponent)item).Site != null)
                    {
                        owner = ((IComponent)item).Site.Container;
                    }
                    else
                    {
                        owner = null;
                    }

                    ISerializationTypeDescriptorContext context = data.TypeDescriptorContext;

                    context.UpdateContext(item, owner, data.ServiceProvider);

                    InstanceDescriptor obtained = (InstanceDescriptor)itemConverter.ConvertTo(context,
                      CultureInfo.InvariantCulture, item, typeof(InstanceDescriptor));

                    XmlNode objectNode = WriteInstanceDescriptor(item, itemConverter, document, obtained,
                      listItemNode, data);

                    if (objectNode != null)
                    {
                        listItemNode.AppendChild(objectNode);
                    }

                    if (ValidChildNode(listItemNode))
                    {
                        child.AppendChild(listItemNode);
                    }

                    context.ResetContext();
                }
                else if (forceReference)
                {
                    // Components only...
                    if (item is IComponent)
                    {
                        // With SerializeAsReference, component items become reference nodes
                        // through WriteValue. Any non-component item throws SerializerException
                        // naming the list type.
                        WriteValue(item, document, null, XmlConvert.EncodeName(item.GetType().FullName),
                          child, false, data, null);
                    }
                    else
                    {
                        throw new SerializerException(string.Format(
                          "List property {0} marked as SerializeAsReference contains objects that are not components.",
                          list.GetType()));
                    }
                }
                else
                {
                    // By default the item is serialized in full. Null results, such as skipped or
                    // unsited components, are left out of Items.
                    XmlNode ch = WriteObject(item, isContent, data);
                    if (ch != null)
                    {
                        child.AppendChild(ch);
                    }
                }
            }

            // Only a non-empty Items node is attached. Arrays also record Length on the parent so
            // that the reader can allocate them before placing items.
            if (ValidChildNode(child))
            {
                parentNode.AppendChild(child);

                if (list.GetType().IsArray)
                {
                    // The IList interface does not support writing to an array that was allocated with fixed size.
                    // The deserialization process had to use proxy class RaltaRix Collection<T> as a design-time
                    // equivalent of the array. In this case the serialization process has to allocate the array
                    // of appropriate length when creating the run-time array instance.
                    SerializationHelper.AddAttribute(parentNode, ARRAY_LENGTH_ATTRIBUTE,
                      ((Array)list).Length.ToString());
                }
            }
        }

        /// <summary>
        /// Writes an InstanceDescriptor to the specified node.
        /// </summary>
        /// <param name="obj">Object the instance descriptor is about to.</param>
        /// <param name="converter">Type converter (<see cref="TypeConverter"/>).</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="descriptor"><see cref="InstanceDescriptor"/> to write.</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <returns>Serialized instance descriptor.</returns>
        private static XmlNode WriteInstanceDescriptor(object obj, TypeConverter converter,
          XmlDocument document, InstanceDescriptor descriptor, XmlNode parentNode, SerializerWriteData data)
        {
            if (obj == null)
            {
                return null;
            }

            XmlNode node = document.CreateElement(TYPE_INSTANCE_DESCRIPTOR);

            // Each object gets an instance id the first time it is written. A repeat writes only
            // an InstanceDescriptor element with InstanceId and no Complete attribute, which the
            // reader treats as a back-reference. For example, one object used by two properties
            // appears once in full as id 3, then as a bare id 3.
            bool exists = data.ContainsInstanceDescriptor(obj);
            int instanceId;

            if (!exists)
            {
                instanceId = data.AddInstanceDescriptor(obj);
            }
            else
            {
                instanceId = data.GetInstanceDescriptorId(obj);
            }

            SerializationHelper.AddAttribute(node, INSTANCE_ID_ATTRIBUTE, instanceId.ToString());

            if (exists)
            {
                return node;
            }

            // Complete records descriptor.IsComplete. Its presence is also what marks a full entry
            // rather than a back-reference when reading.
            SerializationHelper.AddAttribute(node, COMPLETE_ATTRIBUTE,
              descriptor.IsComplete.ToString());

            // Components also get Name and Id on the parent item element. A nested component that
            // was already written makes the whole descriptor null.
            IComponent comp = obj as IComponent;
            if (!WriteComponent(comp, parentNode, data))
            {
                return null;
            }

            // Constructor arguments are written first; only incomplete descriptors then list the
            // properties the constructor does not cover.
            WriteInstanceDescriptorArguments(obj, document, descriptor, node, data);

            if (!descriptor.IsComplete)
            {
                XmlNode properties = document.CreateElement(INSTANCE_DESCRIPTOR_PROPERTIES);

                // The converter passed in takes part in choosing which properties are listed,
                // through GetProperties.
                PropertyDescriptorCollection descpProps = GetProperties(obj, converter);

                WriteProperties(obj, document, descpProps, properties, false, data);

                if (ValidChildNode(properties))
                {
                    node.AppendChild(properties);
                }
            }

            return node;
        }

        /// <summary>
        /// Writes an argument list to the specified node.
        /// </summary>
        /// <param name="obj">Object the arguments are about to.</param>
        /// <param name="document">XmlDocument.</param>
        /// <param name="descriptor"><see cref="InstanceDescriptor"/> containing the arguments to write.</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static XmlNodeList WriteInstanceDescriptorArguments(object obj, XmlDocument document, 
          InstanceDescriptor descriptor, XmlNode parentNode, SerializerWriteData data)
        {
            // No Arguments element is written for a parameterless descriptor. The reader then gets
            // null arguments and uses the public parameterless constructor.
            if (descriptor.Arguments.Count == 0)
            {
                return null;
            }

            XmlNode arguments = document.CreateElement(INSTANCE_DESCRIPTOR_ARGUMENTS);
            parentNode.AppendChild(arguments);

            foreach (object arg in descriptor.Arguments)
            {
                // A null argument becomes an empty Argument element, which the reader turns back
                // into null.
                if (arg == null)
                {
                    XmlNode argument = document.CreateElement(INSTANCE_DESCRIPTOR_ARGUMENT);
                    arguments.AppendChild(argument);
                }
                else if (!descriptor.IsComplete && !arg.GetType().IsValueType && arg.GetType() != typeof(string))
                {
                    // For incomplete descriptors, reference-type arguments other than strings are
                    // written as nested objects or lists without a Type attribute. The reader then
                    // picks the constructor by argument count alone.
                    XmlNode argument = document.CreateElement(INSTANCE_DESCRIPTOR_ARGUMENT);
                    arguments.AppendChild(argument);

                    if (IsList(arg))
                    {
                        XmlNode argumentArg = document.CreateElement(XmlConvert.EncodeName(arg.GetType().FullName));
                        argument.AppendChild(argumentArg);
                        WriteList((IEnumerable)arg, document, true, argumentArg, false, data);
                    }
                    else
                    {
                        XmlNode child = WriteObject(arg, true, data);
                        if (ValidChildNode(child))
                        {
                            argument.AppendChild(child);
                        }
                    }
                }
                else if (IsList(arg))
                {
                    // Fix here. There is no need to go for instance descriptor
                    // for lists. See FontConverter to see the potential to break
                    XmlNode argument = document.CreateElement(INSTANCE_DESCRIPTOR_ARGUMENT);
                    // List arguments are always written element by element, whether or not the
                    // descriptor is complete.
                    arguments.AppendChild(argument);

                    XmlNode argumentArg = document.CreateElement(XmlConvert.EncodeName(arg.GetType().FullName));
                    argument.AppendChild(argumentArg);
                    WriteList((IEnumerable)arg, document, true, argumentArg, false, data);
                }
                else
                {
                    // Value arguments get Type and a short Assembly name as attributes. The reader
                    // can then request the exact overload, such as one taking string, float and
                    // int rather than string, double and int.
                    XmlNode argument = WriteValue(arg, document, null, INSTANCE_DESCRIPTOR_ARGUMENT, arguments,
                      false, data, obj);

                    XmlAttribute attr = document.CreateAttribute(TYPE_ATTRIBUTE);
                    attr.Value = arg.GetType().FullName;
                    argument.Attributes.Append(attr);

                    attr = document.CreateAttribute(ASSEMBLY_ATTRIBUTE);
                    attr.Value = arg.GetType().Assembly.GetName().Name;
                    argument.Attributes.Append(attr);
                }
            }

            return arguments.ChildNodes;
        }

        /// <summary>
        /// Gets a type converter for a given object and property.
        /// </summary>
        /// <param name="obj">Component object.</param>
        /// <param name="property">Property descriptor.</param>
        /// <returns>Type converter.</returns>
        private static TypeConverter GetConverter(object obj, PropertyDescriptor property)
        {
            TypeConverter converter = null;

            if (property != null)
            {
                // The property's converter wins when a descriptor is given; otherwise
                // Descriptor.GetConverter resolves one from the object.
                converter = property.Converter;
            }

            if (converter == null)
            {
                converter = Descriptor.GetConverter(obj);
            }

            return converter;
        }

        // Format of the design-time only property XML below (with component reference)
        // <Content Property="ScreenLayout">
        // <DesignTimeOnly Property="LayoutProperties" ComponentReference="One" />
        // </Content>
        // Format of the design-time only property XML below (for all other properties)
        // <ScreenLayout DesignTimeOnly="One">
        // </ScreenLayout>
        // <DesignTimeOnly ComponentReference="One" />

        /// <summary>
        /// Creates node for design time only property that references the data node - either a new node or a component
        /// reference.
        /// </summary>
        /// <param name="document">XmlDocument.</param>
        /// <param name="fallbackNode">Node to use if the design-time data node should be written on the
        /// non design-time file.</param>
        /// <param name="designTimeOnlyNode">Data node.</param>
        /// <param name="name">Property name.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>		
        /// <returns>Node for the design time property that is reference to the data node.</returns>
        private static XmlNode CreateDesignTimeOnlyPropertyNode(XmlDocument document, XmlNode fallbackNode,
          XmlNode designTimeOnlyNode, string name, SerializerWriteData data)
        {
            if (designTimeOnlyNode == null)
            {
                throw new ArgumentNullException("designTimeOnlyNode");
            }

            // Id 0 means the node is not registered in data as a design-time-only node. The
            // fallback is then returned and the data stays in place.
            int designTimeOnlyNodeId = data.GetNodeId(designTimeOnlyNode);

            if (designTimeOnlyNodeId == 0)
            {
                return fallbackNode;
            }

            // The stub element is named after the property and carries only DesignId. ReadProperty
            // checks for that attribute before anything else on a non-content node.
            XmlNode node = document.CreateElement(name);

            XmlAttribute idAttr = document.CreateAttribute(DESIGN_ID_ATTRIBUTE);
            idAttr.Value = designTimeOnlyNodeId.ToString();
            node.Attributes.Append(idAttr);

            return node;
        }

        /// <summary>
        /// Finds a node corresponding to the design time only property that references the data node.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        /// <param name="id">Data node Id.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <returns>Node for the design time property that is reference to the data node.</returns>
        private static XPathNavigator ExpandDesignTimeOnlyPropertyNode(string propertyName, string id,
          SerializerReadData data)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            int nodeId;
            try
            {
                // A non-numeric id is recorded as an error and the property is skipped, rather
                // than aborting the whole load.
                nodeId = Convert.ToInt32(id);
            }
            catch (Exception ee)
            {
                ee = ee.GetRealException();

                string message = string.Format(
                  "Error converting property {0} Id value {1}: {2}",
                  propertyName, id, ee.Message);

                Diagnostic.TraceError(TraceCategory.SERIALIZATION,message);

                data.Errors.Add(new BaseApplicationException(message, ee));
                return null;
            }
			
            try
            {
                // A failed lookup is published and recorded, and null tells ReadProperty to trace
                // a warning instead of reading the property.
                return data.GetDesignTimeOnlyNavigator(nodeId);
            }
            catch (Exception ee)
            {
                Diagnostic.PublishException(ee);
                data.Errors.Add(ee);
                return null;
            }
        }


        #endregion

        #region Deserialization Part

        /// <summary>
        /// Deserializes the XmlDocument document into an object (essentially reverses 
        /// the serialize operation above).
        /// </summary>
        /// <param name="document">XmlDocument.</param>
        /// <param name="componentCreator">Component creator, which can be used to create IComponent instances.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="externalName">Optional external name to assign to the root component.</param>
        /// <param name="errors">List of errors if any.</param>
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>        
        /// <returns>Design component.</returns>
        public static IDesignComponent Deserialize(XPathDocument document, IComponentCreator componentCreator,
          IServiceProvider serviceProvider, string externalName, ArrayList errors,
          string logCategory, string logMessage)
        {
            // Only a data document is supplied here, so SerializerReadData receives null for the
            // design document.
            using (SerializerReadData data = new SerializerReadData(serviceProvider, null, componentCreator))
            {
                try
                {
                    return Deserialize(document, componentCreator, externalName,
                        data, logCategory, logMessage);
                }
                finally
                {
                     // Errors are copied out in finally, so the caller's list is filled even when
                     // deserialization throws.
                     AddErrors(errors, data);
                   
                }
            }
        }

        /// <summary>
        /// Deserializes the XmlDocument document and optionally designDocument into an object (essentially reverses 
        /// the serialize operation above).
        /// </summary>
        /// <param name="documents">Array of XmlDocuments (data document with at least one element and possibly design document with
        /// at least one element).</param>
        /// <param name="componentCreator">Component creator, which can be used to create IComponent instances.</param>
        /// <param name="serviceProvider">Service provider.</param>        
        /// <param name="externalName">External name (optional).</param>
        /// <param name="errors">List of errors if any.</param>
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>        
        /// <returns>Design component.</returns>
        public static IDesignComponent Deserialize(XPathDocument[] documents, IComponentCreator componentCreator,
          IServiceProvider serviceProvider, string externalName, ArrayList errors,
          string logCategory, string logMessage)
        {
            if (documents == null)
            {
                throw new ArgumentNullException("documents");
            }

            if (documents.Length == 0)
            {
                throw new ArgumentException("Must contain at least one document.", "documents");
            }

            XPathDocument designDocument;
            // documents[0] is always the data document and documents[1], if present, the design
            // document; any further entries are ignored.
            if (documents.Length >= 2)
            {
                designDocument = documents[1];
            }
            else
            {
                designDocument = null;
            }

            using (SerializerReadData data = new SerializerReadData(serviceProvider, designDocument, componentCreator))
            {
                try
                {
                    return Deserialize(documents[0], componentCreator, externalName,
                        data, logCategory, logMessage);
                }
                finally
                {
                    AddErrors(errors, data);
                }
            }
        }
        
        /// <summary>
        /// Deserializes the XmlDocument document and optionally designDocument into an object (essentially reverses 
        /// the serialize operation above).
        /// </summary>
        /// <param name="document">Document to read.</param>
        /// <param name="componentCreator">Component creator, which can be used to create IComponent instances.</param>
        /// <param name="externalName">External name (optional).</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>	
        /// <param name="logCategory">Log category used to record time taking to serialize.</param>
        /// <param name="logMessage">Log message used to record time taking to serialize.</param>        
        /// <returns>Design component.</returns>
        private static IDesignComponent Deserialize(XPathDocument document, IComponentCreator componentCreator,
          string externalName, SerializerReadData data, string logCategory, string logMessage)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (componentCreator == null)
            {
                throw new ArgumentNullException("componentCreator");
            }

            DateTime start = DateTime.Now;

            // Root node
            XPathNavigator navigator = document.CreateNavigator();

            // The first child of the document must be the DOCUMENT_ELEMENT root, or
            // SerializerException is thrown before any object is created.
            if (!navigator.MoveToFirstChild() || navigator.Name != DOCUMENT_ELEMENT)
            {
                throw new SerializerException("Root node is missing.");
            }

            // Version is read from the root element; then a fresh navigator is created for the
            // absolute XPath lookups that follow.
            string version = SerializationHelper.GetAttributeValue(navigator, VERSION_ATTRIBUTE, null);
            navigator = document.CreateNavigator();

            // Design component node
            XPathNavigator compInfoNavigator = SerializationHelper.SelectSingleNavigator(navigator, 
                "/" + DOCUMENT_ELEMENT + "/" + COMPONENT_INFO_ELEMENT);

            if (compInfoNavigator == null)
            {
                throw new SerializerException("Document does not have a ComponentInfo element", data.Errors);
            }

            XPathNavigator rootCompNavigator = SerializationHelper.SelectSingleNavigator(navigator,
                "/" + DOCUMENT_ELEMENT + "/" + COMPONENT_ELEMENT);

            if (rootCompNavigator == null)
            {
                throw new SerializerException("Document does not have a Component element", data.Errors);
            }

            // A fresh ComponentInfo with empty reference collections is filled from its node. It
            // is attached to the root only after the root is read, and meanwhile passed to readers
            // that resolve extender providers.
            ComponentInfo info = new ComponentInfo(
              new AssemblyReferenceCollection(data.ServiceProvider),
              new DynamicAssemblyReferenceCollection(data.ServiceProvider),
              new FileReferenceCollection(data.ServiceProvider),
              new FileReferenceCollection(data.ServiceProvider),
              data.ServiceProvider);

            info.Deserialize(compInfoNavigator, data.ServiceProvider);

            if (!string.IsNullOrEmpty(version))
            {
                // new Version throws for a malformed string, and that exception reaches the
                // caller.
                info.DocumentVersion = new Version(version);
            }

            // Tray components, meaning every Component child after the first, are indexed by name
            // before the root is read. Extended properties met inside the root can then create
            // their provider on demand.
            ReadTrayComponentsData(rootCompNavigator.Clone(), componentCreator, data);

            // Cached ComponentTypeInfo descriptors let ReadProperty test for known members without
            // computing them again for every property.
            data.ComponentTypeInfoProps = TypeDescriptor.GetProperties(typeof(ComponentTypeInfo));

            // Object data...
            IDesignComponent ss = (IDesignComponent)ReadObject(rootCompNavigator, true, false,
              componentCreator, info, externalName, true, data);
            // The root was read from the Component element with advanceCursor true, so its first
            // child is the root, and externalName overrides its stored name. A null root skips
            // trays and fixups, and null is returned.
            if (ss != null)
            {
                // The order matters: ComponentInfo is attached, the remaining trays are created,
                // every component gets OnBeforeFixups, references are resolved by name, then
                // OnAfterFixups runs. References to tray components resolve only because the trays
                // exist by then.
                ss.ComponentInfo = info;
                ReadTrayComponents(componentCreator, info, data);
                foreach (object obj in ss.Site.Container.Components)
                {
                    IFixupNotification fixup = obj as IFixupNotification;
                    if (fixup != null)
                    {
                        fixup.OnBeforeFixups();
                    }
                }
                FixupComponentReferences(ss.Site.Container.Components, ss, data);
                foreach (object obj in ss.Site.Container.Components)
                {
                    IFixupNotification fixup = obj as IFixupNotification;
                    if (fixup != null)
                    {
                        fixup.OnAfterFixups();
                    }
                }
            }

            TimeSpan duration = DateTime.Now - start;

            if (logMessage != null)
            {
                if (logCategory == null)
                {
                    logCategory = TraceCategory.SERIALIZATION;
                }

                Diagnostic.TraceInfo(logCategory,
                  string.Format("Deserialized '{0}' in {1:F2} seconds", logMessage, duration.TotalSeconds));
            }

            return ss;
        }

        /// <summary>
        /// Reads an object from the specified navigator (the object is created and initialized).
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="isContent">True if object is content, false otherwise.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <returns>.Net object.</returns>
        public static object ReadObject(XPathNavigator navigator, bool isContent, IServiceProvider serviceProvider)
        {
            // A default ComponentCreator over the given service provider is used.
            ComponentCreator componentCreator = new ComponentCreator(serviceProvider);
            return ReadObject(navigator, isContent, componentCreator, serviceProvider);
        }
        
        /// <summary>
        /// Reads an object from the specified navigator (the object is created and initialized).
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="listObject">List to read into.</param>
        public static void ReadList(XPathNavigator navigator, IServiceProvider serviceProvider, object listObject)
        {
            ComponentCreator componentCreator = new ComponentCreator(serviceProvider);

            using (SerializerReadData data = new SerializerReadData(serviceProvider, null, componentCreator))
            {
                // componentInfo is null here, so extender providers for extended properties in
                // these items are not resolved.
                ReadList(navigator, componentCreator, null, listObject, data);
            }
        }

        /// <summary>
        /// Reads an object from the specified navigator (the object is created and initialized).
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="isContent">True if object is content, false otherwise.</param>
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <returns>.Net object.</returns>
        public static object ReadObject(XPathNavigator navigator, bool isContent, IComponentCreator componentCreator, IServiceProvider serviceProvider)
        {
            using (SerializerReadData data = new SerializerReadData(serviceProvider, null, componentCreator))
            {
                // The name of the component must be known to match against component's (e.g. Owner) reference.
                // External name is null because there is no such property on extended metadata of components yet.
                object result = ReadObject(navigator, false, isContent, componentCreator, null, string.Empty, true,
                  data);

                // The references are cleared right after the call, but still can be not empty if there are references 
                // to a component which is not a root component.
                if (data.References.Count == 0 || !(result is IComponent))
                {
                    // Pending references are resolved only when the result is a component. For
                    // non-component results the collected references are left unresolved.
                    return result;
                }

                IComponent component = (IComponent)result;
                // References are matched against the result and all descendants from
                // HierarchyHelper, not against a whole designer container.
                ComponentCollection allChildren = new ComponentCollection(HierarchyHelper.GetAllChildren(component));
                FixupComponentReferences(allChildren, component, data);

                return result;
            }
        }
        
        /// <summary>
        /// Reads an object from the specified navigator (the object is created and initialized).
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="advanceCursor">True to advance cursor prior reading, false otherwise.</param>
        /// <param name="isContent">True if object is content, false otherwise.</param>
        /// <param name="componentCreator">Component creator interface.</param>
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="externalName">Optional external name, which can be specified to override the name of the component to be created.</param>
        /// <param name="missingTypeError">True if "Could not resolve type" error should be recorded in the log in case the type is not found.</param>
        /// <param name="data">Service provider.</param>        
        /// <returns>Deserialized object.</returns>
        public static object ReadObject(XPathNavigator navigator, bool advanceCursor, bool isContent,
          IComponentCreator componentCreator, ComponentInfo componentInfo, string externalName,
          bool missingTypeError, SerializerReadData data)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // The cursor moves to the first child when asked to, or when it sits on the document
            // root. With no child, an error is recorded and null returned. Otherwise the navigator
            // must already be on the element whose name is the type.
            bool isEmpty = (advanceCursor || navigator.NodeType == XPathNodeType.Root) && !navigator.MoveToFirstChild();

            if (isEmpty)
            {
                string message = "ReadObject navigator is empty";
                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                data.Errors.Add(message);
                return null;
            }

            object instance = null;

            string typeName = navigator.Name;

            // A DESIGN_COMPONENT_REFERENCE element throws NotSupportedException instead of being
            // read.
            if (typeName == DESIGN_COMPONENT_REFERENCE)
            {
                // DesignComponent is not supported any more.
                throw new NotSupportedException(string.Format("Not supported: {0}", typeName));
            }

            Type type;

            // Perform the create instance operation.
            if (!ReadCreateInstance(navigator, isContent, componentCreator, externalName, missingTypeError, data, out type, out instance))
            {
                // False means either an unresolvable type or a tray component already created as
                // an extender provider; in both cases nothing is returned.
                return null;
            }

            // A resolved type with a null instance means no constructor path applied, as for a
            // struct without isContent. The element is then read as a value through the type's
            // converter further down.
            if (instance != null)
            {
                if (instance is IComponent)
                {
                    // The Id stored on the element is applied before any property of the component
                    // is read.
                    ReadComponent(navigator, ((IComponent)instance), data);
                }

                if (instance is Control)
                {
                    Control control = (Control)instance;
                    // Layout is suspended and BeginInit called before properties are applied, so
                    // controls and initializable objects receive the whole batch before reacting.
                    // EndInit and ResumeLayout follow after the loop.
                    control.SuspendLayout();
                }

                if (instance is ISupportInitialize)
                {
                    ((ISupportInitialize)instance).BeginInit();
                }

                if (instance is ICustomSerialization &&
                    (data.Flags & SerializationFlags.IgnoreCustomSerialization) !=
                      SerializationFlags.IgnoreCustomSerialization)
                {
                    ((ICustomSerialization)instance).Deserialize(navigator.Clone(), data.ServiceProvider);
                }
                else if (navigator.HasChildren)
                {
                    // This section works with the navigator content to read properties from the xml and set them.
                    bool oldUndoState = false;
                    // The undo engine, if present, is disabled while properties are applied so
                    // loading records no undo units. It is restored in finally even when reading
                    // fails.
                    UndoEngine undoEngine = data.ServiceProvider.GetService(
                        typeof(UndoEngine)) as UndoEngine;

                    if (undoEngine != null)
                    {
                        oldUndoState = undoEngine.Enabled;
                        undoEngine.Enabled = false;
                    }

                    try
                    {
                        PropertyDescriptorCollection instanceProps = null;

                        // Children are walked in document order: an Items element feeds ReadList,
                        // and any other element is a property or Content node. instanceProps is
                        // shared across siblings so descriptors are fetched once per object.
                        navigator.MoveToFirstChild();

                        do
                        {
                            if (navigator.Name == ITEMS_NODE)
                            {
                                ReadList(navigator, componentCreator, componentInfo, instance, data);
                            }
                            else
                            {
                                ReadProperty(navigator, componentCreator, componentInfo, instance,
                                  ref instanceProps, data);
                            }
                        }
                        while (navigator.MoveToNext());

                        navigator.MoveToParent();
                    }
                    finally
                    {
                        if (undoEngine != null)
                        {
                            undoEngine.Enabled = oldUndoState;
                        }
                    }
                }

                if (instance is ISupportInitialize)
                {
                    ((ISupportInitialize)instance).EndInit();
                }

                if (instance is Control)
                {
                    Control control = (Control)instance;
                    // ResumeLayout(false) skips the immediate layout; PerformLayout then runs
                    // once, only if the control has children.
                    control.ResumeLayout(false);
                    Control.ControlCollection collection = control.Controls;
                    if (collection != null && collection.Count > 0)
                    {
                        control.PerformLayout();
                    }
                }
            }
            else
            {
                // Value types and converter-only types are read from the element's Value
                // attribute; a false result leaves instance null.
                ReadValue(navigator, componentCreator, null, type, Descriptor.GetConverter(type), out instance, data);
            }

            // The rest only traces what was read and never changes the instance.
            if (instance is IDesignComponent)
            {
                if (instance is ComponentTypeInfo)
                {
                    Diagnostic.TraceVerbose(TraceCategory.SERIALIZATION, string.Format("Deserialized TypeInfo DesignComponent: '{0}'",
                  ((ComponentTypeInfo)instance).Name));
                }
                else if (((IComponent)instance).Site != null)
                {
                    Diagnostic.TraceInfo(TraceCategory.SERIALIZATION, string.Format("Deserialized DesignComponent: '{0}'",
                      ((IComponent)instance).Site.Name));
                }
                else
                {
                    Diagnostic.TraceInfo(TraceCategory.SERIALIZATION, string.Format("Deserialized DesignComponent: '{0}'",
                      instance.GetType()));
                }
            }
            else if (instance is IComponent)
            {
                if (instance is ComponentTypeInfo)
                {
                    ComponentTypeInfo temp = (ComponentTypeInfo)instance;
                    string traceMessage;
                    if (temp.Site != null)
                    {
                        traceMessage = string.Format("Deserialized TypeInfo Component: '{0}' for DesignComp: '{1}'",
                          temp.Name, temp.DesignComponentParent.Name);
                    }
                    else
                    {
                        traceMessage = string.Format("Deserialized TypeInfo Component: '{0}'", temp.Type);
                    }

                    Diagnostic.TraceVerbose(TraceCategory.SERIALIZATION, traceMessage);
                }
                else
                {
                    IComponent temp = (IComponent)instance;
                    string traceMessage;
                    if (temp.Site != null)
                    {
                        traceMessage = string.Format("Deserialized Component: '{0}'", temp.Site.Name);
                    }
                    else
                    {
                        traceMessage = string.Format("Deserialized Component: '{0}'", temp.GetType());
                    }

                    Diagnostic.TraceVerbose(TraceCategory.SERIALIZATION, traceMessage);
                }
            }

            return instance;
        }

        /// <summary>
        /// Reads creation data and creates an instance without setting the properties on the instance.
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="isContent">True if object is content, false otherwise.</param>
        /// <param name="componentCreator">Component creator interface.</param>
        /// <param name="externalName">Optional external name, which can be specified to override the name of the component to be created.</param>
        /// <param name="missingTypeError">True if "Could not resolve type" error should be recorded in the log in case the type is not found.</param>
        /// <param name="data">Service provider.</param>
        /// <param name="type">Type of object resolved.</param>
        /// <param name="instance">Instance the object resolved.</param>
        /// <returns>True in an object was created, false otherwise.</returns>
        private static bool ReadCreateInstance(XPathNavigator navigator, bool isContent,
          IComponentCreator componentCreator, string externalName, bool missingTypeError,
          SerializerReadData data, out Type type, out object instance)
        {
            type = null;
            instance = null;

            // The element name is decoded back to a type name. An Assembly attribute selects the
            // lookup that also takes an assembly name.
            string name = navigator.Name;
            string asmName = SerializationHelper.GetAttributeValue(navigator, ASSEMBLY_ATTRIBUTE, null);
            if (asmName != null)
            {
                type = componentCreator.GetType(asmName, XmlConvert.DecodeName(name));
            }
            else
            {
                type = componentCreator.GetType(XmlConvert.DecodeName(name));
            }

            // ReadListItem passes false because it has already reported the same missing type
            // before calling ReadObject.
            if (type == null)
            {
                if (missingTypeError)
                {
                    string message = string.Format(TYPE_NOT_FOUND, name);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                    data.Errors.Add(new BaseApplicationException(message));
                    
                }


                return false;
            }

            // Components are created through the component creator, by name when one is known.
            if (typeof(IComponent).IsAssignableFrom(type))
            {
                // ExternalName overrides the Name attribute.
                string componentName;
                // A non-empty externalName replaces the stored name; Deserialize passes one only
                // for the root.
                if (!string.IsNullOrEmpty(externalName))
                {
                    componentName = externalName;
                }
                else
                {
                    componentName = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);
                    if (componentName == null)
                    {
                        componentName = string.Empty;
                    }
                }

                try
                {
                    if (!string.IsNullOrEmpty(componentName))
                    {
                        // A tray component already created while resolving an extender provider is
                        // not created twice. Returning false makes ReadObject return null for it.
                        if (data.TrayComponentFixedup(componentName))
                        {
                            return false;
                        }

                        instance = componentCreator.CreateComponent(type, componentName);
                    }
                    else
                    {
                        instance = componentCreator.CreateComponent(type);
                    }
                }
                catch (Exception ee)
                {
                    // Creation failures are traced and recorded, then rethrown, unlike most read
                    // errors, which are only recorded.
                    string message;
                    if (!string.IsNullOrEmpty(componentName))
                    {
                        message = string.Format("Error creating '{0}' component of {1} type: {2}", componentName,
                          type, ee.Message);
                    }
                    else
                    {
                        message = string.Format("Error creating a component of {0} type: {1}", type, ee.Message);
                    }
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(message);

                    throw;
                }
            }
            else if (typeof(ICustomSerialization).IsAssignableFrom(type))
            {
                // Custom-serialized types are created empty and fill themselves through
                // Deserialize in ReadObject.
                instance = componentCreator.CreateObject(type);
            }
            else if (type.IsArray)
            {
                // The IList interface does not support writing to an array that was allocated with fixed size.
                // The deserialization process had to use proxy class RaltaRix Collection<T> as a design-time
                // equivalent of the array. In this case the serialization process has to allocate the array
                // of appropriate length when creating the run-time array instance.
                string attrValue = SerializationHelper.GetAttributeValue(navigator, ARRAY_LENGTH_ATTRIBUTE, null);
                // Length comes from the attribute written by WriteObject or WriteList; for example
                // Length="4" on an int array creates a four-element array, and items are placed by
                // index. Without it an error is recorded, instance stays null, and ReadObject
                // falls back to ReadValue.
                if (!string.IsNullOrEmpty(attrValue))
                {
                    instance = componentCreator.CreateObject(type, new object[] { Convert.ToInt32(attrValue) });
                }
                else
                {
                    string message = string.Format("Array type {0} has no {1} attribute", type,
                      ARRAY_LENGTH_ATTRIBUTE);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(message);
                }
            }
            else if (isContent)
            {
                // Content components should not call IComponentCreator (to avoid potential infinite recursion
                // should the constructor specified reference some other component).
                if (type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Content objects need a public parameterless constructor; otherwise only a
                    // warning is traced and instance stays null.
                    instance = componentCreator.CreateObject(type);
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format(
                        "Type {0} marked isContent doesn't have a parameterless constructor.", type));
                }

                if (instance != null && instance is ComponentTypeInfo)
                {
                    bool extended;
                    // A type found to be extended metadata is cached in
                    // data.ExtendedMetadataTypes. Types found not to be are checked again every
                    // time.
                    if (data.ExtendedMetadataTypes.Contains(type))
                    {
                        extended = true;
                    }
                    else
                    {
                        object[] attributes = type.GetCustomAttributes(typeof(ExtendedMetadataAttribute), false);
                        if (attributes != null && attributes.Length != 0)
                        {
                            extended = ((ExtendedMetadataAttribute)attributes[0]).Extended;

                            if (extended)
                            {
                                data.ExtendedMetadataTypes.Add(type);
                            }
                        }
                        else
                        {
                            extended = false;
                        }
                    }

                    if (extended)
                    {
                        // This is not really dependent on the fact it's a content.
                        // Workaround for extended metadata. Create a TypeProxy to substitute
                        // "ComponentTypeInfo" for the "real type" ComponentType
                        if (type.GetConstructor(Type.EmptyTypes) != null)
                        {
                            // Hook up the mechanism to adjust types (that was dependent on AdjustType of previous logic).
                            componentCreator = data.ExtendedMetadataComponentCreator;
                            
                            // For extended metadata, the instance created above is replaced by one
                            // from data.ExtendedMetadataComponentCreator. The local
                            // componentCreator reassignment only affects this call.
                            instance = componentCreator.CreateObject(type);
                        }
                        else
                        {
                            string message = string.Format(
                              "Failed to create content component of {0} type.  No parameterless constructor.",
                              type);
                            Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                            data.Errors.Add(message);
                        }
                    }
                }
            }
            else
            {
                SerializeAsComponentAttribute serializeAsComponentAttr = Attribute.GetCustomAttribute(type,
                  typeof(SerializeAsComponentAttribute)) as SerializeAsComponentAttribute;

                // Types marked SerializeAsComponent are always created through the creator,
                // whatever constructors they declare.
                if (serializeAsComponentAttr != null && serializeAsComponentAttr.ShouldSerializeAsComponent)
                {
                    // Objects, which should have been serialized as component, are not being created
                    // because the should already exist if another objects (such as a base class ISecurityActivity
                    // which exists on all activities) defines it.
                    instance = componentCreator.CreateObject(type);
                }
                else if (type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Content components should not call IComponentCreator (to avoid potential infinite recursion
                    // should the constructor specified reference some other component), nor should
                    // objects that do not have the default constructor (or they would fail at the creation
                    // as well). These objects can be (should be) created and setup to exist as default
                    // properties of some other objects.
                    instance = componentCreator.CreateObject(type);
                }
            }

            // True is returned even when no instance was made; ReadObject then reads the element
            // as a value.
            return true;
        }

        /// <summary>
        /// Reads the component URN from the node and adds the reference to the component.
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <param name="comp">Component to read.</param>		
        private static void ReadComponent(XPathNavigator navigator, IComponent comp, SerializerReadData data)
        {
            if (comp == null)
            {
                return;
            }

            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // Design Components under RaltaRix and prior versions have a way of reading the id from
            // their meta-data; however the newer version (plans) stores them as nodes.
            string id = SerializationHelper.GetAttributeValue(navigator, ID_ATTRIBUTE, null);

            // The Id attribute is routed by the kind of component. Design components and
            // ComponentTypeInfo store it directly, other components go through their owning design
            // component. As a last resort a public property named Id is set by reflection.
            if (!string.IsNullOrEmpty(id))
            {
                if (comp is IDesignComponent)
                {
                    ((IDesignComponent)(comp)).Id = new ComponentIdentity(id);
                }
                else if (comp is ComponentTypeInfo)
                {
                    ((ComponentTypeInfo)(comp)).Id = new ComponentIdentity(id);
                }
                else
                {
                    IDesignComponent dc = HierarchyHelper.GetDesignComponentForInstance(comp);
                    if (dc != null)
                    {
                        dc.SetId(comp, new ComponentIdentity(id));
                    }
                    else
                    {
                        // Look for Id property (ObjectExtenderProvider has one, generally this code could also be used
                        // for any object that has Id property.
                        PropertyInfo idProperty = comp.GetType().GetProperty(ID_ATTRIBUTE);
                        if (idProperty != null)
                        {
                            // That property must accept a ComponentIdentity, or SetValue throws.
                            idProperty.SetValue(comp, new ComponentIdentity(id), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a property from the navigator and sets it.
        /// </summary>
        /// <param name="navigator">Navigator.</param>     
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="instance">Instance that the property is being read for.</param>
        /// <param name="instanceProps">List of known properties of this instance. Can be pre-initialized outside the call.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void ReadProperty(XPathNavigator navigator, IComponentCreator componentCreator,
          ComponentInfo componentInfo, object instance, ref PropertyDescriptorCollection instanceProps,
          SerializerReadData data)
        {
            if (instance == null)
            {
                string message = "ReadProperty instance is null";
                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                data.Errors.Add(message);
                return;
            }

            // Obtain instance type
            Type instanceType;
            // instanceType decides which descriptors and reflection lookups apply. TypeProxy
            // instances use TypeProxy itself, ComponentTypeInfo uses the type it describes, and
            // everything else its runtime type.
            if (instance is TypeProxy)
            {
                // This section handles the TypeProxy case (designer old behavior)
                instanceType = typeof(TypeProxy);
            }
            else
            {
                ComponentTypeInfo componentTypeInfo = instance as ComponentTypeInfo;
                if (componentTypeInfo != null)
                {
                    instanceType = componentTypeInfo.Type;
                }
                else
                {
                    instanceType = instance.GetType();
                }
            }

            // Compute property name
            bool isContent;
            string propertyName;
            // A Content element names its property in the Name attribute. Any other element name
            // is the property name itself.
            if (navigator.Name == CONTENT_NODE)
            {
                isContent = true;
                propertyName = SerializationHelper.GetAttributeValue(navigator, NAME_PROPERTY, null);
            }
            else
            {
                isContent = false;
                propertyName = navigator.Name;
            }

            // With SpecifiedPropertiesOnly, nodes for other properties are skipped, matching how
            // the writer filtered them.
            if ((data.Flags & SerializationFlags.SpecifiedPropertiesOnly) == SerializationFlags.SpecifiedPropertiesOnly &&
              !data.SpecifiedProperties.Contains(propertyName))
            {
                return;
            }

            // Special case for Extended Metadata properties
            bool extendedMetadata;
            Type extendedPropertyType;
            // Extended metadata is detected by reflection on instanceType. A public property
            // carrying ExtendedMetadata with Extended true sets the flag and supplies the property
            // type to create.
            GetExtendedMetadataInfo(instance, instanceType, propertyName, out extendedMetadata,
                out extendedPropertyType);

            bool addingComponentTypeInfoProperties = instance is ComponentTypeInfo;

            if (isContent)
            {
                object value = null;
                PropertyDescriptor prop;

                // DynamicMembers on a ComponentTypeInfo is looked up among the cached
                // ComponentTypeInfo descriptors, not among those of the described type.
                if (addingComponentTypeInfoProperties && propertyName == "DynamicMembers")
                {
                    prop = data.ComponentTypeInfoProps[propertyName];
                }
                else
                {
                    // HINT!!!!  Can save deserialization time by using data.ComponentTypeInfoProps
                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties(instanceType);
                    prop = props[propertyName];
                }

                // A missing content property is ignored silently on ComponentTypeInfo and its
                // ContentList, and recorded as an error everywhere else.
                if (prop == null)
                {
                    if (addingComponentTypeInfoProperties || instance is ComponentTypeInfo.ContentList)
                    {
                        // Removal of the content property will cause errors when deserializing
                        // an old meta tree so ignore them
                        return;
                    }
                    else
                    {
                        string message = string.Format("Content property {0} does not exist on {1}",
                          propertyName, instanceType.FullName);
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(message);

                        return;
                    }
                }

                bool isList = IsList(prop.PropertyType);

                bool isDynamicMembers = typeof(DynamicMemberCollection).IsAssignableFrom(prop.PropertyType);

                // The property qualifies if it is a list or still carries
                // DesignerSerializationVisibility.Content. Otherwise the node is skipped with an
                // error.
                bool isArrayOrList = isList || prop.Attributes.Contains(DesignerSerializationVisibilityAttribute.Content);

                // This section of the code should be taken care of by errors from user input?
                if (!isArrayOrList)
                {
                    string message = string.Format("Property {0} is no longer marked Content on {1}",
                      propertyName, instanceType.FullName);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(message);

                    return;
                }

                // List properties on ComponentTypeInfo are created through AddContentListProperty,
                // or the extended-metadata creator, instead of being read and set. A null result
                // throws SerializerException.
                if (addingComponentTypeInfoProperties && isList && !isDynamicMembers)
                {
                    // An exception to SystemProperties, which mean that you would need to create them
                    // after having created a ComponentTypeInfo object (via AddContentListProperty method).
                    // Should not attempt to SetValue on these properties.
                    if (!extendedMetadata)
                    {
                        value = ((ComponentTypeInfo)instance).AddContentListProperty(propertyName);
                    }
                    else
                    {
                        try
                        {
                            value = data.ExtendedMetadataComponentCreator.CreateObject(extendedPropertyType);
                        }
                        catch (Exception ee)
                        {
                            // The purpose of the call not to propogate exceptions, but to log it in the diagnostic
                            Diagnostic.PublishException(ee);
                        }
                    }

                    if (value == null)
                    {
                        throw new SerializerException(string.Format(
                          "Unable to get content property for {0} on {1}", propertyName, instance));
                    }
                }
                else
                {
                    try
                    {
                        // The expected function of this is to be able to add extended metadata only after all
                        // the other meta-information is present.  That way we can have this list items attached
                        // to the run-time component after the run-time component has been created/configured.

                        if (addingComponentTypeInfoProperties && data.ComponentTypeInfoProps[propertyName] == null)
                        {
                            // ComponentTypeInfo properties absent from the cached descriptors are
                            // skipped unless they are extended metadata.
                            if (!extendedMetadata)
                            {
                                return;
                            }
                        }

                        // Extended-metadata content gets a fresh instance of the declared property
                        // type. AddExtendedMetadataProperty attaches it after it has been filled.
                        if (addingComponentTypeInfoProperties && extendedMetadata)
                        {
                            value = Activator.CreateInstance(prop.PropertyType);
                        }
                        else
                        {
                            value = prop.GetValue(instance);
                        }

                        // A null list on a writable property is created and assigned before
                        // reading, so the items have somewhere to go. A null list on a read-only
                        // property stays null.
                        if (isList && value == null && !prop.IsReadOnly)
                        {
                            // Knowing which components are invoking IComponentCreator is useful for debugging
                            // infinite recursion causing System.StackOverflowException.
                            value = componentCreator.CreateObject(prop.PropertyType);
                            prop.SetValue(instance, value);
                        }

                        // A component-valued content property takes its Id from the first child
                        // element, the serialized component node. The cursor is restored in
                        // finally.
                        if (value is IComponent && navigator.HasChildren)
                        {
                            navigator.MoveToFirstChild();
                            try
                            {
                                ReadComponent(navigator, (IComponent)value, data);
                            }
                            finally
                            {
                                navigator.MoveToParent();
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Note: if the create action task and task attributes is in place this is expected & no errors logged.
                        if (addingComponentTypeInfoProperties)
                        {
                            // On ComponentTypeInfo these failures are dropped without recording an
                            // error.
                            return;
                        }

                        ee = ee.GetRealException();

                        string message = string.Format("Property {0} error: {1}", propertyName, ee.Message);
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(new BaseApplicationException(message, ee));

                        // Only a SerializerException of catastrophic severity escapes. Everything
                        // else is recorded and the property skipped, so one bad property does not
                        // stop the load.
                        if (ee is SerializerException && ((SerializerException)ee).Severity ==
                          SerializerExceptionSeverity.Catastrophic)
                        {
                            Diagnostic.PublishException(ee);
                            throw;
                        }

                        return;
                    }
                }

                // The node maps directly into a list item.
                if (isList)
                {
                    // The existing list is emptied first. Each child is then one of: a component
                    // reference for a list property, the Items node, a property of the list (a
                    // name without a dot), or an item whose element name is a dotted type name.
                    ClearList(value);
                    if (navigator.HasChildren)
                    {
                        navigator.MoveToFirstChild();
                        do
                        {
                            string valueType = SerializationHelper.GetAttributeValue(navigator, VALUE_ATTRIBUTE, null);
                            if (valueType != null && valueType == COMPONENT_REFERENCE)
                            {
                                string name = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);
                                if (name != null)
                                {
                                    data.References.Add(new Reference(value, navigator.Name, name,
                                      ComponentReferenceType.Property));
                                }
                            }
                            else if (navigator.Name == ITEMS_NODE)
                            {
                                if (navigator.HasChildren)
                                {
                                    navigator.MoveToFirstChild();
                                    // index counts only items actually added; failed items and
                                    // references do not advance it. Referenced components are
                                    // appended later by fixup with index -1, which takes the first
                                    // free array slot.
                                    int index = 0;
                                    do
                                    {
                                        valueType = SerializationHelper.GetAttributeValue(navigator, VALUE_ATTRIBUTE,
                                          null);
                                        if (valueType != null && valueType == COMPONENT_REFERENCE)
                                        {
                                            string name = SerializationHelper.GetAttributeValue(navigator,
                                              NAME_ATTRIBUTE, null);
                                            if (name != null)
                                            {
                                                // ListItem references record the owner instance and
                                                // property name. FixupComponentReferences reads the
                                                // list from that property and appends the component.
                                                data.References.Add(new Reference(instance, prop.Name, name,
                                                  ComponentReferenceType.ListItem));
                                            }
                                        }
                                        else if (ReadListItem(navigator, componentCreator, componentInfo, value,
                                          index, data, extendedMetadata))
                                        {
                                            index++;
                                        }
                                    }
                                    while (navigator.MoveToNext());
                                    navigator.MoveToParent();
                                }
                            }
                            else
                            {
                                // Names without a dot are read as properties of the list object,
                                // such as Capacity. Dotted names, such as System.String, are full
                                // type names of items with an unknown index.
                                bool isList1 = navigator.Name.IndexOf(".") == -1;
                                if (isList1)
                                {
                                    try
                                    {
                                        PropertyDescriptorCollection props = null;
                                        ReadProperty(navigator, componentCreator, componentInfo, value, ref props,
                                          data);
                                    }
                                    catch (Exception ee)
                                    {
                                        ee = ee.GetRealException();

                                        string message = "ReadProperty exception: " + ee.Message;
                                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                                        data.Errors.Add(new BaseApplicationException(message, ee));

                                        if (ee is SerializerException && ((SerializerException)ee).Severity ==
                                          SerializerExceptionSeverity.Catastrophic)
                                        {
                                            Diagnostic.PublishException(ee);
                                            throw;
                                        }
                                    }
                                }
                                else
                                {
                                    ReadListItem(navigator, componentCreator, componentInfo, value, -1, data,
                                      extendedMetadata);
                                }
                            }
                        } while (navigator.MoveToNext());
                        navigator.MoveToParent();
                    }
                }
                else if (navigator.HasChildren)
                {
                    // Non-list content with children: an existing value is updated in place by
                    // reading the grandchildren as its properties. A null value is replaced by a
                    // newly read object assigned through SetValue.
                    if (value != null)
                    {
                        // Content
                        navigator.MoveToFirstChild();
                        // Item
                        if (navigator.HasChildren)
                        {
                            navigator.MoveToFirstChild();
                            PropertyDescriptorCollection props = null;
                            do
                            {
                                ReadProperty(navigator, componentCreator, componentInfo, value, ref props, data);
                            }
                            while (navigator.MoveToNext());
                            navigator.MoveToParent();
                        }
                        navigator.MoveToParent();
                    }
                    else
                    {
                        // ReadObject with advanceCursor true moves into the child, so MoveToParent
                        // brings the cursor back to the Content element for the caller's loop.
                        object child = ReadObject(navigator, true, true, componentCreator, null, null, true, data);
                        prop.SetValue(instance, child);
                        navigator.MoveToParent();
                    }
                }

                // Extended-metadata content is attached to the ComponentTypeInfo only after its
                // items and properties have been read.
                if (addingComponentTypeInfoProperties && extendedMetadata && value != null)
                {
                    ((ComponentTypeInfo)instance).AddExtendedMetadataProperty(propertyName, value);
                }
            }
            else // Not content
            {
                // A DesignId stub redirects to the side document. The property is read there in
                // design-time-only mode, which blocks a second redirect, and the mode is cleared
                // before returning.
                if (!data.DesignTimeOnlyMode)
                {
                    // Time to read the design time only data: jump to the design time navigator, read its children,
                    // and continue reading the non-design-time navigator.
                    string designTimePropertyNodeId = SerializationHelper.GetAttributeValue(navigator,
                      DESIGN_ID_ATTRIBUTE, null);

                    if (designTimePropertyNodeId != null)
                    {
                        data.DesignTimeOnlyMode = true;
                        XPathNavigator designTimeOnlyNavigator = ExpandDesignTimeOnlyPropertyNode(propertyName,
                          designTimePropertyNodeId, data);
                        if (designTimeOnlyNavigator != null)
                        {
                            ReadProperty(designTimeOnlyNavigator, componentCreator, componentInfo,
                              instance, ref instanceProps, data);
                        }
                        else
                        {
                            string message = string.Format(
                              "Design time only Id {0} value is not found for property {1}",
                              designTimePropertyNodeId, propertyName);
                            Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, message);
                        }
                        data.DesignTimeOnlyMode = false;
                        return;
                    }
                }

                // instanceProps is fetched lazily from the instance, not from instanceType, and
                // reused for sibling nodes through the ref parameter.
                if (instanceProps == null)
                {
                    instanceProps = TypeDescriptor.GetProperties(instance);
                }

                // Look for exception on the non-extended properties.
                PropertyDescriptor prop1 = instanceProps[propertyName];
                // Extended-metadata properties not found on the instance are looked up on
                // instanceType instead.
                if (prop1 == null && extendedMetadata)
                {
                    PropertyDescriptorCollection dprops = TypeDescriptor.GetProperties(instanceType);
                    prop1 = dprops[propertyName];
                }

                if (prop1 == null)
                {
                    // For an Extended="True" node with no matching property, the tray is searched
                    // for an extender provider that declares it. Once the provider exists, the
                    // descriptors are fetched again because the provider adds the property.
                    string extendedNode = SerializationHelper.GetAttributeValue(navigator, EXTENDED_ATTRIBUTE, null);
                    if (extendedNode != null && Convert.ToBoolean(extendedNode))
                    {
                        // Attempt to resolve object extender provider
                        object owner = ReadObjectExtenderProvider(componentInfo, propertyName, data);
                        if (owner != null)
                        {
                            // Another components could add new properties
                            instanceProps = TypeDescriptor.GetProperties(instance);
                            prop1 = instanceProps[propertyName];
                        }
                        else // Warning only
                        {
                            if (!addingComponentTypeInfoProperties)
                            {
                                string message = string.Format("Component not found for extended property {0}",
                                  propertyName);
                                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                            }
                        }
                    }
                }

                // A property still unknown that is not extended metadata is dropped without an
                // error being recorded.
                if (prop1 == null && !extendedMetadata)
                {
                    // Removal of the property will cause errors when deserializing
                    // an old meta tree so ignore them
                    if (addingComponentTypeInfoProperties || instance is ComponentTypeInfo.ContentList ||
                      componentCreator is ResetComponentCreator)
                    {
                        return;
                    }

                    if (!addingComponentTypeInfoProperties)
                    {
                        return;
                    }

                    string message = string.Format("Property {0} does not exist on {1}", propertyName,
                      instance.GetType().FullName);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(message);

                    return;
                }

                // Only an extended-metadata property found neither on the instance nor on
                // instanceType reaches this point, and it throws.
                if (prop1 == null)
                {
                    throw new SerializerException(string.Format("Could not get property descriptor: {0} for Type: {1}", propertyName, instanceType.FullName));
                }

                // Read value
                object propertyValue = null;

                // Extended metadata on ComponentTypeInfo is read into a newly created object
                // rather than into the current value.
                if (extendedMetadata && instance is ComponentTypeInfo)
                {
                    propertyValue = data.ExtendedMetadataComponentCreator.CreateObject(extendedPropertyType);
                }
                else
                {
                    propertyValue = prop1.GetValue(instance);
                }

                // Special case for ICustomSerialization
                if (propertyValue is ICustomSerialization)
                {
                    // A current value that serializes itself is filled in place from this node and
                    // never reassigned.
                    try
                    {
                        ((ICustomSerialization)propertyValue).Deserialize(navigator.Clone(), data.ServiceProvider);
                    }
                    catch (Exception ee)
                    {
                        ee = ee.GetRealException();

                        string message = "ICustomSerialization exception: " + ee.Message;
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(new BaseApplicationException(message, ee));

                        if (ee is SerializerException && ((SerializerException)ee).Severity ==
                          SerializerExceptionSeverity.Catastrophic)
                        {
                            Diagnostic.PublishException(ee);
                            throw;
                        }
                    }
                }
                else
                {
                    // Check for component reference first. Workaround for .Net controls which declare Name property
                    // of the ICollection type (PuShowButton.Command)
                    string valueType = SerializationHelper.GetAttributeValue(navigator, VALUE_ATTRIBUTE, null);
                    // Component references are deferred: instance, property and target name are
                    // queued and assigned once all components exist. This check runs first so a
                    // reference node is never passed to the property's converter.
                    if (valueType != null && valueType == COMPONENT_REFERENCE)
                    {
                        string name = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);
                        if (name != null)
                        {
                            data.References.Add(new Reference(instance, prop1.Name, name));
                        }
                    }
                    else if (ReadValue(navigator, componentCreator, instance, prop1.PropertyType, prop1.Converter,
                      out propertyValue, data))
                    {
                        // Extended metadata on ComponentTypeInfo is stored through
                        // AddExtendedMetadataProperty; everything else is set through the
                        // descriptor.
                        try
                        {
                            if (!extendedMetadata || !(instance is ComponentTypeInfo))
                            {
                                prop1.SetValue(instance, propertyValue);
                            }
                            else
                            {
                                ((ComponentTypeInfo)instance).AddExtendedMetadataProperty(propertyName, propertyValue);
                            }
                        }
                        catch (Exception ee)
                        {
                            ee = ee.GetRealException();

                            string message;
                            if (!extendedMetadata)
                            {
                                message = string.Format("Error setting {0} property value: {1}", prop1.Name,
                                      ee.Message);
                            }
                            else
                            {
                                message = "AddExtendedMetadataProperty exception: " + ee.Message;
                            }
                            Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                            data.Errors.Add(new BaseApplicationException(message, ee));

                            if (ee is SerializerException && ((SerializerException)ee).Severity ==
                              SerializerExceptionSeverity.Catastrophic)
                            {
                                Diagnostic.PublishException(ee);
                                throw;
                            }
                        }
                    }
                }
            }                    
        }

        /// <summary>
        /// Reads list item from a list node provided.
        /// </summary>
        /// <param name="navigator">Navigator.</param>                
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="list">List to put the value into.</param>
        /// <param name="index">Index of the item (-1 if it's not known)</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <param name="extended">Extended.</param>
        /// <returns>True if item is read, false otherwise.</returns>
        private static bool ReadListItem(XPathNavigator navigator, IComponentCreator componentCreator,
          ComponentInfo componentInfo, object list, int index, SerializerReadData data, bool extended)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (!IsList(list) && !list.GetType().IsArray)
            {
                throw new ApplicationException(string.Format(NOT_A_LIST_OR_ARRAY, list.GetType()));
            }

            // Non-element nodes, such as comments, are skipped and do not advance the caller's
            // index.
            if (navigator.NodeType != XPathNodeType.Element)
            {
                return false;
            }

            try
            {
                string asmName = SerializationHelper.GetAttributeValue(navigator, ASSEMBLY_ATTRIBUTE, null);
                string name = navigator.Name;

                Type type;
                if (asmName != null)
                {
                    type = componentCreator.GetType(asmName, XmlConvert.DecodeName(name));
                }
                else
                {
                    type = componentCreator.GetType(XmlConvert.DecodeName(name));
                }

                object item;

                // Unknown item types are recorded as errors and the item is skipped.
                if (type == null)
                {
                    string message = string.Format(TYPE_NOT_FOUND, name);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                    data.Errors.Add(new BaseApplicationException(message));
                    return false;
                }

                // The strategy mirrors WriteList: string conversion first, then InstanceDescriptor
                // when the element has such a child, otherwise a full object read. That read
                // passes missingTypeError false because the type is already known.
                TypeConverter converter = Descriptor.GetConverter(type);

                if (ConvertHelper.ConversionSupported(converter, typeof(string),
                  typeof(ComponentConverter), data.TypeDescriptorContext))
                {
                    ReadValue(navigator, componentCreator, list, type, converter, out item, data);
                }
                else if (ConvertHelper.ConversionSupported(converter,
                  typeof(InstanceDescriptor), typeof(ComponentConverter), data.TypeDescriptorContext) &&
                  SerializationHelper.HasChildNode(navigator, TYPE_INSTANCE_DESCRIPTOR))
                {
                    navigator.MoveToFirstChild();
                    item = ReadInstanceDescriptor(navigator.Clone(), componentCreator, list, type, data);
                    navigator.MoveToParent();
                }
                else
                {
                    item = ReadObject(navigator, false, true, componentCreator, componentInfo, null, false, data);
                }

                // For a ContentList, a non-extended item that is not a ComponentTypeInfo is
                // replaced by a new instance of the same type from the component creator. Values
                // read into the first instance are not carried over.
                if (item != null && !extended && list is ComponentTypeInfo.ContentList && !(item is ComponentTypeInfo))
                {
                    // When deserializing a generic list, the item instance that got read
                    // was the underlying type, but we want to use an instance of the containing
                    // InstanceType rather than the underlying type.
                    item = componentCreator.CreateObject(item.GetType());
                }

                // Only a non-null item is added and counted as read; AddListItem may still skip it
                // as a duplicate.
                if (item != null)
                {
                    // Add item to the list
                    AddListItem(list, item, index);

                    return true;
                }
            }
            catch (Exception ee)
            {
                ee = ee.GetRealException();

                string message = "ReadListItem exception: " + ee.Message;
                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                data.Errors.Add(new BaseApplicationException(message, ee));

                if (ee is SerializerException && ((SerializerException)ee).Severity ==
                  SerializerExceptionSeverity.Catastrophic)
                {
                    Diagnostic.PublishException(ee);
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets ExtendedMetadata information.
        /// If the instance will be a ComponentTypeInfo (Legacy metadata on the designComponent) then this 
        /// will be called and it will return true if this was on a ExtendedMetadata type property and report the type to use. 
        /// It also handles the case where these objects are written via the metadata proxies.
        /// </summary>
        /// <param name="instance">Object or ComponentTypeInfo in legacy meta scenario.</param>
        /// <param name="instanceType">Instance type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="extendedMetadata">True if this is an extended property (legacy meta on the design component) else false.</param>                
        /// <param name="extendedPropertyType">Proxy type to use for extended metadata if this is one (legacy meta scenario only).</param>        
        private static void GetExtendedMetadataInfo(object instance, Type instanceType, string propertyName, out bool extendedMetadata,
          out Type extendedPropertyType)
        {
            extendedMetadata = false;
            extendedPropertyType = null;

            PropertyInfo prop;
            try
            {
                // AmbiguousMatchException arises when more than one public property with this name
                // is visible, such as a re-declared member. The retry finds only a property
                // declared on instanceType itself.
                prop = instanceType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            }
            catch (AmbiguousMatchException)
            {
                // This allows the property "AddRow" if of the same type if there is no inheritance issue.
                // This happens when a protected member is overridden with a public member.
                prop = instanceType.GetProperty(propertyName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            }

            if (prop == null)
            {
                return;
            }

            ExtendedMetadataAttribute extendedMetadataAttribute = Attribute.GetCustomAttribute(prop,
              typeof(ExtendedMetadataAttribute)) as ExtendedMetadataAttribute;

            if (extendedMetadataAttribute == null)
            {
                return;
            }

            // Only Extended true marks the property as extended metadata; the attribute with false
            // is treated as absent.
            if (!extendedMetadataAttribute.Extended)
            {
                return;
            }

            extendedMetadata = true;

            extendedPropertyType = prop.PropertyType;
        }

        /// <summary>
        /// Reads an instance descriptor from the specified navigator.
        /// </summary>
        /// <param name="navigator">Navigator.</param>        
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="instance">Owner instance.</param>
        /// <param name="type">Type of the instance.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static object ReadInstanceDescriptor(XPathNavigator navigator, IComponentCreator componentCreator,
          object instance, Type type, SerializerReadData data)
        {
            string instanceIdAttrib = SerializationHelper.GetAttributeValue(navigator, INSTANCE_ID_ATTRIBUTE, null);
            // A missing InstanceId gives -1, meaning the object is not shared and is not
            // registered.
            int instanceId = !string.IsNullOrEmpty(instanceIdAttrib) ? Convert.ToInt32(instanceIdAttrib) : -1;

            // If the instance descriptor specifies incomplete reference to an already specified complete
            // instance descriptor, the instance descriptor is complete by nature but has reference id.
            if (instanceId >= 0 && !SerializationHelper.HasAttribute(navigator, COMPLETE_ATTRIBUTE))
            {
                // An InstanceId without Complete is a back-reference to an object read earlier,
                // which is returned as is. For example, a second bare id 3 yields the very object
                // created for the first id 3.
                if (data.ContainsInstanceDescriptorId(instanceId))
                {
                    return data.GetInstanceDescriptor(instanceId);
                }

                string message = string.Format("Instance descriptor reference {0} is not found.",
                  instanceId);
                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                data.Errors.Add(message);

                return null;
            }

            MemberInfo member;
            object[] arguments = ReadInstanceDescriptorArguments(navigator.Clone(), componentCreator,
              instance, type, data, out member);

            XPathNavigator propertiesNav = SerializationHelper.SelectSingleNavigator(navigator, INSTANCE_DESCRIPTOR_PROPERTIES);
            // isComplete comes from the Complete attribute whenever one is present.
            string complete = SerializationHelper.GetAttributeValue(navigator, COMPLETE_ATTRIBUTE, null);
            bool isComplete;
            if (!string.IsNullOrEmpty(complete))
            {
                isComplete = Convert.ToBoolean(complete);
            }
            else
            {
                // If Properties node of the instance descriptor is empty, the instance descriptor is complete
                // by definition. The issue with this situation is that when deserializing an arbitrary
                // object type, the instance descriptor conversion process invokes recursion, which can result
                // in an error. For instance:
                // <Property1>
                //  <ToolTipText Value="InstanceDescriptor">
                // 	 <Properties /> Note Instance Descriptor is complete and has no properties
                //   <Arguments>
                //    <Argument Value="This text applies to all pages" />
                //   </Arguments>
                //  </ToolTipText>
                // </Property1>
                // The conversion process will inkove recursion as it's trying to create a text formatting for
                // the ToolTipText using empty properties and no constructor arguments.
                isComplete = ((propertiesNav == null) || (SerializationHelper.GetChildNodesCount(propertiesNav) == 0));
            }

            object obj;

            // Components with an id are created by name through the component creator. The name is
            // read from the parent item element, where WriteComponent put it, and the cursor is
            // moved up and back down.
            if (instanceId >= 0 && typeof(IComponent).IsAssignableFrom(type))
            {
                // Fixes Image NavigationObjectBase properties
                navigator.MoveToParent();
                string name = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);
                navigator.MoveToFirstChild();
                if (name == null)
                {
                    name = string.Empty;
                }
                obj = componentCreator.CreateComponent(type, name);
            }
            else
            {
                // Provide default behavior for classes that don't provide a InstanceDescriptor through reflection
                // by defaulting to default constructor.
                if (member == null)
                {
                    // With no matched constructor, the public parameterless one is used, or null
                    // if there is none.
                    member = type.GetConstructor(Type.EmptyTypes); // conInfo; pass default.
                }

                // CreateInstanceDescriptor builds the object from the member and arguments, and
                // isComplete is passed along.
                obj = componentCreator.CreateInstanceDescriptor(type, member, arguments, isComplete);
            }
            if (obj == null)
            {
                return null;
            }

            // Registering the id after creation lets later back-references resolve to this object.
            // Components also take their Id from the parent element.
            if (instanceId >= 0)
            {
                if (obj is IComponent)
                {
                    navigator.MoveToParent();
                    ReadComponent(navigator, (IComponent)obj, data);
                    navigator.MoveToFirstChild();
                }
                data.AddInstanceDescriptor(obj, instanceId);
            }

            // Remaining properties are applied from the Properties node; incomplete descriptors
            // depend on this.
            if (propertiesNav != null && propertiesNav.HasChildren)
            {
                PropertyDescriptorCollection props = null;

                propertiesNav.MoveToFirstChild();

                do
                {
                    ReadProperty(propertiesNav, componentCreator, null, obj, ref props, data);
                }
                while (propertiesNav.MoveToNext());
                propertiesNav.MoveToParent();
            }

            return obj;
        }

        /// <summary>
        /// Reads an argument list for an instance descriptor (using provided navigator).
        /// </summary>
        /// <param name="navigator">Navigator.</param>        
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="instance">Owner instance.</param>
        /// <param name="type">Type of the instance.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        /// <param name="memberInfo">An arguments array can be used to invoke constructor or a static function.</param>
        private static object[] ReadInstanceDescriptorArguments(XPathNavigator navigator, IComponentCreator componentCreator,
          object instance, Type type, SerializerReadData data, out MemberInfo memberInfo)
        {
            memberInfo = null;
            XPathNavigator argsNav = SerializationHelper.SelectSingleNavigator(navigator, INSTANCE_DESCRIPTOR_ARGUMENTS);
            if (argsNav == null)
            {
                return null;
            }

            object[] args = null;
            int itemIndex = 0;

            // This code is needed to address the situation where an instance descriptor is declared without listing the 
            // types of arguments, which would cause compile-time instance descriptor to pick the wrong constructor. For instance:
            // <Argument Value="MonoSpace" />
            // <Argument Value="8.25" />
            // <Argument Value="3" /> 
            // is improper definition because 8.25 will be taken as a float type argument when this is actually a double.
            // The code will look for any of the argument does not have a type specified. In this case, MemberInfo info is taken
            // using reflection starting with arg count. Not exactly a safe bet, but at least it will get the job done.
            if (argsNav.HasChildren)
            {
                XPathNavigator[] argsNavigators = SerializationHelper.SelectNavigators(argsNav, INSTANCE_DESCRIPTOR_ARGUMENT);
                // If any argument lacks a Type attribute, the first public constructor with the
                // same parameter count is taken. For example, three untyped arguments pick
                // whichever three-parameter constructor GetConstructors lists first.
                if (argsNavigators.Any(n => string.IsNullOrEmpty(SerializationHelper.GetAttributeValue(n, TYPE_ATTRIBUTE, null))))
                {
                    memberInfo = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(c => c.GetParameters().Length == argsNavigators.Length);
                }
                else
                {
                    // Otherwise every argument's Type and Assembly are resolved, and the exact
                    // overload is requested.
                    Type[] types = argsNavigators.Select(n =>
                            {
                                string typeName = SerializationHelper.GetAttributeValue(n, TYPE_ATTRIBUTE, null);
                                string assembly = SerializationHelper.GetAttributeValue(n, ASSEMBLY_ATTRIBUTE, null);
                                if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(assembly))
                                {
                                    return null;
                                }
                                // Assembly.Load throws when the assembly cannot be loaded, and the
                                // exception leaves this method.
                                Assembly asm = Assembly.Load(new AssemblyName(assembly));

                                Type res = asm?.GetType(typeName);
                                
                                return res;
                            }).Where(t => t != null).ToArray();
                    
                    memberInfo = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, 
                        null, types, null);
                }

                // Without a matching constructor an error is recorded and null returned; the
                // caller then falls back to the parameterless constructor.
                if (memberInfo == null)
                {
                    string message = string.Format("Matching {0} parameters type '{1}' constructor is not found",
                      argsNavigators.Length, type);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                    data.Errors.Add(message);
                    return null;
                }

                ParameterInfo[] parms = (((ConstructorInfo)(memberInfo)).GetParameters());

                // One slot per constructor parameter; slots are filled in document order through
                // itemIndex.
                args = new object[parms.Length];

                argsNav.MoveToFirstChild();

                do
                {
                    if (argsNav.Name == INSTANCE_DESCRIPTOR_ARGUMENT)
                    {
                        object objectRead;
                        // Arguments with a Value attribute are converted to the matching parameter
                        // type. Child elements hold nested objects or lists, and empty elements
                        // stand for null.
                        if (SerializationHelper.HasAttribute(argsNav, VALUE_ATTRIBUTE))
                        {
                            Type itemType = parms[itemIndex].ParameterType;
                            TypeConverter converter = Descriptor.GetConverter(itemType);
                            ReadValue(argsNav, componentCreator, instance, itemType, converter, out objectRead,
                              data);
                        }
                        else if (argsNav.HasChildren)
                        {
                            objectRead = ReadObject(argsNav, true, false, componentCreator, null, null, true,
                              data);
                            argsNav.MoveToParent();
                        }
                        else
                        {
                            objectRead = null;
                        }

                        args[itemIndex++] = objectRead;
                    }
                }
                while (argsNav.MoveToNext());
                argsNav.MoveToParent();
            }

            // An empty argument array is returned as null, the same as having no arguments.
            if (args == null || args.Length == 0)
            {
                return null;
            }

            // Remove all references - these lists are always referenced from the within themselves (done deliberately
            // to pass cascade information). if we keep them, the item itself would end up being added multiple times.
            foreach (object item in args)
            {
                // Removal covers the argument objects themselves and, for list or array arguments,
                // each of their elements.
                if (item != null)
                {
                    if (data.ContainsInstanceDescriptor(item))
                    {
                        data.RemoveInstanceDescriptor(item);

                    }
                    else if (IsList(item) || item.GetType().IsArray)
                    {
                        foreach (object li in ((IEnumerable)item))
                        {
                            if (data.ContainsInstanceDescriptor(li))
                            {
                                data.RemoveInstanceDescriptor(li);
                            }
                        }
                    }
                }
            }

            return args;
        }

        /// <summary>
        /// Reads a value of specified property and sets it on the instance.
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="instance">Instance to set the property of.</param>
        /// <param name="type">Type of value to read.</param>
        /// <param name="converter">Type converter.</param>
        /// <param name="valueRead">Value read.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static bool ReadValue(XPathNavigator navigator, IComponentCreator componentCreator,
          object instance, Type type, TypeConverter converter, out object valueRead, SerializerReadData data)
        {
            valueRead = null;

            try
            {
                // Value holds either literal text or one of the markers Binary, InstanceDescriptor
                // or ObjectInstance written by WriteValue.
                string val = SerializationHelper.GetAttributeValue(navigator, VALUE_ATTRIBUTE, null);

                if (val == null)
                {
                    // Workaround for the problem of meta-data.
                    bool extendedMetadataWorkaround;
                    // A missing Value is silent on ComponentTypeInfo and on components whose
                    // ComponentSite is in build mode, and recorded elsewhere. Either way false is
                    // returned and the property is left unchanged.
                    if (instance is ComponentTypeInfo)
                    {
                        extendedMetadataWorkaround = true;
                    }
                    else if (instance is IComponent && ((IComponent)instance).Site is ComponentSite &&
                      ((ComponentSite)((IComponent)instance).Site).BuildMode)
                    {
                        extendedMetadataWorkaround = true;
                    }
                    else
                    {
                        extendedMetadataWorkaround = false;
                    }

                    if (!extendedMetadataWorkaround)
                    {
                        string message = string.Format("Node {0} has no {1} attribute", navigator.Name, VALUE_ATTRIBUTE);
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(message);
                    }

                    return false;
                }

                // Compression
                string compressedVal = SerializationHelper.GetAttributeValue(navigator, COMPRESSED_ATTRIBUTE, null);
                bool compressed;
                if (compressedVal != null && Convert.ToBoolean(compressedVal))
                {
                    compressed = true;
                }
                else
                {
                    compressed = false;
                }

                // Encryption.
                string encryptedVal = SerializationHelper.GetAttributeValue(navigator, ENCRYPTION_ATTRIBUTE, null);
                EncryptionMethod encryptionMethod;
                if (encryptedVal != null)
                {
                    // The attribute holds the method's numeric value as written by WriteValue.
                    // Non-numeric text throws, and the catch below records it.
                    encryptionMethod = (EncryptionMethod)(byte)int.Parse(encryptedVal);
                }
                else
                {
                    encryptionMethod = EncryptionMethod.None;
                }

                // With no converter, one is taken from the type named in a Type attribute through
                // data.GetType.
                if (converter == null)
                {
                    string typeAttr = SerializationHelper.GetAttributeValue(navigator, TYPE_ATTRIBUTE, null);

                    // Get the converter to convert the type for strings.
                    Type typeo = data.GetType(typeAttr);
                    if (typeo != null)
                    {
                        converter = Descriptor.GetConverter(typeo);
                    }
                }

                // Marker values are checked before any literal conversion.
                if (val == TYPE_BINARY)
                {
                    valueRead = ReadBinary(navigator, instance, type, converter, compressed, encryptionMethod,
                      data);
                    return true;
                }
                else if (val == TYPE_INSTANCE_DESCRIPTOR)
                {
                    // The InstanceDescriptor element is the first child; the cursor is moved in
                    // and back out around the read.
                    navigator.MoveToFirstChild();
                    valueRead = ReadInstanceDescriptor(navigator.Clone(), componentCreator,
                      instance, type, data);
                    navigator.MoveToParent();
                    return valueRead != null;
                }
                else if (val == TYPE_OBJECT_INSTANCE)
                {
                    // ObjectInstance reads the nested element through a clone, so the caller's
                    // cursor is not moved.
                    valueRead = ReadObject(navigator.Clone(), true, true, componentCreator, null,
                      null, true, data);
                    return valueRead != null;
                }
                else if (ConvertHelper.ConversionSupported(converter, typeof(string), data.TypeDescriptorContext))
                {
                    // Literal values are decompressed or decrypted first and then parsed with the
                    // invariant culture, matching how WriteValue produced them. A null result
                    // counts as failure.
                    if (compressed)
                    {
                        val = Compressor.DecompressFromString(val);
                    }
                    else if (encryptionMethod != EncryptionMethod.None)
                    {
                        // The element name is the property name, the same key WriteValue passed to
                        // Encryptor.
                        val = Encryptor.Decrypt(val, navigator.Name, encryptionMethod);
                    }

                    IContainer owner;
                    if (instance is IComponent && ((IComponent)instance).Site != null)
                    {
                        owner = ((IComponent)instance).Site.Container;
                    }
                    else
                    {
                        owner = null;
                    }

                    ISerializationTypeDescriptorContext context = data.TypeDescriptorContext;

                    context.UpdateContext(instance, owner, data.ServiceProvider);

                    valueRead = converter.ConvertFromInvariantString(context, val);

                    context.ResetContext();

                    return valueRead != null;
                }
            }
            catch (Exception ee)
            {
                ee = ee.GetRealException();

                string message = "ReadValue exception: " + ee.Message;
                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                data.Errors.Add(new BaseApplicationException(message, ee));

                valueRead = null;

                if (ee is SerializerException && ((SerializerException)ee).Severity ==
                  SerializerExceptionSeverity.Catastrophic)
                {
                    Diagnostic.PublishException(ee);
                    throw;
                }
            }

            // This is reached when no branch applies, such as a converter without string support,
            // or after a recorded exception.
            return false;
        }

        /// <summary>
        /// Reads a value from the binary data.
        /// </summary>
        /// <param name="navigator">Navigator.</param>
        /// <param name="instance">Object that is owner of the value to be read.</param>
        /// <param name="propertyType">Property type.</param>
        /// <param name="converter">Converter.</param>
        /// <param name="compressed">True if the data is compressed, false otherwise.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static object ReadBinary(XPathNavigator navigator, object instance, Type propertyType, TypeConverter converter,
          bool compressed, EncryptionMethod encryptionMethod, SerializerReadData data)
        {
            // The Base64 text is the value of the first child, the Binary element written by
            // WriteBinary.
            navigator.MoveToFirstChild();
            string binaryData = navigator.Value;
            navigator.MoveToParent();

            object valueRead;
            byte[] bytes = Convert.FromBase64String(binaryData);

            if (compressed)
            {
                bytes = Compressor.Decompress(bytes);
                if (bytes == null)
                {
                    return null;
                }
            }
            else if (encryptionMethod != EncryptionMethod.None)
            {
                // After MoveToParent the navigator is back on the property element, so
                // navigator.Name is the same key used when encrypting.
                bytes = Encryptor.Decrypt(bytes, navigator.Name, encryptionMethod);
                if (bytes == null)
                {
                    return null;
                }
            }

            // A converter that accepts byte arrays rebuilds the value. Otherwise the binary
            // formatter service deserializes it, and its failures become a recorded error and a
            // null value.
            if (ConvertHelper.ConversionSupported(converter, typeof(byte[]), data.TypeDescriptorContext))
            {
                IContainer owner;
                if (instance is IComponent && ((IComponent)instance).Site != null)
                {
                    owner = ((IComponent)instance).Site.Container;
                }
                else
                {
                    owner = null;
                }

                ISerializationTypeDescriptorContext context = data.TypeDescriptorContext;

                context.UpdateContext(instance, owner, data.ServiceProvider);

                valueRead = converter.ConvertFrom(context, CultureInfo.InvariantCulture, bytes);

                context.ResetContext();
            }
            else
            {
                IBinaryFormatterSerializer binSer = data.ServiceProvider.GetService<IBinaryFormatterSerializer>(
                  true);

                try
                {
                    valueRead = binSer.Deserialize(bytes, propertyType);
                }
                catch (Exception ee)
                {
                    ee = ee.GetRealException();

                    string message = "Error reading binary data: " + ee.Message;
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(new BaseApplicationException(message, ee));

                    valueRead = null;
                }
            }

            return valueRead;
        }

        /// <summary>
        /// Reads a list.
        /// </summary>
        /// <param name="navigator">Navigator.</param>        
        /// <param name="componentCreator">Component Creator.</param>
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="instance">Instance to hold the list.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void ReadList(XPathNavigator navigator, IComponentCreator componentCreator,
          ComponentInfo componentInfo, object instance, SerializerReadData data)
        {
            if (instance == null)
            {
                return;
            }

            // For ComponentTypeInfo the items go into its List property.
            if (instance is ComponentTypeInfo)
            {
                instance = ((ComponentTypeInfo)(instance)).List;
            }

            if (navigator.HasChildren)
            {
                navigator.MoveToFirstChild();

                // listIndex advances only on successful reads, so items land in consecutive slots.
                int listIndex = 0;
                do
                {
                    if (ReadListItem(navigator, componentCreator, componentInfo, instance, listIndex, data, false))
                    {
                        listIndex++;
                    }
                }
                while (navigator.MoveToNext());
                navigator.MoveToParent();
            }
        }

        /// <summary>
        /// Reads tray components into the data.
        /// </summary>
        /// <param name="navigator">Navigator.</param>        
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void ReadTrayComponentsData(XPathNavigator navigator, IComponentCreator componentCreator, SerializerReadData data)
        {
            // The index is cleared and rebuilt for every load.
            data.ClearTrayComponents();

            if (!navigator.HasChildren)
            {
                return;
            }

            navigator.MoveToFirstChild();

            // The first child of Component is the root, written first by Serialize, so it is
            // skipped. A document holding only the root indexes nothing.
            if (!navigator.MoveToNext())
            {
                return; // only one node
            }

            do
            {
                string typeName = navigator.Name;
                string asmName = SerializationHelper.GetAttributeValue(navigator, ASSEMBLY_ATTRIBUTE, null);
                Type type;
                if (asmName != null)
                {
                    type = componentCreator.GetType(asmName, XmlConvert.DecodeName(typeName));
                }
                else
                {
                    type = componentCreator.GetType(XmlConvert.DecodeName(typeName));
                }

                // Unresolvable types are still indexed by name after the error is recorded.
                // Non-component types are skipped by continue, which in a do-while jumps to the
                // MoveToNext condition.
                if (type == null)
                {
                    string message = string.Format(TYPE_NOT_FOUND, typeName);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);
                    data.Errors.Add(new BaseApplicationException(message));
                }
                else if (!typeof(IComponent).IsAssignableFrom(type))
                {
                    continue;
                }
                string name = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);

                if (name != null)
                {
                    // A clone is stored so each later reader works on its own cursor.
                    data.AddTrayComponent(name, navigator.Clone());
                }
            } while (navigator.MoveToNext());

            return;
        }

        /// <summary>
        /// Reads an object extender provider object from the set if tray components that were read from file which correspond to the given property.
        /// </summary>
        /// <param name="propertyName">Name of property to read object extender provider for.</param>
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static object ReadObjectExtenderProvider(ComponentInfo componentInfo, string propertyName, SerializerReadData data)
        {
            // With no indexed trays there is nothing to search.
            if (!data.TrayComponentsPresent())
            {
                return null;
            }

            object result = null;

            // Unread tray components are scanned in data.ComponentNames order. The first whose
            // type implements IExtenderProvider and declares ProvideProperty for this name is
            // read.
            foreach (string name in data.ComponentNames)
            {
                if (!data.TrayComponentFixedup(name))
                {
                    XPathNavigator newNav = data.GetTrayComponentNavigator(name);

                    if (newNav == null)
                    {
                        throw new NullReferenceException(string.Format("Navigator not found for {0} component.", name));
                    }

                    string typeName = newNav.Name;
                    // Types are resolved with data.RootComponentCreator and without the Assembly
                    // attribute.
                    Type type = data.RootComponentCreator.GetType(XmlConvert.DecodeName(typeName));

                    if (type == null)
                    {
                        // One unresolvable tray type ends the search with null, even if later
                        // trays could provide the property.
                        string message = string.Format("Extender provider not found for {0} type.", typeName);
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(message);

                        return null;
                    }

                    bool provides = false;

                    if (type.GetInterface(typeof(IExtenderProvider).FullName) != null)
                    {
                        object[] customAttrs = type.GetCustomAttributes(typeof(ProvidePropertyAttribute),
                          false);
                        foreach (object attr in customAttrs)
                        {
                            if (attr is ProvidePropertyAttribute && ((ProvidePropertyAttribute)attr).PropertyName == propertyName)
                            {
                                provides = true;
                                break;
                            }
                        }
                    }

                    if (provides)
                    {
                        // Data is passed to read the Id and set the Container node of the Site, needed for Localization
                        result = ReadObject(newNav.Clone(), false, false, data.RootComponentCreator, componentInfo, null, true, data);
                        // On success the tray is marked as fixed up, so ReadCreateInstance and
                        // ReadTrayComponents do not create it again. A null read ends the search
                        // without marking it.
                        if (result == null)
                        {
                            break;
                        }

                        data.FixupTrayComponent(name);

                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads tray components.
        /// </summary>
        /// <param name="componentCreator">Component creator.</param>
        /// <param name="componentInfo">Component info (optional). This parameter is used to read ObjectExtenderProvider internal data.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void ReadTrayComponents(IComponentCreator componentCreator, ComponentInfo componentInfo, SerializerReadData data)
        {
            // This runs after the root is read: tray components not yet created are read as
            // top-level objects.
            foreach (XPathNavigator navigator in data.GetTrayComponentNavigators())
            {
                string name = SerializationHelper.GetAttributeValue(navigator, NAME_ATTRIBUTE, null);

                if (!string.IsNullOrEmpty(name) && data.TrayComponentFixedup(name))
                {
                    continue;
                }

                // Trays names must not be provided - components have to already exist. This will happen for all the components
                // already deserialized with the property grid objects (property grid dialog).
                object instance = ReadObject(navigator, false, false, componentCreator, componentInfo,
                  null, true, data);

                // Sometimed components declared on the tray with different name than one declared in a component
                // property. In this case it's likely to end up with null instance here that needs to be swapped.
                if (instance == null)
                {
                    // A tray that yields nothing becomes an UnresolvedComponent holding its
                    // original XML, which WriteObject copies back verbatim on the next save.
                    instance = componentCreator.CreateComponent(typeof(UnresolvedComponent), name);
                    if (instance is UnresolvedComponent)
                    {
                        try
                        {
                            ((UnresolvedComponent)instance).ComponentXml = navigator.OuterXml;
                        }
                        catch (Exception ee)
                        {
                            ee = ee.GetRealException();

                            string message = "ReadTrayComponents exception: " + ee.Message;
                            Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                            data.Errors.Add(new BaseApplicationException(message, ee));
                        }
                    }

                    // Create the component and replace one parsed in the property.
                    string nameAttr = SerializationHelper.GetAttributeValue(navigator, ID_ATTRIBUTE, null);
                    // The placeholder keeps the tray's Id, so its identity survives the round
                    // trip.
                    if (!string.IsNullOrEmpty(nameAttr))
                    {
                        ExtendedProperty.SetValue((IComponent)instance, ExtendedProperty.Id,
                          new ComponentIdentity(nameAttr));
                    }

                    if (navigator.HasChildren)
                    {
                        navigator.MoveToFirstChild();
                        do
                        {
                            // Scope comes from a child element named Scope, parsed from its Value.
                            // Enum.Parse throws on null or unknown text.
                            if (navigator.Name == SCOPE_ATTRIBUTE)
                            {
                                string val = SerializationHelper.GetAttributeValue(navigator, VALUE_ATTRIBUTE, null);
                                ConnectableScope scope = (ConnectableScope)Enum.Parse(typeof(ConnectableScope), val);
                                ExtendedProperty.SetValue((IComponent)instance, ExtendedProperty.Scope, scope);
                                break;
                            }
                        } while (navigator.MoveToNext());
                        navigator.MoveToParent();
                    }
                }
            }
        }

        /// <summary>
        /// Fixes up component references.
        /// </summary>
        /// <param name="components">Collection of components to fix up references for.</param>
        /// <param name="owner">Owner component.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>
        private static void FixupComponentReferences(ComponentCollection components, IComponent owner,
          SerializerReadData data)
        {
            // Each queued reference is resolved by site name, checking the owner first and then
            // the collection.
            foreach (Reference reference in data.References)
            {
                IComponent component;
                if (owner.Site != null && owner.Site.Name == reference.ComponentName)
                {
                    component = owner;
                }
                else
                {
                    component = components[reference.ComponentName];
                }

                // Targets that are ComponentTypeInfo are skipped without assignment.
                if (component is ComponentTypeInfo) // A reference to the ComponentType.
                {
                    continue;
                }
                else if (component != null)
                {
                    PropertyDescriptor prop = TypeDescriptor.GetProperties(reference.Instance)[reference.PropertyName];
                    if (prop != null)
                    {
                        // List properties get the component appended unless the reference was
                        // recorded as a whole-property reference. Anything else is assigned with
                        // SetValue.
                        if (IsList(prop.PropertyType) && reference.ReferenceType != ComponentReferenceType.Property)
                        {
                            object list = prop.GetValue(reference.Instance);
                            try
                            {
                                // Index -1 lets arrays take the first free slot, and lists skip a
                                // component already present.
                                AddListItem(list, component, -1);
                            }
                            catch (Exception ee)
                            {
                                ee = ee.GetRealException();

                                string message = "Failed to add fixup component reference to the list: " + ee.Message;
                                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                                data.Errors.Add(new BaseApplicationException(message, ee));

                                if (ee is SerializerException && ((SerializerException)ee).Severity ==
                                  SerializerExceptionSeverity.Catastrophic)
                                {
                                    Diagnostic.PublishException(ee);
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                prop.SetValue(reference.Instance, component);
                            }
                            catch (Exception ee)
                            {
                                ee = ee.GetRealException();

                                string message = "Failed to fixup component reference: " + ee.Message;
                                Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                                data.Errors.Add(new BaseApplicationException(message, ee));

                                if (ee is SerializerException && ((SerializerException)ee).Severity ==
                                  SerializerExceptionSeverity.Catastrophic)
                                {
                                    Diagnostic.PublishException(ee);
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        string message = string.Format("Cannot find property {0} on {1}", reference.PropertyName,
                          reference.Instance.GetType().FullName);
                        Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                        data.Errors.Add(message);
                    }
                }
                else
                {
                    // Unresolved names are recorded as errors, and the property keeps its previous
                    // value.
                    string message = string.Format("Cannot resolve component {0} referenced by {1}.{2}",
                      reference.ComponentName, reference.Instance.GetType().FullName, reference.PropertyName);
                    Diagnostic.TraceError(TraceCategory.SERIALIZATION, message);

                    data.Errors.Add(message);
                }
            }
        }

        /// <summary>
        /// Adds errors from <see cref="SerializerReadData"/> to the list of errors.
        /// </summary>
        /// <param name="errors">List of errors.</param>
        /// <param name="data"><see cref="SerializerReadData"/> containing all the needed data.</param>        
        private static void AddErrors(ArrayList errors, SerializerReadData data)
        {
            if (data.Errors.Count == 0)
            {
                return;
            }

            // Duplicate exceptions with the same message are filtered out (so that an endless sequenece of the
            // same exceptions won't crash the server).
            ArrayList temp = new ArrayList(data.Errors.Count);

            // Exceptions are deduplicated by message text, and other entries such as strings by
            // Equals through ArrayList.Contains. For example, three exceptions with the same
            // message collapse to the first one.
            foreach (object obj in data.Errors)
            {
                if (obj is Exception)
                {
                    Exception se = (Exception)obj;
                    bool exists = false;
                    foreach (object keptError in temp)
                    {
                        if (keptError is Exception)
                        {
                            Exception keptException = (Exception)keptError;
                            if (keptException.Message == se.Message)
                            {
                                exists = true;
                                break;
                            }
                        }
                    }

                    if (!exists)
                    {
                        temp.Add(obj);
                    }
                }
                else if (!temp.Contains(obj))
                {
                    temp.Add(obj);
                }
            }

            // errors must be non-null whenever data holds errors, since AddRange is called on it.
            errors.AddRange(temp);
        }
        #endregion Deserialization Part
        
        /// <summary>
        /// This filter is passed to every property lookup in GetProperties. DesignOnlyAttribute.No
        /// matches properties not marked DesignOnly(true), so design-only properties are never
        /// written through that path.
        /// </summary>
        private static Attribute[] mPropertyAttributes = new Attribute[]
          {
            DesignOnlyAttribute.No
          };
    }
}
