using System;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A section of variable declarations: keyword { new Type name { ... } ... }.
    /// </summary>
    public abstract class BaseVariableSectionSyntax : SyntaxNode, IBodyContainer
    {
        protected BaseVariableSectionSyntax(Keyword keyword, BodySyntax body)
        {
            this.Body = body ?? throw new ArgumentNullException(nameof(body));

            this.SyntaxParts.Add(new KeywordSyntax(keyword));
            this.SyntaxParts.AddNewLine();
            this.SyntaxParts.Add(this.Body);
        }

        public BodySyntax Body { get; }
    }
}
