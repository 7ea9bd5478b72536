/*
 * Token that always renders as a semicolon; SyntaxNode.AddEndOfStatement appends it.
 */
namespace Torrovio.RASL.Syntax
{
    public class SemiColonToken : TokenSyntax
    {
        public override string Value
        {
            get { return ";"; }
        }
    }
}
