namespace Torrovio.RASL.Syntax
{
    public class BooleanLiteralSyntax : LiteralSyntax
    {
        public BooleanLiteralSyntax(object value) : base(value)
        {
        }

        protected override object ConvertToTypedValue(object value)
        {
            if (value is bool boolValue)
            {
                return boolValue;
            }

            bool.TryParse(value?.ToString()?.Trim(), out bool parsedValue);
            return parsedValue;
        }

        protected override string FormatLiteralText()
        {
            return (bool)this.Value ? "true" : "false";
        }
    }
}
