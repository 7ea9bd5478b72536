/*
 * Processes string switch syntax entirely through the shared switch base, which only needs this
 * class to name StringSwitch as the control that hosts the switch.
 */
using System;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.Controls;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(IStringSwitchSyntaxProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class StringSwitchSyntaxProcessor : BaseSwitchSyntaxProcessor<StringSwitchSyntax>, IStringSwitchSyntaxProcessor
    {
        public StringSwitchSyntaxProcessor(IMemberService memberService, ITypeConversionService conversionService)
            : base(memberService, conversionService) { }

        protected override Type ConnectableHostType => typeof(StringSwitch);
    }
}
