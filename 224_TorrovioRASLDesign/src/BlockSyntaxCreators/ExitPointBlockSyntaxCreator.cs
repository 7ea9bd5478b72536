/*
 * Emits the statements for an exit point block. It writes one assignment per incoming data link
 * into an output parameter of the entry point, then an exit statement if execution flows into the
 * block. The number of exit point blocks in the session document decides both the parameter path
 * and whether the exit statement names the exit point. Each assignment is registered in the
 * session for the exit block and for the block supplying the data.
 */
using System.Linq;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = global::Torrovio.RASL.Syntax.Syntax;

    /// <summary>
    /// Implements <see cref="IExitPointBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IExitPointBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class ExitPointBlockSyntaxCreator : BaseBlockSyntaxCreator<ExitPoint>, IExitPointBlockSyntaxCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitPointBlockSyntaxCreator"/> class.
        /// </summary>
        /// <param name="blockIdentifierResolutionService">The block identifier resolution service.</param>
        public ExitPointBlockSyntaxCreator(IBlockIdentifierResolutionService blockIdentifierResolutionService)
        {
            mBlockIdentifierResolutionService = blockIdentifierResolutionService;
        }

        /// <summary>
        /// Internals the create block syntax.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            // Counted over the whole document, not just this block's links.
            var useMultiOutputExitPoints = Session.Document.GetBlocks().Count(b => b is IExitPointBlock) > 1;
            IExitPointBlock exitPointBlock = (IExitPointBlock)block;

            foreach (IAutomationLink incomingLink in block.IncomingLinks.Where(l => l.IsDataLink))
            {
                // For example, entry point Main with exit point Failed gives Main.Failed when
                // there are several exit points, and Main when there is only one.
                string parameterPath = 
                    useMultiOutputExitPoints 
                    ? exitPointBlock.EntryPointName + "." + exitPointBlock.ExitPointName
                    : exitPointBlock.EntryPointName;

                var returnAssignmentSyntax = new ParameterIdentifierSyntax(
                    parameterPath,
                    mBlockIdentifierResolutionService.GetPortMemberName(incomingLink.ToConnectionPort));

                // The value is taken from the connected port that the link enters.
                Syntax returnValueSyntax = BlockSyntaxHelper.GetAssignmentSyntax(incomingLink.ToConnectionPort);

                var assignmentSyntax = new AssignmentSyntax(returnAssignmentSyntax, returnValueSyntax);
                assignmentSyntax.AddEndOfStatement();

                assignmentSyntax.AssignmentToken.ReplaceLeadingTrivia(TriviaFactory.Space);
                assignmentSyntax.AssignmentToken.ReplaceTrailingTrivia(TriviaFactory.Space);

                bodySyntax.Add(assignmentSyntax);

                // Registering the same assignment under both blocks ties it to each of them in the
                // session.
                Session.AddSyntax(block, assignmentSyntax);

                // A link without a source port or block registers the assignment only under the
                // exit block.
                IConnectionBlock dataSourceBlock = incomingLink.FromConnectionPort?.ConnectionBlock;

                if (dataSourceBlock != null)
                {
                    Session.AddSyntax(dataSourceBlock, assignmentSyntax);
                }
            }

            ExitPointSyntax exitPointSyntax = null;

            // Without an incoming execution link no exit statement is emitted and the method
            // returns null.
            if (block.IncomingLinks.Any(l => l.IsExecutionLink))
            {
                int exitPointCount = Session.Document.GetBlocks().Count(b => b is IExitPointBlock);
                // With a single exit point the exit statement is unnamed; with several it carries
                // this block's exit point name.
                if (exitPointCount == 1)
                {
                    exitPointSyntax = new ExitPointSyntax();
                }
                else
                {
                    exitPointSyntax = new ExitPointSyntax(exitPointBlock.ExitPointName);
                }

                exitPointSyntax.AddEndOfStatement();
                bodySyntax.Add(exitPointSyntax);
            }

            return exitPointSyntax;
        }

        private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
    }
}
