/*
 * Offers 'Automate open applications' when an adapter designer is active, the debugger is stopped
 * and two or more adapter files are open. The factory records the open adapter ids on the
 * suggestion. Choosing the suggestion runs the open-applications capability, which looks up the
 * open adapters again on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Core;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication
{
    [Service(typeof(IAutomateOpenApplicationsSuggestion), ServiceType.TransientPerContainer)]
    public class AutomateOpenApplicationsSuggestion : BaseSuggestion, IAutomateOpenApplicationsSuggestion
    {
        /// <summary>
        /// The factory fills this with the ids of the open adapter designers; the list is created
        /// once and is only appended to.
        /// </summary>
        public List<ComponentIdentity> AdapterIds { get; } = new List<ComponentIdentity>();

        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.LLM | AutopilotRequirement.Syntellect;

        public AutomateOpenApplicationsSuggestion(IDIProvider diProvider) : base(diProvider) { }

        public override string SuggestionText => "Automate open applications";

        public override int Priority => 105;

        /// <summary>
        /// No ids are handed over, because the capability decides between zero, one or several
        /// adapters itself.
        /// </summary>
        protected override void PerformAction()
        {
            var automation = DIProvider.GetInstance<IAutomateOpenApplicationsCapability>();
            ExecuteCapability(automation);
        }
    }

    [Service(typeof(IAutomateOpenApplicationsSuggestionFactory), ServiceType.TransientPerContainer)]
    public class AutomateOpenApplicationsSuggestionFactory : BaseSuggestionFactory, IAutomateOpenApplicationsSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        private readonly IFileSupportService mFileSupportService;

        public AutomateOpenApplicationsSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService, IFileSupportService fileSupportService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
            mFileSupportService = fileSupportService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            if (suggestionDesignerType != SuggestionDesignerType.Adapter)
            {
                return Array.Empty<IAutopilotSuggestion>();
            }

            if (mDebuggerService.State != DebuggerState.Stopped)
            {
                return Array.Empty<IAutopilotSuggestion>();
            }

            // Adapter designers are found by the file type of each path, and each designer id is
            // wrapped in a ComponentIdentity. The query is deferred, so Count and AddRange below
            // each run it again.
            IEnumerable<ComponentIdentity> designerIds = DesignerIndexService.GetOpenDesigners().Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.Adapter).Select(f => new ComponentIdentity(f.Id));
            // At least two open adapter files are required; with one or none, no suggestion is
            // made.
            if (designerIds.Count() < 2)
            {
                return Array.Empty<IAutopilotSuggestion>();
            }

            var suggestion = DIProvider.GetInstance<IAutomateOpenApplicationsSuggestion>();
            suggestion.AdapterIds.AddRange(designerIds);
            return new[] { suggestion };
        }
    }
}
