/*
 * Generates syntax for list-loop blocks. The shared branching logic receives a ListLoopSyntax to
 * wrap the inputs and body. Once the branch body has been built, any data pushed from the loop's
 * "Item" fitting is wired into an ItemYielded event handler inside that body, before the base
 * completion step runs.
 */
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls;
using RaltaRix.Controls.Design.ConnectionBlocks;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    [Service(typeof(IListLoopBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class ListLoopBlockSyntaxCreator : BranchingBlockSyntaxCreator<ListLoop>, IListLoopBlockSyntaxCreator
    {
        /// <summary>
        /// Only ListLoopBlock instances are claimed by this creator.
        /// </summary>
        public override bool HandlesBlock(IConnectionBlock block) => block is ListLoopBlock;

        protected override BaseBranchingSyntax CreateBranchingSyntax(ParameterListSyntax inputs, BodySyntax body)
        {
            return new ListLoopSyntax(inputs, body);
        }

        protected internal override void OnProcessingComplete(IConnectionBlock block, BaseBranchingSyntax branchingSyntax, BodySyntax parentBodySyntax)
        {
            IFittingBlock fitting = BlockSyntaxHelper.GetFitting(block, "Item");
            // The handler is only needed when the Item fitting's out port pushes data, so loops
            // without that data get no ItemYielded handler at all.
            if (BlockSyntaxHelper.IsDataPushedFromPort(fitting.OutPort))
            {
                // An existing ItemYielded handler is reused, so repeated completion passes append
                // to one handler instead of creating duplicates. SingleOrDefault throws if the
                // body already holds two such handlers.
                EventHandlerSyntax eventHandlerSyntax = branchingSyntax.Body.SyntaxParts.SingleOrDefault((Torrovio.RASL.Syntax.Syntax s) => s is EventHandlerSyntax { EventName: "ItemYielded" }) as EventHandlerSyntax;
                if (eventHandlerSyntax == null)
                {
                    eventHandlerSyntax = new EventHandlerSyntax("ItemYielded");
                    branchingSyntax.Body.Add(eventHandlerSyntax, startNewLine: true);
                    branchingSyntax.Body.AddNewLine();
                }
                BlockSyntaxHelper.CreateTypeProxySyntax(block, eventHandlerSyntax.Body);
                BlockSyntaxHelper.CreatePushedDataSyntax(fitting.OutPort, eventHandlerSyntax.Body);
                eventHandlerSyntax.Body.AddNewLine();
            }
            // The base step runs last so that it sees the body with the handler already filled in.
            base.OnProcessingComplete(block, branchingSyntax, parentBodySyntax);
        }
    }
}
