/*
 * Plugs the WaitForDownloads keyword into BaseBranchingSyntaxCreator: it names
 * TokenType.WaitForDownloads as the keyword it handles and builds a WaitForDownloadsSyntax from
 * both the input list and the body handed to CreateSyntax.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IWaitForDownloadsSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class WaitForDownloadsSyntaxCreator : BaseBranchingSyntaxCreator<WaitForDownloadsSyntax>, IWaitForDownloadsSyntaxCreator
    {
        public WaitForDownloadsSyntaxCreator(Services.ISyntaxFactory syntaxFactory) 
            : base(syntaxFactory)
        {
        }

        public override TokenType KeywordTokenType
        {
            get { return TokenType.WaitForDownloads; }
        }

        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
        {
            return new WaitForDownloadsSyntax(inputList, body);
        }
    }
}
