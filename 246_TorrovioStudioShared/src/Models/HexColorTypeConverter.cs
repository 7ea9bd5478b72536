using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// Converts a <see cref="Color"/> to and from its hex form: "#RRGGBB", or "#AARRGGBB" where it is not opaque
    /// (read also as "0xRRGGBB").
    /// </summary>
    public class HexColorTypeConverter : TypeConverter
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
            if (!(value is string text))
            {
                return base.ConvertFrom(context, culture, value);
            }

            string hex = text.Trim().TrimStart('#');
            // the autopilot's default colors are written "0xRRGGBB"
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
            {
                throw new FormatException($"'{text}' is not a hex color (#RRGGBB or #AARRGGBB).");
            }

            if (hex.Length == 6)
            {
                argb |= 0xFF000000;
            }

            return Color.FromArgb(unchecked((int)argb));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Color color)
            {
                return color.A == 255
                    ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
                    : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
