/*
 * Numeric literal that parses the text of its raw value into the first type that accepts it: int,
 * then double, float and decimal.
 */
namespace Torrovio.RASL.Syntax
{
    public class NumericLiteralSyntax : LiteralSyntax
    {
        public NumericLiteralSyntax(object value) : base(value)
        {
        }

        protected override object ConvertToTypedValue(object value)
        {
            // Null, empty or unparseable text falls back to the int 0.
            if (value == null || value.ToString() == string.Empty)
            {
                return 0;
            }

            if (int.TryParse(value.ToString(), out int valueAsInt))
            {
                return valueAsInt;
            }

            // For example, "42" stays the int 42, while "3.5" or "3000000000" fails the int parse
            // and becomes a double.
            if (double.TryParse(value.ToString(), out double valueAsDouble))
            {
                return valueAsDouble;
            }

            if (float.TryParse(value.ToString(), out float valueAsFloat))
            {
                return valueAsFloat;
            }

            if (decimal.TryParse(value.ToString(), out decimal valueAsDecimal))
            {
                return valueAsDecimal;
            }

            return 0;
        }
    }
}
