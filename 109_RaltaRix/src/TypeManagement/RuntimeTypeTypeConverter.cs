using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using RaltaRix.ComponentModel;
using System.Linq;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// This class provides a type converter for use for the runtime type parameters.
    /// </summary>
    public class RuntimeTypeTypeConverter : TypeConverter
    {
        /// <summary>
        /// Alias table with case-insensitive keys, so "Foo" and "foo" find the same type.
        /// </summary>
        private Dictionary<string, Type> mTypeFromShortName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary/>
        public RuntimeTypeTypeConverter() { }

        /// <summary/>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary/>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A type with an alias converts to the first alias found; any other type converts to
            // Type.FullName with namespace, e.g. typeof(System.String) gives "System.String".
            if (destinationType == typeof(string) && value != null && value is Type)
            {
                Type t = value as Type;
                if (mTypeFromShortName.ContainsValue(t))
                {
                    return (from x in mTypeFromShortName where x.Value == t select x).FirstOrDefault().Key;
                }
                else
                {
                    return t.FullName;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary/>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string fullName = value as string;
                // Blank or whitespace-only text means no type and gives null. Trim is only used
                // for this test; the lookup below uses the untrimmed text.
                if (string.IsNullOrEmpty(fullName.Trim()))  // FS38804 - An INVALID module exception was thrown when runtime types were empty.
                {
                    return null;
                }
                try
                {
                    if (mTypeFromShortName.ContainsKey(fullName))
                    {
                        return mTypeFromShortName[fullName];
                    }
                    else
                    {
                        // Without a type resolution service, names not in the alias table convert
                        // to null.
                        if (Descriptor.TypeResolutionService == null) // can be null as are no other checks
                        {
                            return null;
                        }
                        // Case-sensitive lookup that returns null for unknown names instead of
                        // throwing; any other exception is caught below and also gives null.
                        Type t = Descriptor.TypeResolutionService.GetType(fullName, false, false);
                        return t;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Shows that this converter supports a set of standard values, requesting
        /// that the property browser use the drop down and callback.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The drop-down offers only the alias keys present at the time of the call.
            ArrayList list = new ArrayList(mTypeFromShortName.Keys);
            return new StandardValuesCollection(list);
        }

        /// <summary>
        /// Specifies that the set of values shown in the drop down list are exclusive,
        /// so the user must use this set, and cannot enter his/her own value.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
