/*
 * Converts values, and answers whether two types can be converted, by combining type converters
 * from Descriptor, the IConvertible interface, assignability and a structural interface check.
 * CanConvert is the predicate and ConvertTo does the work; they try similar sources in different
 * orders. Convert<T> and SafeConvert<T> call CanConvert first and then ConvertTo. By default
 * ConvertTo logs and swallows invalid casts and returns the input unchanged, so a generic caller
 * can still fail at its cast to T. The other helpers check enum-to-integer pairs and converter
 * round trips, produce display text, and match signatures by reflection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

using RaltaRix.Diagnostics;
using RaltaRix.ComponentModel;
using RaltaRix.Serialization;

[assembly: System.Resources.NeutralResourcesLanguage("en-US")]

namespace RaltaRix.ComponentModel
{
    //: static helper class
    public static class ConvertHelper
    {
        public static bool CanConvert(Type fromType, Type toType)
        {
            // Passes a null context to the converters' CanConvertTo and CanConvertFrom.
            return CanConvert(fromType, toType, null);
        }

        public static bool CanConvert(Type fromType, Type toType, ITypeDescriptorContext context)
        {
            // Two null types count as convertible; exactly one null throws.
            if (fromType == null && toType == null)
                return true;

            if (fromType == null)
                throw new ArgumentNullException("fromType");

            if (toType == null)
                throw new ArgumentNullException("toType");

            // ByRef types such as int& are reduced to their element type, so ref and out parameter
            // types compare like plain ones.
            if (fromType.IsByRef)
                fromType = fromType.GetElementType();

            if (toType.IsByRef)
                toType = toType.GetElementType();

            // Any object source passes because its run-time type is unknown here; the real attempt
            // happens in ConvertTo.
            if (fromType == typeof(object))
                return true;

            if (fromType == toType)
                return true;

            if (toType.IsAssignableFrom(fromType))
                return true;

            // Example: int to string passes here, because int is a value type and the target is
            // string, before any converter is consulted.
            if (IConvertibleSupported(fromType, toType, false))
                return true;

            TypeConverter fromTypeConverter = Descriptor.GetConverter(fromType);
            if (fromTypeConverter != null)
            {
                if (fromTypeConverter.CanConvertTo(context, toType))
                    return true;
            }

            TypeConverter toTypeConverter = Descriptor.GetConverter(toType);
            if (toTypeConverter != null)
            {
                if (toTypeConverter.CanConvertFrom(context, fromType))
                {
                    return true;
                }
            }

            // Last resort: an interface target passes when the source type exposes every member of
            // that interface by shape, even though it does not declare the interface.
            if (toType.IsInterface)
                if (ImplictlyImplements(fromType, toType))
                    return true;

            return false;
        }

        public static bool IConvertibleSupported(Type fromType, Type toType, bool excludeBuiltInTypes)
        {
            if (fromType == null)
                throw new ArgumentNullException("fromType");

            if (toType == null)
                throw new ArgumentNullException("toType");

            if (fromType.IsByRef)
                fromType = fromType.GetElementType();

            if (toType.IsByRef)
                toType = toType.GetElementType();

            // With excludeBuiltInTypes, value types and string are rejected as sources, leaving
            // only reference types that implement IConvertible. ConvertTo passes true so that
            // built-in types go through converters first.
            if (excludeBuiltInTypes)
                if (fromType.IsValueType || (fromType == typeof(string)))
                    return false;

            // Only type categories are compared: DateTime to int returns true here, although
            // IConvertible can reject that pair at run time.
            if (fromType.IsValueType || typeof(System.IConvertible).IsAssignableFrom(fromType))
                if (toType.IsValueType || (toType == typeof(string)))
                    return true;

            return false;
        }

        public static object ConvertTo(object value, Type destinationType, bool suppressErrors = true)
        {
            return ConvertTo(value, destinationType, null, CultureInfo.CurrentCulture, suppressErrors);
        }

        public static object ConvertTo(object value, Type destinationType, ITypeDescriptorContext context, CultureInfo culture, bool suppressErrors = true)
        {
            // A null input stays null whatever the destination, including value-type destinations.
            if (value == null)
                return null;

            // first try the type converter of the destination type
            TypeConverter converter = Descriptor.GetConverter(destinationType);
            if (converter != null)
            {
                // The first choice is the destination type's converter reading from the value's
                // run-time type.
                if (converter.CanConvertFrom(context, value.GetType()))
                    return converter.ConvertFrom(context, culture, value);

                // An EnumConverter that declined the raw value is given its text instead; for
                // example, an int 2 becomes "2", which the converter can then parse.
                if (converter is EnumConverter && !(value is String))
                    return converter.ConvertFrom(context, culture, value.ToString());
            }

            // then try the type converter of the value type
            converter = Descriptor.GetConverter(value.GetType());
            // The second choice is the value's own converter writing the destination type.
            if (converter != null && converter.CanConvertTo(context, destinationType))
                return converter.ConvertTo(context, culture, value, destinationType);

            // Reached only for reference-type IConvertible sources, because the true flag rejects
            // value types and strings.
            if (IConvertibleSupported(value.GetType(), destinationType, true))
                return ((IConvertible)value).ToType(destinationType, null);

            if (destinationType == typeof(string))
                return value.ToString();

            // A value that is already of the destination type, or of a subtype, comes back
            // unchanged.
            if (destinationType.IsInstanceOfType(value))
                return value;

            // could not convert the value specified
            try
            {
                if (value.GetType() != destinationType)
                {
                    // Only InvalidCastException is caught; a FormatException or OverflowException
                    // from ChangeType reaches the caller.
                    return System.Convert.ChangeType(value, destinationType);
                }
            }
            catch (System.InvalidCastException ice)
            {
                Diagnostic.TraceError(string.Format("ConvertHelper.ConvertTo: Failed to convert {0} to {1}", value.GetType(), destinationType));
                Diagnostic.PublishException(ice);
                // With suppressErrors left at its default of true, the failure is only logged and
                // the original value falls through to the return below.
                if (!suppressErrors)
                {
                    throw;
                }
            }

            // Because the unconverted value can be returned, the result is not guaranteed to be an
            // instance of destinationType.
            return value;
        }

        /// <summary>
        /// Indicates if the specified type implictly implements the specified (sub)interface.
        /// Since .NET does not support implicity opted inheritance, this method can be 
        /// used in QI's for types that are semantically identical to specific interfaces,
        /// but that do not explicity implement them.
        /// </summary>
        /// <param name="implementingType">The type implementing the interface.</param>
        /// <param name="interfaceType">The interface type to examine.</param>
        /// <returns>true if the specified type implements the specified interface</returns>
        public static bool ImplictlyImplements(Type implementingType, Type interfaceType)
        {
            if (implementingType == null)
                throw new ArgumentNullException("implementingType");
            if (interfaceType == null)
                throw new ArgumentNullException("interfaceType");

            if (!interfaceType.IsInterface)
                throw new ApplicationException("interfaceType must be a type of interface.");

            // check properties
            foreach (PropertyInfo pi in interfaceType.GetProperties())
            {
                // GetProperties, GetEvents and GetMethods on an interface list only members
                // declared on it, so members of interfaces it extends are not checked. A property
                // matches by name and type, and the method loop also covers its get_ and set_
                // accessors.
                if (implementingType.GetProperty(pi.Name, pi.PropertyType) == null)
                    return false;
            }

            // check events
            foreach (EventInfo ei1 in interfaceType.GetEvents())
            {
                EventInfo ei2 = implementingType.GetEvent(ei1.Name);
                if (ei2 == null)
                    return false;

                if (ei2.EventHandlerType != ei1.EventHandlerType)
                    return false;
            }

            // check methods
            //	IMPORTANT: if this call fails with Ambiguity error for a COM component,
            //			then use the Type.InvokeMember method instead.
            foreach (MethodInfo mi1 in interfaceType.GetMethods())
            {
                // Looks up a public instance method with the same name and exact parameter types;
                // SignaturesMatch then also compares the return type and parameter flags.
                MethodInfo mi2 = implementingType.GetMethod(mi1.Name, BindingFlags.Public | BindingFlags.Instance, null, Array.ConvertAll(mi1.GetParameters(), p => p.ParameterType), null);
                if (mi2 == null)
                    return false;

                if (!SignaturesMatch(mi1, mi2))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates if the specified methods have the same parameter and return type signatures.
        /// </summary>
        /// <param name="methodInfo1">The first MethodInfo to compare against.</param>
        /// <param name="methodInfo2">The second MethodInfo to compare against.</param>
        /// <returns>true if methodInfo1 and methodInfo2 are matching.</returns>
        public static bool SignaturesMatch(MethodInfo methodInfo1, MethodInfo methodInfo2)
        {
            if (methodInfo1 == null)
                throw new ArgumentNullException("methodInfo1");

            if (methodInfo2 == null)
                throw new ArgumentNullException("methodInfo2");

            // Parameter names are never compared; only the return type, the count, and each
            // position's type and In, Optional, Out and Retval flags.
            if (methodInfo1.ReturnType != methodInfo2.ReturnType)
                return false;

            ParameterInfo[] pInfos1 = methodInfo1.GetParameters();
            ParameterInfo[] pInfos2 = methodInfo2.GetParameters();
            if (pInfos1.Length != pInfos2.Length)
                return false;

            for (int i = 0; i < pInfos1.Length; i++)
            {
                ParameterInfo p1 = pInfos1[i];
                ParameterInfo p2 = pInfos2[i];

                if (p1.ParameterType != p2.ParameterType) return false;
                if (p1.IsIn != p2.IsIn) return false;
                if (p1.IsOptional != p2.IsOptional) return false;
                if (p1.IsOut != p2.IsOut) return false;
                if (p1.IsRetval != p2.IsRetval) return false;
            }

            return true;
        }
        public static T Convert<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            else
            {
                // A null value gives default(T), for example 0 for int; an unconvertible type
                // raises ApplicationException before ConvertTo runs.
                if (CanConvert(value.GetType(), typeof(T)))
                    return (T)ConvertTo(value, typeof(T));
                else
                    throw new ApplicationException(string.Format("Cannot convert '{0}' Type: '{1}' to Type: '{2}'", value, value.GetType(), typeof(T)));
            }
        }
        /// <summary>
        /// A helper method to convert an object instance to a specific Type and
        /// return a safe defined value otherwise if value is null or value cannot
        /// be converted.
        /// Errors are tracked as diagnostics visible.
        /// </summary>
        /// <typeparam name="T">The Type to convert the object to.</typeparam>
        /// <param name="value">The object to convert to the specified Type.</param>
        /// <returns>The converted object or default value of the specified Type.</returns>
        public static T SafeConvert<T>(object value)
        {
            if (value == null)
            {
                Diagnostic.TraceVerbose
                    (TraceCategory.AUTOMATION, "ConvertHelper.SaveConvert() - value is null.  Returning default value.");
                return default(T);
            }

            if (!CanConvert(value.GetType(), typeof(T)))
            {
                Diagnostic.TraceVerbose
                    (TraceCategory.AUTOMATION, String.Format("ConvertHelper.SaveConvert() - value cannot be convert to type: {0}.  Returning default value.", typeof(T).FullName));
                return default(T);
            }

            T result;
            try
            {
                // The catch also covers the cast to T, which throws when ConvertTo returns the
                // original value after a suppressed failure. Every such failure is logged and
                // default(T) is returned.
                result = (T)ConvertTo(value, typeof(T));
            }
            catch (Exception x)
            {
                result = default(T);
                Diagnostic.TraceError
                    (TraceCategory.AUTOMATION, String.Format("ConvertHelper.SaveConvert() - error converting value: '{0}' to type: {1}.  Returning default value.", value, typeof(T).FullName));
                Diagnostic.PublishException(x);
            }

            return result;
        }

        public static string GetConverterText(object obj, ITypeDescriptorContext context)
        {
            if (obj == null)
                return String.Empty;

            try
            {
                TypeConverter converter = Descriptor.GetConverter(obj);
                // Strings skip the converter and are returned as they are further down.
                if (!(obj is String) && converter != null && converter.CanConvertTo(context, typeof(String)))
                {
                    // An ExtendedTypeConverter supplies its short display form instead of the
                    // usual ConvertToString text.
                    if (converter is ExtendedTypeConverter)
                    {
                        return ((ExtendedTypeConverter)converter).ConvertToShortDisplayString(obj);
                    }

                    return converter.ConvertToString(context, obj);
                }
            }
            catch (Exception x)
            {
                // Converter errors are published, and the method then falls back to ToString, so
                // some text is always produced for a non-null object.
                Diagnostic.PublishException(x);
            }

            if (obj is String)
                return (String)obj;

            return obj.ToString();
        }

        public static bool EnumSupported(Type fromType, Type toType)
        {
            if (fromType == null)
                throw new ArgumentNullException("fromType");

            if (toType == null)
                throw new ArgumentNullException("toType");

            Type numericType;
            // When exactly one side is an enum, the other side is taken as the numeric type; two
            // enums, or two non-enums, return false. For example, DayOfWeek to int is true, but
            // DayOfWeek to DayOfWeek is false.
            if (fromType.IsEnum)
                numericType = toType;
            else if (toType.IsEnum)
                numericType = fromType;
            else
                return false;

            // Only the eight integral primitives qualify; char, bool, floating-point types and
            // decimal do not.
            if (numericType == typeof(byte) || numericType == typeof(sbyte) ||
                    numericType == typeof(short) || numericType == typeof(ushort) ||
                    numericType == typeof(int) || numericType == typeof(uint) ||
                    numericType == typeof(long) || numericType == typeof(ulong))
                return true;

            return false;
        }

        public static bool ConversionSupported(TypeConverter converter, Type conversionType)
        {
            return ConversionSupported(converter, conversionType, (ITypeDescriptorContext)null);
        }

        public static bool ConversionSupported(TypeConverter converter, Type conversionType, bool forSerialization)
        {
            if (converter == null)
                return false;

            if (conversionType == null)
                throw new ArgumentNullException("conversionType");

            // Reading uses a Read serialization context and writing a Write context, so a
            // converter that inspects the context can answer differently for each direction.
            if (converter.CanConvertFrom(new SerializationTypeDescriptorContext(SerializationState.Read), conversionType)
                && converter.CanConvertTo(new SerializationTypeDescriptorContext(SerializationState.Write), conversionType))
                return true;

            return false;
        }

        public static bool ConversionSupported(TypeConverter converter, Type conversionType, ITypeDescriptorContext context)
        {
            if (converter == null)
                return false;

            if (conversionType == null)
                throw new ArgumentNullException("conversionType");

            // Requires a round trip: the converter must both read from and write to
            // conversionType.
            if (converter.CanConvertFrom(context, conversionType)
                && converter.CanConvertTo(context, conversionType))
                return true;

            return false;
        }

        public static bool ConversionSupported(TypeConverter converter, Type conversionType, Type notAsType)
        {
            return ConversionSupported(converter, conversionType, notAsType, null);
        }

        public static bool ConversionSupported(TypeConverter converter, Type conversionType, Type notAsType, ITypeDescriptorContext context)
        {
            bool result = ConversionSupported(converter, conversionType, context);

            // Rejects only when the converter's exact run-time type equals notAsType; subclasses
            // of notAsType still pass.
            if (result)
                result = (converter != null && converter.GetType() != notAsType);

            return result;
        }

        public static ArrayList ConvertToTypedArray(object[] values, Type arrayType)
        {
            return ConvertToTypedArray(values, arrayType, null, CultureInfo.CurrentCulture);
        }

        public static ArrayList ConvertToTypedArray(object[] values, Type arrayType, ITypeDescriptorContext context, CultureInfo culture)
        {
            // A null values array throws when Length is read; null elements stay null because
            // ConvertTo returns null for them.
            ArrayList typedValues = new ArrayList(values.Length);

            foreach (object item in values)
            {
                // Each element uses ConvertTo's default error suppression, so an element that
                // cannot be converted is kept in its original form.
                typedValues.Add(ConvertHelper.ConvertTo(item, arrayType, context, culture));
            }

            return typedValues;
        }

        public static object ConvertEnum(object sourceValue, Type sourceType, Type destinationType)
        {
            if (sourceValue == null)
                return sourceValue;

            if (sourceType == null)
                throw new ArgumentNullException("sourceType");

            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            object result;

            if (destinationType.IsEnum)
            {
                // Enum.ToObject takes an integral or enum value; for example, 3 becomes the enum
                // value 3 even if no member has that value.
                result = Enum.ToObject(destinationType, sourceValue);
            }
            else
            {
                // For a non-enum target, sourceValue must implement IConvertible or the cast
                // throws InvalidCastException; sourceType is only null-checked.
                result = ((IConvertible)sourceValue).ToType(destinationType, null);
            }

            return result;
        }

        /// <summary>
        /// Convenience method to return the ExtendedTypeConverter for a specified Type instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="throwOnNull"></param>
        /// <returns></returns>
        public static ExtendedTypeConverter GetExtendedConverter<T>(bool throwOnNull = true)
        {
            // Uses TypeDescriptor directly, not the Descriptor lookup used elsewhere in this
            // class.
            TypeConverter baseConverter = TypeDescriptor.GetConverter(typeof(T));
            ExtendedTypeConverter result = baseConverter as ExtendedTypeConverter;
            if (result == null && throwOnNull)
            {
                throw new ApplicationException($"Extended converter is not available for {typeof(T)} type.");
            }

            return result;
        }

    }
}
