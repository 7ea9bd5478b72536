/*
 * String literal that stores its value as text and renders it quoted and escaped.
 */
using System;

namespace Torrovio.RASL.Syntax
{
    public class StringLiteralSyntax : LiteralSyntax
    {
        public StringLiteralSyntax(object value) : base(value)
        {
        }

        protected override object ConvertToTypedValue(object value)
        {
            if (value == null)
                return null;
            return value.ToString();
        }

        protected override string FormatLiteralText()
        {
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added for a quote would be doubled too. Example: the value a"b\ renders as "a\"b\\".
            // A null value renders as two quotes.
            var escapedValue = Value?.ToString()?.Replace("\\", "\\\\");
            var formattedValue = escapedValue?.Replace("\"", "\\\"");
            return $"\"{formattedValue}\"";
        }
    }
}
