/*
 * Wires a goto statement into the flow by linking the session's last executing block to the block
 * the session holds for the named label, then returns that block. A label with no block stops
 * processing with an exception.
 */
using System;
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Registered as a singleton IGotoSyntaxProcessor for the design editor container.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IGotoSyntaxProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class GotoSyntaxProcessor : BaseSyntaxProcessor<GotoSyntax>, IGotoSyntaxProcessor
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="GotoSyntaxProcessor"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        public GotoSyntaxProcessor(IMemberService memberService)
            :base(memberService)
        {
        }

        /// <summary>
        /// Implementations should process the given syntax and return the starting point of a chain of connection blocks
        /// corresponding to the specified syntax.
        /// </summary>
        /// <param name="syntax">The syntax that should be processed.</param>
        /// <returns>
        /// The starting point of a chain of connection blocks corresponding to the specified syntax.
        /// </returns>
        protected internal override IConnectionBlock InternalProcessSyntax(GotoSyntax syntax)
        {
            // Find the block associated with the label (may be null)
            IConnectionBlock labelBlock = Session.GetGotoLabelBlock(syntax.Identifier.Value);
            // Null means the session has no block for this label name. The exception is not caught
            // here.
            if (labelBlock == null)
            {
                throw new ApplicationException("Could not find block for goto label: " + syntax.Identifier.Value);
            }

            // Link the previously created block to the "goto" label block
            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, labelBlock, syntax);

            // The existing label block is returned rather than any new block, since a goto only
            // adds an execution link.
            return labelBlock;
        }
    }
}
