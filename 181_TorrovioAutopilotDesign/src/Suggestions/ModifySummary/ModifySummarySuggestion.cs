/*
 * Offers "Modify <automation> Summary" only when the last executed capability summarized the
 * automation now open. The factory asks ICapabilityExecutor for its last executed capability and
 * requires it to be an ISummarizeCapability for the same component. It then requires
 * IAutomationSummaryService to hold a non-blank summary for that component. When all conditions
 * hold, the active identity and name go onto the resolved suggestion, and PerformAction copies
 * both onto IModifySummaryCapability before running it. This depends on call order: a summarize
 * run must come first, with no other capability executed in between.
 */
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.ModifySummary;
using Torrovio.Autopilot.Design.Capabilities.Summarize;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.ModifySummary
{
    [Service(typeof(IModifySummarySuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class ModifySummarySuggestion : BaseSuggestion, IModifySummarySuggestion
    {
        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.Session;
        public ModifySummarySuggestion(IDIProvider diProvider) : base(diProvider) { }
        public ComponentIdentity AutomationId { get; set; }
        public string AutomationName { get; set; }
        public override string SuggestionText => $"Modify {AutomationName} Summary";
        public override bool IsEnabled { get; } = true;
        protected override void PerformAction()
        {
            IModifySummaryCapability capability = DIProvider.GetInstance<IModifySummaryCapability>();
            capability.AutomationId = AutomationId;
            capability.AutomationName = AutomationName;
            ExecuteCapability(capability);
        }
    }
    
    [Service(typeof(IModifySummarySuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class ModifySummarySuggestionFactory : BaseSuggestionFactory, IModifySummarySuggestionFactory
    {
        private readonly ICapabilityExecutor mCapabilityExecutor;
        private readonly IAutomationSummaryService mSummaryService;

        public ModifySummarySuggestionFactory(IDIProvider diProvider, ICapabilityExecutor capabilityExecutor,
            IAutomationSummaryService summaryService) : base(diProvider)
        {
            mCapabilityExecutor = capabilityExecutor;
            mSummaryService = summaryService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            if (suggestionDesignerType != SuggestionDesignerType.Automation)
                return [];
            // The pattern both type-tests and binds. If another capability ran last, or the value
            // is null, the is-pattern fails and no suggestion is offered.
            if (mCapabilityExecutor.LastExecutedCapability is not ISummarizeCapability summarizeCapability)
                return [];
            // A summary made for a different automation does not count: the two identities must
            // compare equal.
            if (summarizeCapability.AutomationId != activeDesignCompId)
                return [];
            string? existingSummary = mSummaryService.GetExistingSummary(activeDesignCompId);
            // Null, empty or whitespace-only text counts as no summary; for example "  " yields an
            // empty result.
            if (string.IsNullOrWhiteSpace(existingSummary))
                return [];
            IModifySummarySuggestion suggestion = DIProvider.GetInstance<IModifySummarySuggestion>();
            suggestion.AutomationId = activeDesignCompId;
            suggestion.AutomationName = activeDesignCompName;
            return [suggestion];
        }
    }
}
