/*
 * Plugs the WaitAny keyword into BaseWaitSyntaxCreator: it names TokenType.WaitAny as the keyword
 * it handles and wraps the parameter list and body handed to CreateSyntax in a new WaitAnySyntax.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IWaitAnySyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class WaitAnySyntaxCreator : BaseWaitSyntaxCreator<WaitAnySyntax>, IWaitAnySyntaxCreator
    {
        public WaitAnySyntaxCreator(Services.ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        protected internal override TokenType KeywordTokenType
        {
            get { return TokenType.WaitAny; }
        }

        protected internal override BaseWaitSyntax CreateSyntax(ParameterListSyntax parameterList, BodySyntax bodySyntax)
        {
            return new WaitAnySyntax(parameterList, bodySyntax);
        }
    }
}
