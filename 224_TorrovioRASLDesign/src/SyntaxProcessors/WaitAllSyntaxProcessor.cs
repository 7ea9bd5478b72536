/*
 * Supplies the WaitAll threading control as the connectable host type for wait-all syntax; all
 * other processing is inherited from BaseWaitSyntaxProcessor.
 */
using System;

using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    [ServiceAttribute(typeof(IWaitAllSyntaxProcessor), ServiceType.Singleton, SupportedContainers.Automation)]
    public class WaitAllSyntaxProcessor : BaseWaitSyntaxProcessor<WaitAllSyntax>, IWaitAllSyntaxProcessor {

        public WaitAllSyntaxProcessor(IMemberService memberService) : base(memberService) { }

        protected override Type ConnectableHostType => typeof(global::RaltaRix.Controls.Threading.WaitAll);

    }
}
