/*
 * Holds a settable identifier and its own open and close parenthesis tokens, each created once per
 * instance.
 */
namespace Torrovio.RASL.Syntax
{
    public class SwitchExpressionSyntax : SyntaxNode
    {
        public IdentifierSyntax Identifier
        {
            get; set;
        }

        public OpenParenthesesToken OpenParenthesesToken { get; } = new OpenParenthesesToken();
        public CloseParenthesesToken CloseParenthesesToken { get; } = new CloseParenthesesToken();
    }
}
