/*
 * Recognizes a comment block by its first and last non-trivia tokens and does not parse its
 * content. If the token right after the opening marker is an identifier, its value names the block
 * and the flag is false. If that token is a free-floating comment marker followed by an
 * identifier, the identifier names the block and the flag is true. Otherwise an unnamed block is
 * built. Once both markers match, the result is always success.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ICommentBlockSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class CommentBlockSyntaxCreator : BaseSyntaxCreator<Syntax.CommentBlockSyntax>, ICommentBlockSyntaxCreator
    {
        public CommentBlockSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

        protected internal override bool TryCreateInternal(
            TokenBlock tokens,
            Type parentSyntaxType,
            out Syntax.Syntax syntax)
        {
            syntax = null;

            // Unlike the other creators, this one skips trivia, so surrounding whitespace does not
            // stop recognition.
            Token firstToken = tokens.NonTrivia.FirstOrDefault();
            if (firstToken == null || firstToken.TokenType != TokenType.BeginCommentBlock)
            {
                return false;
            }

            Token lastToken = tokens.NonTrivia.LastOrDefault();
            if (lastToken == null || lastToken.TokenType != TokenType.EndCommentBlock)
            {
                return false;
            }

            var secondToken = tokens.NonTrivia.Skip(1).FirstOrDefault();
            // Example: begin, free-floating marker, identifier "X", end yields
            // CommentBlockSyntax("X", true); begin, identifier "X", end yields
            // CommentBlockSyntax("X", false).
            if (secondToken != null && secondToken.TokenType == TokenType.FreeFloatingComment)
            {
                var thirdToken = tokens.NonTrivia.Skip(2).FirstOrDefault();
                if (thirdToken != null && thirdToken.TokenType == TokenType.Identifier)
                {
                    syntax = new CommentBlockSyntax(thirdToken.Value, true);
                }
                else
                {
                    syntax = new CommentBlockSyntax();
                }

            }
            else if (secondToken != null && secondToken.TokenType == TokenType.Identifier)
            {
                syntax = new CommentBlockSyntax(secondToken.Value, false);
            }
            else
            {
                syntax = new CommentBlockSyntax();
            }

            // We have successfully parsed this
            return true;
        }
    }
}
