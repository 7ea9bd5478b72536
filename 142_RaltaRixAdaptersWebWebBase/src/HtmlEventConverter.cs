/*
 * Applies the same description mapping as HtmlEvent2Converter to HtmlEvent. ConvertTo shows a
 * field's DescriptionAttribute text in the designer, and ConvertFrom maps that text back to the
 * field name before the base EnumConverter parses it.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace RaltaRix.Adapters.Web.WebBase;

/// <summary>
/// The type goes to the base converter as given, with no fallback when it is null or not an enum.
/// </summary>
public class HtmlEventConverter(Type type) : EnumConverter(type)
{
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        // A string that matches no description, or a value that is not a string, goes to the base
        // converter unchanged.
        object convertedValue = value;

        if (value is string stringValue)
        {
            FieldInfo field = this.GetFieldByDescription(stringValue);
            if (field != null)
            {
                convertedValue = field.Name;
            }
        }

        return base.ConvertFrom(context, culture, convertedValue);
    }


    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        object convertedValue = null;
        
        // Descriptions are produced only for string output with a context present; otherwise the
        // base result is returned.
        if (value != null && context != null && destinationType == typeof(string))
        {
            FieldInfo field = value.GetType().GetField(value.ToString() ?? string.Empty);

            if (field != null)
            {
                object[] attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    convertedValue = ((DescriptionAttribute)attributes[0]).Description;
                }
            }
        }

        return convertedValue ?? base.ConvertTo(context, culture, value, destinationType);
    }

    /// <summary>
    /// Matches descriptions exactly against the public fields of HtmlEvent, whatever type the
    /// converter was built for. If several fields share a description, the last matching field
    /// wins; null means no match.
    /// </summary>
    private FieldInfo GetFieldByDescription(string description)
    {
        FieldInfo foundField = null;

        if (description != null)
        {
            FieldInfo[] fields = typeof(HtmlEvent).GetFields();

            foreach (FieldInfo field in fields)
            {
                foreach (object attributeObject in field.GetCustomAttributes(typeof(DescriptionAttribute), false))
                {
                    DescriptionAttribute descriptionAttribute = attributeObject as DescriptionAttribute;

                    if (descriptionAttribute != null && descriptionAttribute.Description == description)
                    {
                        foundField = field;
                        break;
                    }
                }
            }
        }

        return foundField;
    }
}
