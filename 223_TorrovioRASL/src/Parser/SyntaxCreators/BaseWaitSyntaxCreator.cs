/*
 * Shared parser for wait-style constructs of the form keyword, parenthesized parameter list,
 * optional bracketed initializer, then body. A subclass supplies only the keyword token type and
 * builds the concrete node from the parsed parameter list and body. Each part is parsed through
 * the factory, and the trivia between parts is captured and reattached so spacing is kept. Because
 * the base type argument is BaseWaitSyntax, every subclass passes that same type as the parent to
 * its children. Nothing is recognized inside a ParameterDeclarationSyntax.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Parser.Services;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    public abstract class BaseWaitSyntaxCreator<T> : BaseSyntaxCreator<Syntax.BaseWaitSyntax>
        where T : Syntax.BaseWaitSyntax
    {
        protected internal abstract TokenType KeywordTokenType { get;  }

        protected internal abstract Syntax.BaseWaitSyntax CreateSyntax(ParameterListSyntax parameterList, BodySyntax bodySyntax);

        protected BaseWaitSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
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

            var firstToken = tokens.First();
            if (firstToken.TokenType != KeywordTokenType)
            {
                return false;
            }

            // The first non-trivia token after the keyword must be '('; the trivia skipped to
            // reach it later becomes the parameter list's leading trivia.
            var openParenthesis = tokens.NextNonTrivia(firstToken, out TokenBlock leadingTrivia);

            if (openParenthesis.TokenType != TokenType.OpenParenthesis)
            {
                return false;
            }

            var closeParenthesis = tokens.NextMatching(openParenthesis);
            // Once the keyword and '(' have matched, the construct is committed, so a missing ')'
            // throws instead of returning false.
            if (closeParenthesis == null)
            {
                throw new SyntaxException("Expected ')'", openParenthesis.RightIndex);
            }

            var parameterListTokens = tokens.BetweenAndIncluding(openParenthesis, closeParenthesis);
            if (!(CreateChildSyntax(parameterListTokens) is ParameterListSyntax parameterList))
            {
                throw new SyntaxException("Expected parameter list syntax.", openParenthesis.Index);
            }

            var bodyTokens = tokens.After(closeParenthesis);

            // If there is no initializer, bodyTokens stays as it was, leading trivia included.
            // That trivia then becomes the body's leading trivia below. Nothing but trivia after
            // ')' throws inside TryCreateInitializer.
            var initializerSyntax = TryCreateInitializer(bodyTokens, out bodyTokens, out var initializerLeadingTrivia);

            // The body is trimmed on both sides because CreateChildSyntax rejects a non-trivia
            // block that still carries trivia.
            var bodyTokenBlock = bodyTokens.TrimTrivia(out var bodyLeadingTrivia, out var bodyTrailingTrivia);
            if (!(CreateChildSyntax(bodyTokenBlock) is BodySyntax bodySyntax))
            {
                throw new SyntaxException("Expected body syntax.", bodyTokenBlock.FirstIndex);
            }
            var childSyntax = CreateSyntax(parameterList, bodySyntax);

            if (initializerSyntax != null)
            {
                // The initializer goes directly after the parameter list, preceded by the trivia
                // that stood before its '['.
                childSyntax.SyntaxParts.InsertAfter(childSyntax.ParameterList, new SyntaxTrivia(initializerLeadingTrivia.ToString()), initializerSyntax);
            }

            childSyntax.ParameterList.ReplaceLeadingTrivia(leadingTrivia.ToString());
            childSyntax.Body.ReplaceLeadingTrivia(bodyLeadingTrivia.ToString());
            childSyntax.Body.ReplaceTrailingTrivia(bodyTrailingTrivia.ToString());

            syntax = childSyntax;

            // We have successfully parsed this
            return true;
        }
    }
}
