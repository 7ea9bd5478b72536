using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for types, members and parameters.
    /// </summary>
    public static partial class TypeExtensions
    {
        private static readonly Type[] sSimpleTypes =
        {
            typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid)
        };

        /// <summary>
        /// The value a variable of the type holds before it is set: null for reference types.
        /// </summary>
        public static object GetDefaultValue(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.IsValueType && type != typeof(void) && !type.ContainsGenericParameters)
                return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>
        /// How many base types stand above the type (0 for object and interfaces).
        /// </summary>
        public static int GetInheritanceDepth(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            int depth = 0;
            for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                depth++;
            return depth;
        }

        public static bool IsAssignableTo(this Type type, Type targetType)
        {
            return type != null && targetType != null && targetType.IsAssignableFrom(type);
        }

        public static bool IsByRefParameterType(this Type type)
        {
            return type != null && type.IsByRef;
        }

        /// <summary>
        /// The type without its by-ref (&amp;) modifier and, if asked, without its array ([]) modifier.
        /// </summary>
        public static Type GetFundamentalType(this Type type, bool resolveArrayType)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.IsByRef)
                type = type.GetElementType();
            if (resolveArrayType && type.IsArray)
                type = type.GetElementType();
            return type;
        }

        /// <summary>
        /// The parameter's type without its by-ref (&amp;) modifier.
        /// </summary>
        public static Type GetFundamentalType(this ParameterInfo paramInfo)
        {
            if (paramInfo == null)
                throw new ArgumentNullException(nameof(paramInfo));
            return paramInfo.ParameterType.GetFundamentalType(false);
        }

        /// <summary>
        /// Primitives, enums, strings, decimals, dates, time spans, guids and nullables of these.
        /// </summary>
        public static bool IsSimple(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.IsByRef)
                type = type.GetElementType();
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;
            return type.IsPrimitive || type.IsEnum || sSimpleTypes.Contains(type);
        }

        /// <summary>
        /// The number types (integers, floating points and decimals) and nullables of these; enums are no numbers.
        /// </summary>
        public static bool IsNumber(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A value type that is neither a primitive nor an enum.
        /// </summary>
        public static bool IsStruct(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum;
        }

        /// <summary>
        /// A reference type that is not simple (not a string): an object with members of its own.
        /// </summary>
        public static bool IsComplex(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.IsByRef)
                type = type.GetElementType();
            return !type.IsValueType && !type.IsGenericParameter && !type.IsSimple();
        }

        /// <summary>
        /// A complex type that can be created with no arguments.
        /// </summary>
        public static bool IsComplexWithDefaultConstructor(this Type type)
        {
            return type.IsComplex() && !type.IsAbstract && !type.IsInterface && !type.IsArray &&
                   type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// The member's attributes of type T.
        /// </summary>
        public static IList<T> GetAttributes<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            if (member == null)
                throw new ArgumentNullException(nameof(member));
            return member.GetCustomAttributes(typeof(T), inherit).OfType<T>().ToList();
        }

        /// <summary>
        /// Creates the attribute that the data describes (also for data read from a
        /// reflection-only load: the attribute's type is then taken from the running code).
        /// </summary>
        public static Attribute CreateAttribute(this CustomAttributeData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Type attributeType = ToRuntimeType(data.AttributeType);
            if (attributeType == null)
                return null;

            var ctorParamTypes = data.Constructor.GetParameters().Select(p => ToRuntimeType(p.ParameterType)).ToArray();
            ConstructorInfo ctor = attributeType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctorParamTypes, null);
            if (ctor == null)
                return null;

            var args = data.ConstructorArguments.Select((a, i) => ToRuntimeValue(a, ctorParamTypes[i])).ToArray();
            var attribute = (Attribute)ctor.Invoke(args);

            foreach (CustomAttributeNamedArgument named in data.NamedArguments)
            {
                if (named.IsField)
                {
                    FieldInfo field = attributeType.GetField(named.MemberName);
                    field?.SetValue(attribute, ToRuntimeValue(named.TypedValue, field.FieldType));
                }
                else
                {
                    PropertyInfo property = attributeType.GetProperty(named.MemberName);
                    property?.SetValue(attribute, ToRuntimeValue(named.TypedValue, property.PropertyType), null);
                }
            }
            return attribute;
        }

        private static Type ToRuntimeType(Type type)
        {
            if (type == null || !type.Assembly.ReflectionOnly)
                return type;
            return Type.GetType(type.AssemblyQualifiedName, false) ??
                   AppDomain.CurrentDomain.GetAssemblies()
                       .Where(a => !a.ReflectionOnly)
                       .Select(a => a.GetType(type.FullName, false))
                       .FirstOrDefault(t => t != null);
        }

        private static object ToRuntimeValue(CustomAttributeTypedArgument argument, Type targetType)
        {
            object value = argument.Value;
            if (value is IEnumerable<CustomAttributeTypedArgument> items)
            {
                Type elementType = targetType.IsArray ? targetType.GetElementType() : ToRuntimeType(argument.ArgumentType.GetElementType());
                var list = items.ToList();
                Array array = Array.CreateInstance(elementType, list.Count);
                for (int i = 0; i < list.Count; i++)
                    array.SetValue(ToRuntimeValue(list[i], elementType), i);
                return array;
            }
            if (value is Type typeValue)
                return ToRuntimeType(typeValue);
            if (value != null && targetType.IsEnum)
                return Enum.ToObject(targetType, value);
            Type argumentType = ToRuntimeType(argument.ArgumentType);
            if (value != null && argumentType != null && argumentType.IsEnum)
                return Enum.ToObject(argumentType, value);
            return value;
        }
    }
}
