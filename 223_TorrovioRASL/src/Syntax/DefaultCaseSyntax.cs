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

            // Written out as keyword, colon, then a line break before the body.
            SyntaxParts.Add(new KeywordSyntax(Keyword.Default));
            SyntaxParts.Add(Colon);
            SyntaxParts.Add(TriviaFactory.NewLine);
            SyntaxParts.Add(Body);
        }

        public ColonToken Colon { get; }
        public BodySyntax Body { get; }
    }
}
