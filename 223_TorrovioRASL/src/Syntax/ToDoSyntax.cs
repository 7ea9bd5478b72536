using System;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class ToDoSyntax : BaseBlockSyntax
    {
        public ToDoSyntax(IdentifierSyntax identifier, ParameterListDeclarationSyntax parameters, InitializerSyntax initializer)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            ParameterList = parameters ?? throw new ArgumentNullException(nameof(parameters));
            Initializer = initializer ?? throw new ArgumentNullException(nameof(initializer));
            // Keyword comes from a property initializer, which runs before this constructor body,
            // so it is already set when added here.
            SyntaxParts.Add(Keyword);
            SyntaxParts.Add(Identifier);
            SyntaxParts.Add(ParameterList);
            SyntaxParts.AddSpace();
            SyntaxParts.Add(Initializer);
        }

        public KeywordSyntax Keyword { get; } = new KeywordSyntax(Parser.Keyword.Todo);

        public IdentifierSyntax Identifier { get; }

        public ParameterListDeclarationSyntax ParameterList { get; }

        public InitializerSyntax Initializer { get; }
    }
}
