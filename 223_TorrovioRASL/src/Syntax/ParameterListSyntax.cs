/*
 * Holds a parenthesised argument list of arbitrary syntax items, each optionally preceded by
 * comment blocks. AddParameter writes the comma and space itself and places comments immediately
 * before their parameter. Parameters filters out punctuation, trivia and comments to recover just
 * the items. GetCommentsForParameter reads the comments back by scanning left from a parameter to
 * its separator.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Syntax
{
    public class ParameterListSyntax : SyntaxNode
    {
        public ParameterListSyntax()
        {
            OpenParentheses = new OpenParenthesesToken();
            CloseParentheses = new CloseParenthesesToken();
            SyntaxParts.Add(OpenParentheses);
            SyntaxParts.Add(CloseParentheses);
        }

        public OpenParenthesesToken OpenParentheses { get; }

        public CloseParenthesesToken CloseParentheses { get; }

        public IEnumerable<Syntax> Parameters
        {
            // Anything that is not punctuation, trivia or a comment block counts as a parameter.
            get { return SyntaxParts.Where(s => !(s is OpenParenthesesToken || s is CloseParenthesesToken || s is CommaToken || s is SyntaxTrivia || s is CommentBlockSyntax)); }
        }

        public void AddParameter(Syntax syntax)
        {
            AddParameter(syntax, null);
        }

        /// <summary>
        /// Every part is inserted in front of the close parenthesis, and the index advances after
        /// each insertion so the parts stay in order. Example: the list (a) plus item b with
        /// comment c gives (, a, ',', ' ', c, b, ).
        /// </summary>
        public void AddParameter(Syntax syntax, IEnumerable<CommentBlockSyntax> commentBlockSyntaxes)
        {
            var hasParameters = Parameters.Any();
            var closeParenthesisIndex = SyntaxParts.IndexOf(CloseParentheses);
            if (hasParameters)
            {
                SyntaxParts.Insert(closeParenthesisIndex, new CommaToken());
                SyntaxParts.Insert(closeParenthesisIndex + 1, TriviaFactory.Space);
                closeParenthesisIndex += 2;
            }

            if (commentBlockSyntaxes != null)
            {
                foreach (var commentBlockSyntax in commentBlockSyntaxes)
                {
                    SyntaxParts.Insert(closeParenthesisIndex, commentBlockSyntax);
                    closeParenthesisIndex++;
                }
            }
            
            SyntaxParts.Insert(closeParenthesisIndex, syntax);
        }

        /// <summary>
        /// Returns an empty array for a null parameter or one that is not in the list. Otherwise it
        /// scans left to the nearest comma or open parenthesis and collects comment blocks in
        /// source order, so only comments between the previous separator and the parameter count.
        /// </summary>
        public IEnumerable<CommentBlockSyntax> GetCommentsForParameter(Syntax parameter)
        {
            if (parameter == null)
            {
                return System.Array.Empty<CommentBlockSyntax>();
            }
            
            var parameterIndex = SyntaxParts.IndexOf(parameter);
            if (parameterIndex == -1)
            {
                return System.Array.Empty<CommentBlockSyntax>();
            }
            
            var comments = new System.Collections.Generic.List<CommentBlockSyntax>();
            
            // Look backwards from the parameter to find comments
            for (int i = parameterIndex - 1; i >= 0; i--)
            {
                if (SyntaxParts[i] is CommaToken || SyntaxParts[i] is OpenParenthesesToken)
                {
                    break; // Stop at previous parameter or opening parenthesis
                }
                
                if (SyntaxParts[i] is CommentBlockSyntax comment)
                {
                    comments.Insert(0, comment); // Insert at beginning to maintain order
                }
            }
            
            return comments;
        }
    }
}
