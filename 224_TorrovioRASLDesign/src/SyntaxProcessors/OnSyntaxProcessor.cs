/*
 * Accepts 'on' syntax in the design container but never builds a block, so callers always receive
 * null for it.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(IOnSyntaxProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class OnSyntaxProcessor : BaseSyntaxProcessor<OnSyntax>, IOnSyntaxProcessor
    {
        public OnSyntaxProcessor(IMemberService memberService)
            : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(OnSyntax syntax)
        {
            // For 'on' blocks for now return null.
            return null;
        }
    }
}
