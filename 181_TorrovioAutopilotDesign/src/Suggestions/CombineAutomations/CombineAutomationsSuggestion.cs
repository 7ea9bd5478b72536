/*
 * Offers "Combine automations" while an automation designer is active. The factory reads the
 * active component's name and identity and copies them onto the resolved
 * ICombineAutomationsSuggestion. When the suggestion is chosen, PerformAction passes the same pair
 * to the capability as AutomationName1 and AutomationId1, then runs it. Values flow from factory
 * to suggestion to capability, so CreateSuggestion must fill the suggestion before PerformAction
 * reads it.
 */
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.CombineAutomations;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.CombineAutomations
{
    [Service(typeof(ICombineAutomationsSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class CombineAutomationsSuggestion : BaseSuggestion, ICombineAutomationsSuggestion
    {
        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.Session;
        public CombineAutomationsSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public string AutomationName { get; set; }
        public ComponentIdentity AutomationId { get; set; }
        public override string SuggestionText => "Combine automations";
        /// <summary>
        /// Overridden to a constant true, so this suggestion always reports itself enabled.
        /// </summary>
        public override bool IsEnabled { get; } = true;
        protected override void PerformAction()
        {
            ICombineAutomationsCapability combineAutomationsCapability = DIProvider.GetInstance<ICombineAutomationsCapability>();
            // Only the capability's first automation slot is filled, from the active designer.
            combineAutomationsCapability.AutomationName1 = AutomationName;
            combineAutomationsCapability.AutomationId1 = AutomationId;
            ExecuteCapability(combineAutomationsCapability);
        }
    }
    
    [Service(typeof(ICombineAutomationsSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class CombineAutomationsSuggestionFactory : BaseSuggestionFactory, ICombineAutomationsSuggestionFactory
    {
        public CombineAutomationsSuggestionFactory(IDIProvider diProvider) : base(diProvider) { }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // There is no debugger or workspace check here, unlike most factories: any Automation
            // designer gets the suggestion.
            if (suggestionDesignerType != SuggestionDesignerType.Automation)
                return [];
            var suggestion = CreateSuggestion(activeDesignCompName, activeDesignCompId);
            return [suggestion];
        }

        /// <summary>
        /// Both properties are assigned right after resolving. PerformAction therefore reads
        /// whichever automation was active on the latest factory call.
        /// </summary>
        private IAutopilotSuggestion CreateSuggestion(string activeDesignCompName, ComponentIdentity activeDesignCompId)
        {
            ICombineAutomationsSuggestion suggestion = DIProvider.GetInstance<ICombineAutomationsSuggestion>();
            suggestion.AutomationName = activeDesignCompName;
            suggestion.AutomationId = activeDesignCompId;
            return suggestion;
        }
    }
}
