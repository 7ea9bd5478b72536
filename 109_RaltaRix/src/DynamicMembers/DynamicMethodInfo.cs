/*
 * Describes a method that exists only as data on a host component: a fixed key name, a renamable
 * alias, parameters, a return type and source text, all shown through the reflection MethodInfo
 * surface. Invoke runs no IL; it passes the name, the arguments and the source to the target
 * object's IDynamicMethodHandler. State is saved as XML attributes by Serialize and read back by
 * Deserialize. The same XML also travels as the compressed CodeDomData string, which is stored on
 * set and parsed again in OnPostDeserialize. After deserialization the return type is held only as
 * names and is resolved lazily in ReturnType, using the service that Deserialize captured. Custom
 * attributes and parameter changes go through the member provider set by Initialize, and Rename
 * changes only the alias and raises MemberRenamed.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using RaltaRix.Reflection;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Utils;

namespace RaltaRix.DynamicMembers
{
    /// <summary>
    /// Dynamic method allows you to add a method to a component.
    /// </summary>
    [DesignerSerializer(typeof(CodeDomDataSerializer), typeof(CodeDomSerializer))]
    public class DynamicMethodInfo : MethodInfo, IDynamicMember, IPostRuntimeDeserialization, ITorrovioMember, ICustomSerialization, IMutableMember, ICodeDomDataProvider
    {
        /// <summary>
        /// Root element name for the CodeDom XML, and also the value written to the dynamicType
        /// attribute.
        /// </summary>
        private const string METHOD_NODE = "Method";
        /// <summary>
        /// Host set by Initialize. While it is null, attribute queries return empty arrays and
        /// AddAttribute does nothing. SerializeCodeDomData and RenameParameter use it without a
        /// check.
        /// </summary>
        IDynamicMemberProvider mMemberProvider;

        /// <summary>
        /// Key name. Only Deserialize and the CodeDomData setter change it after construction;
        /// Rename leaves it alone.
        /// </summary>
        string mName;
        // WARNING - DO NOT make Name settable, since we key off the original name in the host component.  We do not, however, want to have to rename all deferred resolution expressions, so this
        // field is a catch all for legacy names.
        string mAliasName;
        /// <summary>
        /// Starts empty so that GetParameters and the Serialize loop work on a default-constructed
        /// instance. The constructors store the caller's array as given.
        /// </summary>
        protected DynamicParameterInfo[] mParamList = new DynamicParameterInfo[0];
        /// <summary>
        /// Authoritative only while mResultTypeSet is true. Otherwise ReturnType rebuilds it from
        /// mResultTypeName and mResultTypeAssemblyName.
        /// </summary>
        System.Type mResultType;
        string mResultTypeName;
        string mResultTypeAssemblyName;
        /// <summary>
        /// True for constructed instances, whose type is known. Deserialize clears it so that the
        /// first ReturnType read resolves the stored names.
        /// </summary>
        bool mResultTypeSet = true;
        string mSource;
        string mBlockTypeName;

        /// <summary>
        /// Captured in Deserialize and used only by the lazy resolution in ReturnType.
        /// </summary>
        IExtendedTypeResolutionService mTypeResolutionService;
        MemberVisibilityLevel mVisibility = MemberVisibilityLevel.DefaultOn;
        /// <summary>
        /// Decompressed XML kept by the CodeDomData setter and replayed through Deserialize in
        /// OnPostDeserialize.
        /// </summary>
        string mCodeDomData;

        /// <summary>
        /// Used before Deserialize. It leaves the name null and the visibility at DefaultOn.
        /// </summary>
        public DynamicMethodInfo() { }

        /// <summary>
        /// Unlike the parameterless constructor, this overload defaults to AlwaysHidden.
        /// </summary>
        public DynamicMethodInfo(string name, DynamicParameterInfo[] paramList, System.Type resultType)
            : this(name, paramList, resultType, MemberVisibilityLevel.AlwaysHidden)
        {

        }

        public DynamicMethodInfo(string name, DynamicParameterInfo[] paramList, System.Type resultType, MemberVisibilityLevel visibility)
        {
            mName = name;
            // With no separate alias given, the alias starts equal to the key name.
            mAliasName = name;
            mParamList = paramList;
            mResultType = resultType;
            mVisibility = visibility;
        }

        public DynamicMethodInfo(string name, string aliasName, DynamicParameterInfo[] paramList, System.Type resultType, MemberVisibilityLevel visibility)
        {
            mName = name;
            mAliasName = aliasName;
            mParamList = paramList;
            mResultType = resultType;
            mVisibility = visibility;
        }

        public override string ToString()
        {
            // Example: name "Calc" and alias "Total" give "Calc - Total", while an unrenamed
            // method shows just "Calc".
            if (this.Name == this.AliasName)
                return this.Name;

            return this.Name + " - " + this.AliasName;
        }

        public override object Invoke(
           object obj, BindingFlags invokeAttr, Binder binder,
           object[] parameters, System.Globalization.CultureInfo culture)
        {
            // An empty argument array is accepted whatever the expected count. A non-empty one
            // must match exactly: two expected and three passed throws. invokeAttr, binder and
            // culture are ignored.
            if (parameters.Length != 0 && mParamList != null && (parameters.Length != mParamList.Length))
                throw new ApplicationException("Number of parameters passed in does not match number of parameters expected by Dynamic Method.");

            if (!(obj is IDynamicMethodHandler))
                throw new InvalidCastException("Object used to Invoke a Dynamic Method must implement IDynamicMethodHandler.");

            IDynamicMethodHandler handler = (IDynamicMethodHandler)obj;
            // The handler gets the key name rather than the alias, together with the source text,
            // and its result is returned unchanged.
            return handler.InvokeMethod(mName, parameters, mSource);
        }

        /// <summary>
        /// Return the underlying Type that represents the return type.
        /// </summary>
        public override Type ReturnType
        {
            get
            {
                // The first read after Deserialize resolves the stored names. The flag stays false
                // until a type is found.
                if (!mResultTypeSet)
                {
                    // "void" is what Serialize writes when there is no type name, so it maps
                    // straight back to typeof(void) without a lookup.
                    if (mResultTypeName == "void")
                        mResultType = typeof(void);
                    else
                    {
                        // Types from other assemblies are resolved via their assembly first.
                        if (string.IsNullOrEmpty(mResultTypeAssemblyName))
                            mResultType = mTypeResolutionService.GetType(mResultTypeName, true);
                        else
                        {
                            AssemblyName name = new AssemblyName(mResultTypeAssemblyName);
                            // With an assembly name, the lookup is quiet and returns null on
                            // failure, which allows the retry below.
                            mResultType = this.mTypeResolutionService.GetType(mResultTypeName, name, false, false);
                            if (mResultType == null)
                            {
                                // see if inner type defined as external assembly reference.  The inner type
                                // name is in name terms and does not have assembly qualification - we therefore
                                // have to construct the name typically specified via fullname, assemblyqualifiaction
                                // and try again
                                string innerTypeNameForAssembly = TypeResolutionHelper.ConstructDynamicTypeName(name, mResultTypeName);
                                // Second attempt using the name built for that assembly, again
                                // without throwing.
                                mResultType = this.mTypeResolutionService.GetType(innerTypeNameForAssembly, name, false, false);

                                // if found fixup the mResultTypeName so that it is full qualified for subsequent type resolutions
                                if (mResultType != null)
                                    mResultTypeName = innerTypeNameForAssembly;
                            }
                        }
                    }

                    // Only cache the flag once the type resolves, otherwise it would always
                    // return the non-resolved type
                    if (mResultType != null)
                        mResultTypeSet = true;
                }

                // This can be null when resolution failed; the next read tries again because
                // mResultTypeSet is still false.
                return mResultType;
            }
        }
        /// <summary>
        /// Returns the underlying Type that represents the declaring Type.
        /// </summary>
        public override Type DeclaringType
        {
            // Reports DynamicMethodInfo's own type, not the host component's type; ReflectedType
            // does the same.
            get { return this.GetType(); }
        }
        /// <summary>Determines whether the specified attribute is defined on this method.</summary>
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            // Always false, even when GetCustomAttributes would return attributes held by the
            // provider.
            return false;
        }

        /// <summary>
        /// Returns the name of the method.
        /// </summary>
        public override string Name
        {
            get { return mName; }
        }
        /// <summary>
        /// Returns the underlying type that was used to obtain this MemberInfo.
        /// </summary>
        public override System.Type ReflectedType
        {
            get { return this.GetType(); }
        }

        /// <summary>
        /// Returns the attributes associated with this Method.
        /// </summary>
        public override MethodAttributes Attributes
        {
            get
            {
                // Only PrivateScope is reported, with no Public or Static bits.
                return MethodAttributes.PrivateScope;
            }
        }

        /// <summary>
        /// Returns the MethodImplAttributes for the current method.
        /// </summary>
        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return MethodImplAttributes.IL;
        }
        /// <summary>
        /// Returns a ParameterInfo object, which can be used to access and modify parameter attributes.
        /// </summary>
        public override ParameterInfo[] GetParameters()
        {

            // Returns the internal array itself, so changes made to its elements are seen by this
            // method.
            return mParamList;
        }
        /// <summary>
        /// Returns underlying BaseDefinition - DynamicMethodInfo does not have a base.
        /// </summary>
        public override MethodInfo GetBaseDefinition()
        {
            // There is no base method, so this is always null.
            return null;
        }
        /// <summary>
        /// Returns the RuntimeMethodHandle. This is not supported by this provider.
        /// </summary>
        public override RuntimeMethodHandle MethodHandle
        {
            // A default-constructed handle that refers to no runtime method.
            get { return new RuntimeMethodHandle(); }
        }
        /// <summary>
        /// Returns the return type custome attributes -  not supported by this provider.
        /// </summary>
        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get { return null; }
        }
        /// <summary>
        /// return dynamic attributes for a method
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit)
        {
            if (mMemberProvider == null || mMemberProvider.DynamicMembers == null)
            {
                return new Attribute[0];
            }

            // The provider's attribute store is keyed by this instance, and inherit is ignored.
            return mMemberProvider.DynamicMembers.GetCustomAttributes(this);
        }
        /// <summary>
        /// return dynamic attribute for a particular type on a method
        /// </summary>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            if (mMemberProvider == null || mMemberProvider.DynamicMembers == null)
            {
                return new Attribute[0];
            }

            return mMemberProvider.DynamicMembers.GetCustomAttributes(this, attributeType);
        }

        /// <summary>
        /// Used by ComponentTypeInfo.AddDynamicMethodInfo to setup the provider (at initialization only).
        /// </summary>
        public void Initialize(IDynamicMemberProvider memberProvider)
        {
            // A ComponentTypeInfo is accepted even when it does not implement
            // IDynamicMethodHandler; any other provider must.
            if ((!(memberProvider is ComponentTypeInfo)) &&
                (!(memberProvider is IDynamicMethodHandler)))
                throw new InvalidCastException("Member Provider must suppport IDynamicMethodHandler interface for dynamic methods.");

            mMemberProvider = memberProvider;
        }

        /// <summary>
        /// Allows DynamicItemInfo to resolve types and fixed references after the full de-serialization is complete.
        /// </summary>
        public void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            // When no CodeDomData was set, the state from normal deserialization stands.
            if (string.IsNullOrEmpty(mCodeDomData))
                return;

            // Must deserialize the CodeDom
            StringReader strReader = new StringReader(mCodeDomData);
            XPathDocument document = new XPathDocument(strReader);
            XPathNavigator navigator = document.CreateNavigator();
            // The navigator starts at the document node, so it moves to the root Method element
            // whose attributes Deserialize reads. serviceProvider must supply
            // IExtendedTypeResolutionService.
            navigator.MoveToFirstChild();
            this.Deserialize(navigator, serviceProvider);
        }

        /// <summary>
        /// Adds an attribute to this item.
        /// </summary>
        public void AddAttribute(Attribute attribute)
        {
            // Dropped silently when there is no provider.
            if (mMemberProvider != null && mMemberProvider.DynamicMembers != null)
                mMemberProvider.DynamicMembers.AddCustomAttribute(this, attribute);
        }

        /// <summary>
        /// Controls if things like dynamic properties and events that are added to a component 
        /// that are serialized appear by default.  Set to false to hide.  Note that serialized dynamic items like
        /// filters defined for form veneer etc do not need this
        /// </summary>
        public MemberVisibilityLevel Visibility
        {
            get { return mVisibility; }
            set { mVisibility = value; }
        }

        /// <summary>
        /// Source code for the method.
        /// </summary>
        public string Source
        {
            get { return mSource; }
            set { mSource = value; }
        }

        /// <summary>
        /// Designers treat an empty string as the default and may leave the value out of generated
        /// serialization.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string BlockTypeName
        {
            get { return mBlockTypeName; }
            set { mBlockTypeName = value; }
        }

        /// <summary>
        /// Readonly - Exposes the underlying Member provider - typically whatever component is hosting this dynamic member.
        /// </summary>
        public IDynamicMemberProvider MemberProvider
        {
            get { return mMemberProvider; }
        }

        #region Serializer

        /// <summary>
        /// Defines instance serializer.
        /// </summary>
        public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            // Writes every field as an attribute of one element; parameters become child elements.
            XmlElement xItem = document.CreateElement(name);

            XmlAttribute xAttr = document.CreateAttribute("dynamicType");
            xAttr.Value = METHOD_NODE;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("name");
            xAttr.Value = mName;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("aliasName");
            xAttr.Value = mAliasName;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("visibility");
            xAttr.Value = mVisibility.ToString();
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("source");
            xAttr.Value = mSource;
            xItem.Attributes.Append(xAttr);

            xAttr = document.CreateAttribute("blockTypeName");
            xAttr.Value = mBlockTypeName;
            xItem.Attributes.Append(xAttr);

            string typeName;
            String assemblyName = string.Empty;
            // In build mode the stored names are written without resolving them, so types that are
            // not loaded still round-trip. Otherwise ReturnType is read, which can trigger lazy
            // resolution.
            if (ComponentSite.InBuildMode(mMemberProvider))
            {
                typeName = mResultTypeName;
                assemblyName = mResultTypeAssemblyName;
            }
            else
            {
                typeName = this.ReturnType == null ? string.Empty : this.ReturnType.FullName;
                // Framework types carry no assembly attribute, which matches the name-only branch
                // in ReturnType.
                if ((this.ReturnType != null) && !RuntimeHelper.IsFrameworkAssembly(this.ReturnType.Assembly))
                    assemblyName = this.ReturnType.Assembly.FullName;
            }

            if (!String.IsNullOrEmpty(assemblyName))
            {
                xAttr = document.CreateAttribute("returnTypeAssembly");
                xAttr.Value = assemblyName;
                xItem.Attributes.Append(xAttr);
            }

            xAttr = document.CreateAttribute("returnType");
            // A missing type name is written as "void", which ReturnType maps back to
            // typeof(void).
            if (String.IsNullOrEmpty(typeName))
                xAttr.Value = "void";
            else
                xAttr.Value = typeName;

            xItem.Attributes.Append(xAttr);

            // Each child is written as "param". Its position attribute is set to the array index,
            // and XmlAttributeCollection.Append replaces the position attribute the parameter
            // wrote itself.
            for (int i = 0; i < mParamList.Length; i++)
            {

                XmlElement xParam = mParamList[i].Serialize(document, "param", serviceProvider);
                xAttr = document.CreateAttribute("position");
                xAttr.Value = i.ToString();
                xParam.Attributes.Append(xAttr);
                xItem.AppendChild(xParam);
            }

            return xItem;
        }
        /// <summary>
        /// Defines instance deserializer.
        /// </summary>
        public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            // The service is required even if ReturnType is never read.
            mTypeResolutionService = serviceProvider.GetService(typeof(IExtendedTypeResolutionService)) as IExtendedTypeResolutionService;
            if (mTypeResolutionService == null)
                throw new ServiceNotAvailableException(typeof(IExtendedTypeResolutionService));

            mResultTypeSet = false;
            mName = SerializationHelper.GetAttributeValue(navigator, "name");

            // A missing or empty alias falls back to the key name.
            string alias = SerializationHelper.GetAttributeValue(navigator, "aliasName");
            if (alias != null && alias.Length > 0)
                mAliasName = alias;
            else
                mAliasName = mName;

            string vis = SerializationHelper.GetAttributeValue(navigator, "visibility");
            // Enum.Parse throws on an unknown name. A missing attribute keeps the current
            // visibility, which is DefaultOn for a new instance.
            if (vis != null && vis.Length > 0)
                this.Visibility = (MemberVisibilityLevel)Enum.Parse(typeof(MemberVisibilityLevel), vis);

            mSource = SerializationHelper.GetAttributeValue(navigator, "source");
            mBlockTypeName = SerializationHelper.GetAttributeValue(navigator, "blockTypeName");

            mResultTypeSet = false;
            // Only names are kept here; resolution waits until ReturnType is read.
            mResultTypeName = SerializationHelper.GetAttributeValue(navigator, "returnType");
            mResultTypeAssemblyName = SerializationHelper.GetAttributeValue(navigator, "returnTypeAssembly");

            ArrayList paramList = new ArrayList();
            // Parameters are built in document order; their position attributes do not reorder
            // them here.
            XPathNavigator[] xParams = SerializationHelper.SelectNavigators(navigator, "param");
            if (xParams != null)
            {
                foreach (XPathNavigator xParam in xParams)
                {
                    DynamicParameterInfo pInfo = new DynamicParameterInfo();
                    pInfo.Deserialize(xParam, serviceProvider);
                    paramList.Add(pInfo);
                }
            }

            // Replaces the array wholesale; it is empty when there are no param children.
            mParamList = new DynamicParameterInfo[paramList.Count];
            paramList.CopyTo(mParamList);
        }


        /// <summary>
        /// Returns the xml extracted from CodeDom.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string CodeDomData
        {
            get
            {
                return mCodeDomData;
            }
            set
            {
                // The incoming value is expected in compressed form and is decompressed before
                // being stored. The getter returns the decompressed text.
                if (!string.IsNullOrEmpty(value))
                    value = Compressor.DecompressFromXmlString(value);

                mCodeDomData = value;
                if (string.IsNullOrEmpty(value))
                    return;

                XmlDocument document = new XmlDocument();
                // Expects a root element named Method. Only name and aliasName are taken now, and
                // missing attributes keep the current values; everything else waits for
                // OnPostDeserialize.
                document.LoadXml(value);
                XmlNode methodNode = document.SelectSingleNode(METHOD_NODE);

                XmlAttribute att = methodNode.Attributes["name"];
                if (att != null)
                    mName = att.Value;

                att = methodNode.Attributes["aliasName"];
                if (att != null)
                    mAliasName = att.Value;
            }
        }

        /// <summary>
        /// Returns the XML to serialize to the CodeDom.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string SerializeCodeDomData()
        {
            XmlDocument document = new XmlDocument();
            // Uses the provider's Site as the service provider, so Initialize must have been
            // called first.
            XmlElement root = this.Serialize(document, METHOD_NODE, mMemberProvider.Site);

            if (root == null)
                return String.Empty;

            return root.OuterXml;
        }
        #endregion

        #region mutable member

        /// <summary>
        /// Gets fired when the member is renamed.
        /// </summary>
        public event EventHandler<MemberRenameEventArgs> MemberRenamed;

        /// <summary>
        /// Gets fired when the members argument changes
        /// </summary>
        public event EventHandler<MemberChangedEventArgs> MemberChanged;
        /// <summary>
        /// The text displayed for this member in the tree. 
        /// </summary>
        public virtual string AliasName
        {
            get { return mAliasName; }
        }

        /// <summary>
        /// Renames this member in the Object Navigator Tree.  Not command aware, although it does
        /// raise MemberRenamed which is used to rename the member.
        /// </summary>
        protected internal void Rename(string newName)
        {
            // Only an empty string is rejected; a null name is not.
            if (newName == string.Empty)
                throw new ApplicationException("Dynamic method must have a name at least one character long.");

            // Only the alias changes; Name stays the key the host uses.
            string oldName = mAliasName;
            mAliasName = newName;
            if (this.MemberRenamed != null)
            {
                ComponentIdentity identity = ExtendedProperty.GetUniqueId(this.mMemberProvider);
                // The arguments carry the old and new alias, this method, and the provider
                // together with its unique identity.
                MemberRenameEventArgs eventArgs = new MemberRenameEventArgs(oldName, newName, this, identity, this.mMemberProvider);
                this.MemberRenamed(this, eventArgs);
            }
        }

        /// <summary>
        /// Renames a parameter in the dynamic method's parameter list.
        /// </summary>
        public void RenameParameter(string oldName, string newName)
        {
            // Renaming to the same name is a no-op and raises no change notification.
            if (oldName == newName)
                return;

            DynamicParameterInfo param = null;

            // Aliases are compared, not key names. The whole list is scanned, so a clash with any
            // other parameter's alias throws before anything is renamed.
            foreach (DynamicParameterInfo p in mParamList)
            {
                if (newName == p.AliasName)
                    throw new ApplicationException("Cannot rename parameter to - " + newName + ".  A parameter of that name already exits");
                if (oldName == p.AliasName)
                    param = p;
            }

            // An unknown oldName is ignored silently.
            if (param != null)
            {
                param.Rename(newName);
                // Notifies the provider's member collection, so this requires Initialize to have
                // been called.
                this.mMemberProvider.DynamicMembers.OnMemberChanged(this);
            }
        }
        #endregion

        /// <summary>
        /// Returns true if methodInfo exactly matches this method's incoming parameters and return values.
        /// Optional flag specifies if the name need be the same.
        /// </summary>
        public virtual bool Matches(MethodInfo methodInfo, bool matchName = true)
        {
            if (methodInfo == null)
                throw new ArgumentNullException("methodInfo");

            if (matchName && this.Name != methodInfo.Name)
                return false;

            // Compares Type references. Reading ReturnType here may trigger lazy resolution.
            if (this.ReturnType != methodInfo.ReturnType)
                return false;

            ParameterInfo[] thisParams = this.GetParameters();
            ParameterInfo[] otherParams = methodInfo.GetParameters();
            if (thisParams.Length != otherParams.Length)
                return false;

            // Only parameter types are compared, position by position. Names and in/out flags are
            // ignored, and an unresolved dynamic parameter compares as object.
            for (int i = 0; i < thisParams.Length; i++)
            {
                if (thisParams[i].ParameterType != otherParams[i].ParameterType)
                    return false;
            }

            return true;
        }
    }

}
