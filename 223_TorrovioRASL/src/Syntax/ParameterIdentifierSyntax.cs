/*
 * Builds a syntax node for an identifier followed by a bracketed parameter, such as name[param],
 * with an optional trailing dot and sub-member, such as name[param].member. Every constructor ends
 * in the four-argument one. It checks the two identifiers for null and records the parts in the
 * order they are emitted.
 */
using System;

namespace Torrovio.RASL.Syntax 
{

    /// <summary>
    /// Syntax node representing an identifier with a bracketed parameter
    /// </summary>
    public class ParameterIdentifierSyntax : SyntaxNode
    {

        /// <summary>
        /// Each string is wrapped in a new IdentifierSyntax, and no sub-member is set.
        /// </summary>
        public ParameterIdentifierSyntax(string identifierName, string parameterName)
            : this(new IdentifierSyntax(identifierName), new IdentifierSyntax(parameterName)) { }

        public ParameterIdentifierSyntax(string identifierName, string parameterName, Syntax subMemberSyntax)
            : this(new IdentifierSyntax(identifierName), new IdentifierSyntax(parameterName), subMemberSyntax) { }

        public ParameterIdentifierSyntax(IdentifierSyntax identifierSyntax, IdentifierSyntax parameterIdentifierSyntax)
            : this(identifierSyntax, parameterIdentifierSyntax, null) { }

        public ParameterIdentifierSyntax(
            IdentifierSyntax identifierSyntax, 
            IdentifierSyntax parameterIdentifierSyntax, 
            Syntax subMemberSyntax)
        {
            // Both identifiers are required and throw on null; only the sub-member may be null.
            Identifier = identifierSyntax ?? throw new ArgumentNullException(nameof(identifierSyntax));
            ParameterIdentifier = parameterIdentifierSyntax ?? throw new ArgumentNullException(nameof(parameterIdentifierSyntax));
            SubMemberSyntax = subMemberSyntax;

            OpenBracket = new OpenBracketToken();
            CloseBracket = new CloseBracketToken();

            // The order of these adds fixes the output order, so the names "a" and "b" produce the
            // sequence a [ b ].
            SyntaxParts.Add(Identifier);
            SyntaxParts.Add(OpenBracket);
            SyntaxParts.Add(ParameterIdentifier);
            SyntaxParts.Add(CloseBracket);

            // The dot and sub-member are appended only when a sub-member is given, turning a[b]
            // into a[b].c.
            if (subMemberSyntax != null)
            {
                SyntaxParts.Add(new DotToken());
                SyntaxParts.Add(subMemberSyntax);
            }
        }

        public IdentifierSyntax Identifier { get; }
        public IdentifierSyntax ParameterIdentifier { get; }
        public OpenBracketToken OpenBracket { get; }
        public CloseBracketToken CloseBracket { get; }
        public Syntax SubMemberSyntax { get; }
    }

}
