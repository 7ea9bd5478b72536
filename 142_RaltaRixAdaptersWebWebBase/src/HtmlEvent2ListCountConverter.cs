/*
 * Shows an HtmlEvent2List in the designer as a count of its events instead of the list itself. A
 * null value returns "(Default)" whatever the target type.
 */
using System.ComponentModel;
using System.Globalization;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Web.WebBase;

public class HtmlEvent2ListCountConverter : HtmlEvent2ListConverter, IDefaultValueConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (value == null)
        {
            return "(Default)";
        }

        if (destinationType == typeof(string))
        {
            // With a property name from the context, the list's own display text is used, such as
            // "2 events after". A value that is not an HtmlEvent2List then gives null.
            if (context is IPropertyNameProvider provider)
            {
                return (value as HtmlEvent2List)?.GetCustomDisplayValue(provider.PropertyName);
            }
            else
            {
                if (value is HtmlEvent2List eventList)
                {
                    return $"{eventList.Count} events";
                }

                if (value is string eventsString)
                {
                    if (string.IsNullOrEmpty(eventsString))
                    {
                        return "0 events";
                    }

                    // Counts the comma-separated pieces, so "focus,blur" shows "2 events".
                    return $"{eventsString.Split(',').Length} events";
                }
            }
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
