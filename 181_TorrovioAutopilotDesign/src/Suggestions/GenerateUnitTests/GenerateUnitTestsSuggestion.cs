/*
 * Offers "Generate unit tests for <automation>" for the automation open in its designer. The
 * factory checks the designer type and that the debugger is stopped. It then writes the active
 * component's identity and name onto the resolved suggestion. PerformAction later copies only
 * AutomationId into IGenerateUnitTestsCapability and runs it, so AutomationName serves only the
 * displayed text.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.GenerateUnitTests;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.GenerateUnitTests
{
    [Service(typeof(IGenerateUnitTestsSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class GenerateUnitTestsSuggestion : BaseSuggestion, IGenerateUnitTestsSuggestion
    {
        public GenerateUnitTestsSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public ComponentIdentity AutomationId { get; set; }
        public string AutomationName { get; set; }

        public override string SuggestionText => $"Generate unit tests for {AutomationName}";

        public override int Priority => 115;

        /// <summary>
        /// The flags are combined with |, so the value carries both Session and LogicResult.
        /// </summary>
        public override AutopilotRequirement Requires => AutopilotRequirement.Session | AutopilotRequirement.LogicResult;

        protected override void PerformAction()
        {
            IGenerateUnitTestsCapability generateUnitTestsCapability = DIProvider.GetInstance<IGenerateUnitTestsCapability>();
            generateUnitTestsCapability.AutomationId = AutomationId;
            ExecuteCapability(generateUnitTestsCapability);
        }
    }

    [Service(typeof(IGenerateUnitTestsSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class GenerateUnitTestsSuggestionFactory : BaseSuggestionFactory, IGenerateUnitTestsSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public GenerateUnitTestsSuggestionFactory(IDIProvider diProvider,IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // There is no workspace-index check, unlike Automate: an Automation designer with the
            // debugger stopped is enough.
            if (suggestionDesignerType != SuggestionDesignerType.Automation)
                return [];
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            // The properties are set after resolving, so the suggestion reflects the automation
            // active at this call. A later call overwrites them if the same instance comes back
            // from DI.
            IGenerateUnitTestsSuggestion suggestion = DIProvider.GetInstance<IGenerateUnitTestsSuggestion>();
            suggestion.AutomationId = activeDesignCompId;
            suggestion.AutomationName = activeDesignCompName;
            return [suggestion];
        }
    }
}
