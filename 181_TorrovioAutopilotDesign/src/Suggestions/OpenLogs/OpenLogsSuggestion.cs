/*
 * Offers "Open logs" only when no workspace index is open. Its check is the inverse of most
 * factories: an open index hides the suggestion, and the designer type is ignored. Choosing it
 * resolves IOpenLogsCapability and runs it through ExecuteCapability.
 */
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.OpenLogs
{
    [Service(typeof(IOpenLogsSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class OpenLogsSuggestion : BaseSuggestion, IOpenLogsSuggestion
    {
        public OpenLogsSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public override string SuggestionText => "Open logs";
        public override int Priority => 101;

        /// <summary>
        /// Explicitly None, unlike the Session requirement declared by Automate or Interrogate.
        /// </summary>
        public override AutopilotRequirement Requires => AutopilotRequirement.None;

        protected override void PerformAction()
        {
            IOpenLogsCapability capability = DIProvider.GetInstance<IOpenLogsCapability>();
            ExecuteCapability(capability);
        }
    }

    [Service(typeof(IOpenLogsSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class OpenLogsSuggestionFactory : BaseSuggestionFactory, IOpenLogsSuggestionFactory
    {
        public OpenLogsSuggestionFactory(IDIProvider diProvider) : base(diProvider) { }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // An open index means an empty result. Only when IsOpen returns false is the single
            // OpenLogs entry returned.
            if (WorkspaceIndexService.IsOpen())
                return [];
            return [DIProvider.GetInstance<IOpenLogsSuggestion>()];
        }
    }
}
