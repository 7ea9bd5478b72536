/*
 * Converts HtmlEvent2 values for the designer, showing fields that carry a DescriptionAttribute by
 * their description and reading them back from it. ConvertTo swaps a value for its description,
 * and ConvertFrom maps a description back to the field name before the base EnumConverter parses
 * it. Values without a description pass through unchanged in both directions.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace RaltaRix.Adapters.Web.WebBase;

/// <summary>
/// When the given type is null or not an enum, the converter falls back to HtmlEvent2, so the base
/// converter always receives an enum type.
/// </summary>
public class HtmlEvent2Converter(Type type) : EnumConverter(type != null && type.IsEnum ? type : typeof(HtmlEvent2))
{
    /// <inheritdoc />
    /// <param name="context">n/a</param>
    /// <param name="culture">n/a</param>
    /// <param name="value">
    /// The display value is used in the designer to present the display name.  this method therefore
    /// replaces the display name with the designer description when present in the passed value. Thus,
    /// descriptions are in the form at design-time, but PropertyChange and the such in the form at runtime.
    /// </param>
    /// <returns>The raw name matching the value.</returns>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        // A value that is not a string, or a string that matches no description, reaches the base
        // converter unchanged, so plain field names still parse.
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

    /// <inheritdoc />
    /// <param name="context">n/a</param>
    /// <param name="culture">n/a</param>
    /// <param name="value">The raw value to convert.</param>
    /// <param name="destinationType">n/a.</param>
    /// <returns>
    /// The display value is used in the designer to present the display name.  This method therefore
    /// replaces the raw display name with a friendlier design-time version when present in the passed value.
    /// As a result, values start out in raw form and are presented in design mode in friendlier design-oriented
    /// form. See <see cref="ConvertFrom"/>.
    /// </returns>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        object convertedValue = null;

        // A description is produced only for string output with a non-null context; every other
        // case goes to the base converter.
        if (value != null && context != null && destinationType == typeof(string))
        {
            // The value's text is looked up as a field name. Text that names no single field, such
            // as a number with no named field, finds nothing and falls back to the base.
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
    /// Searches the public fields of HtmlEvent2, whatever type the converter was built for, and
    /// compares descriptions exactly, case included. The break leaves only the attribute loop, so
    /// if several fields share a description the last one found is returned. Null means no match.
    /// </summary>
    private FieldInfo GetFieldByDescription(string description)
    {
        FieldInfo foundField = null;

        if (description != null)
        {
            FieldInfo[] fields = typeof(HtmlEvent2).GetFields();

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
