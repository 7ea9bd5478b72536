using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates a for loop syntax objects
    /// </summary>
    [Service(typeof(IForLoopSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class ForLoopSyntaxCreator : BaseBranchingSyntaxCreator<ForLoopSyntax>, IForLoopSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="ForLoopSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public ForLoopSyntaxCreator(ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        { }

        #endregion

        #region BaseBranchingSyntaxCreator<ForLoopSyntax> implementation

        /// <summary>
        /// The token type for the for loop keyword
        /// </summary>
        public override TokenType KeywordTokenType => TokenType.ForLoop;

        /// <summary>
        /// Creates the syntax for the branching statement given the specified input parameters and body
        /// </summary>
        /// <param name="inputList">input list syntax</param>
        /// <param name="body">body syntax</param>
        /// <returns>the syntax object</returns>
        public override BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body)
            => new ForLoopSyntax(inputList, body);

        #endregion
    }
}
