/*
 * Supplies the designer's list of parameter types and converts between ParamType values and their
 * display text. A static constructor registers four built-in types. It then adds two more only
 * when both their assembly and type name resolve, and traces an error otherwise. GetParamType
 * looks a type up in that registry and falls back to a fresh entry named after the type.
 * GetStandardValues builds the dropdown from a copy of the registry, adding a "Browse..." entry
 * and, for a property named Result, a leading "Void" entry.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms.Design;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class ParamTypeConverter : TypeConverter
    {
        private const string MESSAGE_DETAILS_ASSEMBLY = "Torrovio.Controls";
        private const string MESSAGE_DETAILS_TYPE = "Torrovio.Controls.Services.MessageDetails";
        private const string SENSITIVE_DATA_ASSEMBLY = "Torrovio.RaltaRix";
        private const string SENSITIVE_DATA_TYPE = "Torrovio.RaltaRix.SensitiveData";

        /// <summary>
        /// Maps each registered Type to the same ParamType instance held in mParamTypeList, so
        /// lookups and dropdown entries share objects.
        /// </summary>
        private static Hashtable mParamTypefromType;
        private static ArrayList mParamTypeList;

        static ParamTypeConverter()
        {
            // Ten is only an initial capacity. Hashtable.Add throws on a duplicate key, so each
            // type may be registered just once.
            mParamTypefromType = new Hashtable(10);
            mParamTypeList = new ArrayList(10);

            ParamType paramType;

            paramType = new ParamType(typeof(string),"String");
            ParamTypeConverter.mParamTypeList.Add(paramType);
            ParamTypeConverter.mParamTypefromType.Add(typeof(string), paramType);

            paramType = new ParamType(typeof(bool),"Boolean");
            ParamTypeConverter.mParamTypeList.Add(paramType);
            ParamTypeConverter.mParamTypefromType.Add(typeof(bool), paramType);

            paramType = new ParamType(typeof(int), "Integer");
            ParamTypeConverter.mParamTypeList.Add(paramType);
            ParamTypeConverter.mParamTypefromType.Add(typeof(int), paramType);

            paramType = new ParamType(typeof(float), "Float");
            ParamTypeConverter.mParamTypeList.Add(paramType);
            ParamTypeConverter.mParamTypefromType.Add(typeof(float), paramType);

            // Add MessageDetails to paramType list
            Assembly messageDetailsAssembly = TryLoadAssembly(MESSAGE_DETAILS_ASSEMBLY);
            if (messageDetailsAssembly != null)
            {
                Type messageDetailsType = messageDetailsAssembly.GetType(MESSAGE_DETAILS_TYPE);
                if (messageDetailsType != null)
                {
                    // Uses the type's short name as its display text, whereas SensitiveData below
                    // gets a fixed label.
                    paramType = new ParamType(messageDetailsType, messageDetailsType.Name);
                    ParamTypeConverter.mParamTypeList.Add(paramType);
                    ParamTypeConverter.mParamTypefromType.Add(messageDetailsType, paramType);
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.STUDIO, "ParamTypeConverter static constructor - Cannot add MessageDetails to param type list. Type: '" + MESSAGE_DETAILS_TYPE + "' not found.");
                }
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.STUDIO, "ParamTypeConverter static constructor - Cannot add MessageDetails to param type list. Assembly: '" + MESSAGE_DETAILS_ASSEMBLY + "' not found.");
            }

            // Add SensitiveData to paramType list
            Assembly sensitiveDataAssembly = TryLoadAssembly(SENSITIVE_DATA_ASSEMBLY);
            if (sensitiveDataAssembly != null)
            {
                Type sensitiveDataType = sensitiveDataAssembly.GetType(SENSITIVE_DATA_TYPE);
                if (sensitiveDataType != null)
                {
                    paramType = new ParamType(sensitiveDataType, "Sensitive Data");
                    ParamTypeConverter.mParamTypeList.Add(paramType);
                    ParamTypeConverter.mParamTypefromType.Add(sensitiveDataType, paramType);
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.STUDIO, "ParamTypeConverter static constructor - Cannot add SensitiveData to param type list. Type: '" + SENSITIVE_DATA_TYPE + "' not found.");
                }
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.STUDIO, "ParamTypeConverter static constructor - Cannot add SensitiveData to param type list. Assembly: '" + SENSITIVE_DATA_ASSEMBLY + "' not found.");
            }
        }

        /// <summary>
        /// Returns null only for FileNotFoundException. Any other load error escapes the static
        /// constructor and appears as a TypeInitializationException on first use of the class.
        /// </summary>
        private static Assembly TryLoadAssembly(string assemblyName)
        {
            try
            {
                return Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        public static ParamType GetParamType(Type type)
        {
            // The Hashtable indexer yields null for a missing key, so an unregistered type reaches
            // the fallback below.
            ParamType paramType = ParamTypeConverter.mParamTypefromType[type] as ParamType;

            if (paramType == null)
            {
                // The fallback entry is neither cached nor registered, so each call builds a new
                // instance. For example, typeof(DateTime) gives an entry displayed as "DateTime".
                paramType = new ParamType(type, type.Name);
            }

            return paramType;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Any text becomes a string-typed entry with that text as its label. For example,
                // "Integer" yields a ParamType of type string, not the registered int entry.
                return new ParamType(typeof(string), (string)value);
            }

            return base.ConvertFrom (context, culture, value);
        }

        public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                // The value is cast directly, so it must be a ParamType. A null value skips this
                // branch and goes to the base converter.
                ParamType paramType = (ParamType) value;
                return paramType.DisplayName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the property grid offer the standard values as a dropdown.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Copies the shared static list so the per-call additions below never change it.
            ArrayList paramTypeList = new ArrayList(ParamTypeConverter.mParamTypeList);
            // The null type marks a choice that is not itself a concrete type.
            paramTypeList.Add(new ParamType(null, "Browse..."));

            ConnectableTypeDescriptorContext tdContext = context as ConnectableTypeDescriptorContext;
            // Only a ConnectableTypeDescriptorContext for a property named Result gets Void. Its
            // order is then Void, String, Boolean, Integer, Float, any of MessageDetails and
            // Sensitive Data that loaded, then Browse....
            if (tdContext != null && tdContext.PropertyName == "Result")
            {
                paramTypeList.Insert(0, new ParamType(typeof(void), "Void"));
            }

            return new StandardValuesCollection(paramTypeList);
        }
    }
}
