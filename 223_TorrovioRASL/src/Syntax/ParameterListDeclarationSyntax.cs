/*
 * Holds a parenthesised list of parameter declarations. The open and close tokens stay at the
 * ends, and each new parameter goes in just before the close token.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Syntax
{
    public class ParameterListDeclarationSyntax : SyntaxNode
    {
        public ParameterListDeclarationSyntax()
        {
            OpenParentheses = new OpenParenthesesToken();
            CloseParentheses = new CloseParenthesesToken();
            SyntaxParts.Add(OpenParentheses);
            SyntaxParts.Add(CloseParentheses);
        }

        public OpenParenthesesToken OpenParentheses { get; }

        public CloseParenthesesToken CloseParentheses { get; }

        public IEnumerable<ParameterDeclarationSyntax> Parameters
        {
            get { return SyntaxParts.Where(s => s is ParameterDeclarationSyntax).Cast<ParameterDeclarationSyntax>(); }
        }


        /// <summary>
        /// The comma and space between parameters are added by SyntaxList.InsertItem. Example:
        /// after adding p1 and then p2, the parts are (, p1, ',', ' ', p2, ).
        /// </summary>
        public void AddParameter(ParameterDeclarationSyntax parameter)
        {
            var closeParenthesisIndex = SyntaxParts.IndexOf(CloseParentheses);
            SyntaxParts.Insert(closeParenthesisIndex, parameter);
        }
    }
}
