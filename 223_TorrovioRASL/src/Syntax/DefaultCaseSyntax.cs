using System;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class DefaultCaseSyntax : SyntaxNode, IBodyContainer
    {
        public DefaultCaseSyntax() : this(new BodySyntax())
        { }

        public DefaultCaseSyntax(BodySyntax body)
        {
            Colon = new ColonToken();
            Body = body ?? throw new ArgumentNullException(nameof(body));

            // Written out like a case: keyword, space, colon, then a line break before the body.
            SyntaxParts.Add(new KeywordSyntax(Keyword.Default));
            SyntaxParts.AddSpace();
            SyntaxParts.Add(Colon);
            SyntaxParts.Add(TriviaFactory.NewLine);
            SyntaxParts.Add(Body);
        }

        public ColonToken Colon { get; }
        public BodySyntax Body { get; }
    }
}
