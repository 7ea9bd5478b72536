/*
 * Builds a parallel statement from a parallel-process block. Each output port that has outgoing
 * links contributes its own nested body of child statements. The collected bodies are wrapped in a
 * ParallelSyntax together with the connectable's timeout, and that syntax is appended to the
 * caller's body.
 */
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls;
using RaltaRix.Controls.Threading;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    [Service(typeof(IParallelBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class ParallelBlockSyntaxCreator : BaseBlockSyntaxCreator<ParallelProcess>, IParallelBlockSyntaxCreator
    {
        protected internal override Torrovio.RASL.Syntax.Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IParallelProcessBlock parallelProcessBlock = (IParallelProcessBlock)block;
            BodySyntax parallelBodySyntax = new BodySyntax();
            foreach (IConnectionPort port in parallelProcessBlock.GetOutputPorts())
            {
                // Ports with no outgoing links are skipped, so no empty group is emitted; a block
                // with no linked ports yields an empty parallel body.
                if (!port.OutgoingLinks.Any()) continue;
                BodySyntax groupBodySyntax = new BodySyntax();
                // Each group gets a fresh body, keeping the children of one port separate from
                // those of the others.
                BlockSyntaxHelper.CreateChildSyntax(port, groupBodySyntax);
                parallelBodySyntax.Add(groupBodySyntax, startNewLine: true);
            }
            ParallelSyntax parallelSyntax = new ParallelSyntax(parallelBodySyntax, (block.Connectable as ParallelProcess).Timeout);
            bodySyntax.Add(parallelSyntax, startNewLine: true);
            return parallelSyntax;
        }
    }
}
