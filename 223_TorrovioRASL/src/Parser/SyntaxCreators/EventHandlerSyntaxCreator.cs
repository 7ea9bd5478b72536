/*
 * Parses an event handler of the form on, parenthesized event identifier, body. The parenthesized
 * part is parsed through the factory with EventHandlerSyntax as the parent type, the only parent
 * EventIdentifierSyntaxCreator accepts. The body goes through the factory too, so
 * BodySyntaxCreator handles it when it is braced. The trivia before the parentheses and before the
 * body is reattached. Nothing is recognized inside a ParameterDeclarationSyntax.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IEventHandlerSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class EventHandlerSyntaxCreator : BaseSyntaxCreator<Syntax.EventHandlerSyntax>, IEventHandlerSyntaxCreator
    {
        public EventHandlerSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {

        }

        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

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

            Token firstToken = tokens.First();
            if (firstToken.TokenType != TokenType.On)
            {
                return false;
            }

            var openParen = tokens.Next(firstToken, TokenType.OpenParenthesis);
            // Returning false here, instead of throwing, leaves an on without '(' free for other
            // creators.
            if (openParen?.TokenType != TokenType.OpenParenthesis)
            {
                return false;
            }

            // The trivia before '(' becomes the event identifier's leading trivia.
            var leadingTrivia = tokens.GetLeadingTrivia(openParen);

            var closeParen = tokens.Next(openParen, TokenType.CloseParenthesis);
            if (closeParen == null)
            {
                throw new SyntaxException("Expected ')'", openParen.RightIndex);
            }

            var eventIdentifierTokens = tokens.BetweenAndIncluding(openParen, closeParen).TrimTrivia(out TokenBlock trailingTrivia, out TokenBlock leadingTrivia2);

            // The parentheses are kept in the block because EventIdentifierSyntaxCreator requires
            // '(' as its first token.
            if (!(CreateChildSyntax(eventIdentifierTokens) is EventIdentifierSyntax eventIdentifierSyntax))
            {
                throw new SyntaxException("Expected event identifier.", eventIdentifierTokens.FirstIndex);
            }

            // The body is taken as everything after ')' with leading trivia moved aside, so the
            // body must end the input with no trailing trivia.
            var eventBodyTokens = tokens.After(closeParen).TrimLeadingTrivia(out var eventBodyLeadingTrivia);

            if (!(CreateChildSyntax(eventBodyTokens) is BodySyntax bodySyntax))
            {
                throw new SyntaxException("Expected event handler body.", eventBodyTokens.FirstIndex);
            }

            var eventHandlerSyntax = new EventHandlerSyntax(eventIdentifierSyntax, bodySyntax);
            eventHandlerSyntax.EventIdentifier.ReplaceLeadingTrivia(leadingTrivia.ToString());
            eventHandlerSyntax.Body.ReplaceLeadingTrivia(eventBodyLeadingTrivia.ToString());

            syntax = eventHandlerSyntax;

            // We have successfully parsed this
            return true;
        }
    }
}
