/*
 * Holds one typed value as a block whose single dynamic property, Value, can be linked or edited.
 * The value type is kept either as a Type or, after loading, as a type name that is resolved
 * lazily through ITypeResolutionService; setting VariableType rebuilds the dynamic Value property.
 * The value is saved as text through the type's converter: ValueText produces that text from the
 * live value, and Fixup turns loaded text back into a value before the base fix-up runs.
 * GetDataValue and SetDataValue take the instance lock, and SetValue converts incoming values to
 * VariableType and reports the change to the designer. The ICustomTypeDescriptor implementation
 * adds a descriptor for Value to the reflected properties and caches the results.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

#endregion

namespace RaltaRix.Automation
{
    #region ConnectableType

    /// <summary>
    /// Connectable representation of a variable instance.
    /// </summary>
    [Serializable]
    [ObjectExplorer(true)]
    [PropertyViewer(true)]
    [DesignName("Variable")]
    [DesignTimeVisible(true)]
    [Scope(ConnectableScope.Global)]
    [RemoveWithBlock(false)]
    [StartingMember("Value", MemberTypes.Property)]
    [DefaultConnectableMember("Value", MemberTypes.Property)]
    [ToolboxItem(false)]
    public class ConnectableVariable : ConnectableWorker, ICustomTypeDescriptor
    {
        #region Constants

        /// <summary>
        /// Name of the only dynamic property; it is also the key in the input and output hashtables
        /// and the fitting label.
        /// </summary>
        private const string VALUE_PROP_NAME = "Value";

        #endregion

        #pragma warning disable 649

        #region Member Variable Declarations

        /// <summary>
        /// Resolved value type; stays null until it is assigned or restored from mVariableTypeName
        /// on the first read of VariableType.
        /// </summary>
        private Type mVariableType;
        /// <summary>
        /// Type name as loaded; it is consulted only while mVariableType is still null.
        /// </summary>
        private string mVariableTypeName;
        /// <summary>
        /// Current value; SetValue converts what it stores, while DoCustomWork and Fixup assign it
        /// directly.
        /// </summary>
        private object mValue;
        /// <summary>
        /// Text stored through ValueText and read only by Fixup to rebuild mValue; the ValueText
        /// getter never reads it.
        /// </summary>
        private string mValueText = string.Empty;

        /// <summary>
        /// Cache of the properties.
        /// </summary>
        private PropertyDescriptorCollection mPropertiesCacheAll = null;
        /// <summary>
        /// Cache of the last old attributes.
        /// </summary>
        private PropertyDescriptorCollection mPropertiesCacheLast = null;
        /// <summary>
        /// Cache of the last old attributes.
        /// </summary>
        private Attribute[] mLastFilter = null;

        private bool mEncrypt;

        #endregion

        #pragma warning restore 649

        public ConnectableVariable()
        {
            //Don't want to make a session variable for every session.
            RequiresExecution = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the caches releases the descriptors built for this instance before the base
            // disposal runs.
            if (disposing)
            {
                if (mPropertiesCacheAll != null)
                {
                    mPropertiesCacheAll.Clear();
                    mPropertiesCacheAll = null;
                }
                if (mPropertiesCacheLast != null)
                {
                    mPropertiesCacheLast.Clear();
                    mPropertiesCacheLast = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Member Properties

        [Browsable(false)]
        public PropertyInfo PropertyInfo
        {
            // Returns the dynamic Value property created by the VariableType setter;
            // CreateDataFittings and GetProperties depend on it.
            get { return DynamicMembers.GetProperty(VALUE_PROP_NAME); }
        }

        #region Serializable Properties
        /// <summary>
        /// Get the value type name for the variable.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(false)]
        public override string DisplayName
        {
            get
            {
                // Outside build mode the name is blank; inside it, the name is the value type's
                // short name, e.g. Int32 for System.Int32.
                if (ComponentSite.InBuildMode(this))
                {
                    return VariableType.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the variable value type.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [ReadOnly(true)]
        [Description("Variable value type.")]
        public Type VariableType
        {
            get
            {
                // The service is required even when there is no name to resolve. Passing true
                // makes an unresolvable name throw rather than leave a null type. With neither a
                // type nor a name, the result stays null.
                if (mVariableType == null)
                {
                    ITypeResolutionService trs = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                    if (trs == null)
                    {
                        throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
                    }

                    if (!string.IsNullOrEmpty(mVariableTypeName))
                    {
                        // restore the type
                        mVariableType = trs.GetType(mVariableTypeName, true);
                    }
                }
                return mVariableType;
            }
            set
            {
                mVariableType = value;
                // Clearing before adding leaves exactly one Value property, typed to the newly
                // assigned type.
                DynamicMembers.ClearProperties();
                DynamicMembers.AddProperty(VALUE_PROP_NAME, mVariableType, true, true);
            }
        }

        /// <summary>
        /// Indicates the value as text.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(false)]
        [Encryption(EncryptionMethod.Simple)]
        public string ValueText
        {
            get
            {
                // A null value gives an empty string, which CreateDataFittings treats as not
                // initialized.
                if (mValue == null)
                {
                    return string.Empty;
                }
                // Passing false requests the converter's plain string, which is the form that
                // ConvertFromString reads back in Fixup.
                return ConvertToString(mValue, false);
            }
            set
            {
                mValueText = value;
            }
        }

        /// <summary>
        /// Indicates the value as displayable text, which will differ for extended converters.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(false)]
        public string ValueDisplayText
        {
            get
            {
                if (mValue == null)
                {
                    return string.Empty;
                }
                // Passing true requests the display form, which differs only for an
                // ExtendedTypeConverter.
                return ConvertToString(mValue, true);
            }
        }

        /// <summary>
        /// The type name for the variable.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(false)]
        public string VariableTypeName
        {
            get
            {
                // A resolved type takes precedence over the stored name, so the full name of the
                // live type is what gets serialized.
                if (mVariableType != null)
                {
                    return mVariableType.FullName;
                }
                return mVariableTypeName;
            }
            set
            {
                mVariableTypeName = value;
            }
        }

        /// <summary>
        /// Indicates the member being represented.
        /// </summary>
        public override MemberInfo MemberInfo
        {
            // Exposes the dynamic Value property as the member this block represents.
            get { return PropertyInfo; }
        }

        /// <summary>
        /// Indicates if the variable value should be encrypted when saved to disk.
        /// </summary>
        [Description("Indicates if the variable value should be encrypted when saved to disk.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool Encrypt
        {
            get { return mEncrypt; }
            set { mEncrypt = value; }
        }

        #endregion

        #endregion

        #region Member Functions

        #region Utility Methods
        /// <summary>
        /// Get the string for the specified value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ConvertToString(object value, bool displayString)
        {
            // Reading VariableType here may first resolve the stored type name, so conversion can
            // throw if the type resolution service is unavailable.
            TypeConverter cvt = Descriptor.GetConverter(VariableType);
            if (cvt == null)
            {
                throw new NullReferenceException(
                    string.Format("Unable to get converter for type: {0}", mVariableType.Name)
                );
            }
            // Only an ExtendedTypeConverter supplies a separate display form; any other converter
            // gives the same text in both modes.
            if (displayString && cvt is ExtendedTypeConverter)
            {
                return ((ExtendedTypeConverter)cvt).ConvertToDisplayString(value);
            }
            return cvt.ConvertToString(value);
        }

        /// <summary>
        /// Get a value from a string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private object ConvertFromString(string value)
        {
            TypeConverter cvt = Descriptor.GetConverter(VariableType);
            if (cvt == null)
            {
                throw new NullReferenceException(
                    string.Format("Unable to get converter for type: {0}", mVariableType.Name)
                );
            }
            return cvt.ConvertFromString(value);
        }
        #endregion

        protected void SetValue(object newValue)
        {
            // Null is stored as is, and a value whose type is exactly VariableType is kept
            // unchanged. Anything else goes through Convert.ChangeType: e.g. an int 5 for a Double
            // variable becomes 5.0, and a value with no conversion path throws.
            if (newValue == null)
            {
                mValue = null;
            }
            else if (newValue.GetType() == VariableType)
            {
                mValue = newValue;
            }
            else
            {
                mValue = Convert.ChangeType(newValue, VariableType);
            }

            // Only at design time is the change service told that the component changed; if the
            // service is missing there, the call throws.
            if (Site != null && Site.DesignMode)
            {
                IComponentChangeService changeService = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                if (changeService == null)
                {
                    throw new ServiceNotAvailableException(typeof(IComponentChangeService));
                }
                changeService.OnComponentChanged(this, null, null, null);
            }
        }

        /// <summary>
        /// Simply mirrors the Encrypt setting.
        /// </summary>
        protected bool ShouldEncryptValueText()
        {
            return Encrypt;
        }

        /// <summary>
        /// Make a data fitting for the variable.
        /// </summary>
        protected override void CreateDataFittings()
        {
            // The fitting counts as initialized only when the current value converts to non-empty
            // text.
            bool initialized = ValueText != string.Empty;

            // The fitting can be edited only while Value is not linked, and shows "(Not Set)"
            // until it is initialized.
            EditableFitting fitting = new EditableFitting(UniqueId, PropertyInfo, FittingEditStyle.WhenNotLinked, VALUE_PROP_NAME, "(Not Set)", initialized, Site);
            BodyFittings.Add(fitting);
        }

        protected override void DoCustomWork(object instance, System.Collections.Hashtable inputValueHash, System.Collections.Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // An input value replaces the stored value as is, without SetValue's conversion or
            // change notification. The output gets the current value only when the caller placed
            // the key in the output hash.
            if (inputValueHash.ContainsKey(VALUE_PROP_NAME))
            {
                mValue = inputValueHash[VALUE_PROP_NAME];
            }
            if (outputValueHash.ContainsKey(VALUE_PROP_NAME))
            {
                outputValueHash[VALUE_PROP_NAME] = mValue;
            }
        }

        public override void Fixup(IServiceProvider serviceProvider)
        {
            // Loaded text is converted only until fix-up has completed, and only when some text
            // was loaded; a later fix-up therefore does not overwrite a value set since.
            if (FixupStatus != Runtime.FixupStatus.Complete && !string.IsNullOrEmpty(mValueText))
            {
                // restore the value
                mValue = ConvertFromString(mValueText);
            }

            base.Fixup(serviceProvider);
        }

        #region overridden members

        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            // Shares the lock with SetDataValue, so a read never overlaps a conversion in
            // progress; outputName is ignored because the block holds only one value.
            lock (this)
            {
                return mValue;
            }
        }

        public override void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs)
        {
            lock (this)
            {
                SetValue(value);
            }
        }

        public override object GetPropertyValue(string propertyName, string source)
        {
            // Either Value or the value type's short name, e.g. String, addresses the stored
            // value; any other name goes to the base class.
            if (propertyName == VariableType.Name || propertyName == VALUE_PROP_NAME)
            {
                return mValue;
            }
            return base.GetPropertyValue(propertyName, source);
        }

        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            if (propertyName == VariableType.Name || propertyName == VALUE_PROP_NAME)
            {
                SetValue(newValue);
                return;
            }
            base.SetPropertyValue(propertyName, newValue, source);
        }

        #endregion

        #region ICustomTypeDescriptor Members

        public TypeConverter GetConverter()
        {
            // Each ICustomTypeDescriptor member defers to TypeDescriptor with noCustomTypeDesc set
            // to true, so the call does not come back into this class.
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return GetEvents(new Attribute[0]);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor, including the added Value descriptor, works against this instance.
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // A null or empty filter counts as unfiltered and is answered from mPropertiesCacheAll
            // once that cache has been built.
            bool unfiltered = attributes == null || attributes.Length == 0;
            if (unfiltered && mPropertiesCacheAll != null)
            {
                return mPropertiesCacheAll;
            }

            // Otherwise the last result is reused only when the new filter has the same length and
            // each attribute matches the one at the same index.
            bool filtersEqual = (attributes != null
                && mLastFilter != null
                && attributes.Length == mLastFilter.Length);
            if (filtersEqual)
            {
                // This logic takes into account that there nay
                // be more than one filter component in the
                // collection, so we cannot do a simple
                // reference compare of the array.
                for (int i = 0; i < attributes.Length; i++)
                {
                    if (!attributes[i].Match(mLastFilter[i]))
                    {
                        filtersEqual = false;
                        break;
                    }
                }

                if (filtersEqual)
                {
                    // no change: return the last collection
                    return mPropertiesCacheLast;
                }
            }

            // get the properties for the current instance
            PropertyDescriptorCollection currentProperties = new PropertyDescriptorCollection(null);
            // The reflected properties come first, filtered by the given attributes.
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(this, attributes, true))
            {
                currentProperties.Add(pd);
            }

            // a property we will add by wrapping the matching member info, e.g. override some behavior/display
            // (this applies to non-method members only)
            if (PropertyInfo != null)
            {
                bool browsable = true;

                // The first BrowsableAttribute in the filter decides the outcome: Browsable(false)
                // leaves Value out.
                if (attributes != null)
                {
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        if (attributes[i] is BrowsableAttribute)
                        {
                            // Hide it from the propertyGrid if they set it to false
                            browsable = ((BrowsableAttribute)attributes[i]).Browsable;
                            break;
                        }
                    }
                }
                
                if (browsable)
                {
                    PropertyDescriptor pi;
                    if (unfiltered)
                    {
                        /* Create a copy of the member info attributes applied as well as the
                         * browsable attribute just incase that misbehaving member didn't do so.  This
                         * guarentee is required by the GetProperties method after the line
                         * TypeDescriptor.GetProperties(..)*/
                        Attribute[] att = PropertyInfo.GetCustomAttributes(true) as Attribute[];
                        // When the cast gives null, the descriptor is built with no attribute
                        // list.
                        if (att != null)
                        {
                            // The array is one slot larger so that Browsable(true) can be
                            // appended; e.g. two attributes become three.
                            Attribute[] atts = new Attribute[att.Length + 1];
                            att.CopyTo(atts, 0);
                            atts[atts.Length - 1] = new BrowsableAttribute(true);
                            att = atts;
                        }

                        pi = new PropertyInfoDescriptor(this, PropertyInfo, att);
                    }
                    else
                    {
                        pi = new PropertyInfoDescriptor(this, PropertyInfo);
                    }

                    currentProperties.Add(pi);
                    // The all-properties cache is filled only here, so when PropertyInfo is null
                    // every unfiltered call rebuilds the collection.
                    if (unfiltered)
                    {
                        // no filtering on method descriptor props
                        mPropertiesCacheAll = currentProperties;
                    }
                }
            }

            // save the last read to reuse
            mPropertiesCacheLast = currentProperties;
            // The next call compares its filter against this stored array reference.
            mLastFilter = attributes;
            return currentProperties;
        }

        #endregion

        #endregion
    }
    #endregion

}
