using System.ComponentModel;
using System.Globalization;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.WebBase;

/// <summary>
/// Converts an <see cref="HtmlEvent2List"/> to and from its comma-separated list of event names, and gives the
/// preset default list of the eventsBefore and eventsAfter properties.
/// </summary>
public class HtmlEvent2ListConverter : TypeConverter, IDefaultValueConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string eventList)
        {
            return HtmlEvent2List.CreateFromString(eventList);
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (destinationType == typeof(string) && value is HtmlEvent2List eventList)
        {
            return eventList.ToFormattedString();
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    /// <summary>
    /// The default list of the named property (eventsBefore or eventsAfter), as <see cref="HtmlEvent2List.GetDefault"/> gives it.
    /// </summary>
    public string GetDefault(string propertyName)
    {
        return HtmlEvent2List.GetDefault(propertyName);
    }
}
