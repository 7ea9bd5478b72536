/*
 * Offers an "Automate" suggestion in any designer view. The factory returns it only while the
 * debugger is stopped and a workspace index is open. Choosing it resolves IAutomateCapability and
 * runs it through ExecuteCapability. Unlike Analyze, there is no designer-type or file-count
 * check.
 */
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.Automate
{
    [Service(typeof(IAutomateSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class AutomateSuggestion : BaseSuggestion, IAutomateSuggestion
    {
        /// <summary>
        /// A get-only auto-property with an initializer, so the Session value is fixed for the life
        /// of the instance.
        /// </summary>
        public override AutopilotRequirement Requires { get; } = AutopilotRequirement.Session;
        public AutomateSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public override string SuggestionText => "Automate";
        public override int Priority => 107;
        protected override void PerformAction()
        {
            IAutomateCapability autoCapability = DIProvider.GetInstance<IAutomateCapability>();
            ExecuteCapability(autoCapability);
        }
    }
    

    [Service(typeof(IAutomateSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class AutomateSuggestionFactory : BaseSuggestionFactory, IAutomateSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public AutomateSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Both guards must pass. If either fails, the empty collection hides the suggestion
            // for this call, whatever the designer type or active component.
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            if (!WorkspaceIndexService.IsOpen())
                return [];
            return [DIProvider.GetInstance<IAutomateSuggestion>()];
        }
    }
}
