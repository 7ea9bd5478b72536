/*
 * Builds a parallel-process block from parallel syntax. It adds the host to the surface, links it
 * after the last executing block, then processes each child body with its own output port set as
 * the session's execution out port, so each body's blocks attach to that branch. Afterwards the
 * complete port becomes the out port and the block becomes the last block, so following statements
 * continue from completion.
 */
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(IParallelProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class ParallelProcessor : BaseSyntaxProcessor<ParallelSyntax>, IParallelProcessor
    {
        public ParallelProcessor(IMemberService memberService)
            : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(ParallelSyntax syntax)
        {
            // Create a parallel process control and add a block for it to the design surface and link it to the previous block.
            IParallelProcessBlock parallelProcessBlock = (IParallelProcessBlock)Session.Designer.AddConnectableHost(typeof(global::RaltaRix.Controls.Threading.ParallelProcess), true);
            parallelProcessBlock.SetTimeout(syntax.Timeout);
            // Registering the block with the session before the bodies run lets later lookups map
            // this syntax to it.
            Session.AddBlock(parallelProcessBlock, syntax);

            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, parallelProcessBlock, syntax);

            var bodies = syntax.Body.SyntaxParts.OfType<BodySyntax>();
            int index = 0;
            foreach (BodySyntax body in bodies)
            {
                // Add an output port if there are not enough.
                if (parallelProcessBlock.GetOutputPorts().Count() <= index)
                {
                    parallelProcessBlock.AddOutput();
                }

                IConnectionPort port = parallelProcessBlock.GetLastOutputPort();

                // Set port as execution out port.
                Session.SetBlockExecutionOutPort(parallelProcessBlock, port);

                // Process body.
                SyntaxProcessorHelper.ProcessChildSyntax(body);
                index++;
            }

            // Set complete port to the execution out port.
            Session.SetBlockExecutionOutPort(parallelProcessBlock, parallelProcessBlock.GetCompletePort());

            // Set parallel process block as last block.
            Session.SetLastBlock(parallelProcessBlock);

            return parallelProcessBlock;
        }
    }
}
