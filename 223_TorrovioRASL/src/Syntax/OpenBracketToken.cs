/*
 * Token whose fixed text is the opening bracket "[".
 */
namespace Torrovio.RASL.Syntax
{
    public class OpenBracketToken : TokenSyntax
    {
        public override string Value
        {
            get { return "["; }
        }
    }
}
