/*
 * Converts between ApiType values and the text in each member's DescriptionAttribute, so the
 * display text can be typed or shown instead of the member name. ConvertFrom maps a description to
 * its member name through GetFieldByDescription before the base EnumConverter parses it. ConvertTo
 * does the reverse with reflection. Under a serialization context it bypasses the descriptions and
 * uses base behaviour, so stored values keep member names.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// Type converter for <see cref="ApiType"/>.
    /// </summary>
    public class ApiTypeConverter : EnumConverter
    {
        /// <summary>
        /// Defines a strongly typed constructor that enforces its owning type.
        /// </summary>
        /// <param name="type">The owning <see cref="Type"/>.</param>
        public ApiTypeConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Overridden to ensure support for localized source text -> enum conversion.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">An optional <see cref="CultureInfo"/> whose properties are used to modify the data type conversion of value.</param>
        /// <param name="value">The value of the enumeration member.</param>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Non-string input, or a string that matches no description, is passed through
            // unchanged, so the base converter can still parse plain member names.
            object result = value;

            string source = value as string;
            if (source != null)
            {
                FieldInfo fi = this.GetFieldByDescription(source);
                if (fi != null)
                {
                    // Replaces the description with the member name, e.g. a field whose
                    // description matches the input yields that field's Name, which the base
                    // converter can parse.
                    result = fi.Name;
                }
            }

            return base.ConvertFrom(context, culture, result);
        }

        /// <summary>
        /// Overridden to return localized target text.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="Object"/> to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>An Object that represents the converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Serialization contexts skip the description mapping, so the base converter produces
            // the member name.
            if (context is Serialization.SerializationTypeDescriptorContext)
            {
                return base.ConvertTo(context, culture, value, destinationType);
            } //end if
            object result = null;

            if (destinationType == typeof(string))
            {
                // A combined flags value whose ToString is a comma-separated list matches no
                // single field, so GetField returns null and the base conversion is used.
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    // Only the first DescriptionAttribute is used, and inherited attributes are
                    // not considered.
                    object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attributes.Length != 0)
                    {
                        result = ((DescriptionAttribute)attributes[0]).Description;
                    }
                }
            }

            // Falls back to base conversion when the target is not string, the field is missing or
            // it has no description.
            return result ?? base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Retrieves a <see cref="FieldInfo"/> on <see cref="ApiType"/> that defines
        /// the matching <see cref="DescriptionAttribute.Description"/>.
        /// </summary>
        /// <param name="description">The <see cref="DescriptionAttribute.Description"/> to match.</param>
        /// <returns>A <see cref="FieldInfo"/> that contains the matching <see cref="DescriptionAttribute.Description"/>.</returns>
        private FieldInfo GetFieldByDescription(string description)
        {
            // Returns null when the description is null or no ApiType field carries it.
            FieldInfo result = null;

            if (description != null)
            {
                // Always reflects over ApiType, whatever type was passed to the constructor.
                FieldInfo[] fieldInfos = typeof(ApiType).GetFields();
                foreach (FieldInfo fi in fieldInfos)
                {
                    object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    foreach (object o in attributes)
                    {
                        DescriptionAttribute da = o as DescriptionAttribute;
                        // The match is an exact, case-sensitive string comparison.
                        if (da != null && da.Description == description)
                        {
                            result = fi;
                            // This exits only the attribute loop and the field scan goes on, so if
                            // several fields share a description, the last one scanned is
                            // returned.
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
