/*
 * Node type with no members of its own; it adds nothing to SyntaxNode.
 */
namespace Torrovio.RASL.Syntax
{
    public class StatementSyntax : SyntaxNode
    {
    }
}
