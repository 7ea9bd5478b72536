/*
 * Parses a catch block whose braces hold zero or more leading "on (Type) { ... }" clauses followed
 * by ordinary statements. Each clause becomes an OnSyntax holding its exception type and its
 * parsed body. Parsing stops at the first point that is not a complete clause, and everything
 * after it is parsed as plain children of the catch body. Trivia between pieces is attached to the
 * neighboring on clause or to the catch body. No parent-type check is made, unlike most other
 * creators.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ICatchSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class CatchSyntaxCreator : BaseSyntaxCreator<Syntax.CatchSyntax>, ICatchSyntaxCreator
    {
        public CatchSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

        protected internal override bool TryCreateInternal(
            TokenBlock tokens,
            Type parentSyntaxType,
            out Syntax.Syntax syntax)
        {
            syntax = null;

            Token firstToken = tokens.First();
            if (firstToken.TokenType != TokenType.Catch)
            {
                return false;
            }

            var bodyTokens = tokens.After(firstToken).TrimLeadingTrivia(out var catchAllLeadingTrivia);

            Token leftBrace = bodyTokens.First();
            if (leftBrace.TokenType != TokenType.OpenBrace)
            {
                throw new SyntaxException("Expected {", leftBrace.Index);
            }

            // The closing brace must be the last token of the whole input, so trailing trivia
            // after it throws.
            Token rightBrace = tokens.Last();

            if (rightBrace.TokenType != TokenType.CloseBrace)
            {
                throw new SyntaxException("Expected }", rightBrace.Index);
            }

            var catchContents = bodyTokens.Between(leftBrace, rightBrace);

            var childSyntax = new CatchSyntax();

            Syntax.SyntaxNode previousNode = null;

            TokenBlock remainingContents = catchContents;
            // Each pass consumes exactly one on clause, up to its matching '}', and shortens
            // remainingContents to what follows.
            while (remainingContents is not null && remainingContents.Any())
            {
                Token onToken = remainingContents.NonTrivia.FirstOrDefault();
                // Any incomplete or missing part of a clause ends the loop without an error. The
                // rest is then parsed as ordinary statements. For example, "catch { on (E) { a } b
                // }" gives one OnSyntax for E with body a, then b as a plain child.
                if (onToken == null || onToken.TokenType != TokenType.On)
                {
                    break;
                }

                Token exceptionTypeOpenParenToken = remainingContents.Next(onToken, TokenType.OpenParenthesis);
                if (exceptionTypeOpenParenToken == null)
                {
                    break;
                }

                Token exceptionTypeCloseParenToken = remainingContents.NextMatching(exceptionTypeOpenParenToken);
                if (exceptionTypeCloseParenToken == null)
                {
                    break;
                }

                Token exceptionBodyOpenBraceToken = remainingContents.Next(exceptionTypeCloseParenToken, TokenType.OpenBrace);
                if (exceptionBodyOpenBraceToken == null)
                {
                    break;
                }

                Token exceptionBodyCloseBraceToken = remainingContents.NextMatching(exceptionBodyOpenBraceToken);
                if (exceptionBodyCloseBraceToken == null)
                {
                    break;
                }

                // The clause block keeps any trivia before on; TrimTrivia separates that trivia so
                // it can become the OnSyntax's leading trivia.
                var exceptionBlockTokens = remainingContents.BeforeAndIncluding(exceptionBodyCloseBraceToken);
                remainingContents = remainingContents.After(exceptionBodyCloseBraceToken);

                var exceptionBlock = exceptionBlockTokens.TrimTrivia(out var exceptionLeadingTrivia, out var exceptionTrailingTrivia);

                // Parse the exception type
                var exceptionTypeTokens = exceptionBlock.BetweenAndIncluding(exceptionTypeOpenParenToken, exceptionTypeCloseParenToken);
                // The type's contents are trimmed because CreateChildSyntax rejects non-trivia
                // blocks that still carry trivia.
                var exceptionTypeSyntaxContents = exceptionTypeTokens.Between(exceptionTypeOpenParenToken, exceptionTypeCloseParenToken).TrimTrivia();

                var exceptionTypeSyntax = CreateChildSyntax(exceptionTypeSyntaxContents);
                if (exceptionTypeSyntax == null)
                {
                    throw new SyntaxException("Expected exception type identifier", exceptionTypeSyntaxContents.FirstIndex);
                }

                // Parse the body
                var exceptionBodyTokens = exceptionBlock.Between(exceptionBodyOpenBraceToken, exceptionBodyCloseBraceToken);
                // The clause body is built directly from its statements, not through
                // BodySyntaxCreator, so no brace check runs on it.
                var exceptionBodySyntax = new BodySyntax();

                if (exceptionBodyTokens.Any())
                {
                    var childSyntaxList = CreateChildSyntaxList(exceptionBodyTokens);
                    foreach (var child in childSyntaxList)
                    {
                        exceptionBodySyntax.Add(child, 1, true);
                    }
                }

                var onSyntax = new OnSyntax(exceptionTypeSyntax, exceptionBodySyntax);
                childSyntax.Body.Add(onSyntax, 1, true);
                if (exceptionLeadingTrivia != null)
                {
                    onSyntax.ReplaceLeadingTrivia(exceptionLeadingTrivia.ToString()); ;
                }

                if (exceptionTrailingTrivia != null)
                {
                    onSyntax.ReplaceTrailingTrivia(exceptionTrailingTrivia.ToString());
                }

                // The most recent on clause is kept so the trivia after it can become its trailing
                // trivia.
                previousNode = onSyntax;
            }

            if (remainingContents != null && remainingContents.Any())
            {
                var childSyntaxList = CreateChildSyntaxList(remainingContents);
                foreach (var child in childSyntaxList)
                {
                    childSyntax.Body.Add(child, 1, true);
                }

                // When statements follow the clauses, the trivia before the first of them becomes
                // trailing trivia of the last on clause.
                previousNode?.ReplaceTrailingTrivia(remainingContents.GetLeadingTrivia().ToString());
            }
            else if (previousNode != null && remainingContents != null)
            {
                // Reached only when the last on clause used up every remaining token.
                previousNode.ReplaceTrailingTrivia(remainingContents.ToString());
            }

            // The trivia between catch and '{' is placed before the body.
            childSyntax.Body.ReplaceLeadingTrivia(catchAllLeadingTrivia.ToString());

            syntax = childSyntax;

            // We have successfully parsed this
            return true;
        }
    }
}
