/*
 * Offers the analyze-project-item suggestion for the automation and adapter designers, but only
 * while the debugger is inactive. The suggestion is resolved from the DI provider and given the
 * active component's name before it is returned as the only item.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Suggestions.AnalyzeProjectItem
{
    [Service(typeof(IAnalyzeProjectItemSuggestionFactory), ServiceType.SingletonSupportingReset)]
    public class AnalyzeProjectItemSuggestionFactory(IDIProvider diProvider, IFileSupportService fileSupportService, IDebuggerService debuggerService) :
        BaseSuggestionFactory(diProvider),
        IAnalyzeProjectItemSuggestionFactory
    {
        private readonly IFileSupportService mFileSupportService = fileSupportService;
        private readonly IDebuggerService mDebuggerService = debuggerService;

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, global::RaltaRix.Design.ComponentIdentity activeDesignCompId, string? activeDesignCompName)
        {
            // The In check admits only the automation and adapter designer types; any other type
            // returns an empty sequence.
            if (!suggestionDesignerType.In(SuggestionDesignerType.Automation, SuggestionDesignerType.Adapter))
            {
                return [];
            }

            // Any debugger state other than Inactive suppresses the suggestion.
            if (mDebuggerService.State != DebuggerState.Inactive)
            {
                return [];
            }

            IAnalyzeProjectItemSuggestion analyzeProjectItemSuggestion = DIProvider.GetInstance<IAnalyzeProjectItemSuggestion>();
            // activeDesignCompName may be null, and it is passed through unchanged. It is assigned
            // on every call, so the resolved suggestion carries the name from the most recent
            // request.
            analyzeProjectItemSuggestion.ProjectItemName = activeDesignCompName;

            return [analyzeProjectItemSuggestion];
        }
    }
}
