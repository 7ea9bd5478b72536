/*
 * Decides when the Run suggestion appears: only in Project Explorer, with the debugger stopped, a
 * workspace index open and more than two files in it. When every guard passes, it returns the
 * single IRunSuggestion resolved from DI; otherwise it returns an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.Run
{
    [Service(typeof(IRunSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class RunSuggestionFactory : BaseSuggestionFactory, IRunSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public RunSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // The guards match AnalyzeSuggestionFactory exactly, so Run and Analyze appear and
            // disappear together.
            if (suggestionDesignerType != SuggestionDesignerType.ProjectExplorer)
                return [];
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            if (!WorkspaceIndexService.IsOpen())
                return [];
            // GetAllFiles is called only after IsOpen returned true. With exactly 2 indexed files
            // the result is empty.
            if (WorkspaceIndexService.GetAllFiles().Count() <= 2)
                return [];
            return [DIProvider.GetInstance<IRunSuggestion>()];
        }
    }
}
