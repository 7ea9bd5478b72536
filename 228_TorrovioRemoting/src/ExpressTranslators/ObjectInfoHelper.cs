using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Remoting.ExpressTranslators
{
    /// <summary>
    /// Turns values into <see cref="ObjectInfo"/>s and back, on either side of an express translator.
    /// </summary>
    public static class ObjectInfoHelper
    {
        public static ObjectInfo CreateObjectInfo(object value)
        {
            return CreateObjectInfo(value, value?.GetType());
        }

        public static ObjectInfo CreateObjectInfo(object value, Type instanceType)
        {
            ObjectInfo objectInfo = new ObjectInfo();
            if (value == null)
            {
                objectInfo.TypeName = instanceType?.FullName;
                objectInfo.IsNull = true;
                return objectInfo;
            }

            Type type = value.GetType();
            objectInfo.TypeName = type.FullName;

            if (value is IDynamicStruct && value is IEnumerable<KeyValuePair<string, object>> members)
            {
                foreach (KeyValuePair<string, object> member in members)
                {
                    objectInfo.StructValues[member.Key] = member.Value;
                }
            }
            else if (IsSimple(type))
            {
                objectInfo.Value = value;
            }
            else if (type.IsValueType)
            {
                foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (prop.CanRead && prop.GetIndexParameters().Length == 0)
                    {
                        objectInfo.StructValues[prop.Name] = prop.GetValue(value, null);
                    }
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    objectInfo.StructValues[field.Name] = field.GetValue(value);
                }
            }
            else
            {
                objectInfo.IsReference = true;
            }

            return objectInfo;
        }

        public static object ConvertToActualObject(ObjectInfo objectInfo)
        {
            return ConvertToActualObject(objectInfo, null);
        }

        /// <summary>
        /// The local value an <see cref="ObjectInfo"/> stands for, as <paramref name="type"/> (or the type it names).
        /// </summary>
        public static object ConvertToActualObject(ObjectInfo objectInfo, Type type)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }
            if (objectInfo.IsReference)
            {
                throw new ApplicationException("Cannot convert remote object references to concrete values.");
            }
            if (objectInfo.IsNull)
            {
                return null;
            }

            type ??= ResolveType(objectInfo.TypeName);
            if (objectInfo.IsStruct)
            {
                if (type == null || !type.IsValueType)
                {
                    throw new ApplicationException("Type: '" + objectInfo.TypeName + "' expected to be struct type.");
                }
                object structInstance = Activator.CreateInstance(type);
                ApplyStructChanges(objectInfo, structInstance);
                return structInstance;
            }

            return type == null ? objectInfo.Value : ConvertValue(objectInfo.Value, type);
        }

        /// <summary>
        /// Sets the struct members the <see cref="ObjectInfo"/> carries on a (boxed) struct; the others keep their value.
        /// </summary>
        public static void ApplyStructChanges(ObjectInfo objectInfo, object structInstance)
        {
            Type structType = structInstance.GetType();
            foreach (KeyValuePair<string, object> kvp in objectInfo.StructValues)
            {
                PropertyInfo prop = structType.GetProperty(kvp.Key, BindingFlags.Public | BindingFlags.Instance);
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(structInstance, ConvertValue(kvp.Value, prop.PropertyType), null);
                    continue;
                }

                FieldInfo field = structType.GetField(kvp.Key, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    field.SetValue(structInstance, ConvertValue(kvp.Value, field.FieldType));
                    continue;
                }

                throw new MissingMemberException(structType.FullName, kvp.Key);
            }
        }

        public static ObjectInfo Clone(ObjectInfo objectInfo)
        {
            return JsonConvert.DeserializeObject<ObjectInfo>(JsonConvert.SerializeObject(objectInfo));
        }

        /// <summary>
        /// Reads one <see cref="ObjectInfo"/>, or a list of them, from JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            JToken token = JToken.Parse(json);
            if (token is JArray)
            {
                return token.ToObject<List<ObjectInfo>>();
            }
            return token.ToObject<ObjectInfo>();
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                   || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static object ConvertValue(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (underlying.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is JToken token)
            {
                return token.ToObject(type);
            }
            if (underlying.IsEnum)
            {
                return value is string name ? Enum.Parse(underlying, name) : Enum.ToObject(underlying, value);
            }
            if (underlying == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }
            if (underlying == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
