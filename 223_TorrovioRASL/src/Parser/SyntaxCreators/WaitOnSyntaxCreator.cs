/*
 * Plugs the WaitOn keyword into BaseBranchingSyntaxCreator: it names TokenType.WaitOn as its
 * keyword and builds a WaitOnSyntax from the input list and body handed to CreateSyntax.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IWaitOnSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class WaitOnSyntaxCreator : BaseBranchingSyntaxCreator<WaitOnSyntax>, IWaitOnSyntaxCreator
    {
        public WaitOnSyntaxCreator(Services.ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override TokenType KeywordTokenType
        {
            get { return TokenType.WaitOn; }
        }

        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
        {
            return new WaitOnSyntax(inputList, body);
        }
    }
}
