/*
 * Links the current flow to an exit point block when an exit statement is met. A named exit must
 * match an exit block already registered in the session, ignoring case, or processing throws. An
 * unnamed exit uses the last exit block the session returns, creating and registering one only
 * when there is none. The session's last executing block is then linked to that exit, and the
 * session's last block is returned.
 */
using System;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Processes ExitPointSyntax statements.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IExitPointSyntaxProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class ExitPointSyntaxProcessor : BaseSyntaxProcessor<ExitPointSyntax>, IExitPointSyntaxProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitPointSyntaxProcessor"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        public ExitPointSyntaxProcessor(IMemberService memberService)
            :base(memberService)
        {
        }

        /// <summary>
        /// Implementations should process the given syntax and return the starting point of a chain of connection blocks
        /// corresponding to the specified syntax.
        /// </summary>
        /// <param name="exitSyntax">The syntax that should be processed.</param>
        /// <returns>
        /// The starting point of a chain of connection blocks corresponding to the specified syntax.
        /// </returns>
        protected internal override IConnectionBlock InternalProcessSyntax(ExitPointSyntax exitSyntax)
        {
            // An exit without an identifier gives a null name and takes the unnamed path.
            string exitName = exitSyntax.Identifier?.Value;

            IExitPointBlock exit;
            if (exitName == null) // no named exit - grab the last un-named exit we saw
            {
                // The search covers blocks registered with this session rather than the whole
                // canvas. LastOrDefault takes the final exit block in the order Session.GetBlocks
                // returns them, named or not.
                exit = Session.GetBlocks().LastOrDefault(b => b is IExitPointBlock) as IExitPointBlock;
            }
            else
            {
                // This match ignores case, unlike the exact match the entry point processor uses
                // when reconciling exit blocks.
                exit = Session.GetBlocks().LastOrDefault(b => b is IExitPointBlock block && block.ExitPointName.Equals(exitName, StringComparison.OrdinalIgnoreCase)) as IExitPointBlock;
                if (exit == null) // if no matching exit was found, signal an error
                {
                    throw new ApplicationException("Exit point named '" + exitName + "' is not declared");
                }
            }

            // Only reachable on the unnamed path, since a named miss has already thrown.
            if (exit == null) // we found no named exit - must make a new one to link to
            {
                exit = Session.Designer.CreateExitPointBlock();
                Session.AddBlock(exit, exitSyntax);
            }

            // Link the previous block (the last executing block) to the new block.
            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, exit, exitSyntax);
            
            // Return the last "executed" block
            // Because we're creating an end point block, this should just return the block we just created
            // But just in case, we'll return the latest block 
            return Session.LastBlock;
        }
    }
}
