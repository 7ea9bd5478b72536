/*
 * Wraps a reflected or dynamic method as a connectable automation block. CreateDataFittings turns
 * each parameter of the method's first member prototype into a dynamic property with an input
 * fitting, expands a trailing params array into numbered child properties, and adds a read-only
 * Result property for non-void returns. At run time DoCustomWork gathers argument values from
 * defaults, input connections or the instance, calls ExecuteInvoke, then copies parameter values
 * and the result back to the properties and the output hash. The parameter records, the
 * default-value tables and the params record are shared state: CreateDataFittings rebuilds them,
 * and the designer handlers and the removal and renumbering methods keep them in step. In design
 * mode a member change service triggers rebuilds when the underlying method changes or is renamed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using RaltaRix.ComponentModel;
using RaltaRix.Reflection;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;


using RaltaRix;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared.Remoting.Common;


namespace RaltaRix.Automation
{
    /// <summary>
    /// The two string-typed attributes name the block type and the design-info type by type name
    /// and assembly name, not by type reference.
    /// </summary>
    [Serializable]
    [RaltaRix.Design.Replacable(true)]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.MethodBlock", "RaltaRix.Automation.Design")]
    [ConnectableDesignInfo("RaltaRix.Automation.Design.ConnectableMethodDesignInfo", "RaltaRix.Automation.Design")]
    public class ConnectableMethod : ConnectableWorker, IConnectableMethod, IConnectableHost
    {
        #region Constructor and Dispose
        /// <summary>
        /// Only the component container is set up here, so a newly built instance has no fittings
        /// or parameter records until CreateDataFittings runs.
        /// </summary>
        public ConnectableMethod()
            : base()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// On explicit disposal this detaches both member-change handlers that Initialize
        /// subscribed, disposes the container, and unhooks ScriptCode_ValueChanged from every
        /// tracked script fitting before dropping the list, so a disposed block no longer reacts to
        /// member or script edits. The base call runs in both modes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (this.mMemberChangeService != null)
                {
                    this.mMemberChangeService.MemberChanged -= new EventHandler<MemberChangedEventArgs>(this.mMemberChangeService_MemberChanged);
                    this.mMemberChangeService.MemberRenamed -= new EventHandler<MemberRenameEventArgs>(this.mMemberChangeService_MemberRenamed);
                    this.mMemberChangeService = null;
                }
                if(components != null)
                {
                    components.Dispose();
                }
                if (mScriptParamFittings != null)
                {
                    mScriptParamFittings.ForEach(f => { f.ValueChanged -= new ValueChangedEventHander(ScriptCode_ValueChanged); });
                    mScriptParamFittings.Clear();
                    mScriptParamFittings = null;
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Creates only the component container that Dispose later releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            // 
            // ConnectableMethod
            // 
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Null when the current member info is not a MethodBase or no member is set; DisplayName
        /// and CreateDataFittings handle that case explicitly.
        /// </summary>
        [Browsable(false)]
        public MethodBase Method
        {
            get { return this.MemberInfo as MethodBase; }
        }

        /// <summary>
        /// Defaults for params-array elements, keyed by child property name (a params parameter
        /// named values gives keys values0, values1). Regular parameter defaults are kept on their
        /// prototypes instead.
        /// </summary>
        [Browsable(false)]
        public DefaultValueCollection ParamsDefaultValues
        {
            get
            {
                return this.mParamsDefaultValueFromName;
            }
            set
            {
                this.mParamsDefaultValueFromName = value;
            }
        }

        /// <summary>
        /// Gets or sets an XML serialized version of ParamsDefaultValues.
        /// </summary>
        public string SerializedParamsDefaultValues
        {
            // Text comes back only for a component sited in a ComponentSite that is in build mode;
            // every other case yields an empty string, so the defaults are written out only when
            // building.
            get
            {
                if (!(this.Site is ComponentSite))
                    return string.Empty;
                if (!((ComponentSite)this.Site).BuildMode)
                    return string.Empty;

                // The whole default table is serialized under an element named after this
                // property. A null element from the collection also becomes an empty string.
                XmlDocument doc = new XmlDocument();
                XmlElement el = this.mParamsDefaultValueFromName.Serialize(doc, "SerializedParamsDefaultValues", this.Site);
                if (el == null)
                    return string.Empty;
                return el.OuterXml;
            }
            set
            {
                // The setter never touches ParamsDefaultValues. It only keeps the XML, which
                // Initialize parses into the table at run time.
                this.mRuntimeParamsDefaultValues = value;
            }
        }

        /// <summary>
        /// Holds the number of params that are to be shown in the design-time and are mastered by the params parameter.
        /// </summary>
        /// <remarks>
        /// Used in the Designer to show user the original number of params and allow them to change it.
        /// </remarks>
        int mParamsLength = 1;
        /// <summary>
        /// In build mode this reports the designer's stored count. Otherwise it counts the child
        /// records actually created for the params array, and gives 0 when there is no params
        /// parameter or no child table.
        /// </summary>
        [Browsable(false)]
        public int ParamsLength
        {
            get
            {
                if (ComponentSite.InBuildMode(this))
                {
                    return this.mParamsLength;
                }
                else if (this.mParamsParamRec == null)
                {
                    return 0;
                }
                else if (this.mParamsParamRec.ChildParamRecFromParamName == null)
                {
                    return 0;
                }
                else
                {
                    return this.mParamsParamRec.ChildParamRecFromParamName.Count;
                }
            }
            set { this.mParamsLength = value; }
        }

        /// <summary>
        /// Initialize sets this from an EntryPointMethodInfo member and sets it to null otherwise.
        /// Restore falls back to the base restore when it is null or empty.
        /// </summary>
        [Browsable(false)]
        public ComponentIdentity EntryPointAutomationId { get; set; }

        public override string MemberDetails
        {
            get
            {
                // The base value is read back with a fixed suffix appended; the setter passes the
                // value to the base without stripping that suffix.
                return base.MemberDetails + "() Method";
            }
            set
            {
                base.MemberDetails = value;
            }
        }

        /// <summary>
        /// Holds the query, additional usings and parameters of a LINQ query method. It is
        /// serialized as content, pushed onto the method in Initialize, and cleared when a script
        /// fitting is reset.
        /// </summary>
        [Browsable(false), TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public LinqMethodInfo LinqMethodInfo { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
        public bool IsLinqMethod
        {
            // Tests the live method rather than the LinqMethodInfo property, so the two can
            // disagree.
            get { return this.Method is ILinqMethodInfo; }
        }



        /// <summary>
        /// Fires when the first-parameter fitting of a script method changes. The cast to
        /// IScriptMethodInfo holds because only such fittings are subscribed to this handler.
        /// </summary>
        void ScriptCode_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var newValue = (string)e.NewValue;

            // When LinqMethodInfo is set, the typed value is ignored and the stored query is
            // validated instead. The method's additional usings are refreshed from LinqMethodInfo
            // first, so validation sees the current usings.
            var isLinq = (LinqMethodInfo != null);
            if(isLinq)
            {
                var linqMethodInfo = Method as ILinqQueryMethodInfo;
                if(linqMethodInfo != null)
                {
                    linqMethodInfo.AdditionalUsings = LinqMethodInfo.AdditionalUsings;
                }
            }

            ((IScriptMethodInfo)Method).ValidateScript(isLinq ? LinqMethodInfo.Query : newValue);
        }

        /// <summary>
        /// Undoes what CreateDataFittings built: it removes the Result property and the
        /// per-parameter properties, empties the body fittings and the runtime values, and drops
        /// the params record. Params child properties are not removed here; CreateDataFittings
        /// reuses any that still exist by name.
        /// </summary>
        void ClearDataFittings()
        {
            // Remove "Result" Property
            if (this.mResultPropInfo != null)
            {
                this.DynamicMembers.RemoveProperty(ConnectableMethod.RESULT);
                this.mResultPropInfo = null;
            }

            foreach (string paramName in this.mParamRecFromParamName.Keys)
            {
                this.DynamicMembers.RemoveProperty(paramName);
            }

            this.BodyFittings.Clear();
            this.mParamsValueFromName.Clear();
            if (this.mParamsParamRec != null)
            {
                // The child table is emptied before the record is released, so anyone still
                // holding the record from GetParamsParamRec sees it empty.
                this.mParamsParamRec.ChildParamRecFromParamName.Clear();
                this.mParamsParamRec = null;
            }
        }

        /// <summary>
        /// Resolves a params child property by name. Null means the name is not a params element,
        /// and IsParamsParameter depends on that.
        /// </summary>
        PropertyInfo GetParamsPropertyInfo(string paramName)
        {
            if (this.mParamsParamRec == null)
                return null;
            var paramsParamRec = this.mParamsParamRec.ChildParamRecFromParamName[paramName] as ParameterRec;
            if (paramsParamRec == null)
                return null;
            return paramsParamRec.PropertyInfo;
        }

        /// <summary>
        /// Returns the next child index: the live child count when a params record exists,
        /// otherwise the designer's stored length. With children values0 and values1 this returns
        /// 2.
        /// </summary>
        int GetNextParamsIndex()
        {
            if ((mParamsParamRec != null) && (mParamsParamRec.ChildParamRecFromParamName != null))
                return mParamsParamRec.ChildParamRecFromParamName.Count;
            return mParamsLength;
        }

        #endregion

        #region Members

        /// <summary>
        /// Element type of the params array, resolved from the array type through the site. Every
        /// element property and every folded value uses it.
        /// </summary>
        [NonSerialized]
        protected Type mParamsElementType;
        /// <summary>
        /// Record for the trailing params parameter, if there is one. Its child table maps numbered
        /// property names to records whose Position gives their order.
        /// </summary>
        ParameterRec mParamsParamRec = null;

        /// <summary>
        /// Set only in design mode for members that can change. It is not serialized, so a
        /// deserialized copy holds no subscription.
        /// </summary>
        [NonSerialized]
        protected IMemberChangeService mMemberChangeService = null;

        /// <summary>
        /// Parameters of Method, captured by CreateDataFittings. DoCustomWork sizes its argument
        /// array from this and indexes it by record position, so it must be rebuilt whenever the
        /// method changes.
        /// </summary>
        protected ParameterInfo[] mParameters = null;
        /// <summary>
        /// Dynamic Result property, present only for non-void returns. AddParamsParameter assumes
        /// its fitting is the last body fitting.
        /// </summary>
        protected DynamicPropertyInfo mResultPropInfo;

        /// <summary>
        /// Name of the Result property. ApplyTypeCast, RemoveTypeCast and GetCastTypeName also
        /// treat this name as meaning the return value.
        /// </summary>
        protected const string RESULT = "Result";
        /// <summary>
        /// Prefix for unnamed parameters, followed by their position, as in param2.
        /// </summary>
        protected const string DEFAULT_PARAM_SUFFIX = "param";

        //
        // ParameterRec Members 
        //
        protected Hashtable mParamRecFromParamName = new Hashtable(5);
        /// <summary>
        /// Runtime argument values keyed by property name. They come from converted defaults or
        /// from SetPropertyValue, and DoCustomWork and GetPropertyValue read them.
        /// </summary>
        protected Hashtable mParamsValueFromName = new Hashtable(5);
        /// <summary>
        /// Maps a dynamic parameter's alias to its real name, so DoCustomWork can find a value
        /// stored under the real name when it only knows the alias.
        /// </summary>
        protected Hashtable mParamNameFromAliasName = new Hashtable(5);
        /// <summary>
        /// The same table exposed as ParamsDefaultValues; its values are invariant-culture strings.
        /// </summary>
        protected DefaultValueCollection mParamsDefaultValueFromName = new DefaultValueCollection();
        /// <summary>
        /// Fittings of a script method's first parameter, kept so Dispose can unhook
        /// ScriptCode_ValueChanged from them.
        /// </summary>
        private List<EditableFitting> mScriptParamFittings = new List<EditableFitting>();
        /// <summary>
        /// Serialized defaults received through SerializedParamsDefaultValues; an empty string
        /// means there is nothing to restore.
        /// </summary>
        string mRuntimeParamsDefaultValues = string.Empty;


        ////
        // Event handler for when an Editable Fitting is reset
        //--------------------------------------------------------------
        private void editableFitting_FittingReset(object sender, EventArgs e)
        {
            // Resetting a fitting discards any LINQ query data. The removal only has an effect for
            // a params element fitting, because RemoveParamsFitting ignores any other.
            this.LinqMethodInfo = null;
            this.RemoveParamsFitting((BaseFitting)sender);
        }

        ////
        // Event handler for when the value changes in the Editable Fittings
        //--------------------------------------------------------------
        private void editableFitting_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The fitting's input member name identifies either a regular parameter record or a
            // params child.
            EditableFitting editableFitting = (EditableFitting)sender;
            string memberName = editableFitting.InMember.Name;
            var parameterRec = (ParameterRec)this.mParamRecFromParamName[memberName];
            // Edits made outside design mode are ignored here.
            if (this.Site.DesignMode)
            {
                if (parameterRec != null)
                {
                    // A regular parameter keeps its default on its prototype, and
                    // BuildMemberPrototypes carries it across rebuilds.
                    parameterRec.Prototype.SetDefault(e.NewValue);
                }
                else
                {
                    // A params element stores its default as an invariant-culture string from the
                    // converter for the element property type. With no converter the stored text
                    // stays empty.
                    var paramProp = this.GetParamsPropertyInfo(memberName);
                    var paramPtyeConverter = Descriptor.GetConverter(paramProp.PropertyType);
                    var newVal = string.Empty;
                    if (paramPtyeConverter != null)
                    {
                        newVal = paramPtyeConverter.ConvertToInvariantString(e.NewValue);
                    }

                    // The first default given to an element also appends one more params fitting
                    // through AddParamsParameter, before the value is stored.
                    if (!mParamsDefaultValueFromName.ContainsKey(memberName))
                    {
                        AddParamsParameter();
                    }

                    mParamsDefaultValueFromName[memberName] = newVal;

                }
            }
        }


        /// <summary>
        /// Decides whether a changed method differs from the current one only in parameter types.
        /// It rejects dynamic methods that have no provider or whose provider is the Automator with
        /// this component's instance id. It then requires the same name, MethodInfo kind, return
        /// type, parameter count and parameter names, and the same aliases when both sides are
        /// dynamic. The out flag turns true once any parameter's old type can convert to its new
        /// type, and later parameters never clear it.
        /// </summary>
        private bool IsOnlyParamTypeChange(MethodInfo methodInfo, out bool oldTypeConvertsToNewType)
        {
            oldTypeConvertsToNewType = false;

            var dynamicMethod = methodInfo as IDynamicMember;
            if (dynamicMethod != null)
            {
                if (dynamicMethod.MemberProvider == null)
                    return false;

                var automator = dynamicMethod.MemberProvider as Automator;
                if (automator != null && this.InstanceUniqueId == automator.UniqueId)
                    return false;
            }

            if (this.Method.Name != methodInfo.Name) return false;
            if (!(this.Method is MethodInfo)) return false;

            if (((MethodInfo)this.Method).ReturnType != methodInfo.ReturnType) return false;

            var oldParams = this.Method.GetParameters();
            var newParams = methodInfo.GetParameters();
            if (oldParams.Count() != newParams.Count()) return false;

            for (int i = 0; i < oldParams.Count(); i++)
            {
                ParameterInfo oldParamInfo = oldParams.ElementAt(i);
                ParameterInfo newParamInfo = newParams.ElementAt(i);

                if (oldParamInfo.Name != newParamInfo.Name) return false;

                DynamicParameterInfo oldParameterInfo = oldParamInfo as DynamicParameterInfo;
                if (oldParameterInfo != null)
                {
                    DynamicParameterInfo newParameterInfo = newParamInfo as DynamicParameterInfo;
                    if (newParameterInfo != null)
                    {
                        if (oldParameterInfo.AliasName != newParameterInfo.AliasName)
                            return false;
                    }
                }

                if (oldTypeConvertsToNewType == false)
                    oldTypeConvertsToNewType = ConvertHelper.CanConvert(oldParamInfo.ParameterType, newParamInfo.ParameterType);
            }
            return true;
        }

        /// <summary>
        /// Walks every member prototype and clears the defaults of control-bound parameters. Their
        /// entries are also removed from both value tables, so neither the prototype nor the
        /// runtime values keep an old default.
        /// </summary>
        public override void ClearControlBoundParameterDefaults()
        {
            foreach (MemberPrototype memberProto in this.mMemberPrototypes)
            {
                foreach (ParameterPrototype paramProto in memberProto.Signature.ParameterPrototype)
                {
                    if (paramProto.IsControlBound)
                    {
                        paramProto.DefaultSet = false;
                        paramProto.DefaultValue = null;
                        this.mParamsDefaultValueFromName.Remove(paramProto.ParamName);
                        this.mParamsValueFromName.Remove(paramProto.ParamName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Searches only the first member prototype, by exact parameter name, and returns null when
        /// no parameter has that name.
        /// </summary>
        private ParameterPrototype GetParameterPrototype(string paramName)
        {
            var memberProto = this.mMemberPrototypes[0];

            foreach (ParameterPrototype paramProto in memberProto.Signature.ParameterPrototype)
            {
                if (paramName == paramProto.ParamName)
                {
                    return paramProto;
                }
            }

            return null;
        }

        /// <summary>
        /// True for any CommonDialog subclass. ExecuteInvoke uses this to move the call onto an STA
        /// thread.
        /// </summary>
        private static bool IsWindowsFormsDialog(object instance)
        {
            if (instance == null)
                return false;

            Type used = typeof(CommonDialog);

            return (used.IsAssignableFrom(instance.GetType()));
        }

        /// <summary>
        /// Every call is profiled unless the instance is an Automator and the method is a
        /// DynamicMethodInfo, which is the case ExecuteInvoke sends through another automation's
        /// entry point.
        /// </summary>
        protected override bool ShouldProfile(ExecutionEventArgs executionArgs)
        {
            Automator automator = this.GetInstance(executionArgs) as Automator;
            if (automator == null)
                return true;
            return !(this.Method is DynamicMethodInfo);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Finds the parameter prototype that Matches the given ParameterInfo, using the signature
        /// of the first method-type member prototype. It throws ApplicationException when no method
        /// prototype exists and NullReferenceException when no parameter matches, so callers never
        /// get null.
        /// </summary>
        protected ParameterPrototype GetParamPrototype(ParameterInfo paramInfo)
        {
            MethodSignature methodSignature = null;

            foreach (MemberPrototype memberProto in this.MemberPrototypes)
            {
                if (memberProto.MemberType == MemberTypes.Method)
                {
                    methodSignature = memberProto.Signature;
                    break;
                }
            }

            if (methodSignature == null)
                throw new ApplicationException("Could not find method signature for ConnectableMethod.");

            ParameterPrototype paramPrototype = null;

            foreach (ParameterPrototype param in methodSignature.ParameterPrototype)
            {
                if (param.Matches(paramInfo))
                {
                    paramPrototype = param;
                    break;
                }
            }

            if (paramPrototype == null)
                throw new NullReferenceException("Could not get Parameter Prototype for Method signature.");

            return paramPrototype;
        }

        #region CreateDataFittings and Helpers
        /// <summary>
        /// Rebuilds the whole parameter surface. The order matters: ClearDataFittings works from
        /// the old records, then the prototypes are rebuilt from the current member before
        /// parameters are read, so the defaults and cast names carried over by
        /// BuildMemberPrototypes are the ones applied below.
        /// </summary>
        protected override void CreateDataFittings()
        {
            this.ClearDataFittings();

            this.BuildMemberPrototypes();
            if (this.Method != null)
            {
                // With no method (a placeholder) the parameter array is empty, and parameter types
                // come from the prototypes.
                mParameters = this.Method.GetParameters();
            }
            else
            {
                mParameters = new ParameterInfo[0];
            }

            // Unique id stamped on every fitting. It is Empty when the extended property is unset,
            // and PostContainerAdd later overwrites it.
            ComponentIdentity uniqueId = (ComponentIdentity)ExtendedProperty.GetValue(this, ExtendedProperty.UniqueId, ComponentIdentity.Empty);

            this.mParamRecFromParamName.Clear();
            this.mParamNameFromAliasName.Clear();

            // Needed to resolve both placeholder parameter types and editor types; if the service
            // is missing, an exception is thrown.
            var typeResolutionService = ServiceProvider.GetService(typeof(IExtendedTypeResolutionService)) as IExtendedTypeResolutionService;
            if (typeResolutionService == null)
            {
                throw new ServiceNotAvailableException(typeof(IExtendedTypeResolutionService));
            }
            // Only the first member prototype drives the loop. With no prototypes the loop does
            // not run and only the Result handling below applies.
            var myMemberSignature = this.MemberPrototypes.Count > 0
                ? this.MemberPrototypes[0].Signature
                : null;

            // Prototype index i is also the index into mParameters, so both lists must be in the
            // same order. Prototypes beyond the parameter count get a null ParameterInfo.
            for (int i = 0; myMemberSignature != null && i < myMemberSignature.ParameterPrototype.Count; i++)
            {
                ParameterPrototype paramProto = myMemberSignature.ParameterPrototype[i];

                // The implicit instance parameter gets no property; DoCustomWork fills its slot
                // with the target instance.
                if (paramProto.IsThis)
                {
                    continue;
                }

                ParameterInfo paramInfo;
                if (this.mParameters != null && i < this.mParameters.Length)
                {
                    paramInfo = this.mParameters[i];
                }
                else
                {
                    paramInfo = null;
                }
                Type paramType;
                bool isParams = false;
                bool canRead;
                bool canWrite;
                string paramName;
                string aliasName = string.Empty;
                Attribute[] attributes = null;

                // If parameter is not null, use it.
                if (paramInfo != null && !string.IsNullOrEmpty(paramInfo.Name))
                {
                    // If the parameter info is not null and not unnamed, use its parameter type for the property.
                    paramType = paramInfo.GetFundamentalType();
                    paramName = paramInfo.Name;

                    // For a dynamic parameter the alias is recorded twice: once to rename the
                    // property, and once for DoCustomWork's alias-to-name lookup. A custom editor
                    // type name becomes an EditorAttribute on the property.
                    DynamicParameterInfo dynamicParamInfo = paramInfo as DynamicParameterInfo;
                    if (dynamicParamInfo != null)
                    {
                        aliasName = dynamicParamInfo.AliasName;
                        this.mParamNameFromAliasName[aliasName] = paramInfo.Name;
                        if (!String.IsNullOrWhiteSpace(dynamicParamInfo.CustomEditorType))
                        {
                            attributes = new Attribute[]{ new EditorAttribute(dynamicParamInfo.CustomEditorType, typeof(UITypeEditor)) };
                        }
                    }


                    canRead = paramInfo.CanRead();
                    canWrite = paramInfo.CanWrite();
                    // Only the last prototype position can be a params array.
                    if (paramProto.Position == myMemberSignature.ParameterPrototype.Count - 1)
                    {
                        // If this is the last parameter and it has the System.ParamArrayAttribute attached to it, then use it as a dynamic parameter array.
                        isParams = paramInfo.GetCustomAttributes(typeof(ParamArrayAttribute),true).Length > 0;
                    }
                }
                else
                {
                    // This is a placeholder method and there is no parameter info available to know what type
                    // this parameter has, so we need to determine it from the parameter prototype.
                    AssemblyName paramAssembly = null;
                    // Placeholder path: the type name and optional assembly come from the
                    // prototype, and resolution is told to throw on failure.
                    if (!string.IsNullOrEmpty(paramProto.TypeAssemblyName))
                    {
                        paramAssembly = new AssemblyName(paramProto.TypeAssemblyName);
                    }
                    paramType = typeResolutionService.GetType(paramProto.TypeName, paramAssembly, true, false);
                    // A placeholder keeps its saved parameter name. Any other unnamed parameter
                    // becomes the prefix plus its index, for example param1.
                    paramName = this.IsPlaceholder ? paramProto.ParamName : ConnectableMethod.DEFAULT_PARAM_SUFFIX + i.ToString();
                    canRead = paramProto.CanRead;
                    canWrite = paramProto.CanWrite;
                }

                // A leading ExecutionEventArgs parameter gets no record, no property and no
                // fitting.
                if( i == 0 && paramType == typeof(ExecutionEventArgs) )
                {
                    continue;
                }

                // add the parameter record
                ParameterRec paramRec = new ParameterRec();
                // The record ties together the prototype, the ParameterInfo and the position.
                // Position is the argument slot that DoCustomWork fills.
                paramRec.ParamInfo = paramInfo;
                paramRec.Position = paramProto.Position;
                paramRec.Prototype = paramProto;
                paramRec.IsParams = isParams;

                if (!paramRec.IsParams)
                {
                    // Regular parameter: one dynamic property named after the parameter, renamed
                    // to its alias below if it has one.
                    DynamicPropertyInfo paramPropInfo = this.DynamicMembers.AddProperty(
                        paramName,
                        paramType,
                        canRead,
                        canWrite
                        , attributes: attributes
                        );


                    // if there is an alias name, then set it.
                    if (!string.IsNullOrEmpty(aliasName))
                        paramPropInfo.Rename(aliasName);

                    // Parameter properties are left out of serialization; their defaults persist
                    // through the prototypes instead.
                    paramPropInfo.IsSerializable = false;

                    paramRec.PropertyInfo = paramPropInfo;

                    // Add security attribute to the property if the param info has it.
                    if (paramInfo != null && !(paramInfo is DynamicParameterInfo) && paramInfo.GetCustomAttribute<SensitiveAttribute>(true) != null)
                    {
                        // Only reflected parameters are checked for SensitiveAttribute, and when
                        // found the marker is copied onto the property.
                        this.DynamicMembers.AddCustomAttribute(paramPropInfo, new SensitiveAttribute());
                    }

                    // A set default is converted from its stored string into the runtime value
                    // table. The converter is for the parameter's cast type when one is recorded,
                    // otherwise for the property type. The invariant-culture parse runs first; on
                    // any exception it is retried with the converter's culture-dependent parse,
                    // and a second failure is not caught.
                    if (paramProto.DefaultSet)
                    {
                        if (paramProto.DefaultValue != null)
                        {
                            var castType = paramInfo == null || string.IsNullOrEmpty(paramInfo.Name) ? 
                                null : 
                                this.GetCastType(paramInfo.Name);

                            var typeToConvertTo = castType ?? paramPropInfo.PropertyType;
                            TypeConverter ptcon = Descriptor.GetConverter(typeToConvertTo);
                            if(ptcon != null)
                            {
                                try
                                {
                                    this.mParamsValueFromName[paramPropInfo.Name] = ptcon.ConvertFromInvariantString(paramProto.DefaultValue);
                                }
                                catch (Exception ex) // patch to handle formatting problem due to adding UMD info to the Default value
                                {
                                    Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}",ex.Message));
                                    this.mParamsValueFromName[paramPropInfo.Name] = ptcon.ConvertFromString(paramProto.DefaultValue);
                                }
                            }
                        }
                        else
                        {
                            // A default flagged as set but holding null is treated as unset from
                            // here on.
                            paramProto.DefaultSet = false;
                        }
                    }
                    
                    // Text shown on the fitting. With a default, it is the literal null when the
                    // property currently reads null, otherwise the stored runtime value formatted
                    // by the property's converter. Without a default, it is the parameter's alias
                    // or name, so a dynamic parameter aliased x shows x.
                    var paramValue = paramProto.DefaultSet
                        ? (paramPropInfo.GetValue(this) == null) 
                            ? "null"
                            : (Descriptor.GetConverter(paramPropInfo.PropertyType) is TypeConverter paramValueConverter)
                                ? paramValueConverter.ConvertToString(this.mParamsValueFromName[paramPropInfo.Name])
                                : paramProto.DefaultValue
                        : (paramInfo is IMutableMember)
                            ? ((IMutableMember)paramInfo).AliasName ?? paramInfo.Name
                            : (paramInfo is DynamicParameterInfo)
                                ? ((DynamicParameterInfo)paramInfo).AliasName
                                : paramName;

                    // The tooltip gives the alias and the full type name on two lines, the same
                    // form used for params fittings.
                    var tooltip = "Param Name: " + paramPropInfo.AliasName + Environment.NewLine;
                    tooltip += "Param Type: " + paramPropInfo.PropertyType.FullName;

                    // A read-only parameter can never be edited; a writable one only while no
                    // connection is linked to it.
                    var editStyle = paramPropInfo.CanWrite ? FittingEditStyle.WhenNotLinked : FittingEditStyle.Never;

                    // At run time a plain data fitting is enough; editable fittings are built only
                    // outside runtime mode.
                    if (ComponentSite.InRuntimeMode(this))
                    {
                        this.BodyFittings.Add(new DataFitting(uniqueId, paramPropInfo, Site));
                    }
                    else
                    {
                        // An editor registered for the method is used first. Failing that, an
                        // EditorAttribute on the property is resolved by type name and
                        // instantiated only if the type derives from UITypeEditor.
                        var metohdEditor = this.Method !=null ? Descriptor.GetEditor(this.Method) : null;
                        if (metohdEditor == null)
                        {
                            var editorAttr = paramPropInfo.GetCustomAttribute<EditorAttribute>();
                            if (editorAttr != null)
                            {
                                var editorType = typeResolutionService.GetType(editorAttr.EditorTypeName);
                                if (editorType != null && editorType.IsAssignableTo(typeof(UITypeEditor)))
                                {
                                    metohdEditor = Activator.CreateInstance(editorType) as UITypeEditor;
                                }
                            }
                        }
                        var editableFitting = 
                            new EditableFitting(
                                uniqueId, 
                                paramPropInfo, 
                                editStyle, 
                                paramValue, 
                                paramPropInfo.AliasName, 
                                paramProto.DefaultSet,
                                metohdEditor,
                                Site);

                        editableFitting.EditedToolTipText = tooltip;

                        this.BodyFittings.Add(editableFitting); // Note: this is useful to allow ParamNames to be edited (and to show them).
                        // The first parameter of a script method carries the script text, so its
                        // fitting is hooked for validation and reset and kept in a list for
                        // Dispose.
                        if(this.Method is IScriptMethodInfo && (paramRec.ParamInfo.Position == 0)) // The script code is the 1st parameter.
                        {
                            this.mScriptParamFittings.Add(editableFitting);
                            editableFitting.ValueChanged += ScriptCode_ValueChanged;
                            editableFitting.FittingReset += editableFitting_FittingReset;
                        }
                    }
                }
                else
                {
                    // this is a params parameter
                    this.mParamsParamRec = paramRec;
                    // Params parameter: the record is stored separately and expanded into
                    // mParamsLength element properties named after the parameter plus an index,
                    // for example values0 and values1 for a length of 2.
                    this.mParamsElementType = paramType.GetArrayElementType(this.Site);
                    paramRec.ChildParamRecFromParamName = new Hashtable();

                    for (int j = 0; j < this.mParamsLength; j++)
                    {
                        // Existing element properties are reused, because ClearDataFittings does
                        // not remove them.
                        DynamicPropertyInfo paramPropInfo = this.DynamicMembers.GetProperty(paramName + j.ToString());
                        if (paramPropInfo == null)
                        {
                            paramPropInfo = this.DynamicMembers.AddProperty(paramName + j.ToString(), this.mParamsElementType, canRead, canWrite);
                        }

                        paramPropInfo.IsSerializable = false;
                        // In design mode, connections are validated against the array type or the
                        // element type. At run time, input conversion is switched off on the
                        // element property.
                        if (Site.DesignMode)
                        {
                            paramPropInfo.ValidateConnectionCallback = new ValidateConnectionHandler(this.ValidateParamsConnection);
                        }
                        else
                        {
                            paramPropInfo.NoInputConvesion = true;
                        }

                        var childRec = new ParameterRec();
                        childRec.PropertyInfo = paramPropInfo;
                        childRec.Position = j;
                        paramRec.ChildParamRecFromParamName[paramPropInfo.Name] = childRec;

                        var tooltip = "Param Name: " + paramPropInfo.AliasName + Environment.NewLine;
                        tooltip += "Param Type: " + paramPropInfo.PropertyType.FullName;

                        var paramValue = paramPropInfo.Name;
                        // An element has a default only if the params default table holds its
                        // name. The stored string is converted into the runtime table with the
                        // same invariant-then-culture retry used for regular parameters.
                        var defaultSet = this.mParamsDefaultValueFromName.ContainsKey(paramPropInfo.Name);
                        if (defaultSet)
                        {
                            paramValue = this.mParamsDefaultValueFromName[paramPropInfo.Name];
                            TypeConverter converter = Descriptor.GetConverter(paramPropInfo.PropertyType);
                            if (converter != null)
                            {
                                try
                                {
                                    this.mParamsValueFromName[paramPropInfo.Name] = converter.ConvertFromInvariantString(paramValue);
                                }
                                catch (Exception ex) // patch to handle formatting problem due to adding UMD info to the Default value
                                {
                                    Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}",ex.Message));
                                    this.mParamsValueFromName[paramPropInfo.Name] = converter.ConvertFromString(paramValue);
                                }

                            }
                        }

                        // Params element fittings can always be edited while unlinked, and their
                        // edits go to editableFitting_ValueChanged.
                        EditableFitting editableFitting = new EditableFitting(
                            uniqueId,
                            paramPropInfo,
                            FittingEditStyle.WhenNotLinked,
                            paramValue,
                            paramPropInfo.Name,
                            defaultSet,
                            Site);

                        editableFitting.FittingReset += editableFitting_FittingReset;
                        editableFitting.ValueChanged += new ValueChangedEventHander(editableFitting_ValueChanged);

                        editableFitting.EditedToolTipText = tooltip;
                        this.BodyFittings.Add(editableFitting); // Note: this is useful to allow ParamNames to be edited (and to show them).
                    }
                }

                // Keyed by the parameter name before any alias rename, and ClearDataFittings
                // removes properties by these keys.
                this.mParamRecFromParamName[paramName] = paramRec;
            }

            // Create "ReturnValue" Property
            Type returnParamType;
            // The return type comes from a MethodInfo when there is one. Otherwise it is resolved
            // from the signature's saved return type name using this instance's id, and with
            // neither it is void.
            if (this.Method is MethodInfo)
            {
                returnParamType = ((MethodInfo)this.Method).ReturnType;
            }
            else if ((myMemberSignature != null) && (!string.IsNullOrEmpty(myMemberSignature.ReturnType)))
            {
                returnParamType = typeResolutionService.GetType(myMemberSignature.ReturnType, this.InstanceUniqueId, true);
            }
            else
            {
                returnParamType = typeof(void);
            }

            // Do we have a Result Property currently.
            this.mResultPropInfo = Reflector.GetDynamicProperty(ConnectableMethod.RESULT, this) as DynamicPropertyInfo;

            if (returnParamType != typeof(void))
            {
                // If Type changes then remove current property
                if (this.mResultPropInfo != null && this.mResultPropInfo.PropertyType != returnParamType)
                {
                    this.DynamicMembers.RemoveProperty(ConnectableMethod.RESULT);
                    this.mResultPropInfo = null;
                }

                // Add a Result Property
                if (this.mResultPropInfo == null)
                {
                    this.mResultPropInfo = this.DynamicMembers.AddProperty(ConnectableMethod.RESULT, returnParamType, true, false);
                }

                // Add security attribute to the return value property if the method has it.
                if (this.Method?.GetCustomAttribute<SensitiveAttribute>(true) != null)
                {
                    this.DynamicMembers.AddCustomAttribute(this.mResultPropInfo, new SensitiveAttribute());
                }

                // The Result fitting is added after all parameter fittings, so it sits last in the
                // list.
                this.BodyFittings.Add(new DataFitting(uniqueId, this.mResultPropInfo, Site));
            }
            else
            {
                // ReturnType is void, but we may need to remove previous value.
                if (this.mResultPropInfo != null)
                {
                    // A void method leaves no Result property on the component.
                    this.DynamicMembers.Remove(ConnectableMethod.RESULT);
                }
            }
        }
        #endregion

        #region BuildMemberPrototypes
        /// <summary>
        /// When prototypes already exist, prototype 0 is rebuilt from the current MemberInfo while
        /// keeping user data: the matching member reference, the return cast, and for each new
        /// parameter the default flag, default value and cast of the first old parameter it
        /// Matches. With no MemberInfo the old prototypes are left as they are. The base builds
        /// prototypes from scratch only when none exist.
        /// </summary>
        protected override void BuildMemberPrototypes()
        {
            // Save off info from prototypes
            if (this.MemberPrototypes.Count > 0)
            {
                if (this.MemberInfo == null)
                    return;

                MemberPrototype oldMemberProto = this.MemberPrototypes[0];
                MemberPrototype newMemberProto = new MemberPrototype(this.MemberInfo);

                // in some cases the oldMemberProto MatchingMember can have been set to another member info, which usually means
                // a member rename has taken place.  we need to keep the old reference so that the MemberRenamed event is picked
                // up correctly.  Notice, the MemberInfo which is passed into this method can be one which wasn't selected (but
                // was picked up through the service calls.
                newMemberProto.MatchingMember = oldMemberProto.MatchingMember;

                newMemberProto.Signature.CastReturnTypeName = oldMemberProto.Signature.CastReturnTypeName;
                foreach (ParameterPrototype newParamInfo in newMemberProto.Signature.ParameterPrototype)
                {
                    foreach (ParameterPrototype oldParamInfo in oldMemberProto.Signature.ParameterPrototype)
                    {
                        // Matching uses the remap flag only when the member is a
                        // DynamicMethodInfo.
                        bool remapParms = this.MemberInfo is DynamicMethodInfo;
                        if (newParamInfo.Matches(oldParamInfo, remapParms))
                        {
                            // Maintain DefaultValue
                            newParamInfo.DefaultSet = oldParamInfo.DefaultSet;
                            newParamInfo.DefaultValue = oldParamInfo.DefaultValue;
                            newParamInfo.CastTypeName = oldParamInfo.CastTypeName;
                            break;
                        }
                    }
                }
                // Set prototypes
                this.MemberPrototypes[0] = newMemberProto;
            }
            else
            {
                base.BuildMemberPrototypes();
            }
        }
        #endregion

        /// <summary>
        /// Builds the argument array in mParameters order from the parameter records, invokes the
        /// method, and publishes the results. Slots with no record, no value and no default stay
        /// null.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            object[] paramValues = new object[this.mParameters.Length];
            // Gather Param Values from Connections
            foreach (ParameterRec paramRec in this.mParamRecFromParamName.Values)
            {
                // The lookup name is the alias for a dynamic parameter and the real name
                // otherwise, or the prefix plus the position for an unnamed one; these match the
                // names CreateDataFittings used.
                ParameterInfo paramInfo = this.mParameters[paramRec.Position];
                string paramName;
                if (paramInfo is DynamicParameterInfo)
                {
                    paramName = ((DynamicParameterInfo)paramInfo).AliasName;
                }
                else
                {
                    paramName = paramInfo.Name;
                }
                if (string.IsNullOrEmpty(paramName))
                {
                    paramName = ConnectableMethod.DEFAULT_PARAM_SUFFIX + paramInfo.Position.ToString();
                }


                if (!paramRec.IsParams)
                {
                    // For a regular parameter the order of precedence is: the current
                    // ExecutionEventArgs for a leading args parameter; then a stored default, by
                    // name or by the real name behind an alias; then, for dynamic parameters, the
                    // input by real name, then by alias, then the instance's own dynamic property
                    // value; and for other parameters, the input under the lookup name.
                    if (paramRec.Position == 0 && paramInfo.ParameterType == typeof(ExecutionEventArgs))
                    {
                        // If the first param is ExecutionEventArgs then just pass in the current value.
                        paramValues[0] = e;
                    }
                    else if (paramRec.Prototype.DefaultSet)
                    {
                        if (this.mParamsValueFromName.ContainsKey(paramName))
                        {
                            paramValues[paramInfo.Position] = this.mParamsValueFromName[paramName];
                        }
                        else if (this.mParamNameFromAliasName.ContainsKey(paramName))
                        {
                            paramValues[paramInfo.Position] = this.mParamsValueFromName[this.mParamNameFromAliasName[paramName]];
                        }
                    }
                    else if (paramInfo is DynamicParameterInfo)
                    {
                        if (inputValueHash.ContainsKey(paramInfo.Name))
                        {
                            paramValues[paramInfo.Position] = inputValueHash[paramInfo.Name];
                        }
                        else if (inputValueHash.ContainsKey(((DynamicParameterInfo)paramInfo).AliasName))
                        {
                            paramValues[paramInfo.Position] = inputValueHash[((DynamicParameterInfo)paramInfo).AliasName];
                        }
                        else
                        {
                            // pick this up from the instance we are using.
                            IExtendedDynamicPropertyHandler dynamicInstance = instance as IExtendedDynamicPropertyHandler;
                            if (dynamicInstance != null)
                            {
                                paramValues[paramInfo.Position] = dynamicInstance.GetPropertyValue(paramInfo.Name, e);
                            }
                        }
                    }
                    else if (inputValueHash.ContainsKey(paramName))
                    {
                        paramValues[paramInfo.Position] = inputValueHash[paramName];
                    }
                }
                else
                {
                    // Build up the params
                    bool isList = false;
                    // Params folding: values has Count - 1 slots, and the child whose position is
                    // Count - 1 is skipped, so with children at positions 0, 1 and 2 only 0 and 1
                    // are gathered. Each child takes its runtime value and falls back to its input
                    // connection.
                    object[] values = new object[paramRec.ChildParamRecFromParamName.Count - 1];
                    foreach (string name in paramRec.ChildParamRecFromParamName.Keys)
                    {
                        ParameterRec childParamRec = (ParameterRec)paramRec.ChildParamRecFromParamName[name];
                        if (childParamRec.Position != paramRec.ChildParamRecFromParamName.Count - 1)
                        {
                            object paramValue = this.mParamsValueFromName[name];
                            if(paramValue == null)
                            {
                                paramValue = inputValueHash[name];
                            }
                            values[childParamRec.Position] = paramValue;
                            // A non-string enumerable in any slot switches the fold into list
                            // mode.
                            if (!isList && (paramValue != null && !(paramValue is string) && paramValue is System.Collections.IEnumerable))
                                isList = true;
                        }
                    }

                    // Gather all of the input values and fold into a new array.
                    ArrayList allValues = new ArrayList(values.Length);
                    // In list mode, enumerables are flattened and each item is converted to the
                    // element type, while scalars are added unconverted; for example 1 and [2, 3]
                    // become 1, 2, 3. The result is then turned into a typed array of the element
                    // type.
                    if (isList)
                    {
                        foreach (var value in values)
                        {
                            if (value is System.Collections.IEnumerable && !(value is string))
                            {
                                foreach (var obj in (System.Collections.IEnumerable)value)
                                {
                                    allValues.Add(ConvertHelper.ConvertTo(obj, this.mParamsElementType, true));
                                }
                            }
                            else
                                allValues.Add(value);
                        }
                    }
                    else
                    {
                        allValues = new ArrayList(values);
                    }
                    paramValues[paramInfo.Position] = ConvertHelper.ConvertToTypedArray(allValues.ToArray(), this.mParamsElementType).ToArray(this.mParamsElementType);
                }
            }

            // A TypeProxy is unwrapped to its current instance. When it has none, a warning is
            // traced but the call still goes ahead with a null instance.
            if(instance is TypeProxy)
            {
                instance = ((TypeProxy)instance).GetInstance();
                if (instance == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this.Automator, ConnectableHost.GetBaseInstance(this, e), this.DisplayName + ": Method not invoked because the TypeProxy did not have an instance set.");
                }
            }

            //
            // Add this
            // --------
            if (this.mParameters.Length > 0)
            {
                // An explicit this-parameter receives the resolved instance, overwriting any value
                // gathered for that slot.
                ParameterInfo thisParam = this.mParameters.FirstOrDefault(p => p.IsThis());
                if (thisParam != null)
                {
                    paramValues[thisParam.Position] = instance;
                }
            }

            object result;
            try
            {
                result = this.ExecuteInvoke(instance, paramValues, e);
            }
            catch (Exception ex)
            {
                // Only the inner cause's message is traced; the original exception is rethrown
                // with its stack intact.
                Exception realEx = ex.GetRealException();

                Diagnostic.TraceInfo(TraceCategory.AUTOMATION, this.Automator, ConnectableHost.GetBaseInstance(this, e), this.DisplayName + ": Exception invoking method - " + realEx.Message);

                throw;
            }

            // Copy params back to properties...
            foreach (ParameterRec paramRec in this.mParamRecFromParamName.Values)
            {
                // Copy-back runs only after a successful call. The slot of every readable regular
                // parameter, which may have changed through ref or out, is written to its property
                // and to the output hash under the property name.
                if (!paramRec.IsParams && paramRec.PropertyInfo.CanRead)
                {
                    object value = paramValues[paramRec.Position];
                    paramRec.PropertyInfo.SetValue(this, value, null);
                    outputValueHash[paramRec.PropertyInfo.Name] = value;
                }
            }

            // The return value is published only when a Result property exists, that is, for
            // non-void methods.
            if (this.mResultPropInfo != null)
            {
                this.mResultPropInfo.SetValue(this, result, null);
                outputValueHash[this.mResultPropInfo.Name] = result;
            }
        }

        /// <summary>
        /// Chooses how the call is made. A DynamicMethodInfo whose instance is an Automator runs
        /// through that automation's entry point, and the automation is started first if it is not
        /// running. With no entry point a warning is traced and null is returned. If the instance
        /// is not an Automator, the call falls through to the ordinary paths below.
        /// </summary>
        protected virtual object ExecuteInvoke(object instance, object[] parameters, ExecutionEventArgs e)
        {
            object result = null;

            bool invoked = false;

            // if the method is a dynamic method from another automation, then we invoke it differently
            // so that the automation state is running.
            if(this.Method is DynamicMethodInfo)
            {
                // get the workingInstance
                Automator automator = this.GetInstance(null) as Automator;
                if (automator != null)
                {
                    if(!automator.IsRunning)
                    {
                        automator.Start();
                    }

                    EntryPoint ep = automator.GetEntryPoint();
                    if (ep != null)
                    {
                        var args = e;


                        invoked = true;
                        result = ep.InvokeMethod(parameters, this.UniqueId, args);
                    }
                    else
                    {
                        Diagnostic.TraceWarning(TraceCategory.AUTOMATION, automator, string.Format("Could not find EntryPoint named '{0}'.  Automation may be set to 'Not Run'.", this.Method.Name));
                        return null;
                    }
                }
            }
            
            if (!invoked)
            {
                // The ordinary paths, in priority order: script components are invoked with the
                // working instance as context; a context proxy invokes by method name; entry point
                // methods go through the automation found by id, throwing when that automation or
                // its entry point is missing; anything else is invoked directly.
                if (typeof(IScriptComponent).IsAssignableFrom(this.InstanceType))
                {
                    result = SafeInvokeHelper.Invoke(ConnectableHost.GetWorkingInstance(this, e), instance, (MethodInfo)this.Method, parameters);
                }
                else if (this.ContextProxy != null)
                {
                    result = this.ContextProxy.InvokeMethod(this.Method.Name, parameters);
                }
                else
                {
                    // if this is an entry point method, invoke it through the automation's entry point.
                    EntryPointMethodInfo entryPointMethodInfo = this.Method as EntryPointMethodInfo;
                    if (entryPointMethodInfo != null)
                    {
                        IComponentIndexService indexService = this.Site.GetService<IComponentIndexService>(true);
                        Automator entryPointAutomator = indexService.GetInstance(entryPointMethodInfo.EntryPointAutomationId) as Automator;

                        if (entryPointAutomator == null)
                        {
                            throw new ApplicationException($"Unable to invoke asset method.  Could not find automation with id: {entryPointMethodInfo.EntryPointAutomationId}");
                        }

                        EntryPoint ep = entryPointAutomator.GetEntryPoint();

                        if (ep == null)
                        {
                            throw new ApplicationException($"Unable to invoke asset method.  Automation does not have entry point.  Automation id: {entryPointMethodInfo.EntryPointAutomationId}");
                        }

                        return ep.InvokeMethod(parameters, this.UniqueId, e);
                    }

                    // Common dialogs are invoked on a single-threaded apartment thread, which
                    // Windows Forms dialogs require.
                    if (IsWindowsFormsDialog(instance))
                    {
                        result = SafeInvokeHelper.InvokeOnStaThread(() => SafeInvokeHelper.Invoke(ConnectableHost.GetBaseInstance(this, e), instance, (MethodInfo)this.Method, parameters));
                    }
                    else
                    {
                        result = SafeInvokeHelper.Invoke(ConnectableHost.GetBaseInstance(this, e), instance, (MethodInfo)this.Method, parameters);
                    }
                }
            }

            
            return result;
        }


        /// <summary>
        /// Returns the first data fitting whose output member name matches case-insensitively, as a
        /// PropertyInfo. It is null if nothing matches or if the matching member is not a property.
        /// </summary>
        protected PropertyInfo GetOutParameterInfo(string name)
        {
            PropertyInfo outParamInfo = null;
            foreach (BaseFitting bodyFitting in this.BodyFittings)
            {
                if (bodyFitting is DataFitting && bodyFitting.OutMember != null && string.Compare(bodyFitting.OutMember.Name, name, true) == 0 )
                {
                    outParamInfo = bodyFitting.OutMember as PropertyInfo;
                    break;
                }
            }
            return outParamInfo;
        }


        ////
        // Public helper methods
        //--------------------------------------------------------------
        public bool IsResultMember(MemberInfo memberInfo)
        {
            // A reference comparison against the tracked Result property.
            return this.mResultPropInfo == memberInfo;
        }

        public bool IsParamsParameter(string paramName)
        {
            return this.GetParamsPropertyInfo(paramName) != null;
        }

        /// <summary>
        /// Exposes the live record, not a copy, so changes to its child table affect this
        /// component.
        /// </summary>
        public ParameterRec GetParamsParamRec()
        {
            return this.mParamsParamRec;
        }

        /// <summary>
        /// Appends one params element and requires a params record, which is used without a null
        /// check. The new property is write-only and named after the params parameter plus the next
        /// index; with values0 and values1 present, values2 is created at position 2.
        /// </summary>
        public void AddParamsParameter()
        {

            int nextIndex = this.GetNextParamsIndex();
            string newFittingName = this.mParamsParamRec.ParamInfo.Name + nextIndex.ToString();

            DynamicPropertyInfo paramsPropInfo = this.DynamicMembers.AddProperty(newFittingName, this.mParamsElementType, false, true);
            paramsPropInfo.IsSerializable = false;

            ParameterRec paramRec = new ParameterRec();
            paramRec.PropertyInfo = paramsPropInfo;
            paramRec.Position = nextIndex;

            this.mParamsParamRec.ChildParamRecFromParamName.Add(newFittingName, paramRec);

            var tooltip = "Param Name: " + paramsPropInfo.AliasName + Environment.NewLine;
            tooltip += "Param Type: " + paramsPropInfo.PropertyType.FullName;

            ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(this);
            EditableFitting editableFitting = new EditableFitting(
                uniqueId,
                paramsPropInfo, 
                FittingEditStyle.WhenNotLinked, 
                paramsPropInfo.Name, 
                paramsPropInfo.Name,
                false,
                Site
                );
            editableFitting.FittingReset += this.editableFitting_FittingReset;
            editableFitting.ValueChanged += new ValueChangedEventHander(this.editableFitting_ValueChanged);

            editableFitting.EditedToolTipText = tooltip;
            // need to insert the params before the return value...
            if (this.mResultPropInfo != null)
            {
                // Inserting just before the Result fitting keeps it last.
                this.BodyFittings.Insert(this.BodyFittings.Count - 1, editableFitting);
            }
            else
            {
                this.BodyFittings.Add(editableFitting);
            }
            // Keeps the designer's count in step, so that ParamsLength reports it in build mode.
            this.mParamsLength++;

            this.FireFittingsChanged();
        }

        /// <summary>
        /// Finds the fitting whose input member has this name. Scanning from the end without
        /// stopping leaves the lowest-index match selected. A name that is not a params element
        /// returns at once.
        /// </summary>
        public void RemoveParamsFitting(string paramName)
        {
            if (!this.IsParamsParameter(paramName))
                return;

            BaseFitting foundFitting = null;
            for (int i = this.BodyFittings.Count - 1; i >= 0; i--)
            {
                BaseFitting bf = this.BodyFittings[i];
                if (bf.InMember != null && bf.InMember.Name == paramName)
                {
                    foundFitting = bf;
                }
            }

            if (foundFitting == null)
                return;

            this.RemoveParamsFitting(foundFitting);           
        }

        /// <summary>
        /// Removes one params element and renumbers the ones after it. It returns silently when
        /// there is no params record, when the fitting is not in the body, has no input member, or
        /// is not a params child; a null fitting throws.
        /// </summary>
        public void RemoveParamsFitting(BaseFitting fitting)
        {
            if (fitting == null)
            {
                throw new ArgumentNullException("fitting");
            }

            if (this.mParamsParamRec == null)
                return;
            if (!this.BodyFittings.Contains(fitting))
                return;
            if (fitting.InMember == null)
                return;
            ParameterRec childRec = (ParameterRec)mParamsParamRec.ChildParamRecFromParamName[fitting.InMember.Name];
            if (childRec == null)
                return;

            //1. cache the childRec.Position
            // remove the fitting
            //2. remove fitting
            //3. remove hashtable entry
            //4. remove dynamic property
            //5. re-order remaining fittings using the cached Position as baseline

            // 1.
            int currentPosition = childRec.Position;
            // The fitting's index marks where renumbering starts, since the fittings after it are
            // the later elements.
            int startIndex = this.BodyFittings.IndexOf(fitting);
            EditableFitting editableFitting = fitting as EditableFitting;
            if (editableFitting != null)
            {
                editableFitting.FittingReset -= editableFitting_FittingReset;
                editableFitting.ValueChanged -= new ValueChangedEventHander(this.editableFitting_ValueChanged);
                editableFitting.FittingReset -= editableFitting_FittingReset;
            }
            //2./3.
            this.mParamsDefaultValueFromName.Remove(fitting.InMember.Name);
            this.mParamsParamRec.ChildParamRecFromParamName.Remove(fitting.InMember.Name);
            //4.
            this.DynamicMembers.RemoveProperty(fitting.InMember.Name);
            //2.
            this.BodyFittings.Remove(fitting);

            // Listeners are notified before renumbering, so at that moment the remaining fittings
            // still carry their old names.
            this.FireFittingsChanged();

            //5.
            // Start at next node and start the counter over so the indexer is in sync with the placement in the BodyFittings
            for (int i = startIndex; i < this.BodyFittings.Count; i++)
            {
                // Each later element takes the freed position: it is re-keyed, its default is
                // moved, and its property is renamed. For example, removing values1 from values0
                // to values2 turns values2 into values1, together with its default. Non-params
                // fittings such as Result are skipped.
                BaseFitting b = this.BodyFittings[i];
                if (b.InMember != null && mParamsParamRec.ChildParamRecFromParamName.ContainsKey(b.InMember.Name))
                {
                    ParameterRec refChildRec = (ParameterRec)mParamsParamRec.ChildParamRecFromParamName[b.InMember.Name];
                    refChildRec.Position = currentPosition;
                    // The removal uses the property's old name, before RenameProperty below
                    // changes it.
                    mParamsParamRec.ChildParamRecFromParamName.Remove(refChildRec.PropertyInfo.Name);
                    var newParamName = mParamsParamRec.ParamInfo.Name + currentPosition.ToString();
                    mParamsParamRec.ChildParamRecFromParamName[newParamName] = refChildRec;

                    // set the defaults
                    var defaultVal = this.mParamsDefaultValueFromName[refChildRec.PropertyInfo.Name];
                    this.mParamsDefaultValueFromName.Remove(refChildRec.PropertyInfo.Name);
                    if (defaultVal != null)
                    {
                        mParamsDefaultValueFromName[newParamName] = defaultVal;
                    }
                    this.DynamicMembers.RenameProperty(refChildRec.PropertyInfo.Name, newParamName, true);
                    ++currentPosition;
                }
            }
        }

        /// <summary>
        /// Connection check for params elements: a string array accepts any enumerable source;
        /// otherwise the source type must convert to the array type or to its element type.
        /// </summary>
        public bool ValidateParamsConnection(DynamicPropertyInfo propInfo, ComponentIdentity fromConnectableID, PropertyInfo fromPropInfo)
        {
            if (mParamsParamRec.ParamInfo.ParameterType == typeof(string[])
                && typeof(IEnumerable).IsAssignableFrom(fromPropInfo.PropertyType))
            {
                return true;
            }

            bool canConvert = ConvertHelper.CanConvert(fromPropInfo.PropertyType, this.mParamsParamRec.ParamInfo.ParameterType);
            if (!canConvert)
            {
                canConvert = ConvertHelper.CanConvert(fromPropInfo.PropertyType, this.mParamsElementType);
            }

            return canConvert;
        }
        
        #region Restore
        /// <summary>
        /// Restore is overridden so that we can restore event using Service calls.
        /// </summary>
        public override void Restore(IServiceProvider serviceProvider)
        {
            // If the entry point is nulled out then we are dealing with a MethodInfo that is not a entry point method on
            // one of the project automations, so use base restore method.
            if (ComponentIdentity.IsNullOrEmpty(EntryPointAutomationId))
            {
                // Without an entry point automation id, the base restore handles the member.
                base.Restore(serviceProvider);
                return;
            }

            // get the member service
            IMemberService memberService = serviceProvider.GetService<IMemberService>(true);
            IComponentIndexService indexService = serviceProvider.GetService<IComponentIndexService>(true);

            // Members are looked up on the live instance, or on its type when no instance is
            // indexed. In that second case, a non-placeholder block outside design mode also gets
            // a context proxy.
            var instance = indexService.GetInstance(this.InstanceUniqueId);

            object memberSource = instance;
            if (instance == null)
            {
                if (!DesignMode && !IsPlaceholder)
                {
                    var contextProxy = serviceProvider.GetService<IContextProxyDictionary>(true);
                    this.ContextProxy = contextProxy.GetProxy(this.InstanceUniqueId);
                }
                memberSource = this.InstanceType;
            }

            string memberName = null;
            // The method name is the entry point automation's site name. When the automation is
            // not in the project's dictionary, the name is read from a proxy's Name property
            // instead, and it stays null if neither is found.
            IComponent entryPointAutomator = ConnectableHost.GetInstanceFromProjectSpecificDictionary(this, EntryPointAutomationId);
            if (entryPointAutomator == null)
            {
                var contextProxy = serviceProvider.GetService<IContextProxyDictionary>(true);
                IProxyObject entryPointAutomatorProxy = contextProxy.GetProxy(EntryPointAutomationId);
                if (entryPointAutomatorProxy != null)
                {
                    memberName = entryPointAutomatorProxy.GetProperty("Name") as string;
                }
            }
            else
            {
                memberName = entryPointAutomator.Site.Name;
            }


            // When no method by that name exists and a context proxy is set, a proxy member is
            // created in its place. Otherwise the found method, which may be null, becomes both
            // the matching member and the member info.
            MethodInfo mi = memberService.GetMethod(memberName, memberSource).FirstOrDefault();
            if (mi == null
                && this.ContextProxy != null)
            {
                // the proxy wasn't available, so we need to create a proxy member
                IProxyMemberFactory factory = serviceProvider.GetService<IProxyMemberFactory>(true);
                var proxyMember = factory.CreateMember(this, memberName, MemberTypes.Method);
                this.mMemberPrototypes[0].MatchingMember = proxyMember;
                this.mMemberInfos = new MemberInfo[] { proxyMember };
            }
            else
            {
                this.mMemberPrototypes[0].MatchingMember = mi;
                this.mMemberInfos = new MethodInfo[] { mi };
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Reacts to a changed member of this component's instance, ignoring events for other
        /// instances, other names or non-methods. When only convertible parameter types changed,
        /// the member is swapped and matching dynamic properties are retyped in place without
        /// recreating fittings. Any other change rebuilds prototypes and fittings and notifies
        /// listeners.
        /// </summary>
        private void mMemberChangeService_MemberChanged(object sender, MemberEventArgs e)
        {
            // Check type
            if (this.MemberInfo == null) return;

            // Check if action concerns this component
            bool sameInstance = (e.InstanceUniqueId == this.InstanceUniqueId || e.InstanceUniqueId == this.UniqueId);
            if (!sameInstance) return;

            if (e.MemberInfo.Name != this.MemberInfo.Name)
                return;
            if (e.MemberInfo.MemberType != MemberTypes.Method)
                return;

            bool oldTypeConvertsToNewType;
            if (this.Method != e.MemberInfo && this.IsOnlyParamTypeChange((MethodInfo)e.MemberInfo, out oldTypeConvertsToNewType) && oldTypeConvertsToNewType)
            {
                MemberInfos[0] = e.MemberInfo;

                // Method now returns the new member, so this loop goes through the new parameter
                // types. Fittings are looked up by alias for dynamic parameters and by name
                // otherwise.
                foreach (var method in this.Method.GetParameters())
                {
                    var name = (method is DynamicParameterInfo)
                        ? ((DynamicParameterInfo)method).AliasName
                        : method.Name;

                    var fitting = mBodyFittings.GetFitting(name);
                    if (fitting != null)
                    {
                        var prop = (fitting.InMember ?? fitting.OutMember) as DynamicPropertyInfo;
                        if (prop == null)
                            continue;

                        if (prop.PropertyType != method.ParameterType)
                        {
                            prop.ChangePropertyType(method.ParameterType);
                        }
                    }
                }
            }
            else
            {
                this.MemberInfos[0] = e.MemberInfo;
                this.BuildMemberPrototypes();
                this.CreateDataFittings();
                this.FireFittingsChanged();
            }
        }

        /// <summary>
        /// Handles renames for this instance. A rename of the current method only refreshes the
        /// execution fitting's label. A rename whose old member is the current one, or a rename of
        /// an entry point for the same automation, also replaces the member infos and rebuilds the
        /// prototypes. Listeners are notified whenever either case applies.
        /// </summary>
        private void mMemberChangeService_MemberRenamed(object sender, MemberChangedEventArgs e)
        {
            // Check type
            if (!e.InstanceUniqueId.Equals(this.InstanceUniqueId))
                return;

            bool okayToRenameInstanceMemberInfos = false;
            bool okayToRenameExecFitting = false;
            if (e.MemberInfo == this.Method)
            {
                okayToRenameExecFitting = true;
            }
            else if( this.Method == e.OldMemberInfo )
            {
                okayToRenameInstanceMemberInfos = true;
                okayToRenameExecFitting = true;
            }
            else if (this.Method is EntryPointMethodInfo && e.MemberInfo is EntryPointMethodInfo)
            {
                var thisEp = (EntryPointMethodInfo)this.Method;
                var eventEp = (EntryPointMethodInfo)e.MemberInfo;
                if(thisEp.EntryPointAutomationId.Equals(eventEp.EntryPointAutomationId))
                {
                    okayToRenameInstanceMemberInfos = true;
                    okayToRenameExecFitting = true;
                }
            }

            if (okayToRenameInstanceMemberInfos)
            {
                ConnectableHost.SetMemberInfos(this, new MemberInfo[] { e.MemberInfo });
                this.BuildMemberPrototypes();
            }
            if (okayToRenameExecFitting)
            {
                this.ExecutionFitting.DisplayName = this.DisplayName;
            }
            if(okayToRenameInstanceMemberInfos || okayToRenameExecFitting)
                this.FireFittingsChanged();
        }
        #endregion

        #region Public Override Members
        /// <summary>
        /// With no method, a placeholder shows its saved member name, any other unresolved member
        /// shows that name in angle brackets, such as &lt;Save&gt;, and with no prototypes it reads
        /// No Member. Entry point methods show the automation's site name, or the method name
        /// followed by not found when the automation is missing.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (this.Method == null)
                {
                    if (this.MemberPrototypes != null && this.MemberPrototypes.Length > 0)
                    {
                        if(this.IsPlaceholder)
                        {
                            return this.MemberPrototypes[0].MemberName;
                        }
                        else
                        {
                            return "<" + this.MemberPrototypes[0].MemberName + ">";
                        }
                    }
                    return "No Member";
                }

                var entryPointMethodInfo = this.Method as EntryPointMethodInfo;
                if(entryPointMethodInfo != null)
                {
                    var indexService = Site.GetService<IComponentIndexService>(true);
                    var component = indexService.GetInstance(entryPointMethodInfo.EntryPointAutomationId);
                    if(component == null)
                    {
                        return "'" + entryPointMethodInfo.Name + "' not found";
                    }
                    return component.Site.Name;
                }


                return HierarchyHelper.GetMemberDisplayName(this.Method);
            }
        }
        /// <summary>
        /// Only params-element defaults are checked here; regular parameter defaults live on
        /// prototypes and are not seen.
        /// </summary>
        public override bool HasDefaultValue(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            return this.mParamsDefaultValueFromName.ContainsKey(memberName);
        }
        /// <summary>
        /// Stores the cast's assembly-qualified name: on the return signature for Result, otherwise
        /// on the first prototype's parameter of that name. Unknown names are ignored, and
        /// BuildMemberPrototypes carries these names across rebuilds.
        /// </summary>
        public override void ApplyTypeCast(string memberName, Type newType)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }

            if(memberName == RESULT)
            {
                this.mMemberPrototypes[0].Signature.CastReturnTypeName = newType.AssemblyQualifiedName;
            }
            else
            {
                var paramProto = this.GetParameterPrototype(memberName);
                if (paramProto != null)
                {
                    paramProto.CastTypeName = newType.AssemblyQualifiedName;
                }
            }
        }
        /// <summary>
        /// Clears the same slot that ApplyTypeCast sets; unknown names are ignored.
        /// </summary>
        public override void RemoveTypeCast(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }

            if (memberName == RESULT)
            {
                this.mMemberPrototypes[0].Signature.CastReturnTypeName = null;
            }
            else
            {
                var paramProto = this.GetParameterPrototype(memberName);
                if (paramProto != null)
                {
                    paramProto.CastTypeName = null;
                }
            }
        }
        /// <summary>
        /// Null when no cast is recorded or the name is unknown.
        /// </summary>
        public override string GetCastTypeName(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }

            if (memberName == RESULT)
            {
                return this.mMemberPrototypes[0].Signature.CastReturnTypeName;
            }
            else
            {
                var paramProto = this.GetParameterPrototype(memberName);
                if (paramProto != null)
                {
                    return paramProto.CastTypeName;
                }
            }
            return null;
        }

        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
        public override string GetPlaybackDescription(bool eventLink)
        {
            // The text has the form instance.method(), for example Form1.Save(); the eventLink
            // flag does not change it.
            string desc = this.InstanceName + "." + this.DisplayName + "()";
            return desc;
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Order matters here: runtime defaults are restored, and the entry point id and LINQ data
        /// are pushed onto the method, before base.Initialize runs; the change service is
        /// subscribed after it.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            // Restore our params default values.
            if (this.Site is ComponentSite && !this.Site.DesignMode && !((ComponentSite)this.Site).BuildMode && !string.IsNullOrEmpty(mRuntimeParamsDefaultValues))
            {
                // Runtime only: this parses the XML kept by the SerializedParamsDefaultValues
                // setter. Moving to the first child puts the navigator on the root element that
                // Deserialize reads.
                StringReader sr = new StringReader(mRuntimeParamsDefaultValues);
                XPathDocument doc = new XPathDocument(sr);
                XPathNavigator nav = doc.CreateNavigator();
                nav.MoveToFirstChild();
                this.mParamsDefaultValueFromName.Deserialize(nav, this.Site);
            }

            EntryPointMethodInfo entryPointMi = this.MemberInfo as EntryPointMethodInfo;
            if(entryPointMi != null)
            {
                this.EntryPointAutomationId = entryPointMi.EntryPointAutomationId;
            }
            else
            {
                this.EntryPointAutomationId = null;
            }

            // A null usings list or query leaves the method's own value in place, but the
            // parameters are always updated.
            if (LinqMethodInfo != null)
            {
                var q = this.Method as ILinqQueryMethodInfo;
                if (q != null)
                {
                    if (LinqMethodInfo.AdditionalUsings != null)
                        q.AdditionalUsings = LinqMethodInfo.AdditionalUsings;
                    if(LinqMethodInfo.Query != null)
                        q.QueryString = LinqMethodInfo.Query;
                    q.UpdateParameters(LinqMethodInfo.Parameters);
                }
            }

            base.Initialize(serviceProvider, initialCreate);

            // Change notifications are wired only in design mode and only for members that can
            // change; Dispose undoes this subscription.
            if (this.DesignMode)
            {
                if (this.Method is ITorrovioMember || typeof(IMutableComponent).IsAssignableFrom(this.InstanceType))
                {
                    this.mMemberChangeService = serviceProvider.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
                    if (this.mMemberChangeService != null)
                    {
                        this.mMemberChangeService.MemberChanged += new EventHandler<MemberChangedEventArgs>(this.mMemberChangeService_MemberChanged);
                        this.mMemberChangeService.MemberRenamed += new EventHandler<MemberRenameEventArgs>(this.mMemberChangeService_MemberRenamed);
                    }
                }
            }
        }
        #endregion

        ////
        // Values
        //--------------------------------------------------------------
        public override object GetPropertyValue(string propertyName, string source)
        {
            // Names of regular parameters or params elements are answered from the runtime value
            // table, giving null when no value is stored; every other name goes to the base.
            if (!this.mParamRecFromParamName.ContainsKey(propertyName)
                && (this.mParamsParamRec == null || !this.mParamsParamRec.ChildParamRecFromParamName.ContainsKey(propertyName)))
            {
                return base.GetPropertyValue(propertyName, source);
            }
            return this.mParamsValueFromName[propertyName];
        }

        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // In design mode a regular parameter's value also becomes its prototype default. Names
            // that are neither a parameter nor a params element go to the base, yet the value is
            // stored in the runtime table in every case.
            ParameterRec paramRec = (ParameterRec)this.mParamRecFromParamName[propertyName];
            if (paramRec != null && this.Site.DesignMode)
            {
                paramRec.Prototype.SetDefault(newValue);
            }
            if (paramRec == null && this.mParamsParamRec != null)
            {
                paramRec = (ParameterRec)this.mParamsParamRec.ChildParamRecFromParamName[propertyName];
            }
            if (paramRec == null)
            {
                base.SetPropertyValue(propertyName, newValue, source);
            }
            this.mParamsValueFromName[propertyName] = newValue;
        }

        ////
        // Post Container Add.
        // -------------------------------------------
        public override void PostContainerAdd()
        {
            // After the base has placed the component, this stamps its unique id on the input and
            // output side of every fitting that has a member on that side.
            base.PostContainerAdd();

            // Add the Ids to the fittings.
            foreach (BaseFitting bodyFitting in this.BodyFittings)
            {
                if (bodyFitting.InMember != null)
                {
                    bodyFitting.InComponentId = ExtendedProperty.GetUniqueId(this);
                }
                if (bodyFitting.OutMember != null)
                {
                    bodyFitting.OutComponentId = ExtendedProperty.GetUniqueId(this);
                }
            }
        }
        #endregion

        #region class ParameterRec
        /// <summary>
        /// Per-parameter bookkeeping. For a params parameter, the record holds a child table of
        /// element records; in those child records Position is the element index rather than an
        /// argument slot, and ParamInfo and Prototype are left unset.
        /// </summary>
        public class ParameterRec
        {
            public int Position;
            public DynamicPropertyInfo PropertyInfo;
            public ParameterInfo ParamInfo;
            public ParameterPrototype Prototype;
            public bool IsParams;

            // Only used if this is a Params Array
            public Hashtable ChildParamRecFromParamName;
        }
        #endregion
    }
}
