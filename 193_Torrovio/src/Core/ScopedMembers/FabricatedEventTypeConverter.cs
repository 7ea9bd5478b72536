using System;
using System.ComponentModel;
using System.Globalization;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ScopedMembers;

/// <summary>
/// Converts a <see cref="FabricatedEvent"/> to and from the text of its event name.
/// </summary>
public class FabricatedEventTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string eventName)
            return new FabricatedEvent { EventName = eventName };

        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is FabricatedEvent fabricatedEvent)
            return fabricatedEvent.EventName;

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
