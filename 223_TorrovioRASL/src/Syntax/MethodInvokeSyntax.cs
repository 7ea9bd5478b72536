/*
 * Method invocation node made of the identifier followed directly by its parameter list.
 */
using System;

namespace Torrovio.RASL.Syntax
{
    public class MethodInvokeSyntax : MemberAccessSyntax
    {
        public MethodInvokeSyntax(string identifierName) : this(new IdentifierSyntax(identifierName), null)
        {
        }

        public MethodInvokeSyntax(IdentifierSyntax identifierSyntax, ParameterListSyntax parameterListSyntax)
        {
            this.Identifier = identifierSyntax ?? throw new ArgumentNullException(nameof(identifierSyntax));
            // A null list becomes a new empty ParameterListSyntax, so Parameters is never null.
            // The name-only constructor always does this.
            this.Parameters = parameterListSyntax ?? new ParameterListSyntax();

            this.SyntaxParts.Add(this.Identifier);
            this.SyntaxParts.Add(this.Parameters);
        }

        public override IdentifierSyntax Identifier { get; }

        public ParameterListSyntax Parameters { get; }
    }
}
