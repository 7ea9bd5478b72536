/*
 * Parses `new Type name`, optionally followed by `(args)` and then `{ body }`, into a NewSyntax.
 * Each part is found with NextNonTrivia starting from the end of the previous part. The whitespace
 * skipped before each part is reapplied as its leading trivia, so the node serializes back to the
 * same spacing. Once the first token is `new`, a missing identifier, unmatched `)` or missing
 * closing `}` throws instead of returning false.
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
    [Service(typeof(INewSyntaxCreator), Type = ServiceType.Prototype)]
    public class NewSyntaxCreator : BaseSyntaxCreator<NewSyntax>, INewSyntaxCreator
    {
        public NewSyntaxCreator(ISyntaxFactory syntaxFactory)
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

            // Declined inside a parameter declaration, as the locals and parallel creators also
            // are.
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            Token newToken = tokens.First();
            if (newToken.TokenType != TokenType.New)
            {
                return false;
            }

            Token typeToken = tokens.NextNonTrivia(newToken, out TokenBlock typeWSPrefix);
            if (typeToken == null || typeToken.TokenType != TokenType.Identifier)
            {
                throw new SyntaxException("Expected identifier", newToken.RightIndex);
            }

            // The casts expect the factory to return an IdentifierSyntax for an identifier token.
            IdentifierSyntax typeIdentifier = (IdentifierSyntax)CreateChildSyntax(typeToken);
            Token nameToken = tokens.NextNonTrivia(typeToken, out var varNameWSPrefix);
            if (nameToken == null || nameToken.TokenType != TokenType.Identifier)
            {
                throw new SyntaxException("Expected identifier", typeToken.RightIndex);
            }

            IdentifierSyntax nameIdentifier = (IdentifierSyntax)CreateChildSyntax(nameToken);

            // Marks the end of what has been consumed. The body search starts after the argument
            // list when there is one, otherwise after the name.
            Token lastArgsToken = nameToken;

            // Get optional argument list
            ParameterListSyntax argList = null;

            Token argListToken = tokens.NextNonTrivia(lastArgsToken, out TokenBlock argListWSPrefix);
            // The argument list is optional; any token other than `(` moves straight on to the
            // body check.
            if (argListToken != null && argListToken.TokenType == TokenType.OpenParenthesis)
            {
                Token argListCloseToken = tokens.NextMatching(argListToken);
                if (argListCloseToken == null)
                {
                    throw new SyntaxException("Expected )", argListToken.RightIndex);
                }
                TokenBlock argListTokens = tokens.BetweenAndIncluding(argListToken, argListCloseToken);
                argList = (ParameterListSyntax)CreateChildSyntax(argListTokens);

                lastArgsToken = argListCloseToken;
            }

            // Get optional body
            BodySyntax body = null;

            Token bodyToken = tokens.NextNonTrivia(lastArgsToken, out TokenBlock bodyWSPrefix);
            if (bodyToken != null && bodyToken.TokenType == TokenType.OpenBrace)
            {
                // The body must end at the last non-trivia token of the whole block, so its `}`
                // closes the statement.
                Token lastToken = tokens.NonTrivia.Last();
                if (lastToken.TokenType != TokenType.CloseBrace)
                {
                    throw new SyntaxException("Expected }", lastToken.RightIndex);
                }

                TokenBlock bodyTokens = tokens.BetweenAndIncluding(bodyToken, lastToken);
                body = (BodySyntax)CreateChildSyntax(bodyTokens);
            }

            NewSyntax result = new NewSyntax(typeIdentifier, nameIdentifier, argList, body);

            // Preserve whitespace for correct round-trip serialization
            result.TypeIdentifier.ReplaceLeadingTrivia(typeWSPrefix.ToString());
            result.NameIdentifier.ReplaceLeadingTrivia(varNameWSPrefix.ToString());
            // Argument-list trivia is applied only when a list was parsed.
            if (argList != null)
            {
                result.ParameterList.ReplaceLeadingTrivia(argListWSPrefix.ToString());
            }
            // Body trivia is applied only when a body exists.
            if (result.Body != null && bodyWSPrefix != null)
            {
                result.Body.ReplaceLeadingTrivia(bodyWSPrefix.ToString());
            }

            syntax = result;
            return true;
        }
    }
}
