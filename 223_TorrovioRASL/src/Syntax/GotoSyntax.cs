/*
 * Goto statement node made of the goto keyword, a space, and then the target identifier.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class GotoSyntax : SyntaxNode
    {
        public GotoSyntax(string identifierName) : this(new IdentifierSyntax(identifierName))
        {
        }

        public GotoSyntax(IdentifierSyntax identifier)
        {
            this.Keyword = new GotoKeywordSyntax();
            // A null identifier throws ArgumentNullException. The string constructor wraps its
            // name in a new IdentifierSyntax first.
            this.Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));

            this.SyntaxParts.Add(this.Keyword);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.Identifier);
        }

        public GotoKeywordSyntax Keyword { get; }
        public IdentifierSyntax Identifier { get; }
    }
}
