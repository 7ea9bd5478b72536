/*
 * Token whose fixed text is the opening brace "{".
 */
namespace Torrovio.RASL.Syntax
{
    public class OpenBraceToken : TokenSyntax
    {
        public override string Value
        {
            get { return "{"; }
        }
    }
}
