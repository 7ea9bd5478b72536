/*
 * Records design-time objects, single properties and child-control lists as XML snapshots, then
 * replays them to recreate or restore components, mostly during undo. AddObject and AddMember
 * append SerializationData entries to a shared list while the store is open, and Close or Save
 * sets a flag that makes any later add throw. The private Deserialize walks those entries in
 * insertion order. During an undo it finds existing instances by unique identity through the
 * component index service; otherwise it builds new ones through CreateInstance, then raises change
 * notifications and post-undo callbacks. UndoComponentCreator lets the XML reader bind component
 * references to components already in the target's container, and DesignerSerializationOptions
 * carries flags handed in through AddObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Design;

/// <summary>
/// Implementation of a <see cref="SerializationStore"/> provided as a service by the <see cref="DesignerHost"/>.
/// </summary>
[global::System.Serializable]
[Torrovio.RaltaRix.Service(typeof(DesignerComponentSerializationStore), ServiceType.Service, SupportedContainers.DesignerHost)]
public class DesignerComponentSerializationStore : SerializationStore, global::System.Runtime.Serialization.ISerializable
{
    #region Constants
    /// <summary>
    /// Name of the wrapper element that AddObject puts around each object snapshot; CreateInstance
    /// and RestoreAllProperties read the snapshot back as its first child element.
    /// </summary>
    private const string ROOT_NODE = "root";
    /// <summary>
    /// Attribute on the wrapper element, written as "True" or "False"; CreateInstance uses it to
    /// decide whether to hand back the raw XML node instead of an instance.
    /// </summary>
    private const string RETURN_XML_ATTRIB = "returnXml";
    /// <summary>
    /// Used both as the element name of a control-list snapshot and as the property name looked up
    /// in AddControlToParent.
    /// </summary>
    private const string CONTROL_LIST_NODE = "Controls";
    /// <summary>
    /// Attribute on each child element of a control-list snapshot, holding that child's unique id.
    /// </summary>
    private const string ID_ATTRIB = "id";
    #endregion

    #region Private/Internal Fields/Properties
    /// <summary>
    /// Assigned only by the public constructor; the serialization constructor leaves it null.
    /// </summary>
    private readonly ISerializerService mSerializerService;
    /// <summary>
    /// Entries are replayed by Deserialize in the order they were added here.
    /// </summary>
    private readonly List<SerializationData> mData = new(4);
    /// <summary>
    /// Captured when AddObject receives a DesignerSerializationOptions instance; null means
    /// ReturnXml is treated as false and RestoreId as true.
    /// </summary>
    private DesignerSerializationOptions mOptions;
    /// <summary>
    /// Set by Close and Save; once true, AddObject and AddMember throw InvalidOperationException.
    /// It is persisted by GetObjectData.
    /// </summary>
    private bool mClosed;
    /// <summary>
    /// Filled lazily with an empty array by the Errors getter and cleared on dispose.
    /// </summary>
    private ICollection mErrors;
    /// <summary>
    /// Resolved from the service provider the first time PostUndo runs, then reused.
    /// </summary>
    private UndoMonitor mUndoMonitor;
    #endregion

    #region Constructor
    /// <include file='Docs\DesignerComponentSerializationStore.xml' path='docs/add[@name="ctor(IServiceProvider)"]/*' />
    public DesignerComponentSerializationStore(ISerializerService serializerService)
    {
        mSerializerService = serializerService;
    }

    /// <summary>
    /// Restores the closed flag, the entry list and the options under the same keys GetObjectData
    /// writes, so the two must stay in step.
    /// </summary>
    private DesignerComponentSerializationStore(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
    {
        mClosed = (bool)info.GetValue("Closed", typeof(bool));
        mData = (List<SerializationData>)info.GetValue("Data", typeof(List<SerializationData>));
        mOptions = (DesignerSerializationOptions)info.GetValue("Options", typeof(DesignerSerializationOptions));
    }
    #endregion

    #region Dispose
    /// <summary>
    /// <see cref="SerializationStore"/>
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Only managed state is released, and only on an explicit dispose.
        if (disposing)
            mErrors = null;

        base.Dispose(disposing);
    }

    /// <summary>
    /// Only the closed flag, entries and options are persisted; the serializer service, error list
    /// and cached undo monitor are not.
    /// </summary>
    void global::System.Runtime.Serialization.ISerializable.GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
    {
        info.AddValue("Closed", mClosed);
        info.AddValue("Data", mData);
        info.AddValue("Options", mOptions);
    }
    #endregion

    #region SerializationStore Members

    /// <summary>
    /// <see cref="SerializationStore"/>
    /// </summary>
    public override ICollection Errors
    {
        get
        {
            if (mErrors == null)
                mErrors = new object[0];

            // Returns a copy so callers cannot change the internal collection; with no errors this
            // is a zero-length array.
            object[] errors = new object[mErrors.Count];
            mErrors.CopyTo(errors, 0);
            return errors;
        }
    }

    /// <summary>
    /// <see cref="SerializationStore"/>
    /// </summary>
    public override void Save(Stream stream)
    {
        // Saving only closes the store; the recorded entries stay in memory in mData.
        Close();
    }

    /// <summary>
    /// <see cref="SerializationStore"/>
    /// </summary>
    public override void Close()
    {
        mClosed = true;
    }

    #endregion

    #region Private/Internal Methods

    #region Serialize

    /// <summary>
    /// Serializes the specified value to the serialization store. <see cref="Serialize"/> only serializes
    /// as much of the object as it needs to recreate it when you call the <see cref="DesignerLoader.Deserialize"/> method.
    /// Note: This Method differs slightly from the Base class's Version in that it allows for the serialization store
    /// to duplicate the supplied component, that issomething the original was not capable of.  In an effort to
    /// possibly avoid this problem this component identifies its components by using a UniqueId feature.
    /// </summary>
    /// <param name="serviceProvider">They service provider to query for services.</param>
    /// <param name="value">The object to serialize to the serialization store.</param>
    internal void AddObject(IServiceProvider serviceProvider, object value)
    {
        // Adding after Close or Save is rejected.
        if (mClosed)
            throw new InvalidOperationException();

        // An options object is taken as configuration, not serialized. Because ReturnXml is read
        // when each later object is written, options must be added before the objects they should
        // affect.
        if (value is DesignerSerializationOptions)
        {
            mOptions = (DesignerSerializationOptions)value;
            return;
        }
        // The null check comes after the options branch, so options can be passed in without a
        // service provider.
        if (serviceProvider == null)
            throw new ArgumentNullException("serviceProvider");

        var host = serviceProvider.GetService<IDesignerHost>(true);

        var doc = new XmlDocument();
        var root = doc.CreateElement(ROOT_NODE);
        var attribute = doc.CreateAttribute(RETURN_XML_ATTRIB);
        // With no options this writes "False"; with options whose ReturnXml is true it writes
        // "True", which CreateInstance later parses with Convert.ToBoolean.
        attribute.Value = (mOptions != null && mOptions.ReturnXml).ToString();
        root.Attributes.Append(attribute);

        var writeData = new SerializerWriteData(host, doc, true, host.RootComponent, host.Container)
        {
            Flags = SerializationFlags.SuppressTopLevelId
        };
        var node = Serializer.WriteObject(value, true, writeData);
        // A null result from the writer means nothing is recorded for this value.
        if (node == null)
            return;

        // The name comes from the component's site; unsited components and non-components give
        // null, which SerializationData stores as an empty string.
        string name = null;
        if (value is IComponent && ((IComponent)value).Site != null)
            name = ((IComponent)value).Site.Name;

        // The stored text is the whole wrapper, for example a root element with returnXml="False"
        // around the object's node, so readers can load it directly and take the first child
        // element.
        root.AppendChild(node);
        var data = new SerializationData(SerializationDataType.Object, name, root.OuterXml, value, host.RootComponent);
        mData.Add(data);
    }

    /// <summary>
    /// Serializes the specified member to the serialization store.  A member is typically used to update
    /// a single property on a previously serialized component.  Currently <see cref="AddMember"/> only
    /// supports properties.
    /// </summary>
    /// <param name="serviceProvider">They service provider to query for services.</param>
    /// <param name="value">The object to serialize to the serialization store.</param>
    /// <param name="member">The member to of value to be serialized.</param>
    internal void AddMember(IServiceProvider serviceProvider, object value, MemberDescriptor member)
    {
        if (mClosed)
            throw new InvalidOperationException();

        if (serviceProvider == null)
            throw new ArgumentNullException("serviceProvider");

        // Members that are not properties are ignored, as are properties hidden from serialization
        // below.
        if (!(member is PropertyDescriptor))
            return;

        var prop = (PropertyDescriptor)member;
        if (prop.SerializationVisibility == DesignerSerializationVisibility.Hidden)
            return;

        var host = serviceProvider.GetService<IDesignerHost>(true);

        SerializationDataType dataType;
        // A property counts as a control list if its type is a ControlCollection or if it carries
        // ControlListAttribute; such entries store child ids instead of property values.
        var list = prop.Attributes[typeof(ControlListAttribute)] as ControlListAttribute;
        if (typeof(Control.ControlCollection).IsAssignableFrom(prop.PropertyType) || list != null) // For UserControl (System.Windows.Forms.UserControl.ControlCollection)
            dataType = SerializationDataType.Controls;
        else
            dataType = SerializationDataType.Member;

        XmlNode node = null;
        if (dataType == SerializationDataType.Member)
        {
            // Only the named property is written, because of SpecifiedPropertiesOnly. The
            // resulting node has no wrapper, so RestoreProperty adds one before parsing.
            var data = new SerializerWriteData(host, new XmlDocument(), true, host.RootComponent, host.Container)
            {
                Flags = SerializationFlags.SuppressTopLevelId | SerializationFlags.SerializeUndoOnlyObjects | SerializationFlags.SpecifiedPropertiesOnly
            };
            data.SpecifiedProperties.Add(prop.Name);
            node = Serializer.WriteObject(value, false, data);
        }
        else //SerializationDataType.Controls
        {
            var doc = new XmlDocument();
            // If the property value is not an IList, node stays null and no entry is added.
            var controlList = prop.GetValue(value) as IList;
            if (controlList != null)
            {
                // The Controls element becomes the document element, so Deserialize can find it
                // with SelectSingleNode from the document. Two children give a Controls element
                // holding two Control elements, each with an id attribute, in list order.
                node = doc.CreateElement(CONTROL_LIST_NODE);
                doc.AppendChild(node);

                // Each item is cast to IComponent by the foreach, so a list item that is not a
                // component throws InvalidCastException.
                foreach (IComponent comp in controlList)
                {
                    var uniqueId = ExtendedProperty.GetUniqueId(comp);

                    var control = doc.CreateElement("Control");
                    XmlAttribute attribute = doc.CreateAttribute(ID_ATTRIB);
                    attribute.Value = uniqueId.ToString();
                    control.Attributes.Append(attribute);
                    node.AppendChild(control);
                }
            }
        }


        if (node == null)
            return;

        // The property name is stored as the entry name so Deserialize can look the property up
        // again with TypeDescriptor.
        var serData = new SerializationData(dataType, prop.Name, node.OuterXml, value, host.RootComponent);
        mData.Add(serData);
    }

    #endregion

    #region Deserialize
    /// <summary>
    /// Deserializes the contents of the serialization store, returning a collection of objects that were deserialized.
    /// The first time a serialization store is deserialized, all of its contents are added to the container.  For
    /// each subsequent deserialization, the contents of the deserialized objects are applied to the objects with
    /// the same names in the container, and any properties that were modified since the last call is reverted to
    /// its previous value.
    /// </summary>
    /// <param name="serviceProvider">They service provider to query for services.</param>
    /// <returns>The collection of objects deserialized from the store.</returns>
    internal ICollection Deserialize(IServiceProvider serviceProvider)
    {
        // Adds to no container and does not recycle instances; whether existing instances are
        // reused is still decided inside by the undo state.
        return Deserialize(serviceProvider, null, false, true, true);
    }

    /// <summary>
    /// Deserializes the contents of the serialization store, returning a collection of objects that were deserialized.
    /// Deserialized objects are immediately added to the specified container.  This method can only be used once for
    /// each serialization store, and objects can only be recycled using the <see cref="DeserializeTo"/> method.
    /// </summary>
    /// <param name="serviceProvider">They service provider to query for services.</param>
    /// <param name="container">The container to add objects to.  This container must be empty.</param>
    /// <returns>The collection of objects deserialized from the store.</returns>
    internal ICollection Deserialize(IServiceProvider serviceProvider, IContainer container)
    {
        return Deserialize(serviceProvider, container, false, true, true);
    }

    /// <summary>
    /// Deserializes the contents of the serialization store, restoring the recycled instance state into the component
    /// instances in the specified container.
    /// </summary>
    /// <param name="serviceProvider">They service provider to query for services.</param>
    /// <param name="container">The container to search for objects and add new ones to.</param>
    /// <param name="validateRecycledTypes">Determines whether or not object types should be validated.</param>
    /// <param name="applyDefaults">True if default property values should be applied in addition to property values.</param>
    internal void DeserializeTo(IServiceProvider serviceProvider, IContainer container, bool validateRecycledTypes, bool applyDefaults)
    {
        // Same replay as Deserialize, but with recycleInstances passed as true and the caller's
        // validation and default flags.
        Deserialize(serviceProvider, container, true, validateRecycledTypes, applyDefaults);
    }

    /// <summary>
    /// <see cref="PostUndo"/>
    /// </summary>
    private void PostUndo(IDesignerHost host, object obj, PropertyDescriptor prop, UndoType undoType, IServiceProvider serviceProvider)
    {
        // The monitor is resolved once and cached in mUndoMonitor.
        if (mUndoMonitor == null)
            mUndoMonitor = serviceProvider.GetService<UndoMonitor>(true);

        // The operation is always recorded with the monitor before any handler is called. Handlers
        // are then tried in order: the object, its designer, then the root component or the root's
        // designer. The first two stop the search when they match.
        mUndoMonitor.AddUndoOperation(obj, prop, undoType);
        if (obj is IPostUndo)
        {
            ((IPostUndo)obj).OnUndo(this, obj, prop, undoType, serviceProvider);
            return;
        }
        if (obj is IComponent)
        {
            var designer = (host as IDesignerHost).GetDesigner((IComponent)obj);
            if (designer is IPostUndo)
            {
                ((IPostUndo)designer).OnUndo(this, obj, prop, undoType, serviceProvider);
                return;
            }
        }
        // The root is asked only for objects other than itself. If the root is the object and
        // neither it nor its designer implements IPostUndo, only the monitor learns of the undo.
        if (obj != host.RootComponent)
        {
            if (host.RootComponent is IPostUndo)
            {
                ((IPostUndo)host.RootComponent).OnUndo(this, obj, prop, undoType, serviceProvider);
            }
            else
            {
                var designer = (host as IDesignerHost).GetDesigner(host.RootComponent);
                if (designer is IPostUndo)
                {
                    ((IPostUndo)designer).OnUndo(this, obj, prop, undoType, serviceProvider);
                }
            }
        }
    }

    /// <summary>
    /// <see cref="SerializationData"/>
    /// </summary>
    [global::System.Serializable]
    [DebuggerDisplay("Type = {Type}, DataType = {DataType}, Name = {Name}, Id = {Id}")]
    private class SerializationData
    {
        /// <summary>
        /// Public fields on a serializable class, so every value here travels with the store when
        /// it is serialized.
        /// </summary>
        public SerializationDataType DataType;
        public string Name;
        public string XmlContents;
        /// <summary>
        /// Id comes from ExtendedProperty.GetId and UniqueId from GetUniqueId. Deserialize finds
        /// instances by UniqueId and, during undo, reapplies Id with ForceSetId.
        /// </summary>
        public string Id;
        public string UniqueId;
        /// <summary>
        /// Full type name, resolved through ITypeResolutionService when CreateInstance has to build
        /// a new instance.
        /// </summary>
        public string Type;
        /// <summary>
        /// Identify the root component that was current when the entry was made.
        /// </summary>
        public string RootId;
        public string RootType;

        /// <summary>
        /// Parameterless constructor, leaving all fields at their defaults.
        /// </summary>
        public SerializationData()
        {
        }

        public SerializationData(SerializationDataType dataType, string name, string xmlContents, object value, IComponent rootComponent)
        {
            DataType = dataType;
            // A null name is normalized to an empty string.
            Name = name != null ? name : string.Empty;
            XmlContents = xmlContents;
            //Get the Root Info
            RootId = (ExtendedProperty.GetUniqueId(rootComponent)).ToString();
            RootType = rootComponent.GetType().FullName;
            //get the Info for this store
            Id = value is IComponent ? ExtendedProperty.GetId((IComponent)value).ToString() : string.Empty;
            UniqueId = value is IComponent ? ExtendedProperty.GetUniqueId((IComponent)value).ToString() : string.Empty;
            // The value must not be null, because GetType is called on it.
            Type = value.GetType().FullName;
        }
    }

    /// <summary>
    /// The SerializationDataType enum.
    /// </summary>
    [global::System.Serializable]
    internal enum SerializationDataType
    {
        /// <summary>
        /// Object entries hold a whole object, Member entries one property value, and Controls
        /// entries the ids of a control list's children.
        /// </summary>
        Object, Member, Controls
    }

    /// <summary>
    /// RestoreProperty
    /// </summary>
    private void RestoreProperty(IComponent comp, string id, IServiceProvider serviceProvider, SerializationData data, string propName)
    {
        //must set up the xml document like this because we are using InnerXml, we need to parse from the
        //root node for the xmlSerialiation Code
        var tempString = "<root>" + data.XmlContents + "</root>";
        // The member XML was stored without a wrapper, so it is wrapped here, and SelectSingleNode
        // takes the first child element, which is the property node.
        var doc = new XmlDocument();
        doc.LoadXml(tempString);
        var propNode = doc.DocumentElement.SelectSingleNode("*");

        try
        {
            var compCreator = new UndoComponentCreator(comp);
            var readData = new SerializerReadData(serviceProvider, null, compCreator)
            {
                Flags = SerializationFlags.SpecifiedPropertiesOnly | SerializationFlags.SerializeUndoOnlyObjects
            };
            readData.SpecifiedProperties.Add(propName);

            // If the component's type carries RequiresUniqueNameAttribute with RequiresUniqueName
            // false, its Id string is passed to the reader as the unique id; otherwise an empty
            // string is passed. This matches how UndoComponentCreator keys such components by Id
            // instead of by site name.
            var requiresUniqueName = comp.GetType().GetCustomAttribute<RequiresUniqueNameAttribute>();

            var uniqueId = requiresUniqueName != null && !requiresUniqueName.RequiresUniqueName
                ? id
                : string.Empty;
            Serializer.ReadObject(propNode.CreateNavigator(), false, false, compCreator, null, uniqueId, true, readData);
        }
        catch (Exception ex)
        {
            // The failure is published and then rethrown with throw, which keeps the original
            // stack trace.
            Diagnostic.PublishException(ex);
            throw;
        }
    }

    /// <summary>
    /// RestoreAllProperties
    /// </summary>
    private void RestoreAllProperties(IComponent comp, IServiceProvider serviceProvider, SerializationData data)
    {
        // Object entries were stored already wrapped by AddObject, so the XML loads as it is.
        var doc = new XmlDocument();
        doc.LoadXml(data.XmlContents);
        var propNode = doc.DocumentElement.SelectSingleNode("*");

        try
        {
            var compCreator = new UndoComponentCreator(comp);
            var readData = new SerializerReadData(serviceProvider, null, compCreator)
            {
                Flags = SerializationFlags.SerializeUndoOnlyObjects
            };
            // Unlike RestoreProperty, no property filter is set, so every property the snapshot
            // holds is applied to the existing component.
            Serializer.ReadObject(propNode.CreateNavigator(), false, false, compCreator, null, string.Empty, true, readData);
        }
        catch (Exception ex)
        {
            Diagnostic.PublishException(ex);
            throw;
        }
    }

        /// <summary>
    /// CreateInstance
    /// </summary>
    private void CreateInstance(ref object comp, IServiceProvider serviceProvider, SerializationData data, out XmlNode node)
    {
        var doc = new XmlDocument();
        doc.LoadXml(data.XmlContents);

        // A missing attribute counts as false; "True" or "False" is parsed by Convert.ToBoolean.
        var returnXml = doc.DocumentElement.Attributes[RETURN_XML_ATTRIB];
        var returnResult = returnXml != null && Convert.ToBoolean(returnXml.Value);

        node = doc.DocumentElement.SelectSingleNode("*");
        // In XML mode comp is left unchanged and the snapshot node goes back to the caller, which
        // adds it to the results instead of an instance.
        if (returnResult)
            return;

        var typeService = serviceProvider.GetService<ITypeResolutionService>(true);
        var type = typeService.GetType(data.Type);
        // Whether the caller supplied an instance is recorded before one may be created below.
        bool instanceProvided = comp != null;

        // If the type cannot be resolved, comp stays null and the last branch builds the object
        // from the XML.
        if (comp == null && type != null)
            comp = Activator.CreateInstance(type);

        // Types with custom serialization read their own XML into the instance, whether supplied
        // or newly created.
        if (type != null && typeof(ICustomSerialization).IsAssignableFrom(type))
        {
            ((ICustomSerialization)comp).Deserialize(node.CreateNavigator(), serviceProvider);
        }
        else if (instanceProvided && comp is IComponent)
        {
            var compCreator = new UndoComponentCreator((IComponent)comp);
            var readData = new SerializerReadData(serviceProvider, null, compCreator);
            // A supplied component is filled in place through an UndoComponentCreator that binds
            // references to existing components.
            Serializer.ReadObject(node.CreateNavigator(), false, false, compCreator, null, string.Empty, true, readData);
        }
        else
        {
            // For a type without custom serialization, the instance created above is replaced by
            // the one the reader returns.
            comp = Serializer.ReadObject(node.CreateNavigator(), false, serviceProvider);
        }
        // The node is cleared on every instance path, so the caller sees a node only in XML mode.
        node = null;
    }

    /// <summary>
    /// AddControlToParent
    /// </summary>
    private void AddControlToParent(IDesignerHost host, IComponentChangeService compChangeService, Control control)
    {
        // The paste handler is looked for first on the root designer, then as a service.
        var serverHost = host.GetDesigner(host.RootComponent) as ICopyPasteSerialization;
        if (serverHost == null)
            serverHost = host.GetService<ICopyPasteSerialization>(false);

        // Controls are parented here only while a paste deserialization is in progress; otherwise
        // nothing happens.
        if (serverHost == null || !serverHost.PasteDeserializationInProgress)
            return;

        var parent = GetControlParent(host, control);
        // A missing parent, or a parent that resolves to the control itself, stops the add.
        if (parent == null || parent == control)
            return;

        //based on TypeDescriptor.GetProperties("Controls") to avoid hard reference to the UserControl.ControlCollection
        // For UserControl (System.Windows.Forms.UserControl.ControlCollection)
        var prop = TypeDescriptor.GetProperties(parent)[CONTROL_LIST_NODE];
        // The changing and changed notifications bracket the add so listeners see it as a change
        // to the parent's Controls property; the changed call passes null as the old value and the
        // collection as the new one.
        compChangeService.OnComponentChanging(parent, prop);
        parent.Controls.Add(control);
        compChangeService.OnComponentChanged(parent, prop, null, parent.Controls);
    }

    /// <summary>
    /// GetControlParent
    /// </summary>
    private Control GetControlParent(IDesignerHost host, Control control)
    {
        // The primary selection is used when it is a different control whose designer is a
        // ParentControlDesigner. Otherwise its parent is used, and the root component is the
        // fallback. A selected button on a panel, for example, gives the panel.
        var selService = host.GetService<ISelectionService>(true);
        var newParent = selService.PrimarySelection as Control;

        if (newParent != null && newParent != control)
        {
            var newParentDesigner = host.GetDesigner(newParent);
            if (newParentDesigner is ParentControlDesigner)
                return newParent;

            if (newParent.Parent != null)
                return newParent.Parent;
        }
        return host.RootComponent as Control;
    }

    /// <summary>
    /// Deserialize
    /// </summary>
    private ICollection Deserialize(IServiceProvider serviceProvider, IContainer container, bool recycleInstances, bool validateRecycledTypes, bool applyDefaults)
    {
        if (serviceProvider == null)
            throw new ArgumentNullException("serviceProvider");

        var host = serviceProvider.GetService<IDesignerHost>(true);
        var indexService = serviceProvider.GetService<IComponentIndexService>(true);
        var typeService = serviceProvider.GetService<ITypeResolutionService>(true);
        ArrayList dataList = new ArrayList(4);

        var restoreId = mOptions == null || mOptions.RestoreId;

        // Custom info from the options, if any, is always the first item in the returned
        // collection.
        if (mOptions != null && mOptions.Info != null)
            dataList.Add(mOptions.Info);

        var undoEngine = serviceProvider.GetService(typeof(UndoEngine)) as UndoEngine;
        // Recycling is on only when an UndoEngine is registered and an undo is running. It
        // controls reusing existing instances, ForceSetId and PostUndo calls.
        bool recycle = undoEngine != null && undoEngine.UndoInProgress;

        // Resolved on first need and shared across all entries in this pass.
        IComponentChangeService compChangeService = null;
        try
        {
            foreach (var data in mData)
            {
                ComponentIdentity id;
                switch (data.DataType)
                {
                    case SerializationDataType.Object:
                        {
                            id = new ComponentIdentity(data.UniqueId);
                            object instance = null;
                            XmlNode node = null;
                            UndoType undoType;
                            if (recycle)
                            {
                                // Existing instances are found by unique identity.
                                // IDesignComponent instances are never recreated.
                                instance = indexService.GetInstance(id);
                                if (instance != null && !(instance is IDesignComponent))
                                {
                                    // A type marked RecreateOnUndo with Recreate true is destroyed
                                    // and rebuilt. The delete confirmation is suppressed around
                                    // the destroy, and the finally block turns it back on even if
                                    // the destroy throws.
                                    var recreate = HierarchyHelper.GetSingleAttribute(instance.GetType(), typeof(RecreateOnUndoAttribute), true) as RecreateOnUndoAttribute;
                                    if (recreate != null && recreate.Recreate)
                                    {
                                        DesignerHostHelper.BeginSuppressDeleteConfirmation();
                                        try
                                        {
                                            DesignerHostHelper.DestroyComponent(host, (IComponent)instance);
                                        }
                                        finally
                                        {
                                            DesignerHostHelper.EndSuppressDeleteConfirmation();
                                        }
                                        instance = null;
                                    }
                                }
                            }
                            // A missing instance leads to creation and an AddObject undo type; an
                            // existing one gets a FullRestore of its properties.
                            if (instance == null)
                            {
                                undoType = UndoType.AddObject;
                                // The host serves as the service provider for type resolution and
                                // reading.
                                CreateInstance(ref instance, host, data, out node);
                            }
                            else
                            {
                                undoType = UndoType.FullRestore;
                            }

                            if (instance is IComponent)
                            {
                                // Added to the container only when the caller supplied one.
                                container?.Add((IComponent)instance);
                                if (undoType == UndoType.FullRestore)
                                {
                                    RestoreAllProperties((IComponent)instance, host, data);
                                }
                                // Reapplies the recorded Id during undo. This requires the root
                                // component to implement IDesignComponent; otherwise the cast
                                // throws.
                                if (recycle)
                                {
                                    ((IDesignComponent)host.RootComponent).ForceSetId((IComponent)instance, new ComponentIdentity(data.Id));
                                }
                            }
                            if (instance is IComponent)
                            {
                                //fix for DPM5507
                                if (!recycle && undoType == UndoType.AddObject)
                                {
                                    var control = instance as Control;
                                    if (control != null)
                                    {
                                        if (compChangeService == null)
                                            compChangeService = serviceProvider.GetService<IComponentChangeService>(true);

                                        AddControlToParent(host, compChangeService, control);
                                    }
                                }
                                if (compChangeService == null)
                                    compChangeService = serviceProvider.GetService<IComponentChangeService>(true);

                                // Every component instance raises changed notifications for its
                                // child-control lists, recursively.
                                SendControlListChanged((IComponent)instance, compChangeService);
                            }
                            // The instance is null in XML mode, and then the node is added. The
                            // added node is null if the reader returned no object.
                            if (instance != null)
                            {
                                if (recycle)
                                {
                                    PostUndo(host, instance, null, undoType, serviceProvider);
                                }
                                dataList.Add(instance);
                            }
                            else
                            {
                                dataList.Add(node);
                            }
                            break;
                        }
                    case SerializationDataType.Member:
                        {
                            id = new ComponentIdentity(data.UniqueId);
                            // Entries with a null or empty identity, such as those from
                            // non-component values, are skipped.
                            if (!ComponentIdentity.IsNullOrEmpty(id))
                            {
                                var instance = indexService.GetInstance(id);
                                // An id not found in the index is skipped without error.
                                if (instance != null)
                                {
                                    if (!(instance is IComponent))
                                        throw new InvalidCastException("Members can only be be restored on Components.");

                                    RestoreProperty((IComponent)instance, data.Id, host, data, data.Name);
                                    // The descriptor is looked up after the restore only to pass
                                    // to PostUndo; it is null if no property has that name.
                                    PropertyDescriptor prop = TypeDescriptor.GetProperties(instance)[data.Name];
                                    if (recycle)
                                    {
                                        PostUndo(host, instance, prop, UndoType.PropertyChange, serviceProvider);
                                    }
                                }
                            }
                            break;
                        }
                    case SerializationDataType.Controls:
                        {
                            id = new ComponentIdentity(data.UniqueId);
                            if (!ComponentIdentity.IsNullOrEmpty(id))
                            {
                                var instance = indexService.GetInstance(id);
                                if (instance != null)
                                {
                                    #region SerializationDataType.Controls
                                    PropertyDescriptor prop = TypeDescriptor.GetProperties(instance)[data.Name];
                                    if (prop != null)
                                    {
                                        if (compChangeService == null)
                                            compChangeService = serviceProvider.GetService<IComponentChangeService>(true);

                                        var xDoc = new XmlDocument();
                                        xDoc.LoadXml(data.XmlContents);
                                        // Finds the Controls element that AddMember made the
                                        // document element.
                                        var controlNodes = xDoc.SelectSingleNode(CONTROL_LIST_NODE);
                                        if (controlNodes == null)
                                            throw new BaseApplicationException("Processing ControlList but Controls node is missing");

                                        var controls = prop.GetValue(instance) as IList;
                                        if (controls != null)
                                        {
                                            // The list is cleared and rebuilt in stored order. Ids
                                            // not in the index are dropped, and repeats are added
                                            // once, so stored ids a, b, a rebuild as a, b.
                                            controls.Clear();
                                            foreach (XmlNode controlNode in controlNodes.ChildNodes)
                                            {
                                                // A child element without an id attribute makes this
                                                // throw NullReferenceException.
                                                var uniqueId = new ComponentIdentity(controlNode.Attributes[ID_ATTRIB].Value);
                                                var control = indexService.GetInstance(uniqueId);
                                                if (control != null && !controls.Contains(control))
                                                    controls.Add(control);
                                            }
                                        }
                                        // The changed notification is raised even if the property
                                        // value was not an IList.
                                        compChangeService.OnComponentChanged(instance, prop, null, null);

                                        if (recycle)
                                        {
                                            PostUndo(host, instance, prop, UndoType.PropertyChange, serviceProvider);
                                        }
                                    }
                                    #endregion
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

        }
        catch (Exception ex)
        {
            // The error is published and rethrown. Entries processed before the failure stay
            // applied.
            RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
            throw;
        }

        // The result holds the options info first, if any, then one instance or node per Object
        // entry; Member and Controls entries add nothing.
        return dataList;
    }

    /// <summary>
    /// SendControlListChanged
    /// </summary>
    private void SendControlListChanged(IComponent component, IComponentChangeService compChangeService)
    {
        // Recursion stops at components that have no child list or an empty one.
        IList children = HierarchyHelper.GetControlList(component);
        if (children == null || children.Count == 0)
            return;

        var prop = HierarchyHelper.GetControlListProp(component);

        // A parent is notified before its children, depth first.
        compChangeService.OnComponentChanged(component, prop, null, children);
        foreach (IComponent child in children)
        {
            SendControlListChanged(child, compChangeService);
        }
    }
    #endregion

    #endregion
}

/// <summary>
/// Defines a serialization/deserialization flush/update mechanism for a design time component.
/// </summary>
public class UndoComponentCreator : IComponentCreator
{
    /// <summary>
    /// Maps a lookup key to a component: the site name, or the Id string for components whose
    /// RequiresUniqueName is false.
    /// </summary>
    private readonly Hashtable mCompFromName = new(4);
    private readonly IComponent mComponent;
    private readonly ITypeResolutionService mTypeResolutionService;

    #region Constructor
    /// <summary>
    /// Creates a component creator that resolves components from the container of the given component.
    /// </summary>
    public UndoComponentCreator(IComponent component)
    {
        // A null component throws ArgumentNullException. The component must also be sited, since
        // its site provides type resolution.
        mComponent = component ?? throw new ArgumentNullException("component");
        mTypeResolutionService = ServiceProviderExtension.GetService<ITypeResolutionService>(mComponent.Site, true);

        // If the component is its own design component, it is registered under its site name
        // first. A container entry with the same key can overwrite it.
        var designComponent = HierarchyHelper.GetDesignComponentForInstance(component);
        if ((object)component == designComponent)
            mCompFromName[component.Site.Name] = component;

        // Every component in the design component's container is registered. When two share a key,
        // the later one wins.
        foreach (IComponent comp in ((IComponent)designComponent).Site.Container.Components)
        {
            var requiresUniqueName = comp.GetType().GetCustomAttribute<RequiresUniqueNameAttribute>();
            if (requiresUniqueName != null && !requiresUniqueName.RequiresUniqueName)
                mCompFromName[ExtendedProperty.GetId(comp).ToString()] = comp;
            else
                mCompFromName[comp.Site.Name] = comp;
        }
    }
    #endregion

    #region IComponentCreator Members
    /// <summary>
    /// Returns the requested type, or null if the type cannot be loaded.
    /// </summary>
    public Type GetType(string type)
    {
        return mTypeResolutionService.GetType(type);
    }

    /// <summary>
    /// Returns the requested type, or null if the type cannot be loaded.
    /// </summary>
    public Type GetType(string assembly, string typeName)
    {
        // The assembly name string is parsed and resolved through the type service; an unresolved
        // assembly gives null instead of throwing.
        var asmName = new AssemblyName(assembly);
        Assembly asm = mTypeResolutionService.GetAssembly(asmName);
        return asm?.GetType(typeName);
    }

    /// <summary>
    /// Creates an instance of the given type.
    /// </summary>
    public object CreateObject(Type objectClass)
    {
        // String is handled separately because it has no parameterless constructor; an empty
        // string is returned.
        if (objectClass == typeof(string))
            return string.Empty;

        return Activator.CreateInstance(objectClass);
    }

    /// <summary>
    /// Creates an instance of the given type.
    /// </summary>
    public object CreateObject(Type objectClass, object[] args)
    {
        // Null or empty arguments go to the parameterless overload, which keeps the string special
        // case.
        if (args == null || args.Length == 0)
            return CreateObject(objectClass);

        return Activator.CreateInstance(objectClass, args);
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public object CreateInstanceDescriptor(Type objectClass, MemberInfo member, object[] args, bool isComplete)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns an instance of the given component type.
    /// </summary>
    public IComponent CreateComponent(Type componentClass)
    {
        // Always creates a new instance; a type that is not an IComponent yields null.
        return Activator.CreateInstance(componentClass) as IComponent;
    }

    /// <summary>
    /// Returns an instance of the given component type.  It is the component creator's responsibility to resolve component name conflicts before returning.
    /// </summary>
    public IComponent CreateComponent(Type componentClass, string name)
    {
        // Named lookups never create anything. They only return components registered in the
        // constructor, and an unknown name throws NullReferenceException that includes the name.
        if (mCompFromName[name] == null)
            throw new NullReferenceException($"Could not get reference to component: {name}.");

        return (IComponent)mCompFromName[name];
    }
    #endregion

    #region IDesignerSerializationProvider Members
    /// <summary>
    /// Not supported.
    /// </summary>
    public IComponent CreateDesignComponent(Type type, string name)
    {
        throw new NotSupportedException();
    }

    #endregion

}

/// <summary>
/// Defines serialization options.
/// </summary>
[global::System.Serializable]
public class DesignerSerializationOptions : global::System.Runtime.Serialization.ISerializable
{
    #region Fields
    private bool mInstance;
    private bool mRestoreId;
    private bool mReturnXml;
    private object mInfo;
    #endregion

    #region Constructor
    /// <include file='Docs/DesignerSerializationOptions.xml' path='docs/add[@name="ctor"]/*' />
    public DesignerSerializationOptions(bool instance, bool restoreId, bool suppressUndoOperations, object info)
    {
        mInstance = instance;
        mRestoreId = restoreId;
        mInfo = info;
        // ReturnXml is taken from the suppressUndoOperations argument; AddObject writes it into
        // each object snapshot, and CreateInstance then returns XML instead of an instance.
        mReturnXml = suppressUndoOperations;
    }

    /// <summary>
    /// Restores Instance, RestoreId and Info under the keys GetObjectData writes.
    /// </summary>
    private DesignerSerializationOptions(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
    {
        mInstance = (bool)info.GetValue("Instance", typeof(bool));
        mRestoreId = (bool)info.GetValue("RestoreId", typeof(bool));
        mInfo = info.GetValue("Info", typeof(object));
    }

    #endregion

    #region Properties
    ///<summary>
    /// True if object objects are being serialized.
    ///</summary>
    public bool Instance { get { return mInstance; } }
    ///<summary>
    /// True if ComponentIds are being restored.
    ///</summary>
    public bool RestoreId { get { return mRestoreId; } }
    ///<summary>
    /// returns Xml and does not do actual serialization.
    ///</summary>
    public bool ReturnXml { get { return mReturnXml; } }
    ///<summary>
    /// Provided for use by custom serialization mechanisms.
    ///</summary>
    public object Info { get { return mInfo; } }

    /// <summary>
    /// The key names must match those read by the serialization constructor.
    /// </summary>
    void global::System.Runtime.Serialization.ISerializable.GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
    {
        info.AddValue("Instance", mInstance);
        info.AddValue("RestoreId", mRestoreId);
        info.AddValue("Info", mInfo);
    }
    #endregion

}
