/*
 * Builds a case clause laid out as the case keyword, identifier and colon separated by spaces,
 * then a newline and the body; the one-argument constructor supplies an empty body.
 */
using System;

namespace Torrovio.RASL.Syntax
{
    public class CaseSyntax : SyntaxNode, IBodyContainer
    {
        public CaseSyntax(IdentifierSyntax identifier) : this(identifier, new BodySyntax())
        { }

        public CaseSyntax(IdentifierSyntax identifier, BodySyntax body)
        {
            CaseKeyword = new CaseKeywordSyntax();
            Identifier = identifier;
            Colon = new ColonToken();
            // A null body throws here rather than being replaced, while the identifier is stored
            // and added as given.
            Body = body ?? throw new ArgumentNullException("body");

            SyntaxParts.Add(CaseKeyword);
            SyntaxParts.AddSpace();
            SyntaxParts.Add(Identifier);
            SyntaxParts.AddSpace();
            SyntaxParts.Add(Colon);
            SyntaxParts.Add(TriviaFactory.NewLine);
            SyntaxParts.Add(Body);
        }

        public CaseKeywordSyntax CaseKeyword { get; }
        public IdentifierSyntax Identifier { get; }
        public ColonToken Colon { get; }
        public BodySyntax Body { get; }
    }
}
