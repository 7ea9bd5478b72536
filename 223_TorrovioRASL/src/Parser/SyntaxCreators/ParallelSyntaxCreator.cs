/*
 * Parses `parallel(...)`, an optional initializer and a body into a ParallelSyntax. The
 * parentheses must be present and matched, but their contents are not read here.
 * TryCreateInitializer consumes an optional initializer and returns the remaining tokens. Those
 * tokens are trimmed and parsed as a BodySyntax, and the trimmed whitespace is reapplied as the
 * body's leading and trailing trivia.
 */
using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IParallelSyntaxCreator), Type = ServiceType.Prototype)]
    public class ParallelSyntaxCreator : BaseSyntaxCreator<ParallelSyntax>, IParallelSyntaxCreator
    {
        public ParallelSyntaxCreator(ISyntaxFactory syntaxFactory)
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

        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            Token parallelToken = tokens.First();
            if (parallelToken.TokenType != TokenType.Parallel)
            {
                return false;
            }

            Token openParenToken = tokens.NextNonTrivia(parallelToken, out TokenBlock _);
            if (openParenToken == null || openParenToken.TokenType != TokenType.OpenParenthesis)
            {
                throw new SyntaxException("Expected '('", parallelToken.RightIndex);
            }

            // Only the matching `)` is needed; parsing resumes after it.
            Token closeParenToken = tokens.NextMatching(openParenToken);
            if (closeParenToken == null)
            {
                throw new SyntaxException("Expected ')'", openParenToken.RightIndex);
            }

            // -1 stays in place only when there is no initializer, and in that case the
            // constructor without a timeout is used.
            int timeout = -1;
            TokenBlock workingTokens = tokens.After(closeParenToken);

            // workingTokens is reassigned to the tokens left after any initializer, so the body
            // parse starts past it.
            InitializerSyntax initializer = TryCreateInitializer(workingTokens, out workingTokens, out _);
            // With an initializer present, a missing Timeout assignment, or a right side that is
            // not a numeric literal with an int Value, gives 0 through GetValueOrDefault. The
            // timeout constructor is still used in that case.
            if (initializer != null)
            {
                // Only one assignment is expected for parallel — the timeout
                AssignmentSyntax taskTimeoutAssignment = initializer.Assignments.FirstOrDefault(a => (a.Left as IdentifierSyntax)?.Value == "Timeout");

                // check for <Timeout = 120000/>
                timeout = ((taskTimeoutAssignment?.Right as NumericLiteralSyntax)?.Value as int?).GetValueOrDefault();
            }

            // Trimming makes the body block start at its first non-trivia token. The removed
            // whitespace is kept in preTrivia and postTrivia for round-tripping.
            TokenBlock bodyTokens = workingTokens.TrimTrivia(out TokenBlock preTrivia, out TokenBlock postTrivia);
            BodySyntax body = CreateChildSyntax(bodyTokens) as BodySyntax;
            if (body == null)
            {
                throw new SyntaxException("Expected body syntax", bodyTokens.FirstIndex);
            }

            var result = initializer == null ? new ParallelSyntax(body) : new ParallelSyntax(body, timeout);
            result.Body.ReplaceLeadingTrivia(preTrivia.ToString());
            result.Body.ReplaceTrailingTrivia(postTrivia.ToString());

            syntax = result;

            return true;
        }
    }
}
