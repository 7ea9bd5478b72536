/*
 * Creates the syntax for a do-while loop block. The shared branching base supplies the inputs and
 * body, and this creator only chooses the loop syntax type.
 */
using Torrovio.Controls;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    /// <summary>
    /// Implements <see cref="IDoWhileLoopBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IDoWhileLoopBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class DoWhileLoopBlockSyntaxCreator : BranchingBlockSyntaxCreator<DoWhileLoop>, IDoWhileLoopBlockSyntaxCreator
    {
        /// <summary>
        /// Creates the branching syntax.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="body">The body.</param>
        protected override BaseBranchingSyntax CreateBranchingSyntax(ParameterListSyntax inputs, BodySyntax body)
        {
            // The loop syntax is built from the body alone.
            return new DoWhileLoopSyntax(body);
        }
    }
}
