/*
 * Shows a list of class fields as a short summary string, such as "3 fields selected" for three
 * entries, instead of its contents.
 */
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Torrovio.Interactions.Controls.Design
{
    [ExcludeFromCodeCoverage]
    public class ClassFieldsConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Any other value or target type, including a null value, goes to the base
                // TypeConverter conversion.
                List<ClassField> ClassFields = value as List<ClassField>;
                if (ClassFields != null)
                    return string.Format("{0} fields selected", ClassFields.Count);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
