/*
 * Describes one editable dynamic property: its name, description, stored value and default, plus
 * the property descriptor that supplies its type and converter. The conversion helpers delegate to
 * that converter and return null when there is none. Reset restores the default value and marks
 * the parameter as default.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
#nullable enable

namespace Torrovio.Design.DynamicItems
{    [PublicAPI, DebuggerDisplay("{Name,nq}")]
    public class DynamicItemParameter(PropertyDescriptor descriptor)
    {
        /// <summary>
        /// A null descriptor fails at construction, so later members can rely on it.
        /// </summary>
        private readonly PropertyDescriptor mDescriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));

        public string? Name { get; set; }

        public string? Description { get; set; }

        public object? Value { get; set; }

        public object? DefaultValue { get; set; }

        /// <summary>
        /// Display-name attributes are filtered out, and a new collection is built on every read.
        /// </summary>
        public AttributeCollection Attributes => new AttributeCollection(mDescriptor?.Attributes.Cast<Attribute>().Where(a => !(a is DisplayNameAttribute)).ToArray());

        public Type Type => mDescriptor.PropertyType;

        public bool IsDefault { get; set; }

        public bool CanConvertFrom(Type? type)
        {
            // Without a converter no source type is convertible, so callers use raw values
            // instead.
            return mDescriptor.Converter != null && mDescriptor.Converter.CanConvertFrom(type);
        }

        public object? GetValue(object component) => mDescriptor.GetValue(component);

        public object? ConvertFromString(object? value)
        {
            // The value is passed as its ToString text, so int 5 becomes "5".
            return mDescriptor.Converter?.ConvertFromString(value == null ? null : value.ToString());
        }

        public object? ConvertFrom(object? value)
        {
            return mDescriptor.Converter?.ConvertFrom(value);
        }

        public string? ConvertToString(object? value)
        {
            return mDescriptor.Converter?.ConvertToString(value);
        }

        public void Reset()
        {
            Value = DefaultValue;
            IsDefault = true;
        }
    }
}
