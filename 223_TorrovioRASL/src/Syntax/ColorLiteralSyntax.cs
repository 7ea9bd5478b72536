using System.Drawing;
using System.Globalization;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A color written as a cast string, (System.Drawing.Color)"Red" or
    /// (System.Drawing.Color)"128, 255, 0, 0".
    /// </summary>
    public class ColorLiteralSyntax : LiteralSyntax
    {
        public ColorLiteralSyntax(object value) : base(value)
        {
            this.CastTypeName = typeof(Color).FullName;
        }

        protected override object ConvertToTypedValue(object value)
        {
            if (value is Color color)
            {
                return color;
            }

            // The parser hands over the quoted text that follows the cast; Color.ToString() gives
            // "Color [Red]" or "Color [A=255, R=1, G=2, B=3]".
            string text = value?.ToString()?.Trim().Trim('"') ?? string.Empty;
            if (text.StartsWith("Color [") && text.EndsWith("]"))
            {
                text = text.Substring(7, text.Length - 8).Replace("A=", string.Empty).Replace("R=", string.Empty).Replace("G=", string.Empty).Replace("B=", string.Empty);
            }

            if (text.Length == 0)
            {
                return Color.Empty;
            }

            return (Color)new ColorConverter().ConvertFromString(null, CultureInfo.InvariantCulture, text);
        }

        protected override string FormatLiteralText()
        {
            return "\"" + new ColorConverter().ConvertToString(null, CultureInfo.InvariantCulture, this.Value) + "\"";
        }
    }
}
