/*
 * Literal whose value is always null and whose text is always "null".
 */
namespace Torrovio.RASL.Syntax
{
    public class NullLiteralSyntax : LiteralSyntax
    {
        public NullLiteralSyntax() : base(null)
        {
        }

        protected override object ConvertToTypedValue(object value)
        {
            return null;
        }

        protected override string FormatLiteralText()
        {
            return "null";
        }
    }
}
