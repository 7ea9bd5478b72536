/*
 * Binds the ListLoop keyword token to a ListLoopSyntax node. CreateSyntax receives an
 * already-parsed input parameter list and body and only wraps them; all keyword matching and token
 * splitting is inherited from BaseBranchingSyntaxCreator.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IListLoopSyntaxCreator), Type = ServiceType.Prototype)]
    public class ListLoopSyntaxCreator : BaseBranchingSyntaxCreator<ListLoopSyntax>, IListLoopSyntaxCreator
    {
        public ListLoopSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override TokenType KeywordTokenType
        {
            get { return TokenType.ListLoop; }
        }

        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
        {
            return new ListLoopSyntax(inputList, body);
        }
    }
}
