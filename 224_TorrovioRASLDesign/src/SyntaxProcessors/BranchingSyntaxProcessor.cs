/*
 * Turns a branching syntax node into a designer block whose named out events each lead into their
 * own chain of child blocks. The block is added and initialised, and then registered with the
 * session. Its input properties are assigned from the parameter list by position, and it is linked
 * after the last executing block. Each out event body is then processed from that event's out
 * port, using the session's last-block and out-port settings.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    [Service(typeof(IBranchingSyntaxProcessor), ServiceType.Singleton, SupportedContainers.RaltaRixDesigner)]
    public class BranchingSyntaxProcessor : BaseSyntaxProcessor<BaseBranchingSyntax>, IBranchingSyntaxProcessor
    {
        public BranchingSyntaxProcessor(IMemberService memberService)
            : base(memberService)
        {
        }

        public override bool HandlesSyntax(Syntax syntax)
        {
            // These two syntax types return false before the base type check runs, so this
            // processor never takes them.
            if (syntax is WaitOnSyntax || syntax is WaitForDownloadsSyntax)
                return false;
            return base.HandlesSyntax(syntax);
        }

        protected internal override IConnectionBlock InternalProcessSyntax(BaseBranchingSyntax syntax)
        {
            // add block
            IConnectionBlock block = Session.Designer.AddConnectableHost(syntax.ConnectableHostType);

            // process initializer
            SyntaxProcessorHelper.ProcessInitializer(block.Connectable, syntax.Initializer);

            // map the inputs
            if (syntax.InputPropertyNames.Count() != syntax.Inputs.Parameters.Count())
                throw new ApplicationException("Unexpected number of inputs.");

            // The block is registered with the session before the data assignments and the
            // execution link that follow.
            Session.AddBlock(block, syntax);

            // Property names and parameters are paired by position: names [A, B] with parameters
            // [x, y] assign A from x and B from y. The count check above keeps ElementAt within
            // range.
            int index = -1;
            foreach (string propertyName in syntax.InputPropertyNames)
            {
                index += 1;
                Syntax parameter = syntax.Inputs.Parameters.ElementAt(index);
                SyntaxProcessorHelper.ProcessDataAssignment(block, propertyName, parameter);
            }

            // link in properly now
            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, block, syntax);

            foreach (var syn in syntax.OutEvents)
            {
                // Resetting the last block for every event makes each event body start from this
                // block rather than from the last block of the previous event's body.
                Session.SetLastBlock(block);
               
                IFittingBlock fittingBlock = FittingHelperService.GetFitting((IStandardConnectionBlock)block, syn.EventName);
                if (fittingBlock == null)
                    throw new ApplicationException(string.Format("Event {0} not found on block {1}.", syn.EventName, block.Connectable.Site.Name));

                if (fittingBlock.OutPort == null)
                    throw new ApplicationException("Event " + syn.EventName + " does not have an out port.");

                // Setting this port makes the first block in the event body link from this event
                // instead of from the block's default port.
                Session.SetBlockExecutionOutPort(block, fittingBlock.OutPort);
                SyntaxProcessorHelper.ProcessChildSyntax(syn.Body);
            }

            // Clearing the port override and restoring this block as last makes the statement
            // after the branch link from the block itself.
            Session.SetBlockExecutionOutPort(block, null);
            Session.SetLastBlock(block);
            
            return block;
        }
    }
}
