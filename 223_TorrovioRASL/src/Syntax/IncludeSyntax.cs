/*
 * Include statement node holding the Include keyword followed by the included identifier.
 */
using System;
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class IncludeSyntax : StatementSyntax
    {
        public IncludeSyntax(string identifierName) : this(new IdentifierSyntax(identifierName))
        {
        }

        public IncludeSyntax(IdentifierSyntax identifierSyntax)
        {
            this.IncludeKeyword = new KeywordSyntax(Parser.Keyword.Include);
            // A null identifier throws before any part is added.
            this.IncludeIdentifier = identifierSyntax ?? throw new ArgumentNullException(nameof(identifierSyntax));

            // No space part is added between the keyword and the identifier. KeywordSyntax reports
            // RequiresSpace as true.
            this.SyntaxParts.Add(this.IncludeKeyword);
            this.SyntaxParts.Add(this.IncludeIdentifier);
        }

        public KeywordSyntax IncludeKeyword { get; }

        public IdentifierSyntax IncludeIdentifier { get; }
    }
}
