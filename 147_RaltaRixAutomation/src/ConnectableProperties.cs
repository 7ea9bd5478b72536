/*
 * Exposes chosen properties of a hosted instance as connectable data fittings and keeps a default
 * value for each as invariant text. At design time, CreateDataFittings builds editable fittings
 * whose get and set callbacks read and write mDefaultTextFromPropName. The DefaultValues property
 * packs those texts into a "name=text|name=text" string, encrypting some of them, and its setter
 * unpacks them through a decryptor service. Initialize subscribes to member-change events and
 * calls BuildDefaultValues, which turns the texts into typed values using each property's
 * converter. At run time, DoCustomWork, GetDataValue and SetDataValue write those defaults or
 * input values into the instance and read outputs back, trying a proxy path, then a
 * dynamic-handler path, then reflection. BuildDefaultValues looks names up in mPropInfoFromName,
 * which only CreateDataFittings fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;


using RaltaRix;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Services;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Reflection.SystemMembers;
using RaltaRix.Security;
using RaltaRix.Utils;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Collections;
using Torrovio.Shared.Remoting.Common;
using RaltaRix.Automation;

namespace RaltaRix.Automation
{
    /// <summary>
    /// a full "properties" feature
    /// </summary>
    [Replacable(true)]
    [Serializable()]

    [ConnectableDesignInfo(
      "RaltaRix.Automation.Design.ConnectablePropertiesDesignInfo",
      "RaltaRix.Automation.Design")]
    public class ConnectableProperties : ConnectableWorker, IChangeableMembers, IConnectableProperties
    {
        /// <summary>
        /// Maps each member prototype name to its PropertyInfo, or to null when the prototype has
        /// no matching member; CreateDataFittings fills it, and the default-value, get and set
        /// paths read it.
        /// </summary>
        private Hashtable mPropInfoFromName = new Hashtable();
        /// <summary>
        /// Default values as invariant strings, keyed by property name; this table is what
        /// DefaultValues persists and what design-time fittings show and edit.
        /// </summary>
        private Hashtable mDefaultTextFromPropName = new Hashtable();
        /// <summary>
        /// Typed defaults that BuildDefaultValues derives from mDefaultTextFromPropName outside
        /// design mode; an entry here wins over any incoming input value in DoCustomWork.
        /// </summary>
        private Hashtable mDefaultValuesFromPropName = new Hashtable();
        /// <summary>
        /// Raw DefaultValues string kept unparsed while in build mode and returned unchanged by the
        /// getter in that mode.
        /// </summary>
        private string mDefaultValues = String.Empty;
        private IMemberChangeService mMemberChangeService;
        private CallbackPropertyInfo mCallbackPropertyInfo;
        /// <summary>
        /// Placed before each "|" inside unencrypted default text, so an embedded pipe is not read
        /// as the separator between entries.
        /// </summary>
        private const string PIPE_IDENTIFIER = "&";
        /// <summary>
        /// Looked up from the site the first time DefaultValues is assigned outside build mode,
        /// then reused.
        /// </summary>
        private IPropertyValueDecryptorService mPropertyValueDecryptorService;
        /// <summary>
        /// True when this component and its base instance belong to the same design component;
        /// SetDefaultValue then also writes defaults straight into the instance.
        /// </summary>
        private bool mOnSameDCasInstance;

        /// <summary>
        /// Signatures used so that extended dynamic property access can be routed through
        /// SafeInvokeHelper.Invoke.
        /// </summary>
        private delegate object GetExtendedDynamicPropertyDelegate(IExtendedDynamicPropertyHandler propertyHandler, string propertyName, ExecutionEventArgs args);
        private delegate void SetExtendedDynamicPropertyDelegate(IExtendedDynamicPropertyHandler propertyHandler, string propertyName, object newValue, ExecutionEventArgs args);

        /// <summary>
        /// A Properties worker has no execution step of its own, so RequiresExecution starts out
        /// false.
        /// </summary>
        public ConnectableProperties() : base()
        {
            RequiresExecution = false;
        }

        /// <summary>
        /// Detaches the three member-change handlers so the service no longer references this
        /// object, and disposes the callback property info that is still held.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // release all references
            if (disposing)
            {
                if (mMemberChangeService != null)
                {
                    mMemberChangeService.MemberRemoved -= memberChangeService_MemberRemoved;
                    mMemberChangeService.MemberRenamed -= memberChangeService_MemberRenamed;
                    mMemberChangeService.MemberChanged -= memberChangeService_MemberChanged;
                    mMemberChangeService = null;
                }
                if (mCallbackPropertyInfo != null)
                {
                    mCallbackPropertyInfo.Dispose();
                    mCallbackPropertyInfo = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Serialized form of the per-property default texts; it is rebuilt from the table on every
        /// read, except in build mode.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Never)]
        public string DefaultValues
        {
            get
            {
                // In build mode the stored string is returned untouched instead of being rebuilt
                // from the table.
                if (ComponentSite.InBuildMode(this))
                {
                    return mDefaultValues;
                }

                // Builds "name=text" entries joined by "|" in the Hashtable's key order; for
                // example, Width "10" and Title "a|b", both unencrypted, give
                // "Width=10|Title=a&|b".
                string defaultValues = String.Empty;
                bool first = true;
                foreach (string propName in mDefaultTextFromPropName.Keys)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        defaultValues += "|";
                    }

                    string defaultText = (string)mDefaultTextFromPropName[propName];
                    EncryptionMethod encryptionMethod = EncryptionMethod.None;
                    // The encryption method comes from an EncryptionAttribute on the instance
                    // type's property; a ShouldEncrypt<name> method on the base instance that
                    // returns false turns it off, and an exception thrown by that method is
                    // swallowed, which leaves the attribute's method in place.
                    IComponent baseInstance = ConnectableHost.GetBaseInstance(this, null);
                    if (baseInstance != null)
                    {
                        PropertyInfo propInfo = InstanceType.GetProperty(propName);
                        if (propInfo != null)
                        {
                            var encryptionAttribute = propInfo.GetCustomAttribute<EncryptionAttribute>();
                            if (encryptionAttribute != null)
                            {
                                encryptionMethod = encryptionAttribute.Method;
                                if (encryptionMethod != EncryptionMethod.None)
                                {
                                    MethodInfo shouldEncryptMethod = InstanceType.GetMethod("ShouldEncrypt" + propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                    if (shouldEncryptMethod != null)
                                    {
                                        try
                                        {
                                            bool shouldEncrypt = (bool)shouldEncryptMethod.Invoke(baseInstance, null);
                                            if (!shouldEncrypt)
                                            {
                                                encryptionMethod = EncryptionMethod.None;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Null or empty text is written as nothing after the "=".
                    if (string.IsNullOrEmpty(defaultText))
                    {
                        defaultText = String.Empty;
                    }
                    else
                    {
                        // Sensitive instances always encrypt and fall back to Simple when no
                        // method is set; otherwise text is encrypted only when a method is set and
                        // the base instance has a bool Encrypt property that reads true.
                        bool sensitive = ExtendedProperty.GetSensitive(baseInstance);
                        bool encrypt = sensitive;
                        if (!sensitive && encryptionMethod != EncryptionMethod.None)
                        {
                            PropertyInfo encryptProperty = baseInstance?.GetType().GetProperty("Encrypt", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            encrypt = encryptProperty?.PropertyType == typeof(bool) && (bool)(encryptProperty.GetValue(baseInstance) ?? false);
                        }
                        if (sensitive && encryptionMethod == EncryptionMethod.None)
                        {
                            encryptionMethod = EncryptionMethod.Simple;
                        }
                        if (encrypt)
                        {
                            // Encrypted text is wrapped in "$[" and "]"; pipes are not escaped on
                            // this path.
                            defaultText = "$[" + Encryptor.Encrypt(defaultText, "DefaultValues", encryptionMethod) + "]";
                        }
                        else
                        {
                            defaultText = defaultText.Replace("|", PIPE_IDENTIFIER + "|");
                        }
                    }

                    defaultValues = defaultValues + propName + "=" + defaultText;
                }
                return defaultValues;
            }
            set
            {
                // A null or empty assignment is ignored, so the existing defaults stay.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (ComponentSite.InBuildMode(this))
                {
                    mDefaultValues = value;
                    return;
                }

                // The table is cleared before the service check, so when no decryptor service is
                // available the defaults end up empty.
                mDefaultTextFromPropName.Clear();
                if (mPropertyValueDecryptorService == null)
                {
                    mPropertyValueDecryptorService = Site?.GetService(typeof(IPropertyValueDecryptorService)) as IPropertyValueDecryptorService;
                }
                if (mPropertyValueDecryptorService == null)
                {
                    return;
                }

                // The service parses the packed string into name and text pairs; the table was
                // just cleared and dictionary keys are unique, so Add cannot collide here.
                Dictionary<string, string> decryptedValues = mPropertyValueDecryptorService.DecryptPropertyValue(value);
                foreach (KeyValuePair<string, string> entry in decryptedValues)
                {
                    mDefaultTextFromPropName.Add(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// One prototype gives ".Name Property"; several give " - Properties(A, B)". Both use the
        /// display name when a matching member exists and the raw prototype name otherwise. The
        /// setter discards assigned values.
        /// </summary>
        public override string MemberDetails
        {
            get
            {
                if (MemberPrototypes == null || MemberPrototypes.Length == 0)
                {
                    return String.Empty;
                }

                string memberNames;
                if (MemberPrototypes.Length == 1)
                {
                    MemberInfo matchingMember = MemberPrototypes[0].MatchingMember;
                    if (matchingMember == null)
                    {
                        return "." + MemberPrototypes[0].MemberName + " Property";
                    }
                    return "." + HierarchyHelper.GetMemberDisplayName(matchingMember) + " Property";
                }

                memberNames = string.Join(", ", MemberPrototypes.OfType<MemberPrototype>().Select(prototype =>
                    prototype.MatchingMember != null
                        ? HierarchyHelper.GetMemberDisplayName(prototype.MatchingMember)
                        : prototype.MemberName));
                return " - Properties(" + memberNames + ")";
            }
            set
            {
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Properties";
            }
        }

        /// <summary>
        /// Editor used by the design-time fitting, looked up through Descriptor on the instance
        /// type.
        /// </summary>
        private UITypeEditor GetPropertyEditor(string propName)
        {
            return Descriptor.GetEditor(InstanceType, propName);
        }

        /// <summary>
        /// Called when a fitting is reset; drops both the text default and the typed default of the
        /// property, naming it by the fitting's in-member, or else its out-member.
        /// </summary>
        private void OnFittingReset(object sender, EventArgs e)
        {
            var fitting = (EditableFitting)sender;
            string propName = String.Empty;
            if (fitting.InMember != null)
            {
                propName = fitting.InMember.Name;
            }
            else if (fitting.OutMember != null)
            {
                propName = fitting.OutMember.Name;
            }
            mDefaultTextFromPropName.Remove(propName);
            mDefaultValuesFromPropName.Remove(propName);
        }

        /// <summary>
        /// Get callback for design-time fittings; returns the stored text, or null when the
        /// property has no default.
        /// </summary>
        private object GetDefaultValue(string propertyName)
        {
            return mDefaultTextFromPropName[propertyName];
        }

        /// <summary>
        /// Set callback for design-time fittings, which ignores null values. When
        /// mOnSameDCasInstance is true and the property has PushDefaultValueToInstance with
        /// PushDefaultValue set, the value is also written into the live instance. The value is
        /// then stored as invariant text through the converter for its runtime type; nothing is
        /// stored when no converter is found.
        /// </summary>
        private void SetDefaultValue(string propertyName, object value)
        {
            if (value != null)
            {
                TypeConverter converter;
                if (mOnSameDCasInstance)
                {
                    var propInfo = mPropInfoFromName[propertyName] as PropertyInfo;
                    if (propInfo != null)
                    {
                        var pushAttribute = Attribute.GetCustomAttribute(propInfo, typeof(PushDefaultValueToInstanceAttribute)) as PushDefaultValueToInstanceAttribute;
                        if (pushAttribute != null && pushAttribute.PushDefaultValue)
                        {
                            propInfo.SetValue(GetInstance(null), value, null);
                        }
                    }
                }

                converter = Descriptor.GetConverter(value.GetType());
                if (converter != null)
                {
                    string defaultText = converter.ConvertToInvariantString(value);
                    mDefaultTextFromPropName[propertyName] = defaultText;
                }
            }
        }

        /// <summary>
        /// Tries three paths in order, and the first that matches wins: a proxy object read by
        /// name, an extended dynamic property handler through SafeInvokeHelper, then a plain
        /// reflection read.
        /// </summary>
        private object InternalGetPropertyValue(object baseInstance, object actualInstance, PropertyInfo propertyInfo, ExecutionEventArgs executionArgs)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            var proxyObject = actualInstance as IProxyObject;
            if (proxyObject != null)
            {
                return proxyObject.GetProperty(propertyInfo.Name);
            }

            var propertyHandler = actualInstance as IExtendedDynamicPropertyHandler;
            if (propertyHandler != null)
            {
                return SafeInvokeHelper.Invoke(propertyHandler, new GetExtendedDynamicPropertyDelegate(GetExtendedDynamicPropertyValue), new object[] { propertyHandler, propertyInfo.Name, executionArgs });
            }

            return SafeInvokeHelper.GetPropertyValue(baseInstance, actualInstance, propertyInfo);
        }

        /// <summary>
        /// Mirrors InternalGetPropertyValue: a proxy object first, then an extended dynamic
        /// handler, then reflection, returning right after the first path that applies.
        /// </summary>
        private void InternalSetPropertyValue(object baseInstance, object actualInstance, PropertyInfo propertyInfo, object value, ExecutionEventArgs executionArgs)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            var proxyObject = actualInstance as IProxyObject;
            if (proxyObject != null)
            {
                proxyObject.SetProperty(propertyInfo.Name, value);
                return;
            }

            var propertyHandler = actualInstance as IExtendedDynamicPropertyHandler;
            if (propertyHandler != null)
            {
                SafeInvokeHelper.Invoke(propertyHandler, new SetExtendedDynamicPropertyDelegate(SetExtendedDynamicPropertyValue), new object[] { propertyHandler, propertyInfo.Name, value, executionArgs });
                return;
            }

            SafeInvokeHelper.SetPropertyValue(baseInstance, actualInstance, propertyInfo, value);
        }

        /// <summary>
        /// Target of GetExtendedDynamicPropertyDelegate; checks its arguments, then asks the
        /// handler for the named value with the execution arguments.
        /// </summary>
        private object GetExtendedDynamicPropertyValue(IExtendedDynamicPropertyHandler propertyHandler, string propertyName, ExecutionEventArgs executionArgs)
        {
            if (propertyHandler == null)
            {
                throw new ArgumentNullException("propertyHandler");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            return propertyHandler.GetPropertyValue(propertyName, executionArgs);
        }

        /// <summary>
        /// Target of SetExtendedDynamicPropertyDelegate; checks its arguments and passes the new
        /// value to the handler.
        /// </summary>
        private void SetExtendedDynamicPropertyValue(IExtendedDynamicPropertyHandler propertyHandler, string propertyName, object newValue, ExecutionEventArgs executionArgs)
        {
            if (propertyHandler == null)
            {
                throw new ArgumentNullException("propertyHandler");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            propertyHandler.SetPropertyValue(propertyName, newValue, executionArgs);
        }

        /// <summary>
        /// Rebuilds the fittings and the name table from MemberPrototypes. In design mode, each
        /// matched property gets an EditableFitting tied to the default-value callbacks, and an
        /// unmatched prototype gets a placeholder bool DataFitting. In runtime mode only matched
        /// properties get a fitting, and unmatched ones are traced as errors. In any other mode no
        /// fittings are added, but the name table is still filled.
        /// </summary>
        protected override void CreateDataFittings()
        {
            mPropInfoFromName.Clear();
            BodyFittings.Clear();

            foreach (MemberPrototype prototype in MemberPrototypes)
            {
                var propInfo = prototype.MatchingMember as PropertyInfo;
                if (Site.DesignMode)
                {
                    GetValueDelegate getValue = GetDefaultValue;
                    SetValueDelegate setValue = SetDefaultValue;
                    CallbackPropertyInfo callbackPropertyInfo;
                    string displayText, displayName;
                    if (propInfo != null)
                    {
                        displayName = HierarchyHelper.GetMemberDisplayName(propInfo);
                        displayText = displayName;
                        callbackPropertyInfo = new CallbackPropertyInfo(propInfo, getValue, setValue);
                    }
                    else
                    {
                        callbackPropertyInfo = new CallbackPropertyInfo(prototype.MemberName, typeof(bool), false, false, null, null);
                        displayName = prototype.MemberName;
                        displayText = displayName;
                    }
                    // Only the most recently created callback info is kept, so Dispose releases
                    // only that one.
                    mCallbackPropertyInfo = callbackPropertyInfo;

                    bool edited = false;
                    // A property that already has a default shows that text instead of its name
                    // and is flagged as edited.
                    if (propInfo != null && mDefaultTextFromPropName.ContainsKey(propInfo.Name))
                    {
                        edited = true;
                        displayText = (string)mDefaultTextFromPropName[propInfo.Name];
                    }

                    BaseFitting fitting;
                    if (propInfo != null)
                    {
                        UITypeEditor editor = GetPropertyEditor(propInfo.Name);
                        var editableFitting = new EditableFitting(InstanceUniqueId, callbackPropertyInfo, FittingEditStyle.WhenNotLinked, displayText, displayName, edited, editor, Site, (ParameterPrototype)null);
                        editableFitting.ShowEditedPrefix = true;
                        editableFitting.FittingReset += OnFittingReset;
                        fitting = editableFitting;
                    }
                    else
                    {
                        fitting = new DataFitting(InstanceUniqueId, callbackPropertyInfo, Site);
                    }
                    BodyFittings.Add(fitting);
                }
                else if (ComponentSite.InRuntimeMode(this))
                {
                    if (propInfo != null)
                    {
                        BodyFittings.Add(new DataFitting(InstanceUniqueId, propInfo, Site));
                    }
                    else
                    {
                        string message = string.Format("propInfo is null for ConnectableProperties - {0}.{1}.  ID: {2}", DisplayName, MemberDetails, UniqueId);
                        Diagnostic.TraceError(TraceCategory.AUTOMATION, message);
                    }
                }
                // Every prototype is recorded, even one with a null PropertyInfo; Hashtable.Add
                // throws if two prototypes share a member name.
                mPropInfoFromName.Add(prototype.MemberName, propInfo);
            }
        }

        /// <summary>
        /// For each property, a typed default takes priority; otherwise a writable property takes
        /// its value from inputValueHash. A readable property is read back only when
        /// outputValueHash already has its key or a child host is registered under its name.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            foreach (MemberInfo memberInfo in MemberInfos)
            {
                var propInfo = memberInfo as PropertyInfo;
                if (propInfo != null)
                {
                    object baseInstance = ConnectableHost.GetBaseInstance(this, e);
                    // A dynamic property on a TypeProxy base instance is applied to the proxy
                    // itself rather than to the working instance.
                    if (propInfo is DynamicPropertyInfo && baseInstance is TypeProxy)
                    {
                        instance = baseInstance;
                    }

                    if (mDefaultValuesFromPropName.ContainsKey(propInfo.Name))
                    {
                        object defaultValue = mDefaultValuesFromPropName[propInfo.Name];
                        InternalSetPropertyValue(baseInstance, instance, propInfo, defaultValue, e);
                    }
                    else if (propInfo.CanWrite && inputValueHash.ContainsKey(propInfo.Name))
                    {
                        InternalSetPropertyValue(baseInstance, instance, propInfo, inputValueHash[propInfo.Name], e);
                    }

                    if (propInfo.CanRead)
                    {
                        if (outputValueHash.ContainsKey(propInfo.Name) || mChildHostsByMemberName.Keys.Contains(propInfo.Name))
                        {
                            outputValueHash[propInfo.Name] = InternalGetPropertyValue(baseInstance, instance, propInfo, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to member-change events before base initialization, then builds the typed
        /// defaults. In design mode it compares design components to decide whether defaults are
        /// pushed into the instance.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            mMemberChangeService = serviceProvider.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
            if (mMemberChangeService != null)
            {
                mMemberChangeService.MemberRemoved += memberChangeService_MemberRemoved;
                mMemberChangeService.MemberRenamed += memberChangeService_MemberRenamed;
                mMemberChangeService.MemberChanged += memberChangeService_MemberChanged;
            }

            base.Initialize(serviceProvider, initialCreate);
            BuildDefaultValues();

            if (DesignMode)
            {
                IDesignComponent ownDesignComponent = HierarchyHelper.GetDesignComponentForInstance(this);
                IDesignComponent instanceDesignComponent = HierarchyHelper.GetDesignComponentForInstance(ConnectableHost.GetBaseInstance(this, null));
                mOnSameDCasInstance = ownDesignComponent == instanceDesignComponent;
            }
        }

        /// <summary>
        /// Unwraps a TypeProxy to its real instance and throws NullReferenceException when the
        /// proxy holds none; GetDataValue catches that exception for ThisPropertyInfo.
        /// </summary>
        protected object GetActualInstance(ExecutionEventArgs executionArgs)
        {
            object instance = ConnectableHost.GetWorkingInstance(this, executionArgs);
            if (instance is TypeProxy)
            {
                instance = ((TypeProxy)instance).GetInstance();
                if (instance == null)
                {
                    throw new NullReferenceException(string.Format("Instance is null for TypeProxy: {0} ", InstanceName));
                }
            }
            return instance;
        }

        /// <summary>
        /// Does nothing in design mode, where defaults stay as text. Each text is converted with
        /// the converter for the registered cast type, or for the property type when no cast type
        /// is set; for example, text "10" for an int property becomes a boxed 10. A name missing
        /// from mPropInfoFromName only raises a warning, and a type whose converter cannot convert
        /// from string is left out.
        /// </summary>
        protected void BuildDefaultValues()
        {
            if (Site.DesignMode)
            {
                return;
            }

            mDefaultValuesFromPropName.Clear();
            foreach (string propName in mDefaultTextFromPropName.Keys)
            {
                var propInfo = (PropertyInfo)mPropInfoFromName[propName];
                Type propertyType;
                TypeConverter converter;
                if (propInfo == null)
                {
                    string message = string.Format("Default value set for property: '{0}'.  But that property is not serviced by this ConnectableHost.", propName);
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this.Automator, this, message);
                }
                else
                {
                    propertyType = GetCastType(propInfo.Name);
                    if (propertyType == null)
                    {
                        propertyType = propInfo.PropertyType;
                    }

                    converter = Descriptor.GetConverter(propertyType);
                    if (ConvertHelper.ConversionSupported(converter, typeof(string)))
                    {
                        string defaultText = (string)mDefaultTextFromPropName[propName];
                        object defaultValue;
                        try
                        {
                            defaultValue = converter.ConvertFromInvariantString(defaultText);
                        }
                        catch (Exception ex)
                        {
                            // When invariant parsing fails, parsing is retried with the
                            // culture-sensitive ConvertFromString; an exception from that retry
                            // propagates.
                            Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
                            defaultValue = converter.ConvertFromString(defaultText);
                        }
                        mDefaultValuesFromPropName.Add(propName, defaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Primes the new members, rebuilds the fittings, then notifies listeners, in that order.
        /// </summary>
        public void ReplaceMembers(MemberInfo[] memberInfos)
        {
            PrimeInstanceInfo(InstanceUniqueId, memberInfos, InstanceType, SubProperty);
            CreateDataFittings();
            FireFittingsChanged();
        }

        /// <summary>
        /// Merges properties into the current set by name, keeping existing entries; a non-property
        /// member throws InvalidCastException before anything is primed.
        /// </summary>
        public void AddMembers(MemberInfo[] memberInfos)
        {
            var memberList = new ArrayList(MemberInfos);
            foreach (MemberInfo memberInfo in memberInfos)
            {
                if (memberInfo.MemberType != MemberTypes.Property)
                {
                    throw new InvalidCastException("Each member must be of type PropertyInfo.");
                }

                bool found = false;
                foreach (MemberInfo existing in memberList)
                {
                    if (existing.Name == memberInfo.Name)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    memberList.Add(memberInfo);
                }
            }

            // The typed ToArray requires every existing member to be a PropertyInfo as well;
            // otherwise it throws InvalidCastException.
            var propInfos = (PropertyInfo[])memberList.ToArray(typeof(PropertyInfo));
            PrimeInstanceInfo(InstanceUniqueId, propInfos, InstanceType, SubProperty);
            FireFittingsChanged();
        }

        /// <summary>
        /// Checks the typed defaults, not the stored texts; a null or empty name throws.
        /// </summary>
        public override bool HasDefaultValue(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            return mDefaultValuesFromPropName.ContainsKey(memberName);
        }

        [MemberVisibility(MemberVisibilityLevel.Never)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            return GetDataValue(outputName, executionArgs, false);
        }

        /// <summary>
        /// For a non-executing clone (non-empty CloneContextId, not a watch), the key container is
        /// first cloned when it holds a key for that context and is then updated by the host; after
        /// a successful read the original container is put back. Any typed default is written into
        /// the instance first, so the read returns it. An unknown name throws
        /// NullReferenceException.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Never)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            KeyContainer originalKeyContainer = executionArgs.KeyContainer;
            if (!WillExecute && CloneContextId != ComponentIdentity.Empty && !watchEvaluation)
            {
                if (executionArgs.KeyContainer.GetKeyForContextId(CloneContextId) != Guid.Empty)
                {
                    executionArgs.KeyContainer = executionArgs.KeyContainer.Clone();
                }
                ConnectableHost.UpdateKeyContainer(this, executionArgs);
            }

            if (!WillExecute && mDefaultValuesFromPropName.ContainsKey(outputName) && !watchEvaluation)
            {
                object defaultValue = mDefaultValuesFromPropName[outputName];
                SetDataValue(outputName, defaultValue, executionArgs);
            }

            var propInfo = mPropInfoFromName[outputName] as PropertyInfo;
            if (propInfo == null)
            {
                throw new NullReferenceException("ConnectableProperties is not servicing a property named - " + outputName);
            }

            object actualInstance;
            try
            {
                actualInstance = GetActualInstance(executionArgs);
            }
            catch (NullReferenceException)
            {
                // A missing instance is tolerated only for ThisPropertyInfo, which then reads as
                // null.
                if (!(propInfo is ThisPropertyInfo))
                {
                    throw;
                }
                return null;
            }

            IComponent baseInstance = ConnectableHost.GetBaseInstance(this, executionArgs);
            if (propInfo is DynamicPropertyInfo && baseInstance is TypeProxy)
            {
                actualInstance = baseInstance;
            }

            // During watch evaluation, a wait control that has not been created yet yields a
            // ControlNotCreatedException object as the value instead of throwing it.
            if (watchEvaluation)
            {
                var waitControl = actualInstance as IWaitControl;
                if (waitControl != null && !waitControl.IsCreated)
                {
                    return new ControlNotCreatedException(InstanceUniqueId);
                }
            }

            object value = InternalGetPropertyValue(baseInstance, actualInstance, propInfo, executionArgs);
            executionArgs.KeyContainer = originalKeyContainer;
            return value;
        }

        /// <summary>
        /// Wraps the write in component changing and changed notifications for DefaultValues when a
        /// change service exists; a name that is not in the table falls back to a dynamic property
        /// lookup.
        /// </summary>
        public override void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs)
        {
            var componentChangeService = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            PropertyDescriptor defaultValuesDescriptor = TypeDescriptor.GetProperties(this)["DefaultValues"];
            if (componentChangeService != null)
            {
                componentChangeService.OnComponentChanging(this, defaultValuesDescriptor);
            }

            var propInfo = mPropInfoFromName[inputName] as PropertyInfo;
            if (propInfo == null)
            {
                propInfo = Reflector.GetDynamicProperty(inputName, this);
                if (propInfo == null)
                {
                    throw new NullReferenceException("ConnectableProperties is not servicing a property named - " + inputName);
                }
            }

            object actualInstance = GetActualInstance(executionArgs);
            IComponent baseInstance = ConnectableHost.GetBaseInstance(this, executionArgs);
            InternalSetPropertyValue(baseInstance, actualInstance, propInfo, value, executionArgs);

            if (componentChangeService != null)
            {
                componentChangeService.OnComponentChanged(this, defaultValuesDescriptor, null, null);
            }
        }

        /// <summary>
        /// An entry point is shown as "Automator.DisplayName()"; any other instance is shown by its
        /// instance name, with ".Properties" appended for event links, or as an empty string when
        /// the name is null.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Never)]
        public override string GetPlaybackDescription(bool eventLink)
        {
            object instance = GetInstance(null);
            var entryPoint = instance as EntryPoint;
            if (entryPoint != null)
            {
                return entryPoint.Automator.Name + "." + entryPoint.DisplayName + "()";
            }
            if (eventLink)
            {
                return InstanceName + "." + DisplayName;
            }
            return InstanceName ?? "";
        }

        /// <summary>
        /// Ignores events for other instances and for members that are not properties. It walks the
        /// fittings backwards so that removing by index does not skip entries, removes each
        /// matching fitting with its prototype, and then fires FittingsChanged once, even if
        /// nothing matched.
        /// </summary>
        private void memberChangeService_MemberRemoved(object sender, MemberEventArgs e)
        {
            if (mMemberChangeService == null)
            {
                return;
            }
            if (e.MemberInfo.MemberType != MemberTypes.Property)
            {
                return;
            }
            if (e.InstanceUniqueId != InstanceUniqueId)
            {
                return;
            }

            for (int i = BodyFittings.Count - 1; i >= 0; i--)
            {
                BaseFitting fitting = BodyFittings[i];
                if (fitting.InMember != null && fitting.InMember.Name == e.MemberInfo.Name)
                {
                    BodyFittings.Remove(i);
                    MemberPrototypes.Remove(fitting.InMember);
                }
                else if (fitting.OutMember != null && fitting.OutMember.Name == e.MemberInfo.Name)
                {
                    BodyFittings.Remove(i);
                    MemberPrototypes.Remove(fitting.OutMember);
                }
            }
            FireFittingsChanged();
        }

        /// <summary>
        /// Ignores non-property members and other instances. Only the first fitting that refers to
        /// the old name is updated, after which the handler returns; the host's member infos are
        /// reset to just the renamed member, and the prototypes are rebuilt before the rename event
        /// fires.
        /// </summary>
        private void memberChangeService_MemberRenamed(object sender, MemberRenameEventArgs e)
        {
            if (e.MemberInfo.MemberType != MemberTypes.Property)
            {
                return;
            }
            if (e.InstanceUniqueId != InstanceUniqueId)
            {
                return;
            }

            foreach (BaseFitting fitting in BodyFittings)
            {
                bool changed = false;
                if (fitting.InMember != null && fitting.InMember.Name == e.OldName)
                {
                    fitting.InMember = e.MemberInfo;
                    changed = true;
                }
                if (fitting.OutMember != null && fitting.OutMember.Name == e.OldName)
                {
                    fitting.OutMember = e.MemberInfo;
                    changed = true;
                }
                if (changed)
                {
                    ConnectableHost.SetMemberInfos(this, new MemberInfo[] { e.MemberInfo });
                    BuildMemberPrototypes();
                    fitting.DisplayName = e.NewName;
                    FireFittingRenamed(fitting, e.OldName, e.NewName);
                    return;
                }
            }
        }

        /// <summary>
        /// Works like the rename handler but matches on the old member's name, takes the display
        /// name from the new member, and fires FittingsChanged instead of a rename event.
        /// </summary>
        private void memberChangeService_MemberChanged(object sender, MemberChangedEventArgs e)
        {
            if (e.MemberInfo.MemberType != MemberTypes.Property)
            {
                return;
            }
            if (e.InstanceUniqueId != InstanceUniqueId)
            {
                return;
            }

            foreach (BaseFitting fitting in BodyFittings)
            {
                bool changed = false;
                if (fitting.InMember != null && fitting.InMember.Name == e.OldMemberInfo.Name)
                {
                    fitting.InMember = e.MemberInfo;
                    changed = true;
                }
                if (fitting.OutMember != null && fitting.OutMember.Name == e.OldMemberInfo.Name)
                {
                    fitting.OutMember = e.MemberInfo;
                    changed = true;
                }
                if (changed)
                {
                    ConnectableHost.SetMemberInfos(this, new MemberInfo[] { e.MemberInfo });
                    BuildMemberPrototypes();
                    fitting.DisplayName = e.MemberInfo.Name;
                    FireFittingsChanged();
                    return;
                }
            }
        }
    }
}
