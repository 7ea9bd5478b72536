/*
 * Plugs the WhileLoop keyword into BaseBranchingSyntaxCreator, naming TokenType.WhileLoop as the
 * keyword it handles.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IWhileLoopSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class WhileLoopSyntaxCreator : BaseBranchingSyntaxCreator<WhileLoopSyntax>, IWhileLoopSyntaxCreator
    {
        public WhileLoopSyntaxCreator(Services.ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override TokenType KeywordTokenType
        {
            get { return TokenType.WhileLoop; }
        }

        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
        {
            // Only the body reaches WhileLoopSyntax; the input list the base class supplies is not
            // passed on.
            return new WhileLoopSyntax(body);
        }
    }
}
