/*
 * Describes a property whose name and type are known only at runtime, and routes reads and writes
 * through an IDynamicPropertyHandler using the property Name together with its Source. Initialize
 * binds the member to its provider. A value read by Deserialize is kept in mDeserializedValue and
 * pushed to the provider at once, when a sited provider outside design mode is bound, or else
 * later by Initialize. Serialize and Deserialize add alias, visibility, source, block type name
 * and tag attributes to the base XML element, plus an optional child node holding the value.
 * CodeDomData holds a decompressed copy of that element, which OnPostDeserialize replays through
 * Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Serialization;
using Torrovio.RaltaRix.Extensions;
using RaltaRix.Design;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Utils.Extensions;
using RaltaRix.TypeManagement;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// This is a member that represents a property that is known at runtime
  /// but not at compile time.
  /// </summary>
  [DesignerSerializer(typeof(CodeDomDataSerializer), typeof(CodeDomSerializer))]
  public class DynamicPropertyInfo : SerializablePropertyInfo, IDynamicMember, IPostRuntimeDeserialization, Torrovio.RaltaRix.ITorrovioMember, IMutableMember, ICodeDomDataProvider
  {
    /// <summary>
    /// Set only by Initialize. ComponentType, Serialize, ChangePropertyType and
    /// SerializeCodeDomData read it directly, so they expect Initialize to have run first.
    /// </summary>
    private IDynamicMemberProvider mMemberProvider;
    /// <summary>
    /// Alias shown alongside Name. An empty string means no alias, and AliasName then falls back to
    /// Name.
    /// </summary>
    private string mAliasName = string.Empty;
    private bool mIsSerializable = true;
    /// <summary>
    /// Controls whether Serialize writes the current value as a child node and whether Deserialize
    /// reads one back. It can be set only through the constructor or by Deserialize.
    /// </summary>
    private bool mShouldSerializeValue;
    /// <summary>
    /// Set at the end of every Deserialize call. Initialize uses it to decide whether a stored
    /// value must be pushed to the newly bound provider.
    /// </summary>
    private bool mDeserialized;
    /// <summary>
    /// Value read from the first CodeDom child element during Deserialize. It remains null when no
    /// such element is found.
    /// </summary>
    private object mDeserializedValue;
    private ValidateConnectionHandler mValidateConnectionCallback;
    private bool mNoInputConversion;
    private string mSource;
    private string mBlockTypeName;
    /// <summary>
    /// Decompressed XML of a serialized Property element; OnPostDeserialize consumes it.
    /// </summary>
    private string mCodeDomData;
    private string mTag;
    /// <summary>
    /// The field default is DefaultOn, but the five-argument constructor passes AlwaysHidden, so
    /// only the parameterless constructor keeps DefaultOn.
    /// </summary>
    private MemberVisibilityLevel mVisibility = MemberVisibilityLevel.DefaultOn;
    private List<Attribute> mAttributes = new List<Attribute>();

    /// <summary>
    /// Constructor
    /// </summary>
    public DynamicPropertyInfo()
    {
    }

    /// <summary>
    /// Creates an instance of DynamicPropertyInfo
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <param name="canRead"></param>
    /// <param name="canWrite"></param>
    /// <param name="shouldSerializeValue"></param>
    public DynamicPropertyInfo(string name, Type type, bool canRead, bool canWrite, bool shouldSerializeValue)
      : this(name, type, canRead, canWrite, shouldSerializeValue, MemberVisibilityLevel.AlwaysHidden)
    {
    }

    /// <summary>
    /// Creates an instance of DynamicPropertyInfo
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <param name="canRead"></param>
    /// <param name="canWrite"></param>
    /// <param name="shouldSerializeValue"></param>
    /// <param name="visibility"></param>
    public DynamicPropertyInfo(string name, Type type, bool canRead, bool canWrite, bool shouldSerializeValue, MemberVisibilityLevel visibility)
      : base(name, type, canRead, canWrite)
    {
      mName = name;
      // The alias starts equal to the name, so ToString returns only the name until Rename changes
      // the alias.
      mAliasName = name;
      mShouldSerializeValue = shouldSerializeValue;
      mVisibility = visibility;
    }

    #region Public Properties
    /// <summary>
    /// Visibilty level of dynamic member.
    /// </summary>
    public MemberVisibilityLevel Visibility
    {
      get { return mVisibility; }
      set { mVisibility = value; }
    }

    /// <summary>
    /// Provides the source of the values for the expected
    /// property.  When the Source is not empty, the member 
    /// provider will be dynamically cast to a IDynamicPropertyHandler
    /// and the  Source will be passed in when doing any type of
    /// resolution.
    /// </summary>
    public string Source
    {
      // Passed as the third argument on every GetPropertyValue and SetPropertyValue call, so
      // handlers can use it to locate the value.
      get { return mSource; }
      set { mSource = value; }
    }

    /// <summary>
    /// This is the type of parameter to the Block.Create method.
    /// </summary>
    [DefaultValue("")]
    public string BlockTypeName
    {
      get { return mBlockTypeName; }
      set { mBlockTypeName = value; }
    }

    /// <summary>
    /// Gets the MemberProvider that the member exists and provides.
    /// </summary>
    public IDynamicMemberProvider MemberProvider
    {
      get { return (mMemberProvider); }
    }

    /// <summary>
    /// Indicates if properties of base class should be used for the connection.
    /// </summary>
    public bool NoInputConvesion
    {
      get { return (mNoInputConversion); }
      set { mNoInputConversion = value; }
    }

    /// <summary>
    /// Indicates if DynamicPropertyInfo is serializable
    /// </summary>
    public bool IsSerializable
    {
      // When false, Serialize returns null and the member is left out of the output.
      get { return (mIsSerializable); }
      set { mIsSerializable = value; }
    }

    /// <summary>
    /// Gets whether or not this member's value
    /// should be serialized.  If true, the 
    /// member will write the value of the property to 
    /// the configuration.  Otherwise, it will not.
    /// </summary>
    public bool ShouldSerializeValue
    {
      get { return (mShouldSerializeValue); }
    }

    /// <summary>
    /// Get the type of the component that owns this property.
    /// </summary>
    public Type ComponentType
    {
      // Throws when Initialize has not run, unlike DeclaringType, which returns null in that case.
      get { return mMemberProvider.GetType(); }
    }

    /// <summary>
    /// Deletegate that will be calls to determine if the connection is valid.
    /// </summary>
    public ValidateConnectionHandler ValidateConnectionCallback
    {
      get { return mValidateConnectionCallback; }
      set { mValidateConnectionCallback = value; }
    }

    /// <summary>
    /// Extra meta information for this propert.
    /// </summary>
    public string Tag
    {
      get { return mTag; }
      set { mTag = value; }
    }

    /// <summary>
    /// Type of the dynamic property.  When the type has not been resolved yet,
    /// IDynamicMemberProvider.Site is asked for the type resolution service
    /// to resolve it from its type name.
    /// </summary>
    public override Type PropertyType
    {
      get
      {
        // Resolution runs only while a type name is known and no Type is cached. A found Type is
        // cached in mType, so later reads skip the service. This override does not consult
        // mTypeSet or mPropertyTypeAssemblyName. With no provider or no service, mType (possibly
        // null) is returned unchanged.
        if (string.IsNullOrWhiteSpace(mPropertyTypeName) == false && mType == null)
        {
          if (MemberProvider != null)
          {
            // See if we can resolve it...
            IExtendedTypeResolutionService typeResolution = MemberProvider.Site.GetService<IExtendedTypeResolutionService>(true);
            if (typeResolution != null)
            {
              // We have the type resolution service.
              mType = typeResolution.GetType(mPropertyTypeName);
            }
          }
        }
        return (mType);
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the name, followed by " - " and the alias name when they differ.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Example: name "Speed" with alias "Rate" gives "Speed - Rate"; with no alias, AliasName
      // returns the name and the result is just "Speed".
      if (Name == AliasName)
      { return (Name); }
      else
      { return (Name + " - " + AliasName); }
    }

    /// <summary>
    /// Adds an attribute to the dynamic property.
    /// </summary>
    /// <param name="attribute"></param>
    public void AddAttribute(Attribute attribute)
    {
      // Attributes are stored in the provider's DynamicMembers collection, not on this object.
      // Without a bound provider or collection, the call does nothing.
      if (mMemberProvider != null && mMemberProvider.DynamicMembers != null)
      {
        mMemberProvider.DynamicMembers.AddCustomAttribute(this, attribute);
      }
    }

    /// <summary>
    /// Initializes a DynamicProperty.
    /// </summary>
    public void Initialize(IDynamicMemberProvider memberProvider)
    {
      // A ComponentTypeInfo provider is accepted even without IDynamicPropertyHandler. In that
      // case the cast below yields null and any deserialized value is not applied.
      if (!(memberProvider is Reflection.ComponentTypeInfo) &&
        !(memberProvider is IDynamicPropertyHandler))
      {
        throw new InvalidCastException("Member Provider must suppport IDynamicPropertyHandler interface for dynamic properties.");
      }
      mMemberProvider = memberProvider;
      IDynamicPropertyHandler dynamicPropertyHandler = (memberProvider as IDynamicPropertyHandler);
      // Applies a value read by an earlier Deserialize, now that a provider exists. This covers
      // the case where deserialization ran before the provider was bound.
      if (mDeserialized == true)
      {
        if (mDeserializedValue != null)
        {
          if (dynamicPropertyHandler != null)
          {
            dynamicPropertyHandler.SetPropertyValue(Name, mDeserializedValue, mSource);
          }
        }
      }
    }

    /// <summary>
    /// Invoked after all from serialization has completed 
    /// </summary>
    /// <param name="serviceProvider"></param>
    public void OnPostDeserialize(IServiceProvider serviceProvider)
    {
      // Nothing to replay when CodeDomData was never set or was set empty.
      if (string.IsNullOrEmpty(mCodeDomData))
      {
        return;
      }
      StringReader stringReader = new StringReader(mCodeDomData);
      // The XML is loaded into an XPath document so that the same Deserialize path used for
      // ordinary serialization can be reused.
      XPathDocument document = new XPathDocument(stringReader);
      XPathNavigator navigator = document.CreateNavigator();
      
      // First must move to the "Property" itself
      navigator.MoveToFirstChild();

      // Let the Deserialize call decide how to process it...
      Deserialize(navigator, serviceProvider);

      // Leaves the type flagged as unresolved after the replay, the same state that base
      // Deserialize sets.
      mTypeSet = false;
    }

    #endregion

    #region Public Events
    /// <summary>
    /// Raised when a member is renamed.
    /// </summary>
    public event EventHandler<MemberRenameEventArgs> MemberRenamed;

    /// <summary>
    /// Raised when a member changes.
    /// </summary>
    public event EventHandler<MemberChangedEventArgs> MemberChanged;
    #endregion

    #region Public Overrides of SerializablePropertyInfo
    /// <summary>
    /// Gets Owning Type from memberprovider.
    /// </summary>
    public override Type DeclaringType
    {
      get
      {
        // Reports the provider's runtime type instead of the base's typeof(object), and null
        // before Initialize binds a provider.
        if (mMemberProvider == null)
        { return null; }
        return (mMemberProvider.GetType());
      }
    }

    /// <summary>
    /// Gets the value of a dynamic property.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public override object GetValue(object obj, object[] index)
    {
      IDynamicPropertyHandler dynamicPropertyHandler;
      // Reads go to the object passed in, not to mMemberProvider. The handler receives both Name
      // and Source to locate the value.
      if (!(obj is IDynamicPropertyHandler))
      {
        throw new InvalidCastException("Object used to GetValue() from a Dynamic Property must implement IDynamicPropertyHandler.");
      }
      dynamicPropertyHandler = (IDynamicPropertyHandler)obj;
      return (dynamicPropertyHandler.GetPropertyValue(mName, mSource));
    }



    /// <summary>
    /// Sets the value on the owning dynamic property member
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="value"></param>
    /// <param name="index"></param>
    public override void SetValue(object obj, object value, object[] index)
    {
      IDynamicPropertyHandler dynamicPropertyHandler;
      // Like GetValue, this writes to the object passed in; the index argument is ignored.
      if (!(obj is IDynamicPropertyHandler))
      {
        throw new InvalidCastException("Object used to SetValue() from a Dynamic Property must implement IDynamicPropertyHandler.");
      }

      dynamicPropertyHandler = (IDynamicPropertyHandler)obj;
      dynamicPropertyHandler.SetPropertyValue(mName, value, mSource);
    }

    /// <summary>
    /// Use the member provider to get the attributes.
    /// </summary>
    /// <param name="inherit"></param>
    /// <returns></returns>
    public override object[] GetCustomAttributes(bool inherit)
    {
      // Falls back to an empty array when no provider or collection is bound; inherit is ignored.
      if (mMemberProvider != null && mMemberProvider.DynamicMembers != null)
      {
        return mMemberProvider.DynamicMembers.GetCustomAttributes(this);
      }
      return new object[0];
    }

    /// <summary>
    /// Use the member provider to get the attributes.
    /// </summary>
    /// <param name="inherit"></param>
    /// <returns></returns>
    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
    {
      if (mMemberProvider != null && mMemberProvider.DynamicMembers != null)
      {
        return mMemberProvider.DynamicMembers.GetCustomAttributes(this, attributeType);
      }
      return new object[0];
    }
   
    /// <summary>
    /// Serialized a dynamic property
    /// </summary>
    /// <param name="document"></param>
    /// <param name="name"></param>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    public override XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
    {
      // Returning null lets callers skip this member; SerializeCodeDomData turns that null into an
      // empty string.
      if (IsSerializable == false)
      { return (null); }

      XmlElement root;
      XmlAttribute attribute;


      // The base element already carries dynamicType, name, canRead, canWrite, type and an
      // optional typeAssembly; the attributes below are appended to it.
      root = base.Serialize(document, name, serviceProvider);
      attribute = document.CreateAttribute("aliasName");
      attribute.Value = mAliasName;
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("shouldSerialize");
      attribute.Value = mShouldSerializeValue.ToString();
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("visibility");
      attribute.Value = mVisibility.ToString();
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("source");
      attribute.Value = mSource;
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("blockTypeName");
      attribute.Value = mBlockTypeName;
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("tag");
      attribute.Value = mTag;
      root.Attributes.Append(attribute);

      IDynamicPropertyHandler handler;

      // The provider is cast before the flags are checked, so a bound provider that is not an
      // IDynamicPropertyHandler makes this line throw InvalidCastException.
      handler = (IDynamicPropertyHandler)mMemberProvider;
      // The value is written only for members that are both readable and writable, the same
      // condition Deserialize checks before reading it back.
      if (this.mShouldSerializeValue && this.CanRead && this.CanWrite)
      {
        object val = handler.GetPropertyValue(Name, mSource);
        if (val != null)
        {
          // alwaysAddChildNode is true only for IList values.
          bool alwaysAddChildNode = (val is IList);
          XmlNode node = Serializer.WriteObject(val, serviceProvider, document, alwaysAddChildNode, MemberProvider.Site.GetService<IDesignComponent>(true), MemberProvider.Site.Container);
          // A null node from WriteObject appends nothing, leaving only the attributes.
          if (node != null)
          {
            root.AppendChild(node);
          }
        }
      }
      return (root);
    }

    /// <summary>
    /// Deserialize from an XmlDocument
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="serviceProvider"></param>
    public override void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
    {
      XPathNavigator tmpNavigator;

      // Each reader gets its own clone, so the base's reads and the child scan below all start
      // from the Property element.
      base.Deserialize(navigator.Clone(), serviceProvider);

      tmpNavigator = navigator.Clone();
      mAliasName = SerializationHelper.GetAttributeValue(navigator, "aliasName");
      String valStr = SerializationHelper.GetAttributeValue(navigator, "shouldSerialize");
      // A null value converts to false; any text other than True or False throws FormatException.
      mShouldSerializeValue = Convert.ToBoolean(valStr);
      String visibility = SerializationHelper.GetAttributeValue(navigator, "visibility");
      // Visibility keeps its current value when the attribute is missing or empty; Enum.Parse
      // throws on an unknown name.
      if (visibility != null && visibility.Length > 0)
      {
        Visibility = (MemberVisibilityLevel)Enum.Parse(typeof(MemberVisibilityLevel), visibility);
      }
      mSource = SerializationHelper.GetAttributeValue(navigator, "source");
      mBlockTypeName = SerializationHelper.GetAttributeValue(navigator, "blockTypeName");
      mTag = SerializationHelper.GetAttributeValue(navigator, "tag");

      // Child nodes are scanned only when the flags allow a stored value, mirroring the condition
      // in Serialize.
      if ((mShouldSerializeValue == true) &&
          (CanRead == true) &&
          (CanWrite == true) &&
          (tmpNavigator.HasChildren == true))
      {
        tmpNavigator.MoveToFirstChild();

        do
        {
          // This is a really dumb way to do this, but we don't have
          // a clean way to identify the CodeDom child nodes except
          // that fact that they have a nodename with a "." in it.
          // The ReadObject function will use the current node name
          // to generate the object type.  If we don't confine our
          // processing to the CodeDom child nodes, we could run into
          // problems when we have a property of type string (as an example)
          // since it could have child nodes... the xml would read "<String>"
          // which would throw an exception here because the type could not
          // be determined from the name alone.

          // Verify is this is one of the codedom child elements...
          bool goodCodeDomChild = (tmpNavigator.Name.IndexOf(".") > -1);
          // MoveToFirstChildElement steps inside the CodeDom element so ReadObject starts at its
          // content. The loop stops after the first value it reads.
          if(goodCodeDomChild && tmpNavigator.MoveToFirstChildElement())
          {
            // code dom serialized nodes always have a child...
              mDeserializedValue = Serializer.ReadObject(tmpNavigator, false, serviceProvider);
              break;
          }
        }
        while (tmpNavigator.MoveToNext());
      }

      // The value is applied here only for a handler-capable provider with a site that is not in
      // design mode. Otherwise it waits in mDeserializedValue for Initialize, which applies it
      // without checking design mode.
      if (mMemberProvider is IDynamicPropertyHandler && mDeserializedValue != null)
      {
        if (mMemberProvider.Site != null && mMemberProvider.Site.DesignMode == false)
        {
          IDynamicPropertyHandler handler = (IDynamicPropertyHandler)mMemberProvider;
          handler.SetPropertyValue(Name, mDeserializedValue, mSource);
        }
      }
      // Set even when no value was found, so Initialize knows that a Deserialize has run.
      mDeserialized = true;
    }

    /// <summary>
    /// Changes the type of the property
    /// </summary>
    /// <param name="propertyType"></param>
    public override void ChangePropertyType(Type propertyType)
    {
      // The notifications below run only when MemberChanged has subscribers; without them,
      // DynamicMembers.OnMemberChanged is not called either. They still fire when the base found
      // the type unchanged and did nothing.
      base.ChangePropertyType(propertyType);
      if (MemberChanged != null)
      {
        ComponentIdentity instanceUid = ExtendedProperty.GetUniqueId(mMemberProvider);
        MemberChanged(this, new MemberChangedEventArgs(this, instanceUid, mMemberProvider));
        //Inform dynamic member collection that a member was changed.
        MemberProvider.DynamicMembers.OnMemberChanged(this);
      }
    }
    #endregion
    #region Other Public Methods
    /// <summary>
    /// Renames a dynamic member.
    /// </summary>
    /// <param name="newName"></param>
    public void FullRename(string newName)
    {
      // Changes the real name too. Rename then updates the alias and raises MemberRenamed, whose
      // OldName is the previous alias, not the previous name.
      mName = newName;
      Rename(newName);
    }


    /// <summary>
    /// Renames a dynamic member when aliasing the name only.
    /// </summary>
    /// <param name="newName"></param>
    public void Rename(string newName)
    {
      string oldName = mAliasName;
      mAliasName = newName;
      // Subscribers see the new alias already in place when the event fires.
      if (MemberRenamed != null)
      {
        ComponentIdentity instanceUid = ExtendedProperty.GetUniqueId(mMemberProvider);
        MemberRenamed(this, new MemberRenameEventArgs(oldName, newName, this, instanceUid, mMemberProvider));
      }
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the alias name, or the name when no alias is set.
    /// </summary>
    public string AliasName
    {
      get
      {
        // Only an empty alias falls back to Name; a null alias is returned as null.
        if (mAliasName != String.Empty)
        { return (mAliasName); }
        else
        { return (Name); }
      }
    }

    #endregion

    #region ICodeDomDataProvider Members

    /// <summary>
    /// Code Dom data used for serialization
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string CodeDomData
    {
      get
      {
        return mCodeDomData;
      }
      set
      {
        // The setter receives compressed text and stores the decompressed form, so the getter and
        // OnPostDeserialize both see plain XML.
        if (!string.IsNullOrEmpty(value))
        {
          value = Utils.Compressor.DecompressFromXmlString(value);
        }

        mCodeDomData = value;
        // A null or empty value clears the stored data and skips parsing.
        if (string.IsNullOrEmpty(value))
        {
          return;
        }

        XmlDocument document = new XmlDocument();
        document.LoadXml(value);

        // We're not supporting versioning of serialization.. there are not
        // enough distinguishing factors to determine what type of serialization
        // was done and what fields are available.

        // <Property dynamicType="Property" name="wbbPropCopyDesign" aliasName="wbbPropCopyDesign" canRead="true" canWrite="true" type="System.Boolean" visibility="AlwaysHidden" vendorTag="">
        XmlNode node = document.SelectSingleNode("Property");
        XmlAttribute attribute;

        // Name
        attribute = node.Attributes["name"];
        // Only the name is taken early, so Name is usable before OnPostDeserialize replays the
        // full element. A missing name attribute leaves mName unchanged.
        if (attribute != null)
        {
          mName = attribute.Value;
        }
      }
    }

    #endregion

    /// <summary>
    /// Returns the uncompressed XML from Serialize, using the provider's site as service provider,
    /// or an empty string when IsSerializable is false. It requires a bound provider.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
    public string SerializeCodeDomData()
    {
      var document = new XmlDocument();      
      var root = this.Serialize(document, "Property", MemberProvider.Site);
      if(root == null)
      { return string.Empty; }
      return root.OuterXml;
    }
  }
}
