using System;
using System.ComponentModel;
using System.Globalization;
using Torrovio.RaltaRix.Applications.Models;

namespace Torrovio.RaltaRix.Applications.Converters
{
    /// <summary>
    /// Converts a <see cref="MatchStateKey"/> to its display text and a match state id back to a key.
    /// </summary>
    public class MatchStateKeyConverter : TypeConverter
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
            if (value is string id)
            {
                return new MatchStateKey(id);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is MatchStateKey key)
            {
                return key.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
