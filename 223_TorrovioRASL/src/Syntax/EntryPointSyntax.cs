/*
 * Builds the entry-point function node. The parameterized function base supplies the identifier,
 * parameter list and body, and this class adds EntryPointKeywordSyntax as the keyword through
 * CreateKeywordSyntax. An optional list of exit-point identifiers is spliced into the base's
 * syntax parts after the parameter list, framed as space, colon, space, list.
 */
using System.Linq;
using Torrovio.RASL;
using Torrovio.RASL.Parser;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class EntryPointSyntax : ParameterizedFunctionSyntax
    {
        public EntryPointSyntax(string functionName)
            : base(functionName)
        {
        }

        public EntryPointSyntax(IdentifierSyntax identifier, ParameterListDeclarationSyntax parameterList, BodySyntax body)
            : this(identifier, parameterList, null, body)
        {
        }

        public EntryPointSyntax(IdentifierSyntax identifier, ParameterListDeclarationSyntax parameterList, IdentifierListSyntax exitPointIdentifiers, BodySyntax body)
            : base(identifier, parameterList, body)
        {
            this.ExitPointIdentifiers = exitPointIdentifiers;

            // ColonToken and ExitPointIdentifiers both stay null when no exit points are given, as
            // with the name-only and three-argument constructors, so callers must check before
            // use.
            if (this.ExitPointIdentifiers != null)
            {
                this.ColonToken = new ColonToken();
                Syntax syntax = this.SyntaxParts.FirstOrDefault(s => s is ParameterListDeclarationSyntax);
                this.SyntaxParts.InsertAfter(syntax, TriviaFactory.Space, this.ColonToken, TriviaFactory.Space, this.ExitPointIdentifiers);
            }
        }

        public IdentifierListSyntax ExitPointIdentifiers { get; }

        public ColonToken ColonToken { get; }

        protected override KeywordSyntax CreateKeywordSyntax()
        {
            return new EntryPointKeywordSyntax();
        }
    }
}
