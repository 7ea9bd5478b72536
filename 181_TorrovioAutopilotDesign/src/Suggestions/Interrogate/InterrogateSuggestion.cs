/*
 * Offers "Interrogate <item>" when an adapter designer is active and the debugger is stopped. The
 * factory copies the active component's name and identity onto the resolved IInterrogateSuggestion
 * as ProjectItemName and ProjectItemId. PerformAction forwards them to IInterrogateCapability as
 * ItemToInterrogate and AdapterId before running it. The names change between layers, so renaming
 * either value means following it through both sets of assignments.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Interrogate;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.Interrogate
{
    [Service(typeof(IInterrogateSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class InterrogateSuggestion : BaseSuggestion, IInterrogateSuggestion
    {
        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.Session;
        public InterrogateSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public string ProjectItemName { get; set; }
        public ComponentIdentity ProjectItemId { get; set; }
        public override string SuggestionText => $"Interrogate {ProjectItemName}";
        /// <summary>
        /// Same priority as whole-project Analyze and RunTest (110).
        /// </summary>
        public override int Priority => 110;
        protected override void PerformAction()
        {
            IInterrogateCapability interrogateCapability = DIProvider.GetInstance<IInterrogateCapability>();
            interrogateCapability.ItemToInterrogate = ProjectItemName;
            // ProjectItemId becomes AdapterId; the factory fills it only while an Adapter designer
            // is active.
            interrogateCapability.AdapterId = ProjectItemId;
            ExecuteCapability(interrogateCapability);
        }
    }

    [Service(typeof(IInterrogateSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class InterrogateSuggestionFactory : BaseSuggestionFactory, IInterrogateSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public InterrogateSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Both guards return an empty collection rather than throwing, so an unsuitable
            // context simply contributes no suggestion.
            if (suggestionDesignerType != SuggestionDesignerType.Adapter)
                return [];
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            var suggestion = DIProvider.GetInstance<IInterrogateSuggestion>();
            suggestion.ProjectItemName = activeDesignCompName;
            suggestion.ProjectItemId = activeDesignCompId;
            return [suggestion];
        }
    }
}
