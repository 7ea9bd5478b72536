/*
 * Turns a try keyword into a TryHost block added through the designer, registers that block
 * against the syntax in the session, links execution into it from the session's last executing
 * block, and returns it.
 */
using System.ComponentModel;

using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Studio.Shared.Extensions;

using RaltaRix.Automation;
using RaltaRix.Automation.Architecture;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Primitives;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    [ServiceAttribute(typeof(ITrySyntaxProcessor), ServiceType.Singleton, SupportedContainers.Automation)]
    public class TrySyntaxProcessor : BaseSyntaxProcessor<TryKeywordSyntax>, ITrySyntaxProcessor {

        public TrySyntaxProcessor(IMemberService memberService) : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(TryKeywordSyntax syntax) {
            var tryBlock = Session.Designer.AddConnectableHost(typeof(TryHost), true);
            Session.AddBlock(tryBlock, syntax);
            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, tryBlock, syntax);
            return tryBlock;
        }
    }
}
