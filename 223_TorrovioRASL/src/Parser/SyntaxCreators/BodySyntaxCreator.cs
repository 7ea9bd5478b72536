/*
 * Builds a BodySyntax from either a braced block or an unbraced run of statements. When reached
 * through the factory, TryCreateInternal accepts only a block whose first token is '{' and whose
 * last is '}'. The CreateBodySyntax entry point, used by the case and default creators, also
 * accepts unbraced statements. Both paths end in InternalCreateBodySyntax, which parses the
 * contents as a list of children through the factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IBodySyntaxCreator), ServiceType.Transient, SupportedContainers.All)]
    [DebuggerDisplay("{ToString()}")]
    public class BodySyntaxCreator : BaseSyntaxCreator<Syntax.BodySyntax>, IBodySyntaxCreator
    {
        public BodySyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

        /// <summary>
        /// Returns false with a null body only for empty input. With braces, TryCreateInternal
        /// either succeeds or throws, because the null parent and the '{' check it repeats cannot
        /// fail here.
        /// </summary>
        public bool CreateBodySyntax(TokenBlock bodyTokens, out BodySyntax bodySyntax)
        {
            bodySyntax = null;

            if (bodyTokens.Any() == false)
            {
                return false;
            }

            bool hasBraces = bodyTokens.First().TokenType == TokenType.OpenBrace;

            if (hasBraces == false)
            {
                return InternalCreateBodySyntax(bodyTokens, hasBraces, out bodySyntax);
            }

            if (TryCreateInternal(bodyTokens, null, out Syntax.Syntax syntax))
            {
                bodySyntax = syntax as BodySyntax;

                return true;
            }
            return false;
        }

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

            Token leftBrace = tokens.First();
            if (leftBrace.TokenType != TokenType.OpenBrace)
            {
                return false;
            }

            // The closing brace is taken from the block's final position rather than by matching.
            // Any token after the real closing brace, including trailing trivia, therefore leads
            // to "Expected '}'".
            Token rightBrace = tokens.Last();

            if (rightBrace.TokenType != TokenType.CloseBrace)
            {
                throw new SyntaxException("Expected '}'", tokens.RightIndex);
            }

            // Only the tokens strictly between the braces are parsed as statements, and hasBraces
            // true is recorded on the node.
            TokenBlock bodyTokens = tokens.Between(leftBrace, rightBrace);

            var result = InternalCreateBodySyntax(bodyTokens, true, out BodySyntax bodySyntax1);

            syntax = bodySyntax1;

            return result;
        }

        private bool InternalCreateBodySyntax(
            TokenBlock bodyTokens,
            bool hasBraces,
            out BodySyntax bodySyntax)
        {
            // An empty body, such as "{}", still succeeds and produces an empty BodySyntax.
            bodySyntax = new BodySyntax(hasBraces);
            if (bodyTokens.Any())
            {
                IEnumerable<Syntax.Syntax> childSyntaxList = CreateChildSyntaxList(bodyTokens);
                foreach (var child in childSyntaxList)
                {
                    bodySyntax.Add(child, 0, false);
                }
            }

            return true;
        }


    }
}
