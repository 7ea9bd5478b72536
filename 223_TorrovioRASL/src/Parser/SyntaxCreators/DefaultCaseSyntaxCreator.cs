/*
 * Parses a switch default of the form default, colon, body. The body goes through the injected
 * IBodySyntaxCreator, so it may be braced or a plain run of statements. Trivia before the colon
 * and the body is reattached to them. Nothing is recognized inside a ParameterDeclarationSyntax.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IDefaultCaseSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class DefaultCaseSyntaxCreator : BaseSyntaxCreator<Syntax.DefaultCaseSyntax>, IDefaultCaseSyntaxCreator
    {
        private readonly IBodySyntaxCreator mBodySyntaxCreator;

        public DefaultCaseSyntaxCreator(Services.ISyntaxFactory syntaxFactory, IBodySyntaxCreator bodySyntaxCreator) : base(syntaxFactory)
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

            Token defaultToken = tokens.First();
            if (defaultToken.TokenType != TokenType.Default)
            {
                return false;
            }

            // The colon is found by position, as the next non-trivia token after default, without
            // a type check. The trivia skipped to reach it is kept as the colon's leading trivia.
            var colonToken = tokens.NextNonTrivia(defaultToken, out TokenBlock defaultLeadingTrivia);

            if(colonToken == null)
            {
                throw new SyntaxException("Expected ':'", defaultToken.RightIndex);
            }

            var bodyTokenBlock = tokens.After(colonToken).TrimLeadingTrivia(out TokenBlock bodyLeadingTrivia);
            // A null body marks failure. "default:" with nothing after the colon throws "Expected
            // default case body."
            mBodySyntaxCreator.CreateBodySyntax(bodyTokenBlock, out var bodySyntax);
            if (bodySyntax == null)
            {
                throw new SyntaxException("Expected default case body.", bodyTokenBlock.FirstIndex);
            }

            var childSyntax = new DefaultCaseSyntax(bodySyntax);
            childSyntax.Colon.ReplaceLeadingTrivia(defaultLeadingTrivia.ToString());
            childSyntax.Body.ReplaceLeadingTrivia(bodyLeadingTrivia.ToString());

            syntax = childSyntax;

            // We have successfully parsed this
            return true;
        }
    }
}
