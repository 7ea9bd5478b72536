/*
 * Base for keyword-introduced functions laid out as keyword, name, parameter list, a line break
 * and a body. Subclasses supply the keyword through CreateKeywordSyntax. The name-only constructor
 * starts with an empty parameter list and a new body.
 */
using System;

namespace Torrovio.RASL.Syntax
{
    public abstract class ParameterizedFunctionSyntax : FunctionSyntax
    {
        protected ParameterizedFunctionSyntax(string functionName)
            : this(new IdentifierSyntax(functionName), new ParameterListDeclarationSyntax(), new BodySyntax(true))
        {
        }

        protected abstract KeywordSyntax CreateKeywordSyntax();

        protected ParameterizedFunctionSyntax(IdentifierSyntax identifier, ParameterListDeclarationSyntax parameterList, BodySyntax body)
        {
            // The abstract keyword factory runs from this base constructor, before the derived
            // constructor body, so overrides must not rely on derived instance state.
            Keyword = CreateKeywordSyntax();
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            ParameterList = parameterList ?? throw new ArgumentNullException(nameof(parameterList));
            Body = body ?? throw new ArgumentNullException(nameof(body));
            SyntaxParts.Add(Keyword);
            SyntaxParts.Add(Identifier);
            SyntaxParts.Add(ParameterList);
            SyntaxParts.Add(TriviaFactory.NewLine);
            SyntaxParts.Add(Body);
        }

        public KeywordSyntax Keyword { get; }

        public IdentifierSyntax Identifier { get; }

        public ParameterListDeclarationSyntax ParameterList { get; }
    }
}
