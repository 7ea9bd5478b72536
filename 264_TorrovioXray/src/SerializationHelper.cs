using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Torrovio.Xray
{
    /// <summary>
    /// Provides common metadata about attributes on a type used to assist with serialization.
    /// </summary>
    internal struct PropertySerializationInfo
    {
        /// <summary>
        /// The represented property.
        /// </summary>
        public readonly PropertyInfo Property;

        /// <summary>
        /// The name of the property when represented as an attribute.
        /// </summary>
        public readonly String Name;

        /// <summary>
        /// Default from a DefaultValueAttribute; it is only reported when hasValue is true.
        /// </summary>
        private readonly Object _value;
        private readonly Boolean hasValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertySerializationInfo"/> struct.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="name">The represented name of the property.</param>
        public PropertySerializationInfo(PropertyInfo property, String name)
        {
            Property = property;
            Name = name;
            _value = null;
            hasValue = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertySerializationInfo"/> struct.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="name">The represented name of the property.</param>
        /// <param name="value">The default value for the property.</param>
        public PropertySerializationInfo(PropertyInfo property, String name, Object value)
        {
            Property = property;
            Name = name;
            _value = value;
            // A null default counts as no default, so a property marked with a null
            // DefaultValueAttribute reports false from TryGetDefaultValue here.
            hasValue = (_value != null);
        }


        /// <summary>
        /// Attempts to get the default value of the property.
        /// </summary>
        /// <param name="value">The default value.</param>
        /// <returns>
        /// <c>true</c> if there is a default value speficied for this attribute; otherwise, <c>false</c>.
        /// </returns>
        public Boolean TryGetDefaultValue(out Object value)
        {
            // When the result is false, value is always null.
            value = _value;
            return hasValue;
        }
    }

    /// <summary>
    /// Provides helper functionality for serializtion to and from XML.
    /// </summary>
    internal static class SerializationHelper
    {
        /// <summary>
        /// Gets the attribute properties of a type.
        /// </summary>
        /// <param name="type">The type whose attributes are to be retrieved.</param>
        /// <returns>A collection of PropertyInfo objects representing the attribute properties of the type.</returns>
        public static IEnumerable<PropertySerializationInfo> GetAttributeProperties(Type type)
        {
            // Lazy iterator: nothing is read until enumeration, and a null type yields an empty
            // sequence.
            Type currentType = type;
            // Walks the type and then its base types, stopping before Object or ValueType.
            while (currentType != null && currentType != typeof(Object) && currentType != typeof(ValueType))
            {
                foreach (PropertyInfo property in currentType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    String name;

                    // Write-only properties and indexers are skipped because neither can be read
                    // without more input. Only properties carrying XmlAttributeAttribute are kept.
                    if (property.CanRead && property.GetIndexParameters().Length == 0 && TryGetAttributeName(property, out name))
                    {
                        Object defaultValue;

                        // The default is carried only when one was declared on the property.
                        if (TryGetDefaultValue(property, out defaultValue))
                        {
                            yield return new PropertySerializationInfo(property, name, defaultValue);
                        }
                        else
                        {
                            yield return new PropertySerializationInfo(property, name);
                        }
                    }
                }

                currentType = currentType.BaseType;
            }
        }

        /// <summary>
        /// Attempts to get the name of a property as it would appear in an XML if it'set value was serialized as an attribute.
        /// </summary>
        /// <param name="property">The property whose attribute name is to be retrieved.</param>
        /// <param name="name">The name of the property as an XML attribute.</param>
        /// <returns><c>true</c> if the property is serialized as an attribute with the specified name, <c>false</c> otherwise.</returns>
        public static Boolean TryGetAttributeName(PropertyInfo property, out String name)
        {
            XmlAttributeAttribute attribute = Attribute.GetCustomAttribute(property, typeof(XmlAttributeAttribute)) as XmlAttributeAttribute;

            if (attribute == null)
            {
                name = null;
                return false;
            }

            // An XmlAttributeAttribute with no name falls back to the CLR property name, the same
            // rule XmlSerializer applies.
            if (String.IsNullOrEmpty(attribute.AttributeName))
            {
                name = property.Name;
            }
            else
            {
                name = attribute.AttributeName;
            }

            return true;
        }

        /// <summary>
        /// Attempts to get the default value for a property.
        /// </summary>
        /// <param name="property">The property whose default value is to be retrieved.</param>
        /// <param name="value">The default value for the property.</param>
        /// <returns><c>true</c> if the property has a default value specified, <c>false</c> otherwise.</returns>
        public static Boolean TryGetDefaultValue(PropertyInfo property, out Object value)
        {
            // Only DefaultValueAttribute is consulted. A declared default may itself be null and
            // still returns true.
            DefaultValueAttribute attribute = Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute)) as DefaultValueAttribute;

            if (attribute == null)
            {
                value = null;
                return false;
            }

            value = attribute.Value;
            return true;
        }
    }
}
