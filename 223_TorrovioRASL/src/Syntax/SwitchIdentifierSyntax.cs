/*
 * Wraps a switch subject in parentheses, rendering as open token, the given node, then close
 * token. The subject is exposed through Identifier, typed as Syntax.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class SwitchIdentifierSyntax : SyntaxNode
    {
        public SwitchIdentifierSyntax(SyntaxNode identifier)
        {
            OpenParentheses = new OpenParenthesesToken();
            CloseParentheses = new CloseParenthesesToken();
            Identifier = identifier;
            SyntaxParts.Add(OpenParentheses);
            // A null identifier makes this Add throw ArgumentNullException from SyntaxList.
            SyntaxParts.Add(Identifier);
            SyntaxParts.Add(CloseParentheses);
        }

        public OpenParenthesesToken OpenParentheses { get; }
        
        public CloseParenthesesToken CloseParentheses { get; }

        public Syntax Identifier { get; }
    }
}
