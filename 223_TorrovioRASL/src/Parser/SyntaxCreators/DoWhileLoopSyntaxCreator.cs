/*
 * Plugs the do-while keyword and node construction into BaseBranchingSyntaxCreator, which does the
 * parsing.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IDoWhileLoopSyntaxCreator), ServiceType.SingleInstance, SupportedContainers.All)]
    public class DoWhileLoopSyntaxCreator : BaseBranchingSyntaxCreator<WhileLoopSyntax>, IDoWhileLoopSyntaxCreator
    {
        public DoWhileLoopSyntaxCreator(Services.ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        {
        }

        public override TokenType KeywordTokenType => TokenType.DoWhileLoop;

        /// <summary>
        /// The parsed parameter list is not used; the do-while node is built from the body alone.
        /// </summary>
        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
        {
            return new DoWhileLoopSyntax(body);
        }
    }
}
