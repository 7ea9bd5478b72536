/*
 * Builds for-loop syntax from a for-loop block and, once the loop's children are done, adds pushed
 * data for its fittings inside a Yielded event handler in the loop body. The branching base
 * creates the loop itself from the inputs and body. OnProcessingComplete runs afterwards to look
 * up the Index, Initial, Increment and Limit fittings and keep those whose out port pushes data.
 * It then writes their pushed-data syntax into a single Yielded handler that is reused or created
 * on demand.
 */
using Torrovio.RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;
using System;
using System.Linq;
using RaltaRix.Controls;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    /// <summary>
    /// Implements <see cref="IForLoopBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IForLoopBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class ForLoopBlockSyntaxCreator : BranchingBlockSyntaxCreator<ForLoop>, IForLoopBlockSyntaxCreator
    {
        // fitting block names defined on RaltaRix.Controls.ForLoop
        private static readonly string[] mFittingBlocks = new[] { INDEX, INITIAL, INCREMENT, LIMIT };
        /// <summary>
        /// The four fitting names must match the fittings of the ForLoop control. Their order in
        /// mFittingBlocks sets the order in which pushed-data syntax is written.
        /// </summary>
        private const string INDEX = "Index";
        private const string INITIAL = "Initial";
        private const string INCREMENT = "Increment";
        private const string LIMIT = "Limit";

        /// <summary>
        /// Gets a value indicating whether this instance handles child processing.
        /// </summary>
        protected internal override bool HandlesChildProcessing => true;

        /// <summary>
        /// Determines whether this instance handles the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        public override bool HandlesBlock(IConnectionBlock block)
        {
            // A null block returns false instead of throwing.
            return block?.Connectable is ForLoop;
        }

        /// <summary>
        /// Creates the branching syntax.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="body">The body.</param>
        protected override BaseBranchingSyntax CreateBranchingSyntax(ParameterListSyntax inputs, BodySyntax body)
        {
            // Unlike the do-while loop, this passes the inputs to the loop syntax.
            return new ForLoopSyntax(inputs, body);
        }

        /// <summary>
        /// This method is called by <see cref="M:Torrovio.RASL.Design.BlockSyntaxCreators.BaseBlockSyntaxCreator`1.CreateBlockSyntax(RaltaRix.Automation.Design.IConnectionBlock,Torrovio.RASL.Syntax.BodySyntax)" /> after all child elements of the block have been processed.
        /// This method gives a creator the chance to insert syntax into the <see cref="T:Torrovio.RASL.Syntax.BaseBranchingSyntax" /> body.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="branchingSyntax">The branching syntax.</param>
        /// <param name="parentBodySyntax">The parent body syntax.</param>
        /// <remarks>
        /// Code created after this method is called will immediately follow
        /// the code created for this block in the controls source file.
        /// </remarks>
        protected internal override void OnProcessingComplete(IConnectionBlock block, BaseBranchingSyntax branchingSyntax, BodySyntax parentBodySyntax)
        {
            IFittingBlock[] fittingsWithData = GetFittingBlocksWithPushedData(block);
            // The Yielded handler is looked up or created only when at least one fitting pushes
            // data, so loops without pushed data get no handler.
            if (fittingsWithData.Length > 0)
            {
                EventHandlerSyntax yieldedEventHandler = GetYieldedEventHandler(branchingSyntax);

                // Type proxy syntax is added once per call, before any fitting's pushed data.
                BlockSyntaxHelper.CreateTypeProxySyntax(block, yieldedEventHandler.Body);

                foreach (IFittingBlock fittingBlock in fittingsWithData)
                {
                    // For example, if only Index and Limit push data, the handler body gets
                    // Index's pushed data, a blank line, then Limit's, then a blank line.
                    BlockSyntaxHelper.CreatePushedDataSyntax(
                        fittingBlock.OutPort,
                        yieldedEventHandler.Body);

                    yieldedEventHandler.Body.AddNewLine();
                }
            }

            // The base implementation still runs after the Yielded handler is filled.
            base.OnProcessingComplete(block, branchingSyntax, parentBodySyntax);
        }

        /// <summary>
        /// Gets the fitting blocks with pushed data.
        /// </summary>
        /// <param name="block">The block.</param>
        private IFittingBlock[] GetFittingBlocksWithPushedData(IConnectionBlock block)
        {
            // Fittings are looked up by name, then filtered by whether their out port pushes data.
            return mFittingBlocks.Select(name => BlockSyntaxHelper.GetFitting(block, name))
                .Where(fb => BlockSyntaxHelper.IsDataPushedFromPort(fb.OutPort)).ToArray();
        }

        /// <summary>
        /// Gets the existing yielded event handler or creates a new one if one does not exist.
        /// </summary>
        /// <param name="branchingSyntax">The branching syntax of the for loop.</param>
        private EventHandlerSyntax GetYieldedEventHandler(BaseBranchingSyntax branchingSyntax)
        {
            // SingleOrDefault expects at most one Yielded handler among the body's top-level
            // parts; more than one throws InvalidOperationException.
            EventHandlerSyntax foundEventHandler = branchingSyntax.Body.SyntaxParts
                .SingleOrDefault(s => s is EventHandlerSyntax handler && handler.EventName == "Yielded") as EventHandlerSyntax;

            if (foundEventHandler == null)
            {
                // A new handler is appended to the end of the loop body, followed by a blank line,
                // and later calls reuse it instead of adding another.
                foundEventHandler = new EventHandlerSyntax("Yielded");
                branchingSyntax.Body.Add(foundEventHandler);
                branchingSyntax.Body.AddNewLine();
            }

            return foundEventHandler;
        }
    }
}
