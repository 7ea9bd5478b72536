using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using RaltaRix.Serialization;
using System.ComponentModel.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// Represents a serializable and extendable property.
  /// </summary>
  public class SerializablePropertyInfo : PropertyInfo, ICustomSerialization
  {
    #region Fields
    protected string mName;
    protected Type mType;
    // In the actual serialization, we can't deserialize
    // the types until all assemblies are loaded.  As such,
    // we store the mPropertyTypeName and set it's type during
    // deserialization.  This avoids exceptions.
    protected string mPropertyTypeName;
    protected string mPropertyTypeAssemblyName;
    protected bool mCanRead;
    protected bool mCanWrite;
    protected IExtendedTypeResolutionService mTypeResolutionService;
    protected bool mTypeSet = true;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public SerializablePropertyInfo()
    {
    }

    /// <summary>
    /// This assigns the member fields
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <param name="canRead"></param>
    /// <param name="canWrite"></param>
    public SerializablePropertyInfo(string name, Type type, bool canRead, bool canWrite)
    {
      mName = name;
      mType = type;
      mCanRead = canRead;
      mCanWrite = canWrite;
    }
    #endregion

    #region Public Overrides
    /// <summary>
    /// Forwards to GetValue with indexer parameter, which a subclass holding a value overrides;
    /// a plain instance holds none.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="invokeAttr"></param>
    /// <param name="binder"></param>
    /// <param name="index"></param>
    /// <param name="culture"></param>
    public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
    {
      if (GetType() == typeof(SerializablePropertyInfo))
      { throw new NotSupportedException(); }
      return (GetValue(obj, null));
    }

    /// <summary>
    /// Forwards to SetValue with indexer parameter, which a subclass holding a value overrides;
    /// a plain instance holds none.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="value"></param>
    /// <param name="invokeAttr"></param>
    /// <param name="binder"></param>
    /// <param name="index"></param>
    /// <param name="culture"></param>
    public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
    {
      if (GetType() == typeof(SerializablePropertyInfo))
      { throw new NotSupportedException(); }
      SetValue(obj, value, null);
    }


    /// <summary>
    /// Converted to an abstract property.  We can safely return
    /// empty because the connection service uses a MemberPrototype
    /// instead of the MemberInfo for the comparison and this property
    /// is not part of the comparison.
    /// </summary>
    public override Type DeclaringType
    {
      get { return (typeof(object)); }
    }

    /// <summary>
    /// We don't have any ability to know custom attributes for this member so 
    /// by default we'll return an empty array.
    /// </summary>
    /// <param name="inherit"></param>
    /// <returns></returns>
    public override object[] GetCustomAttributes(bool inherit)
    {
      System.Attribute[] attributes;

      attributes = new System.Attribute[0];
      return (attributes);
    }

    /// <summary>
    /// We don't have any ability to know custom attributes for this member so 
    /// by default we'll return an empty array.
    /// </summary>
    /// <param name="inherit"></param>
    /// <returns></returns>
    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
    {
      System.Attribute[] attributes;

      attributes = new System.Attribute[0];
      return (attributes);
    }

    /// <summary>
    /// We don't have any ability to know custom attributes for this member so 
    /// by default we'll return false.
    /// </summary>
    /// <param name="inherit"></param>
    /// <returns></returns>
    public override bool IsDefined(Type attributeType, bool inherit)
    {
      return (false);
    }

    /// <summary>
    /// Gets the name of the dynamic member.
    /// </summary>
    public override string Name
    {
      get { return (mName); }
    }

    /// <summary>
    /// Gets the reflected type of a dynamic member.
    /// </summary>
    public override Type ReflectedType
    {
      get { return (null); }
    }

    /// <summary>
    /// Gets the attributes of a dynamic member.
    /// </summary>
    public override PropertyAttributes Attributes
    {
      get { return PropertyAttributes.None; }
    }

    /// <summary>
    /// Gets if a dynamic member has a get accessor.
    /// </summary>
    public override bool CanRead
    {
      get { return (mCanRead); }
    }

    /// <summary>
    /// Gets if a dynamic member has a set accessor.
    /// </summary>
    public override bool CanWrite
    {
      get { return (mCanWrite); }
    }

    /// <summary>
    /// Gets all public and non public get and set accessors.
    /// </summary>
    /// <param name="nonPublic"></param>
    /// <returns></returns>
    public override MethodInfo[] GetAccessors(bool nonPublic)
    {
      MethodInfo[] methods = new MethodInfo[0];
      return (methods);
    }

    /// <summary>
    /// Gets a "get" method for a dynamic property.
    /// </summary>
    /// <param name="nonPublic"></param>
    /// <returns></returns>
    public override MethodInfo GetGetMethod(bool nonPublic)
    {
      return (null);
    }

    /// <summary>
    /// Gets the index parameters to a dynamic property.
    /// </summary>
    /// <returns></returns>
    public override ParameterInfo[] GetIndexParameters()
    {
      ParameterInfo[] parameters;

      parameters = new ParameterInfo[0];
      return (parameters);
    }

    /// <summary>
    /// Gets the "Set" method for a dynamic property.
    /// </summary>
    /// <param name="nonPublic"></param>
    /// <returns></returns>
    public override MethodInfo GetSetMethod(bool nonPublic)
    {
      return (null);
    }

    /// <summary>
    /// Changes the type of the property
    /// </summary>
    /// <param name="newType"></param>
    public virtual void ChangePropertyType(Type newType)
    {
      if (mType == newType)
      { return; }

      mType = newType;
      mTypeSet = true;
    }


    /// <summary>
    /// Get the type of a dynamic property.
    /// Automatically resolves the Type from its type string.
    /// </summary>
    public override Type PropertyType
    {
      get
      {
        if (mTypeSet == false)
        {
          if (string.IsNullOrEmpty(mPropertyTypeAssemblyName))
          {
            this.mType = mTypeResolutionService.GetType(mPropertyTypeName, true);
          }
          else
          {
            AssemblyName an = new AssemblyName(mPropertyTypeAssemblyName);
            mType = mTypeResolutionService.GetType(mPropertyTypeName, an, false, false);
          }
          mTypeSet = true;
        }
        return (mType);
      }
    }
    #endregion

    #region ICustomSerialization Members
    /// <summary>
    /// Serializes all dynamic member properties to an xml node.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="name"></param>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    public virtual XmlElement Serialize(XmlDocument document, string name, System.IServiceProvider serviceProvider)
    {
      XmlElement root;
      XmlAttribute attribute;

      root = document.CreateElement(name);
      attribute = document.CreateAttribute("dynamicType");
      attribute.Value = "Property";
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("name");
      attribute.Value = mName;
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("canRead");
      attribute.Value = mCanRead.ToString();
      root.Attributes.Append(attribute);
      attribute = document.CreateAttribute("canWrite");
      attribute.Value = mCanWrite.ToString();
      root.Attributes.Append(attribute);
      // We don't want to serialize the system assemblies.. only
      // those that are not system assemblies such as a NIAssembly
      if (((this.PropertyType != null) && (!RuntimeHelper.IsFrameworkAssembly(this.PropertyType.Assembly))) || (!string.IsNullOrEmpty(mPropertyTypeAssemblyName)))
      {
        attribute = document.CreateAttribute("typeAssembly");
        if (PropertyType != null)
        {
          attribute.Value = PropertyType.Assembly.FullName;
        }
        else
        {
          attribute.Value = mPropertyTypeAssemblyName;
        }
        root.Attributes.Append(attribute);
      }

      string propertyTypeName;
      if (PropertyType != null)
      {
        propertyTypeName = PropertyType.FullName;
      }
      else
      {
        propertyTypeName = mPropertyTypeName;
      }

      attribute = document.CreateAttribute("type");
      attribute.Value = propertyTypeName;
      root.Attributes.Append(attribute);

      return (root);
    }

    /// <summary>
    /// Deserializes all dynamic member properties from an xml node.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="serviceProvider"></param>
    public virtual void Deserialize(XPathNavigator navigator, System.IServiceProvider serviceProvider)
    {
      if (navigator == null)
      {
        throw new ArgumentNullException("navigator");
      }
      if (serviceProvider == null)
      {
        throw new ArgumentNullException("serviceProvider");
      }

      mTypeResolutionService = serviceProvider.GetService(typeof(IExtendedTypeResolutionService)) as IExtendedTypeResolutionService;
      if (mTypeResolutionService == null)
      {
        throw new ServiceNotAvailableException(typeof(IExtendedTypeResolutionService));
      }

      mName = SerializationHelper.GetAttributeValue(navigator, "name");
      mCanRead = Convert.ToBoolean(SerializationHelper.GetAttributeValue(navigator, "canRead"));
      mCanWrite = Convert.ToBoolean(SerializationHelper.GetAttributeValue(navigator, "canWrite"));

      // Do these last to ensure that the assembly name is set.
      mTypeSet = false;
      mPropertyTypeName = SerializationHelper.GetAttributeValue(navigator, "type");
      mPropertyTypeAssemblyName = SerializationHelper.GetAttributeValue(navigator, "typeAssembly");
    }
    #endregion

  }
}
