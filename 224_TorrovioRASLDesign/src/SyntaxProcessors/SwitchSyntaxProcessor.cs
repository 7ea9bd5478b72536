/*
 * Processes switch syntax entirely through the shared switch base, which only needs this class to
 * name the RaltaRix Switch control as the host.
 */
using System;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(ISwitchSyntaxProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class SwitchSyntaxProcessor : BaseSwitchSyntaxProcessor<SwitchSyntax>, ISwitchSyntaxProcessor
    {
        public SwitchSyntaxProcessor(IMemberService memberService, ITypeConversionService conversionService)
            : base(memberService, conversionService) { }

        protected override Type ConnectableHostType => typeof(global::RaltaRix.Controls.Switch);
    }
}
