/*
 * Parses a switch case of the form case, identifier, colon, body. The body goes through the
 * injected IBodySyntaxCreator, so it may be braced or a plain run of statements. The trivia before
 * the identifier, the colon and the body is captured and reattached to those parts. Nothing is
 * recognized inside a ParameterDeclarationSyntax.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ICaseSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class CaseSyntaxCreator : BaseSyntaxCreator<Syntax.CaseSyntax>, ICaseSyntaxCreator
    {
        private readonly IBodySyntaxCreator mBodySyntaxCreator;

        public CaseSyntaxCreator(Services.ISyntaxFactory syntaxFactory, IBodySyntaxCreator bodySyntaxCreator) : base(syntaxFactory)
        {
            mBodySyntaxCreator = bodySyntaxCreator;
        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

        protected internal override bool TryCreateInternal(
            TokenBlock tokens,
            Type parentSyntaxType,
            out Syntax.Syntax syntax)
        {
            syntax = null;
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            Token caseToken = tokens.First();
            if (caseToken.TokenType != TokenType.Case)
            {
                return false;
            }

            // Whatever non-trivia token follows case is used as the identifier; only its Value is
            // kept.
            Token identierToken = tokens.NextNonTrivia(caseToken, out TokenBlock identifierLeadingTrivia);

            // The colon is found by position: it is the next non-trivia token after the
            // identifier, and its type is not checked.
            var colonToken = tokens.NextNonTrivia(identierToken, out TokenBlock colonLeadingTrivia);

            if (colonToken == null)
            {
                throw new SyntaxException("Expected ':'", identierToken.RightIndex);
            }

            var bodyTokenBlock = tokens.After(colonToken).TrimLeadingTrivia(out TokenBlock bodyLeadingTrivia);
            // The boolean result is ignored and a null body signals failure. For "case A:" nothing
            // follows the colon, so CreateBodySyntax returns a null body and the exception below
            // is thrown.
            mBodySyntaxCreator.CreateBodySyntax(bodyTokenBlock, out var bodySyntax);
            if (bodySyntax == null)
            {
                throw new SyntaxException("Expected case body.", bodyTokenBlock.FirstIndex);
            }

            var childSyntax = new CaseSyntax(new IdentifierSyntax(identierToken.Value), bodySyntax);
            childSyntax.Identifier.ReplaceLeadingTrivia(identifierLeadingTrivia.ToString());
            childSyntax.Colon.ReplaceLeadingTrivia(colonLeadingTrivia.ToString());
            childSyntax.Body.ReplaceLeadingTrivia(bodyLeadingTrivia.ToString());

            syntax = childSyntax;

            // We have successfully parsed this
            return true;
        }
    }
}
