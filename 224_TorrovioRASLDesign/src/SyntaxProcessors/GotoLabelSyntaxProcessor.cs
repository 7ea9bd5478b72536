/*
 * Records a label's name with the session so later goto statements can find the block it stands
 * for; it creates and links no block itself.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Processes GotoLabel statements.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IGotoLabelSyntaxProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class GotoLabelSyntaxProcessor : BaseSyntaxProcessor<GotoLabelSyntax>, IGotoLabelSyntaxProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GotoLabelSyntaxProcessor"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        public GotoLabelSyntaxProcessor(IMemberService memberService)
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
        protected internal override IConnectionBlock InternalProcessSyntax(GotoLabelSyntax syntax)
        {
            // GotoSyntaxProcessor later looks the label up by the same identifier value and throws
            // when the session returns no block for it.
            Session.RegisterGotoLabel(syntax.Identifier.Value);

            // Processing a Goto does not return a block because it does not connect to a block
            // but instead, links to another location on the canvas without explicitly drawing
            // a link connection
            return null;
        }
    }
}
