/*
 * Describes one toolbox entry for a connectable host: the type to instantiate plus the methods,
 * property or event it exposes, an identity, a sub-property and its provider. The public
 * constructors store these values and call SetToolboxItemInfo, which derives the display name,
 * description, bitmap and company from the first member and the type. The binary Serialize and
 * Deserialize pair writes the member by name and kind and, for methods, one signature string per
 * overload. The XML Deserialize rebuilds the same member list from attributes and child elements.
 * Both readers resolve members again by reflection against the instance type and throw when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using RaltaRix.Utils;
using Torrovio.Exceptions;
using ComponentIdentity=RaltaRix.Design.ComponentIdentity;
using ToolboxItemBitmapAttribute=RaltaRix.Design.ToolboxItemBitmapAttribute;
using Diagnostic=RaltaRix.Diagnostics.Diagnostic;
using SerializationHelper=RaltaRix.Serialization.SerializationHelper;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Represents a ToolboxItem for <see cref="IConnectableHost"/> instances.
  /// <para>
  /// This type is used by the <see cref="Automator"/> when registering components.
  /// </para>
  /// </summary>
  [Serializable, ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
  public class ConnectableToolboxItem : ToolboxItem, RaltaRix.Serialization.ICustomSerialization
  {
    /// <summary>
    /// Members are resolved with public instance and static binding only, so non-public members
    /// never match on deserialization.
    /// </summary>
    readonly BindingFlags  mMemberBindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
    Type mInstanceType;
    MemberInfo[] mMemberInfos;
    /// <summary>
    /// Starts as ComponentIdentity.Empty, which SetToolboxItemInfo treats as having no identity,
    /// and it then names the item after the first member.
    /// </summary>
    ComponentIdentity mInstanceUniqueId = ComponentIdentity.Empty;
    /// <summary>
    /// Starts empty; the binary reader overwrites it, while the XML reader leaves it unchanged.
    /// </summary>
    string mSubProperty = string.Empty;
    /// <summary>
    /// Filled lazily from the Properties bag by BlockTitle; nothing else in this class assigns it.
    /// </summary>
    string mBlockTitle;
    ToolboxItemProviders mSource;

    #region ctor 
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectableToolboxItem"/> class.
    /// </summary>
    /// <param name="instanceType">The <see cref="Type"/> of the <see cref="IComponent"/> to instantiate.</param>
    public ConnectableToolboxItem(Type instanceType) : base(instanceType)
    {
      mInstanceType = instanceType;
      // Replaces the Filter with a single Require filter for the Automator, matching the class
      // attribute, so the item is offered only where that filter is present.
      Filter = new object[] {new ToolboxItemFilterAttribute("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)};
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectableToolboxItem"/> class.
    /// </summary>
    /// <param name="info">
    /// The data to populate the new ConnectableToolboxItem instance with.
    /// </param>
    /// <param name="context">
    /// A <see cref="StreamingContext"/> for the deserialization. Contains contextual information about the source or destination of the serialized stream.
    /// </param>
    ConnectableToolboxItem(SerializationInfo info, StreamingContext context)
    {
      this.Deserialize(info, context);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectableToolboxItem"/> class.
    /// </summary>
    /// <param name="instanceType">The <see cref="Type"/> of the <see cref="IComponent"/> to instantiate.</param>
    /// <param name="memberInfos">The <see cref="MemberInfo"/> or <see cref="MethodInfo"/> instances associated with the display of the control.</param>
    /// <param name="instanceUniqueId">An identifier for this instance, this will be the 'default' ToolboxItem for this type.</param>
    /// <param name="source">The <see cref="ToolboxItemProvider"/> associated with this item.</param>
    /// <param name="subProperty">The <see cref="IConnectable.SubProperty"/> to distinguish from other items of this type.</param>
    public ConnectableToolboxItem(Type instanceType, MemberInfo[] memberInfos, ComponentIdentity instanceUniqueId, ToolboxItemProviders source, string subProperty) : this(instanceType)
    {
      // A null member array is rejected, but an empty one is accepted; SetToolboxItemInfo then
      // takes its no-member branch and describes the item as a static member.
      if (memberInfos == null) throw new ArgumentNullException("memberInfos");
      this.mMemberInfos = memberInfos;
      this.mInstanceUniqueId = instanceUniqueId;
      this.mSubProperty = subProperty;
      this.mSource = source;
      // Runs last so the display text and icon are computed from the fields just assigned.
      this.SetToolboxItemInfo();
    }

    /// <summary>
    /// Provides convenience access to the parameterized constructor setting subProperty to string.Empty.
    /// </summary>
    /// <param name="instanceType">The <see cref="Type"/> of the <see cref="IComponent"/> to display.</param>
    /// <param name="memberInfos">The <see cref="MemberInfo"/> or <see cref="MethodInfo"/> instances associated with the instance of <see cref="Connectable"/>.</param>
    /// <param name="instanceUniqueId">An identifier for this instance, this will be the 'default' ToolboxItem for this type.</param>
    /// <param name="source">The <see cref="ToolboxItemProvider"/> associated with this item.</param>
    public ConnectableToolboxItem(Type instanceType, MemberInfo[] memberInfos, ComponentIdentity instanceUniqueId, ToolboxItemProviders source) : this(instanceType, memberInfos, instanceUniqueId, source, string.Empty)
    {}
    #endregion

    #region Properties
    /// <summary>
    /// Gets the title of the associated IConnectablHost.
    /// </summary>
    public string BlockTitle
    {
      get
      {
        // The first call that finds the field null copies the BlockTitle entry from the base
        // Properties bag; an entry that is not a string leaves the field null, so later calls try
        // again.
        if (this.mBlockTitle == null && this.Properties.Contains("BlockTitle"))
        {
          this.mBlockTitle = this.Properties["BlockTitle"] as string;
        }
        return this.mBlockTitle;
      }
    }

    /// <summary>
    /// Gets the instance <see cref="Type"/> to use as the <see cref="Connectable.InstanceType"/> for the <see cref="IConnectableHost"/> that is returned.
    /// </summary>
    public Type InstanceType
    {
      get
      {
        return this.mInstanceType;
      }
    }

    /// <summary>
    /// Gets the <see cref="MemberInfo"/> or <see cref="MethodInfo"/> instances associated with
    /// the instance of <see cref="Connectable"/> to be created.
    /// </summary>
    public MemberInfo[] MemberInfos
    {
      get
      {
        // Falls back to the Properties bag only while the field is null; once a MemberInfo[] is
        // found it is cached, and an entry of any other type gives null.
        if (this.mMemberInfos == null && this.Properties.Contains("MemberInfos"))
        {
          this.mMemberInfos = this.Properties["MemberInfos"] as MemberInfo[];
        }
        return this.mMemberInfos;
      }
    }

    /// <summary>
    /// Gets the unique identifier that should be applied to the 'default' <see cref="IConnectableHost"/>
    /// to be produced by this item.
    /// <para>
    /// This becomes the <see cref="Connectable.InstanceInvokerName"/> and may have special semantics in the IConnectableSite this IConnectableHost is assigned to.
    /// </para>
    /// </summary>
    public ComponentIdentity InstanceUniqueId
    {
      get
      {
        return this.mInstanceUniqueId;
      }
    }

    /// <summary>
    /// Gets the 'sub-property' associated with the created <see cref="IConnectableHost"/> 
    /// that differentiate it from others with the same <see cref="InstanceUniqueId"/>.
    /// </summary>
    public string SubProperty
    {
      get
      {
        return this.mSubProperty;
      }
    }

    /// <summary>
    /// Gets a reference to the <see cref="ToolboxItemProviders"/> instance that
    /// originated this item prior to its being registered in the <see cref="Automator"/>'s ToolBoxItemCollection.
    /// </summary>
    public ToolboxItemProviders Source
    {
      get
      {
        return this.mSource;
      }
    }

    /// <summary>
    /// Gets whether this type represents a static member (an abstract, sealed type is considered a
    /// static member).
    /// </summary>
    /// <returns>Whether the MemberInfo array that an instance of this type will be created with consists of
    /// static members.  When the <see cref="Type"/> this ToolboxItem display is an abstract, sealed type,
    /// this method will return true.</returns>
    public bool IsStaticMember
    {
      get
      {
        // An abstract sealed type is how C# represents a static class, so such a type counts as
        // static without looking at its members.
        if (this.InstanceType != null && this.InstanceType.IsAbstract && this.InstanceType.IsSealed) return true;
        if (this.MemberInfos != null && this.MemberInfos.Length > 0)
        {
          // Any single static method is enough, e.g. an overload set of one static and two
          // instance methods returns true.
          if (Array.Exists(this.MemberInfos, m => m is MethodInfo && ((MethodInfo)m).IsStatic)) return true;
          // Only the first entry is checked as a property, since a property item holds a single
          // PropertyInfo.
          PropertyInfo property = this.MemberInfos[0] as PropertyInfo;
          if (property != null)
          {
            MethodInfo getter = property.GetGetMethod();
            MethodInfo setter = property.GetSetMethod();
            // Either accessor being static counts, so a property with only a setter is judged by
            // that setter.
            if ((getter != null && getter.IsStatic) || (setter != null && setter.IsStatic)) return true;
          }
          // Events are judged by their add accessor, and passing true includes a non-public one.
          if (Array.Exists(this.MemberInfos, m => m is EventInfo && ((EventInfo)m).GetAddMethod(true).IsStatic)) return true;
        }
        return false;
      }
    }
    #endregion

    #region RaltaRix.Serialization.ICustomSerialization Members (Obsolete)
    /// <summary>
    /// Sets the native data into the specified <see cref="SerializationInfo"/> instance.
    /// Used by .NET during serialization.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    protected override void Serialize(SerializationInfo info, StreamingContext context)
    {
      // Base data is written first, then this type's fields under fixed keys that Deserialize
      // reads back by the same names.
      base.Serialize(info, context);
      // The type is stored as its assembly-qualified name so Type.GetType can load it again on
      // read.
      info.AddValue("InstanceType", this.mInstanceType.AssemblyQualifiedName);
      info.AddValue("InstanceUniqueId", this.mInstanceUniqueId);
      info.AddValue("SubProperty", this.mSubProperty);
      info.AddValue("Source", this.mSource);
      #region Member Type Serialization
      // When the field is null, the lazy MemberInfos getter is tried first; the loop then scans
      // the entries already in info, including any the base wrote, and a MemberInfos entry found
      // there replaces that value.
      if (this.mMemberInfos == null)
      {
        //Look for MemberInfos in the property bag.  Hopefully, this will keep backwards-compatibility
        this.mMemberInfos = this.MemberInfos;
        SerializationInfoEnumerator enumerator = info.GetEnumerator();
        while (enumerator.MoveNext())
        {
          SerializationEntry entry = enumerator.Current;
          if (entry.Name == "MemberInfos") this.mMemberInfos = entry.Value as MemberInfo[];
        }
      }
      // Every item stores only the count, the first member's name and its kind, so properties and
      // events are found again by name alone.
      info.AddValue("MemberCount", this.mMemberInfos.Length);
      info.AddValue("MemberName", this.mMemberInfos[0].Name);
      info.AddValue("MemberType", this.mMemberInfos[0].MemberType);
      // Methods also get one signature string per entry, under the keys MemberMethodSignature0,
      // MemberMethodSignature1 and so on, so overloads that share a name can be told apart on
      // read; every entry is cast to MethodInfo, so the array must hold only methods when its
      // first member is one.
      if (this.mMemberInfos[0].MemberType == MemberTypes.Method)
      {
        MethodSignatureConverter converter = new MethodSignatureConverter();
        for (int i = 0; i < this.mMemberInfos.Length; i++)
        {
          MethodInfo method = (MethodInfo)this.mMemberInfos[i];
          // ConvertToInvariantString keeps the text independent of culture, matching
          // ConvertFromInvariantString in Deserialize.
          string msText = converter.ConvertToInvariantString(new MethodSignature(method));
          info.AddValue("MemberMethodSignature" + i.ToString(), msText);
        }
      }
      #endregion
    }

    /// <summary>
    /// Reads the native data from the specified <see cref="SerializationInfo"/> instance.
    /// Used by .NET during deserialization.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> to read the data from.</param>
    /// <param name="context">The source of this deserialization.</param>
    protected override void Deserialize(SerializationInfo info, StreamingContext context)
    {
      base.Deserialize(info, context);
      // Passing true makes Type.GetType throw when the stored type cannot be loaded, instead of
      // returning null.
      this.mInstanceType = Type.GetType(info.GetString("InstanceType"), true);
      this.mInstanceUniqueId = (ComponentIdentity)info.GetValue("InstanceUniqueId", typeof(ComponentIdentity));
      this.mSubProperty = info.GetString("SubProperty");
      this.mSource = (ToolboxItemProviders)info.GetValue("Source", typeof(ToolboxItemProviders));
      #region Member Type Deserialization
      int memberCount = info.GetInt32("MemberCount");
      string memberName = info.GetString("MemberName");
      MemberTypes memberType = (MemberTypes)info.GetValue("MemberType", typeof(MemberTypes));
      // The capacity is memberCount, but for properties and events only one member is ever added.
      List<MemberInfo> memberList = new List<MemberInfo>(memberCount);
      if (memberType == MemberTypes.Property)
      {
        // The property and event readers ignore memberCount and resolve a single member by name,
        // throwing BaseApplicationException when it no longer exists.
        PropertyInfo property = this.mInstanceType.GetProperty(memberName, this.mMemberBindingFlags);
        if (property == null) throw new BaseApplicationException("Found no matching Property for " + this.mInstanceType.FullName + "." + memberName);
        memberList.Add(property);
      }
      else if (memberType == MemberTypes.Event)
      {
        EventInfo evt = this.mInstanceType.GetEvent(memberName, this.mMemberBindingFlags);
        if (evt == null) throw new BaseApplicationException("Found no matching Event for " + this.mInstanceType.FullName + "." + memberName);
        memberList.Add(evt);
      }
      else
      {
        // Any member kind other than Property or Event is read as methods, using the count written
        // by Serialize to fetch each signature key.
        MethodSignatureConverter converter = new MethodSignatureConverter();
        List<MethodSignature> signatures = new List<MethodSignature>(memberCount);
        for (int i = 0; i < memberCount; i++)
        {
          string msText = info.GetString("MemberMethodSignature" + i.ToString());
          MethodSignature ms = (MethodSignature)converter.ConvertFromInvariantString(msText);
          signatures.Add(ms);
        }
        // Public methods with the name are tried first; if there are none, GetMember(memberName)
        // is tried with default public binding and any member kind.
        MemberInfo[] infos = this.mInstanceType.GetMember(memberName, MemberTypes.Method, this.mMemberBindingFlags);
        if (infos.Length == 0) infos = this.mInstanceType.GetMember(memberName);
        // A found method is kept once any stored signature matches it, e.g. three overloads with
        // two stored signatures yield two MethodInfos.
        foreach (MethodInfo info2 in infos)
        {
          foreach (MethodSignature sig in signatures)
          {
            if (sig.Matches(info2))
            {
              memberList.Add(info2);
              break;
            }
          }
        }
        // This throws only when no overload matches at all; fewer matches than memberCount are
        // accepted.
        if (memberList.Count == 0)
        {
          throw new BaseApplicationException("Found no matching MethodInfos for " + this.mInstanceType.FullName + "." + memberName + "()");
        }
      }
      // Copied into an array of exactly the matched size, so MemberInfos holds no empty slots.
      this.mMemberInfos = new MemberInfo[memberList.Count];
      memberList.CopyTo(this.mMemberInfos);
      #endregion
    }

    /// <summary>
    /// Constructs and returns an XmlElement which is the serialized form of
    /// this object.
    /// </summary>
    /// <param name="document">The XML document this element will be contained inside.</param> 
    /// <param name="name">The name to use for the element describing this object.</param>
    /// <param name="serviceProvider">
    /// The <see cref="IServiceProvider"/> of the <see cref="RaltaRix.Automation.Design.ConnectionBlockHost"/> host where serialization is occurring.
    /// </param>
    /// <returns>An XmlElement which describes this object.</returns>
    public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
    {
      return null;
    }

    /// <summary>
    /// Constructs an <see cref="RaltaRix.Automation.Design.ConnectableToolboxItem"/> from the
    /// <see cref="XPathNavigator"/> serialized form.
    /// </summary>
    /// <param name="serviceProvider">
    /// The <see cref="IServiceProvider"/> of the <see cref="RaltaRix.Automation.Design.ConnectionBlockHost"/> host where deserialization is occurring.
    /// </param>
    /// <param name="navigator">An XPathNavigator which describes the serialized object.</param>
    public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
    {
      // Both arguments are required, and the type is resolved through the designer's
      // ITypeResolutionService rather than Type.GetType, so the design host's assembly references
      // decide which type is loaded.
      if (navigator == null) throw new ArgumentNullException("navigator");
      if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
      ITypeResolutionService trs = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
      if (trs == null) throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
      this.mInstanceType = trs.GetType(SerializationHelper.GetAttributeValue(navigator, "typeName", null), true);
      string memberName = SerializationHelper.GetAttributeValue(navigator, "memberName", null);
      string memberTypeText = SerializationHelper.GetAttributeValue(navigator, "memberType", null);
      // A missing memberType attribute means Method; any text that is present must parse as a
      // MemberTypes value, or Enum.Parse throws.
      MemberTypes memberType = string.IsNullOrEmpty(memberTypeText) ? MemberTypes.Method : (MemberTypes)Enum.Parse(typeof(MemberTypes), memberTypeText);
      // Older files name the member in a method attribute instead, and in that case memberType is
      // forced to Method whatever memberType said.
      if (string.IsNullOrEmpty(memberName))
      {
        memberName = SerializationHelper.GetAttributeValue(navigator, "method", null);  // "method" is obsolete now that we support properties and events.
        if (string.IsNullOrEmpty(memberName)) throw new XmlSchemaException("ConnectableToolboxItem Element does not contain expected 'memberName' or 'method' attributes.");
        memberType = MemberTypes.Method;
      }
      List<MemberInfo> memberList = new List<MemberInfo>();
      if (memberType == MemberTypes.Property)
      {
        PropertyInfo property = this.mInstanceType.GetProperty(memberName, this.mMemberBindingFlags);
        if (property == null) 
          throw new BaseApplicationException("Found no matching Property for " + this.mInstanceType.FullName + "." + memberName);
        memberList.Add(property);
      }
      else if (memberType == MemberTypes.Event)
      {
        EventInfo evt = this.mInstanceType.GetEvent(memberName, this.mMemberBindingFlags);
        if (evt == null) throw new BaseApplicationException("Found no matching Event for " + this.mInstanceType.FullName + "." + memberName);
        memberList.Add(evt);
      }
      else
      {
        List<MethodSignature> signatures = new List<MethodSignature>();
        MethodSignatureConverter converter = new MethodSignatureConverter();
        // Each child element holds one signature in its value attribute; the walk moves the
        // navigator onto the children and leaves it on the last one.
        if (navigator.HasChildren)
        {
          navigator.MoveToFirstChild();
          do
          {
            MethodSignature sig;
            try 
            { 
              // The invariant parse is tried first; on any exception a warning is traced and the
              // text is parsed again with ConvertFromString, which uses the current culture, and
              // an exception from that second parse propagates.
              sig = (MethodSignature)converter.ConvertFromInvariantString(SerializationHelper.GetAttributeValue(navigator, "value", null)); 
            }
            catch (Exception e) 
            { 
              Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", e.Message)); 
              sig = (MethodSignature)converter.ConvertFromString(SerializationHelper.GetAttributeValue(navigator, "value", null));
            }
            signatures.Add(sig);
          }
          while (navigator.MoveToNext());
        }

        // Unlike the binary reader, there is no second GetMember without binding flags; with no
        // child elements the signature list is empty, so the throw below follows.
        foreach (MethodInfo info in this.mInstanceType.GetMember(memberName, MemberTypes.Method, this.mMemberBindingFlags))
        {
          foreach (MethodSignature sig in signatures)
          {
            if (sig.Matches(info))
            {
              memberList.Add(info);
              break;
            }
          }
        }
        if (memberList.Count == 0)
        {
          throw new BaseApplicationException("Found no matching MethodInfos for " + this.mInstanceType.FullName + "." + memberName + "()");
        }
      }
      this.mMemberInfos = new MemberInfo[memberList.Count];
      memberList.CopyTo(this.mMemberInfos);
      // Recomputes the display name, description and icon from the resolved members;
      // mInstanceUniqueId is not read here, so its current value decides whether the name is
      // generated.
      this.SetToolboxItemInfo();
    }
    #endregion

    #region Support Methods
    private void SetToolboxItemInfo()
    {
      ToolboxItemBitmapAttribute attr = null;
      // Both branches depend on the first member only, and an empty array is treated the same as
      // null.
      bool hasMemberInfos = (this.mMemberInfos != null && this.mMemberInfos.Length > 0);
      if (hasMemberInfos)
      {
        if (ComponentIdentity.IsNullOrEmpty(this.mInstanceUniqueId))
        {
          // Only items without an identity get a generated name, built from DeclaringType rather
          // than the instance type, e.g. an inherited Add method declared on Calculator becomes
          // Calculator.Add.
          this.DisplayName = this.mMemberInfos[0].DeclaringType.Name + "." + this.mMemberInfos[0].Name;
        }
        foreach (MemberInfo info in this.mMemberInfos)
        {
          // The first member with a ToolboxItemBitmapAttribute, including inherited ones, supplies
          // the attribute, and later members are not consulted.
          object[] attrs = info.GetCustomAttributes(typeof(ToolboxItemBitmapAttribute), true);
          if (attrs.Length > 0)
          {
            attr = attrs[0] as ToolboxItemBitmapAttribute;
            break;
          }
        }
        // The text follows the first member's kind, e.g. Static Property, and is set the same way
        // whether or not IsStaticMember is true.
        this.Description = "Static " + mMemberInfos[0].MemberType.ToString();
      }
      else
      {
        // This is probably the ToolboxItemProvider's representation -- so warn the user that this represents a static member.
        this.Description = "Static Member";
      }
      Bitmap icon = null;
      if (hasMemberInfos)
      {
        // The member kind picks a built-in icon first; methods, properties and events always get
        // one, so the attribute and type fallbacks below apply only to other kinds or to items
        // with no members.
        if (this.mMemberInfos[0].MemberType == MemberTypes.Method)
        {
          icon = global::RaltaRix.Automation.Design.Properties.Resources.Methods.ToBitmap();
        }
        else if (this.mMemberInfos[0].MemberType == MemberTypes.Property)
        {
          icon = global::RaltaRix.Automation.Design.Properties.Resources.Properties.ToBitmap();
        }
        else if (this.mMemberInfos[0].MemberType == MemberTypes.Event)
        {
          icon = global::RaltaRix.Automation.Design.Properties.Resources.Events.ToBitmap();
        }
      }
      if (icon == null && attr != null)
      {
        // Without a Type, the attribute names an embedded resource in the instance type's
        // assembly; with one, that type's large image is used.
        if (attr.Type == null)
        {
          icon = ImageHelper.GetImageFromEmbeddedFile(this.mInstanceType.Assembly, attr.ResourceName) as Bitmap;
        }
        else
        {
          icon = ImageHelper.GetLargeImageFromAttribute(attr.Type) as Bitmap;
        }
      }
      // Falls back to the instance type's small image, then to the image for Component as the last
      // resort.
      if (icon == null)
      {
        icon = ImageHelper.GetSmallImageFromAttribute(this.mInstanceType) as Bitmap;
      }
      if (icon == null)
      {
        icon = ImageHelper.GetSmallImageFromAttribute(typeof(System.ComponentModel.Component)) as Bitmap;
      }
      // The chosen image goes through MakeTransparent before it becomes the toolbox Bitmap, and
      // Company is taken from the instance type's assembly.
      this.Bitmap = ImageHelper.MakeTransparent(icon);
      this.Company = RuntimeHelper.GetAssemblyCompany(this.mInstanceType.Assembly);
    }
    #endregion
  }
}
