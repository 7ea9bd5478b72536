/*
 * Builds an event handler node from the on keyword, a space, the parenthesized event identifier
 * and a body. EventName is read back from the identifier inside those parentheses.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL.Parser;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class EventHandlerSyntax : FunctionSyntax
    {
        public EventHandlerSyntax(string eventName) : this(new EventIdentifierSyntax(eventName), null)
        {
        }

        public EventHandlerSyntax(EventIdentifierSyntax eventIdentifier, BodySyntax body)
        {
            this.OnKeyword = new KeywordSyntax(Keyword.On);
            this.EventIdentifier = eventIdentifier ?? throw new ArgumentNullException(nameof(eventIdentifier));
            // A missing body is replaced by new BodySyntax(true), so Body is never null. The
            // name-only constructor always takes this path.
            this.Body = body ?? new BodySyntax(true);

            this.SyntaxParts.Add(this.OnKeyword);
            this.SyntaxParts.Add(TriviaFactory.Space);
            this.SyntaxParts.Add(this.EventIdentifier);
            this.SyntaxParts.Add(this.Body);

            // Force the new lines back on as this is really a constructor
            this.EventIdentifier.ReplaceTrailingTrivia(TriviaFactory.NewLine);
        }

        public KeywordSyntax OnKeyword { get; }
        public EventIdentifierSyntax EventIdentifier { get; }
        public string EventName => this.EventIdentifier.Identifier.Value;
    }
}
