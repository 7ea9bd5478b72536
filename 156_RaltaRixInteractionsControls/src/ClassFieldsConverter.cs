/*
 * Shows a list of class fields in the property grid as a summary such as "3 fields selected". Any
 * other value or target type is handled by the base TypeConverter.
 */
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Interactions.Controls
{
    public class ClassFieldsConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value is List<ClassField> fields)
                {
                    return $"{fields.Count} fields selected";
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
