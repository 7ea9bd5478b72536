/*
 * Describes one parameter of a dynamic method as a ParameterInfo: a fixed Name, a renamable
 * AliasName, a type, in/out/retval flags and a position. An instance is either built from values,
 * optionally wrapping a reflected ParameterInfo that then supplies its custom attributes, or read
 * back by Deserialize. In the second case the type is held as names and resolved on the first
 * ParameterType read. Serialize writes the attributes that DynamicMethodInfo nests as param
 * children. The file also holds DynamicPropertyDescriptor, which presents a DynamicPropertyInfo as
 * a PropertyDescriptor by forwarding every call to it.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Design;
using System.ComponentModel;
using RaltaRix.Serialization;
using RaltaRix.Utils;

namespace RaltaRix.DynamicMembers
{
    public class DynamicParameterInfo : ParameterInfo, ICustomSerialization
    {
        /// <summary>
        /// Raised by Rename after the alias has changed.
        /// </summary>
        public event EventHandler ParamRenamed;

        /// <summary>Is the alias name - this can be changed.</summary>
        public string AliasName { get; private set; }

        /// <summary>Actual hard-coded name - never changed.</summary>
        string mName;
       
        /// <summary>
        /// Authoritative while mParamTypeSet is true; otherwise it is rebuilt from the two name
        /// fields.
        /// </summary>
        System.Type mParamType;
        string mParamTypeName;
        string mParamTypeAssemblyName;

        bool mIsIn;
        bool mIsOut;
        readonly bool mIsRetVal;
        int mPosition;

        /// <summary>
        /// Reflected parameter this one was built from; it is the only source of custom attributes.
        /// </summary>
        readonly ParameterInfo mParamInfo;

        /// <summary>
        /// Captured in Deserialize and used only for lazy type resolution.
        /// </summary>
        ITypeResolutionService mTypeResolutionService;
        bool mParamTypeSet = true;

        #region Properties
        public bool CanRename { get; set; } = true;

        #endregion
        #region Constructors

        public DynamicParameterInfo()
        {
        }
        public DynamicParameterInfo(string name, System.Type paramType, bool isIn, bool isOut, int position)
            : this(name, paramType, isIn, isOut, position, false)
        {
        }

        /// <summary>
        /// Copies the name, type, in/out flags, position and retval flag from the reflected
        /// parameter, and keeps it for attribute queries.
        /// </summary>
        public DynamicParameterInfo(System.Reflection.ParameterInfo paramInfo)
            : this(paramInfo.Name, paramInfo.ParameterType, paramInfo.IsIn, paramInfo.IsOut, paramInfo.Position, paramInfo.IsRetval)
        {
            mParamInfo = paramInfo;
        }

        public DynamicParameterInfo(string name, System.Type paramType, bool isIn, bool isOut, int position, bool isRetVal)
            : this(name, name, paramType, isIn, isOut, position, isRetVal)
        {
        }

        public DynamicParameterInfo(string name, string aliasName, System.Type paramType, bool isIn, bool isOut, int position, bool isRetVal)
        {
            // Rejects a null type, so constructed instances never need the object fallback in
            // ParameterType.
            if (paramType == null)
                throw new ArgumentNullException("paramType");

            mName = name;
            AliasName = aliasName;
            mParamType = paramType;
            mIsIn = isIn;
            mIsOut = isOut;
            mPosition = position;
            mIsRetVal = isRetVal;

            SetParameterAttributes();
        }

        /// <summary>
        /// Flags are only ever added to AttrsImpl, never cleared.
        /// </summary>
        private void SetParameterAttributes()
        {
            if (mIsIn)
                this.AttrsImpl |= ParameterAttributes.In;
            if (mIsOut)
                this.AttrsImpl |= ParameterAttributes.Out;
            if (mIsRetVal)
                this.AttrsImpl |= ParameterAttributes.Retval;

        }

        #endregion

        #region ParameterInfo Overrides

        public override string Name
        {
            get { return mName; }
        }

        public override System.Type ParameterType
        {
            get
            {
                // Resolution happens once after Deserialize.
                if (!mParamTypeSet)
                {
                    // Types from other assemblies are resolved via their assembly first.
                    if (mParamTypeAssemblyName == null)
                        mParamType = mTypeResolutionService.GetType(mParamTypeName, true);
                    else
                    {
                        AssemblyName name = new AssemblyName(mParamTypeAssemblyName);
                        // Looks up the assembly and then the type without throwing. Either failure
                        // leaves mParamType null.
                        Assembly compileTimeAssembly = mTypeResolutionService.GetAssembly(name, false);
                        if (compileTimeAssembly != null)
                            mParamType = compileTimeAssembly.GetType(mParamTypeName, false);
                    }

                    // Set even when resolution fails, so it is not retried; later reads return
                    // object.
                    mParamTypeSet = true;
                }

                if (mParamType != null)
                    return mParamType;

                // Example: a paramTypeAssembly that cannot be loaded makes this parameter report
                // System.Object.
                return typeof(object);
            }
        }

        public override int Position
        {
            get { return mPosition; }
        }
        #endregion

        public string CustomEditorType { get; set; }

        public override string ToString()
        {
            if (this.Name == this.AliasName)
                return this.Name;

            return this.Name + " - " + this.AliasName;
        }

        public void SetPosition(int position)
        {
            // Only the stored position changes; the attributes and alias stay as they are.
            mPosition = position;
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            // Parameters not built from a reflected ParameterInfo report no attributes.
            if (mParamInfo == null)
                return new object[0];

            return mParamInfo.GetCustomAttributes(inherit);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            if (mParamInfo == null)
                return new object[0];

            return mParamInfo.GetCustomAttributes(attributeType, inherit);
        }
        
        /// <summary>
        /// Sets the parameter type.
        /// </summary>
        public void SetParameterType(Type type)
        {
            mParamType = type;
            // Marks the type as known so that lazy resolution cannot overwrite it.
            mParamTypeSet = true;
        }

        /// <summary>
        /// Rename.
        /// </summary>
        public void Rename(string name)
        {
            // Changes the alias only; Name stays fixed. Unlike DynamicMethodInfo.RenameParameter,
            // this does no duplicate check.
            AliasName = name;
            if (ParamRenamed != null)
                this.ParamRenamed(this, new EventArgs());
        }

        #region Serializer
        /// <summary>
        /// Serialize paramter to XmlDocument.
        /// </summary>
        public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            XmlElement xItem = document.CreateElement(name);

            XmlAttribute xAttr = document.CreateAttribute("name");
            xAttr.Value = mName;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("aliasName");
            xAttr.Value = this.AliasName;
            xItem.Attributes.Append(xAttr);


            // Reading ParameterType may resolve the type first. An unresolved type falls back to
            // object, which is a framework type, so it is saved as System.Object with no assembly
            // attribute.
            if (!RuntimeHelper.IsFrameworkAssembly(this.ParameterType.Assembly))
            {
                xAttr = document.CreateAttribute("paramTypeAssembly");
                xAttr.Value = this.ParameterType.Assembly.FullName;
                xItem.Attributes.Append(xAttr);
            }

            xAttr = document.CreateAttribute("paramType");
            xAttr.Value = this.ParameterType.FullName;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("isIn");
            // bool.ToString gives "True" or "False", which Convert.ToBoolean reads back in
            // Deserialize.
            xAttr.Value = mIsIn.ToString();
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("isOut");
            xAttr.Value = mIsOut.ToString();
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("position");
            // When nested by DynamicMethodInfo.Serialize, this value is replaced by the array
            // index.
            xAttr.Value = mPosition.ToString();
            xItem.Attributes.Append(xAttr);

            return xItem;
        }

        /// <summary>
        /// Deserialize parameter from XPathNavigator.
        /// </summary>
        public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            // This needs the plain ITypeResolutionService, not the extended service that
            // DynamicMethodInfo requires.
            mTypeResolutionService = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if (mTypeResolutionService == null)
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));

            mName = SerializationHelper.GetAttributeValue(navigator, "name");
            AliasName = SerializationHelper.GetAttributeValue(navigator, "aliasName");
            mIsIn = Convert.ToBoolean(SerializationHelper.GetAttributeValue(navigator, "isIn"));
            mIsOut = Convert.ToBoolean(SerializationHelper.GetAttributeValue(navigator, "isOut"));
            // Parsed as Int16, so values outside -32768 to 32767 throw.
            mPosition = Convert.ToInt16(SerializationHelper.GetAttributeValue(navigator, "position"));

            mParamTypeSet = false;
            mParamTypeAssemblyName = SerializationHelper.GetAttributeValue(navigator, "paramTypeAssembly");
            // Only names are stored; ParameterType resolves them on first read.
            mParamTypeName = SerializationHelper.GetAttributeValue(navigator, "paramType");

            // The retval flag is not part of the XML, and mIsRetVal stays false for deserialized
            // instances.
            SetParameterAttributes();
        }
        #endregion
    }

    /// <summary>
    /// DynamicPropertyDescriptor used by veneer.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public DynamicPropertyDescriptor(DynamicPropertyInfo dynamicPropertyInfo)
            : base(dynamicPropertyInfo.Name, (Attribute[])dynamicPropertyInfo.GetCustomAttributes(true))
        {
            // The name and attributes given to the base class are taken once, at construction.
            mPropertyInfo = dynamicPropertyInfo;
        }

        public override object GetValue(object component)
        {
            // Getting and setting both forward to the DynamicPropertyInfo with the component
            // unchanged.
            return mPropertyInfo.GetValue(component);
        }
       public override void SetValue(object component, object value)
        {
            mPropertyInfo.SetValue(component, value);
        }
        public override bool ShouldSerializeValue(object component)
        {
            // The answer comes from the property info and does not depend on which component is
            // passed.
            return mPropertyInfo.ShouldSerializeValue;
        }
        public override bool CanResetValue(object component)
        {
            // Always false, so designers do not offer a reset.
            return false;
        }

        public override bool IsReadOnly
        {
            // Read-only only when the property can be read but not written; a property that is
            // neither readable nor writable reports false.
            get { return mPropertyInfo.CanRead && !mPropertyInfo.CanWrite; }
        }
        public override Type PropertyType
        {
            get { return mPropertyInfo.PropertyType; }
        }

        public override void ResetValue(object component)
        {
            throw new NotImplementedException("ResetValue not implemented.");
        }

        public override Type ComponentType
        {
            get { return mPropertyInfo.ComponentType; }
        }

        DynamicPropertyInfo mPropertyInfo;
    }

}
