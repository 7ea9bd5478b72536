/*
 * Builds a new-object block: the New keyword, the type identifier and the instance name separated
 * by spaces. An optional parameter list follows, then a newline and an optional body. The two
 * shorter constructors pass no parameter list and, at minimum, an empty body. Only the
 * four-argument form, or an explicit null body, leaves Body null.
 */
using System;
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class NewSyntax : BaseBlockSyntax, IBodyContainer
    {
        public NewSyntax(IdentifierSyntax typeIdentifier, IdentifierSyntax nameIdentifierSyntax) : this(typeIdentifier, nameIdentifierSyntax, new BodySyntax())
        {
        }

        public NewSyntax(IdentifierSyntax typeIdentifier, IdentifierSyntax nameIdentifierSyntax, BodySyntax body) : this(typeIdentifier, nameIdentifierSyntax, null, body)
        {
        }

        public NewSyntax(IdentifierSyntax typeIdentifier, IdentifierSyntax nameIdentifierSyntax, ParameterListSyntax parameterList, BodySyntax body)
        {
            this.NewKeyword = new KeywordSyntax(Keyword.New);
            this.TypeIdentifier = typeIdentifier ?? throw new ArgumentNullException(nameof(typeIdentifier));
            this.NameIdentifier = nameIdentifierSyntax ?? throw new ArgumentNullException(nameof(nameIdentifierSyntax));
            this.ParameterList = parameterList;
            this.Body = body;

            this.SyntaxParts.Add(this.NewKeyword);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.TypeIdentifier);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.NameIdentifier);

            // The parameter list follows the name directly, with no space.
            if (this.ParameterList != null)
            {
                this.SyntaxParts.Add(this.ParameterList);
            }

            // A null body adds neither the newline nor the body, so the node ends at the name or
            // the parameter list.
            if (this.Body != null)
            {
                this.SyntaxParts.AddNewLine();
                this.SyntaxParts.Add(this.Body);
            }

            this.ParameterList = parameterList;
        }

        public KeywordSyntax NewKeyword { get; }
        public IdentifierSyntax TypeIdentifier { get; }
        public IdentifierSyntax NameIdentifier { get; }
        public ParameterListSyntax ParameterList { get; }
        public BodySyntax Body { get; }
    }
}
