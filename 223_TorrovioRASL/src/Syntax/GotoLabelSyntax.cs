/*
 * Label target node rendered as the at token followed directly by the identifier, with no space
 * between.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class GotoLabelSyntax : SyntaxNode
    {
        public GotoLabelSyntax(string identifierName) : this(new IdentifierSyntax(identifierName))
        {
        }

        public GotoLabelSyntax(IdentifierSyntax identifier)
        {
            this.AtToken = new AtToken();
            // A null identifier throws before any part is added.
            this.Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            this.SyntaxParts.Add(this.AtToken);
            this.SyntaxParts.Add(this.Identifier);
        }

        public AtToken AtToken { get; }
        public IdentifierSyntax Identifier { get; }
    }
}
