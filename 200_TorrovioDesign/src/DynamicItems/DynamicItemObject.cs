/*
 * Presents a component's DynamicItemParameter list as properties of a custom type descriptor, so a
 * property grid can show and edit them. The constructor builds one property descriptor per
 * parameter, named by its description or, if that is empty, its name. The indexer reads and writes
 * parameter values by display name and matches on Description alone. Other descriptor members
 * delegate to TypeDescriptor for this object, and the site is borrowed from the wrapped component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
#nullable enable

namespace Torrovio.Design.DynamicItems
{    [PublicAPI]
    public class DynamicItemObject : System.ComponentModel.Component, ICustomTypeDescriptor
    {
        private readonly IComponent mComponent;

        public DynamicItemObject([NotNull] IComponent component, [NotNull] IEnumerable<DynamicItemParameter> parameters)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            Parameters = parameters;
            PropertyDescriptors = new PropertyDescriptorCollection(null);
            mComponent = component;

            foreach (var p in Parameters)
            {
                var description = string.IsNullOrEmpty(p.Description) ? p.Name : p.Description;
                // CreateProperty makes a descriptor on this type with the display name and
                // parameter type, and the wrapper pairs it with its parameter.
                PropertyDescriptors.Add(new DynamicItemObjectPropertyDescriptor(p, TypeDescriptor.CreateProperty(GetType(), description, p.Type)));
            }
        }

        public PropertyDescriptorCollection PropertyDescriptors { get; }

        public IEnumerable<DynamicItemParameter> Parameters { get; }

        /// <summary>
        /// Services requested through this object come from the wrapped component's site.
        /// </summary>
        public override ISite Site => mComponent.Site;

        public object? this[string propertyName]
        {
            get
            {
                // The first parameter whose Description equals the name wins; an unknown name
                // reads as an empty string rather than null.
                var parameter = Parameters.FirstOrDefault(p => p.Description == propertyName);

                if (parameter == null) return string.Empty;

                // When the converter reads strings, the stored Value is parsed, so Value "12" on
                // an int property returns 12; otherwise the live value is read from the wrapped
                // component.
                return parameter.CanConvertFrom(typeof(string)) ? parameter.ConvertFromString(parameter.Value) : parameter.GetValue(mComponent);
            }
            set
            {
                var parameter = Parameters.FirstOrDefault(p => p.Description == propertyName);

                if (parameter == null) return;

                // Any write, even of the same value, clears the default flag.
                parameter.IsDefault = false;

                // The incoming value is first converted to the parameter type when the converter
                // accepts its runtime type; otherwise it is kept as given.
                var result = parameter.CanConvertFrom(value?.GetType()) ? parameter.ConvertFrom(value) : value;

                // Value always ends up as a string or null: through the converter when it reads
                // strings and the result is not already a string, otherwise via ToString, so int
                // 12 is stored as "12".
                parameter.Value = parameter.CanConvertFrom(typeof(string)) && !(result is string) ? parameter.ConvertToString(result) : result != null ? result.ToString() : null;
            }
        }

        public IComponent Component => mComponent;

        /// <summary>
        /// Property reads and writes target this wrapper, not the wrapped component.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor? pd) => this;

        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true)!;

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => GetProperties(null);

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[]? attributes) => GetProperties(attributes);

        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true)!;

        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true)!;

        public PropertyDescriptor GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true)!;

        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true)!;

        public EventDescriptorCollection GetEvents() => GetEvents(null);

        public EventDescriptorCollection GetEvents(Attribute[]? attributes) => TypeDescriptor.GetEvents(this, attributes, true);

        private PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
        {
            // A null filter returns the stored collection itself, not a copy.
            if (attributes == null) return PropertyDescriptors;

            var result = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor PropertyDescriptor in PropertyDescriptors)
            {
                // A descriptor is kept only if it carries every requested attribute; an empty
                // filter array keeps them all.
                if (attributes.All(attribute => PropertyDescriptor.Attributes.Contains(attribute))) result.Add(PropertyDescriptor);
            }

            return result;
        }
    }
}
