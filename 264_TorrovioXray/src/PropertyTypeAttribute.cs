/*
 * Defines an attribute whose value is read from a named property of an observed object. Validate
 * checks by reflection that the Ghost's runtime type has a readable property of that name.
 * UpdateValue fetches the property's current value through the framework services and passes its
 * text to SetValue, which decides whether it counts as a change. Copies need Clone so that they
 * get their Ghost and services before either method is called.
 */
using System;
using System.Linq;

namespace Torrovio.Xray
{
    public class PropertyTypeAttribute : TypeAttribute
    {
        protected const string ClassName = "PropertyTypeAttribute";

        public PropertyTypeAttribute()
        {
            AttributeType = AttributeTypesEnum.Property;
        }

        public PropertyTypeAttribute(string propertyName) : this()
        {
            AttributeName = propertyName;
        }

        /// <summary>
        /// Copies only what the base copy constructor copies: name, kind, weight and stored value.
        /// </summary>
        protected PropertyTypeAttribute(PropertyTypeAttribute other) : base(other)
        {
        }

        public override TypeAttribute Clone(Ghost ghost, IFrameworkServices frameworkServices)
        {
            PropertyTypeAttribute newTypeAttribute = new PropertyTypeAttribute(this)
            {
                Ghost = ghost,
                FrameworkServices = frameworkServices
            };
            return newTypeAttribute;
        }

        public override bool Validate()
        {
            Type runtimeType = Type.GetType(Ghost.AssemblyQualifiedTypeName);
            if (runtimeType == null)
            {
                return false;
            }

            // Searches public and non-public instance properties, including those declared on base
            // types. When several share the name, the first one returned is used.
            var matchedProperties = runtimeType.GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy).Where(x => x.Name == AttributeName);
            if (matchedProperties.Count() == 0)
            {
                return false;
            }
            System.Reflection.PropertyInfo propertyInfo = matchedProperties.ElementAt(0);
            if (propertyInfo == null)
            {
                return false;
            }

            if (!propertyInfo.CanRead)
            {
                return false;
            }

            return true;
        }

        public override bool UpdateValue(object instance)
        {
            if (Ghost == null)
            {
                return false;
            }

            if (instance == null)
            {
                return false;
            }

            // A failed read stores the inaccessible marker and a successful read of null stores
            // the null marker, so both cases keep a marker text rather than the property's own
            // text.
            object attributeValue = NullValue;
            if (!FrameworkServices.GetPropertyValue(instance, AttributeName, out attributeValue))
            {
                attributeValue = Inaccessible;
            }

            if (attributeValue == null)
            {
                attributeValue = NullValue;
            }

            return SetValue(attributeValue.ToString());
        }
    }
}
