/*
 * Member-access node rendered as an identifier, empty parentheses, a dot and a second identifier,
 * as in name().param. Both identifiers are required.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class InvokeReferenceSyntax : MemberAccessSyntax
    {
        public InvokeReferenceSyntax(string identifierName, string paramName) : this(new IdentifierSyntax(identifierName), new IdentifierSyntax(paramName))
        {
        }

        public InvokeReferenceSyntax(IdentifierSyntax identifierSyntax, IdentifierSyntax paramIdentifierSyntax)
        {
            this.Identifier = identifierSyntax ?? throw new ArgumentNullException(nameof(identifierSyntax));
            this.ParameterIdentifier = paramIdentifierSyntax ?? throw new ArgumentNullException(nameof(paramIdentifierSyntax));
            this.OpenParentheses = new OpenParenthesesToken();
            this.CloseParentheses = new CloseParenthesesToken();
            this.IdentifierDot = new DotToken();

            // The parentheses are always empty because no argument list is ever added. The parts
            // are exactly these five, in this order.
            this.SyntaxParts.Add(this.Identifier);
            this.SyntaxParts.Add(this.OpenParentheses);
            this.SyntaxParts.Add(this.CloseParentheses);
            this.SyntaxParts.Add(this.IdentifierDot);
            this.SyntaxParts.Add(this.ParameterIdentifier);
        }

        /// <summary>
        /// This overrides the base Identifier, so the inherited CastTypeName comes from this first
        /// identifier, not from ParameterIdentifier.
        /// </summary>
        public override IdentifierSyntax Identifier { get; }
        public IdentifierSyntax ParameterIdentifier { get; }
        public OpenParenthesesToken OpenParentheses { get; }
        public CloseParenthesesToken CloseParentheses { get; }
        public DotToken IdentifierDot { get; }
    }
}
