using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Studio.UI.Editors.Utils
{
    /// <summary>
    /// Provides a set of utility methods for type conversions taking advantage of IConvertable and type converters.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ConvertHelper
    {
        /// <summary>
        /// Returns true if a value of <paramref name="fromType"/> can be converted to <paramref name="toType"/>.
        /// </summary>
        public static bool CanConvert(Type fromType, Type toType)
        {
            return CanConvert(fromType, toType, null);
        }

        /// <summary>
        /// Returns true if a value of <paramref name="fromType"/> can be converted to <paramref name="toType"/> in the given context.
        /// </summary>
        public static bool CanConvert(Type fromType, Type toType, ITypeDescriptorContext context)
        {
            // Support void to void conversion
            if (fromType == null && toType == null)
            {
                // Both null counts as convertible; only one null throws.
                return true;
            }

            if (fromType == null)
            {
                throw new ArgumentNullException("fromType");
            }

            if (toType == null)
            {
                throw new ArgumentNullException("toType");
            }

            // Handle by-ref types
            if (fromType.IsByRef)
            {
                // A by-ref type such as int& is compared as its element type int.
                fromType = fromType.GetElementType();
            }

            if (toType.IsByRef)
            {
                toType = toType.GetElementType();
            }

            // Handle from cast - from must be object type
            if (fromType == typeof(object))
            {
                // From object always passes: the runtime value is unknown, so a cast is assumed
                // possible.
                return true;
            }

            // Handle same type conversion
            if (fromType == toType)
            {
                return true;
            }

            // Handle to cast or assign
            if (toType.IsAssignableFrom(fromType))
            {
                // Covers base classes and implemented interfaces, e.g. string to IComparable.
                return true;
            }

            // Handle IConvertible conversion
            if (IConvertibleSupported(fromType, toType, false))
            {
                return true;
            }

            // Handle Type Converter conversion
            TypeConverter sourceConverter = TypeDescriptor.GetConverter(fromType);
            // The source type's converter is tried first, then the target's; either one is enough.
            if (sourceConverter != null && sourceConverter.CanConvertTo(context, toType))
            {
                return true;
            }

            TypeConverter targetConverter = TypeDescriptor.GetConverter(toType);
            if (targetConverter != null && targetConverter.CanConvertFrom(context, fromType))
            {
                return true;
            }

            // Handle Interface conversion
            if (toType.IsInterface && ImplictlyImplements(fromType, toType))
            {
                // Last resort, for interface targets only: a structural member match without a
                // declared implementation.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if IConvertibles is supported on the from and to types.
        /// </summary>
        /// <param name="excludeBuiltInTypes">Exludes builtin from IConvertible support, e.g (int, long, double, etc).</param>
        public static bool IConvertibleSupported(Type fromType, Type toType, bool excludeBuiltInTypes)
        {
            if (fromType == null)
            {
                throw new ArgumentNullException("fromType");
            }

            if (toType == null)
            {
                throw new ArgumentNullException("toType");
            }

            // Handle by-ref types
            if (fromType.IsByRef)
            {
                fromType = fromType.GetElementType();
            }

            if (toType.IsByRef)
            {
                toType = toType.GetElementType();
            }

            if (excludeBuiltInTypes)
            {
                // With the flag set, value types and string are rejected before the general rule
                // applies.
                if (fromType.IsValueType || fromType == typeof(string))
                {
                    return false;
                }
            }

            // The check is by category only: a value type or IConvertible source passes for any
            // value type or string target, e.g. int to Guid.
            if (fromType.IsValueType || typeof(IConvertible).IsAssignableFrom(fromType))
            {
                if (toType.IsValueType || toType == typeof(string))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if an object implements an inteface without inheriting from the interface.
        /// </summary>
        public static bool ImplictlyImplements(Type implementingType, Type interfaceType)
        {
            if (implementingType == null)
            {
                throw new ArgumentNullException("implementingType");
            }

            if (interfaceType == null)
            {
                throw new ArgumentNullException("interfaceType");
            }

            if (!interfaceType.IsInterface)
            {
                // Non-interface types are rejected with an exception instead of returning false.
                throw new ApplicationException("interfaceType must be a type of interface.");
            }

            // Get the public properites of the interface
            PropertyInfo[] propertyInfos = interfaceType.GetProperties();
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                // try getting the interface type's concrete implemetation
                PropertyInfo implementingPropertyInfo = implementingType.GetProperty(propertyInfo.Name, propertyInfo.PropertyType);
                if (implementingPropertyInfo == null)
                {
                    //concrete type doesn't implement interface propery.
                    return false;
                }
            }

            // Get the pubilc event implementations of the interface
            EventInfo[] eventInfos = interfaceType.GetEvents();
            foreach (EventInfo eventInfo in eventInfos)
            {
                // try getting the interface type's concrete implemetation
                EventInfo implementingEventInfo = implementingType.GetEvent(eventInfo.Name);
                if (implementingEventInfo == null)
                {
                    return false;
                }

                // compare event handlers for equality (same event handlers)
                if (implementingEventInfo.EventHandlerType != eventInfo.EventHandlerType)
                {
                    return false;
                }
            }

            // Get the public methods of the interface
            MethodInfo[] methodInfos = interfaceType.GetMethods();
            foreach (MethodInfo methodInfo in methodInfos)
            {
                // try getting the interface type's concrete implemetation
                MethodInfo implementingMethodInfo = implementingType.GetMethod(methodInfo.Name, BindingFlags.Public | BindingFlags.Instance, null, methodInfo.GetParameters().Select(p => p.ParameterType).ToArray(), null);
                if (implementingMethodInfo == null)
                {
                    return false;
                }
                if (!SignaturesMatch(methodInfo, implementingMethodInfo))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if to MethodInfo instances have the same calling signature.
        /// </summary>
        public static bool SignaturesMatch(MethodInfo methodInfo1, MethodInfo methodInfo2)
        {
            if (methodInfo1 == null)
            {
                throw new ArgumentNullException("methodInfo1");
            }

            if (methodInfo2 == null)
            {
                throw new ArgumentNullException("methodInfo2");
            }

            // ensure return types match
            if (methodInfo1.ReturnType != methodInfo2.ReturnType)
            {
                return false;
            }

            ParameterInfo[] parameterInfos1 = methodInfo1.GetParameters();
            ParameterInfo[] parameterInfos2 = methodInfo2.GetParameters();

            // ensure the method signatures match.
            if (parameterInfos1.Length != parameterInfos2.Length)
            {
                return false;
            }

            for (int i = 0; i < parameterInfos1.Length; i++)
            {
                ParameterInfo parameterInfo1 = parameterInfos1[i];
                ParameterInfo parameterInfo2 = parameterInfos2[i];
                // Type, direction and optional flags must match at every position; parameter names
                // and default values are not compared.
                if (parameterInfo1.ParameterType != parameterInfo2.ParameterType)
                {
                    return false;
                }

                if (parameterInfo1.IsIn != parameterInfo2.IsIn)
                {
                    return false;
                }

                if (parameterInfo1.IsOptional != parameterInfo2.IsOptional)
                {
                    return false;
                }

                if (parameterInfo1.IsOut != parameterInfo2.IsOut)
                {
                    return false;
                }

                if (parameterInfo1.IsRetval != parameterInfo2.IsRetval)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
