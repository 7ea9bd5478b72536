/*
 * Token whose fixed text is the opening parenthesis "(".
 */
namespace Torrovio.RASL.Syntax
{
    public class OpenParenthesesToken : TokenSyntax
    {
        public override string Value
        {
            get { return "("; }
        }
    }
}
