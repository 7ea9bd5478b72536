/*
 * Token whose text is whatever separator string the caller passes in.
 */
namespace Torrovio.RASL.Syntax
{
    public class ListSeparatorToken : TokenSyntax
    {
        public ListSeparatorToken(string value)
        {
            this.Value = value;
        }

        public override string Value { get; }
    }
}
