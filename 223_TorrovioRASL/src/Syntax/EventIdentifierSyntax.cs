/*
 * Models a parenthesized event identifier that may be followed by comma-separated parameter names
 * inside the same parentheses. AddParameterName inserts each name just before the closing
 * parenthesis. GetParameterNames recovers the names by scanning the parts that come after the
 * event identifier.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RASL.Syntax
{
    public class EventIdentifierSyntax : SyntaxNode
    {
        public EventIdentifierSyntax(string eventIdentifier) : this(new IdentifierSyntax(eventIdentifier))
        {
        }

        public EventIdentifierSyntax(IdentifierSyntax identifier)
        {
            this.OpenParentheses = new OpenParenthesesToken();
            this.CloseParentheses = new CloseParenthesesToken();
            this.Identifier = identifier;

            this.SyntaxParts.Add(this.OpenParentheses);
            this.SyntaxParts.Add(this.Identifier);
            this.SyntaxParts.Add(this.CloseParentheses);
        }

        public OpenParenthesesToken OpenParentheses { get; }
        public CloseParenthesesToken CloseParentheses { get; }
        public IdentifierSyntax Identifier { get; }

        public void AddParameterName(string parameterName)
        {
            // Blank or whitespace names are rejected before any part is inserted.
            if (string.IsNullOrWhiteSpace(parameterName)) throw new ArgumentException(nameof(parameterName));

            // The comma, space and name go in at the current close-parenthesis index, which then
            // moves three places right. Names therefore keep call order: adding x then y yields
            // (Evt, x, y).
            var indexOfCloseParens = this.SyntaxParts.IndexOf(this.CloseParentheses);

            this.SyntaxParts.Insert(indexOfCloseParens, new CommaToken());
            this.SyntaxParts.Insert(indexOfCloseParens + 1, TriviaFactory.Space);
            this.SyntaxParts.Insert(indexOfCloseParens + 2, new IdentifierSyntax(parameterName));
        }

        public IEnumerable<string> GetParameterNames()
        {
            var passedIdentifier = false;

            // Only identifiers seen after the event identifier are yielded. Comma, space and
            // parenthesis parts are skipped by the type test.
            foreach (Syntax syntax in this.SyntaxParts)
            {
                if (syntax == this.Identifier) passedIdentifier = true;
                else if (passedIdentifier)
                {
                    if (syntax is IdentifierSyntax identifier)
                    {
                        yield return identifier.Value;
                    }
                }
            }
        }
    }
}
