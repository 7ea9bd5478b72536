/*
 * Parses a `locals { ... }` block into a LocalsSyntax whose braced part is parsed by the factory
 * as a BodySyntax. The block is declined under a ParameterDeclarationSyntax parent. Once the
 * locals keyword is the first token, a missing `{` or closing `}` throws rather than falling back.
 * The whitespace between the keyword and `{` is kept as the body's leading trivia.
 */
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ILocalsSyntaxCreator), Type = ServiceType.Prototype)]
    public class LocalsSyntaxCreator : BaseSyntaxCreator<LocalsSyntax>, ILocalsSyntaxCreator
    {
        public LocalsSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority
        {
            get
            {
                return SyntaxCreatorPriority.Medium;
            }
        }

        protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Lambda expressions support using "locals" as a parameter name, so skip if we're within a parameter declaration
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            // Only the very first token is tested, so the caller must pass a block that starts
            // with the keyword.
            Token localsToken = tokens.First();
            if (localsToken.TokenType == TokenType.Locals)
            {
                Token openBrace = tokens.NextNonTrivia(localsToken, out TokenBlock whitespacePrefix);
                if (openBrace == null || openBrace.TokenType != TokenType.OpenBrace)
                {
                    throw new SyntaxException("Expected {", localsToken.RightIndex);
                }
                else
                {
                    // The closing brace must be the last non-trivia token, so nothing may follow
                    // the block.
                    Token closeBrace = tokens.NonTrivia.Last();
                    if (closeBrace.TokenType != TokenType.CloseBrace)
                    {
                        throw new SyntaxException("Expected }", closeBrace.RightIndex);
                    }

                    // Store local declarations in a zero-arg body
                    TokenBlock bodyTokens = tokens.BetweenAndIncluding(openBrace, closeBrace);
                    // The cast expects the factory to return a BodySyntax for a braced block; any
                    // other node type raises InvalidCastException.
                    BodySyntax body = (BodySyntax)CreateChildSyntax(bodyTokens);
                    LocalsSyntax localsSyntax = new LocalsSyntax(body);
                    // Reapplying the skipped whitespace lets text like `locals  {` serialize back
                    // with the same spacing.
                    localsSyntax.Body.ReplaceLeadingTrivia(whitespacePrefix.ToString());
                    syntax = localsSyntax;
                    return true;
                }
            }

            return false;
        }
    }
}
