/*
 * Offers an "Analyze" entry for the whole project. AnalyzeSuggestionFactory decides on each call
 * whether the suggestion applies. When it does, the factory resolves the registered
 * IAnalyzeSuggestion from DI. Choosing that suggestion later runs PerformAction, which resolves
 * IAnalyzeCapability and passes it to ExecuteCapability. The suggestion itself holds no state.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using IAnalyzeCapability = Torrovio.Autopilot.Design.Capabilities.Analyze.IAnalyzeCapability;

namespace Torrovio.Autopilot.Design.Suggestions.Analyze
{
    [Service(typeof(IAnalyzeSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class AnalyzeSuggestion : BaseSuggestion, IAnalyzeSuggestion
    {
        public AnalyzeSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public override string SuggestionText => "Analyze";
        /// <summary>
        /// Same priority as Interrogate and RunTest (110), below AnalyzeProjectItem (120) and above
        /// Automate (107).
        /// </summary>
        public override int Priority => 110;
        protected override void PerformAction()
        {
            IAnalyzeCapability analyzeCapability = DIProvider.GetInstance<IAnalyzeCapability>();
            ExecuteCapability(analyzeCapability);
        }
    }

    [Service(typeof(IAnalyzeSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class AnalyzeSuggestionFactory : BaseSuggestionFactory, IAnalyzeSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;

        public AnalyzeSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            global::RaltaRix.Design.ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Each guard returns an empty collection. The suggestion therefore appears only in
            // Project Explorer, with the debugger stopped and the workspace index open.
            if (suggestionDesignerType != SuggestionDesignerType.ProjectExplorer)
                return [];
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            if (!WorkspaceIndexService.IsOpen())
                return [];
            // A workspace with two files or fewer yields nothing: 2 indexed files gives no
            // suggestion, 3 files gives one.
            if (WorkspaceIndexService.GetAllFiles().Count() <= 2)
                return [];
            return [DIProvider.GetInstance<IAnalyzeSuggestion>()];
        }
    }
}
