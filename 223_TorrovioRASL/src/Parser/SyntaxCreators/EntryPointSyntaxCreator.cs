/*
 * Plugs the entry-point keyword and node type into ParameterizedFunctionSyntaxCreator, which does
 * the parsing. The parsed identifier, parameter declarations, identifier list and body are passed
 * to the EntryPointSyntax constructor in that order.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IEntryPointSyntaxCreator), ServiceType.Transient, SupportedContainers.All)]
    public class EntryPointSyntaxCreator : ParameterizedFunctionSyntaxCreator<EntryPointSyntax>, IEntryPointSyntaxCreator
    {
        public EntryPointSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {
        }

        /// <summary>
        /// High priority, the same as bodies and event handlers.
        /// </summary>
        public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

        protected override TokenType KeywordTokenType => TokenType.EntryPoint;

        protected override ParameterizedFunctionSyntax CreateSyntax(IdentifierSyntax identifierSyntax,
            ParameterListDeclarationSyntax parameterListSyntax,
            IdentifierListSyntax identifierList,
            BodySyntax bodySyntax)
        {
            return new EntryPointSyntax(identifierSyntax, parameterListSyntax, identifierList, bodySyntax);
        }
    }
}
