/*
 * Offers an 'Automate <adapter>' suggestion for the active adapter designer, and choosing it runs
 * the automate capability on that adapter. The factory creates the suggestion and fills in its
 * adapter id and name, which PerformAction and SuggestionText then read.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication
{
    [Service(typeof(IAutomateApplicationSuggestion), ServiceType.TransientPerContainer)]
    public class AutomateApplicationSuggestion : BaseSuggestion, IAutomateApplicationSuggestion
    {
        /// <summary>
        /// The suggestion needs both the LLM and the Syntellect requirements, combined as flags.
        /// </summary>
        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.LLM | AutopilotRequirement.Syntellect;

        public AutomateApplicationSuggestion(IDIProvider diProvider) : base(diProvider) { }

        public override string SuggestionText => "Automate " + AdapterName;

        /// <summary>
        /// 107, against 105 for the open-applications suggestion.
        /// </summary>
        public override int Priority => 107;

        public ComponentIdentity AdapterId { get; set; }
        public string AdapterName { get; set; }

        protected override void PerformAction()
        {
            // Each action resolves its own capability instance and hands it only the adapter id.
            IAutomateCapability automation = DIProvider.GetInstance<IAutomateCapability>();
            automation.AdapterId = AdapterId;
            ExecuteCapability(automation);
        }
    }

    [Service(typeof(IAutomateApplicationSuggestionFactory), ServiceType.TransientPerContainer)]
    public class AutomateApplicationSuggestionFactory : BaseSuggestionFactory, IAutomateApplicationSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public AutomateApplicationSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Nothing is offered unless an adapter designer is active and the debugger is stopped;
            // failing either check returns an empty array.
            if (suggestionDesignerType != SuggestionDesignerType.Adapter)
            {
                return Array.Empty<IAutopilotSuggestion>();
            }

            if (mDebuggerService.State != DebuggerState.Stopped)
            {
                return Array.Empty<IAutopilotSuggestion>();
            }

            IAutomateApplicationSuggestion suggestion = DIProvider.GetInstance<IAutomateApplicationSuggestion>();
            suggestion.AdapterId = activeDesignCompId;
            // The display name comes from the component info service by id, not from the
            // activeDesignCompName argument.
            suggestion.AdapterName = ComponentInfoService.GetName(activeDesignCompId);

            return new[] { suggestion };
        }

    }
}
