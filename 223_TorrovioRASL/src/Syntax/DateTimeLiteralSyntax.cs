using System;
using System.Globalization;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A date written as a cast string, (System.DateTime)"2024-05-01T13:30:00.0000000".
    /// </summary>
    public class DateTimeLiteralSyntax : LiteralSyntax
    {
        public DateTimeLiteralSyntax(object value) : base(value)
        {
            this.CastTypeName = typeof(DateTime).FullName;
        }

        protected override object ConvertToTypedValue(object value)
        {
            if (value is DateTime dateTime)
            {
                return dateTime;
            }

            // The parser hands over the quoted text that follows the cast.
            string text = value?.ToString()?.Trim().Trim('"');
            if (string.IsNullOrEmpty(text))
            {
                return default(DateTime);
            }

            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
            {
                return dateTime;
            }

            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string FormatLiteralText()
        {
            return "\"" + ((DateTime)this.Value).ToString("o", CultureInfo.InvariantCulture) + "\"";
        }
    }
}
