/*
 * Parses the parenthesized list after on: the first comma-separated item is the event identifier,
 * and each later item adds a parameter name. Only blocks whose parent is EventHandlerSyntax are
 * accepted, so these lists are never mistaken for other parenthesized syntax. The trivia inside
 * the parentheses is kept: the trivia before the first item follows '(', and the trivia after the
 * last item precedes ')'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IEventIdentifierSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class EventIdentifierSyntaxCreator : BaseSyntaxCreator<Syntax.EventIdentifierSyntax>, IEventIdentifierSyntaxCreator
    {
        public EventIdentifierSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {

        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

        protected internal override bool TryCreateInternal(
            TokenBlock tokens,
            Type parentSyntaxType,
            out Syntax.Syntax syntax)
        {
            syntax = null;
            // Tied to the caller: EventHandlerSyntaxCreator passes its own SyntaxType, which is
            // the only parent accepted here.
            if (parentSyntaxType != typeof(EventHandlerSyntax))
            {
                return false;
            }

            Token openParenthesis = tokens.First();
            if (openParenthesis.TokenType != TokenType.OpenParenthesis)
            {
                return false;
            }

            Token closeParenthesis = tokens.Next(openParenthesis, TokenType.CloseParenthesis);
            if (closeParenthesis == null)
            {
                throw new SyntaxException("Expected ')'", openParenthesis.RightIndex);
            }

            var contents = tokens.Between(openParenthesis, closeParenthesis);

            // Example: "(Click, sender, args)" splits into "Click", " sender" and " args". Click
            // becomes the identifier, and sender and args are added as parameter names.
            List<TokenBlock> eventTokenList = contents.Split(TokenType.Comma).ToList();
            if (eventTokenList.Count == 0)
            {
                throw new SyntaxException("Expected identifier.", openParenthesis.RightIndex);
            }

            var identifierTokens = eventTokenList[0].TrimTrivia(out TokenBlock leadingTrivia, out TokenBlock trailingTrivia3);
            // Only the trailing trivia of the last item is kept, to go before ')'. With a single
            // item, that is the same item as the identifier.
            eventTokenList.Last().TrimTrivia(out var _, out TokenBlock trailingTrivia);

            // The first item must parse as an IdentifierSyntax, or the whole list is an error.
            if (!(CreateChildSyntax(identifierTokens) is IdentifierSyntax identifierSyntax))
            {
                throw new SyntaxException("Expected identifier.", identifierTokens.FirstIndex);
            }

            var eventIdentifier = new EventIdentifierSyntax(identifierSyntax);
            eventIdentifier.OpenParentheses.ReplaceTrailingTrivia(leadingTrivia.ToString());
            eventIdentifier.CloseParentheses.ReplaceLeadingTrivia(trailingTrivia.ToString());

            for (int i = 1; i < eventTokenList.Count; i++)
            {
                // Only the first token of each later item is used; items that are empty or only
                // whitespace are skipped.
                var tokenBlock = eventTokenList[i].TrimTrivia(out var _, out TokenBlock _);
                var firstToken = tokenBlock.FirstOrDefault();

                var parameterName = firstToken?.Value;
                if (!string.IsNullOrWhiteSpace(parameterName))
                {
                    eventIdentifier.AddParameterName(parameterName);
                }
            }

            syntax = eventIdentifier;

            // We have successfully parsed this
            return true;
        }
    }
}
