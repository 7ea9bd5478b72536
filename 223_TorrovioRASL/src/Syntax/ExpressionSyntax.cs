/*
 * Syntax node type that adds no parts or members of its own.
 */
namespace Torrovio.RASL.Syntax
{
    public class ExpressionSyntax : SyntaxNode
    {
        public ExpressionSyntax()
        {
        }
    }
}
