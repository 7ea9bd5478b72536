/*
 * Offers "Test <automation>" for the automation in the active designer while the debugger is
 * stopped. The factory writes the active component's identity and name onto the resolved
 * IRunTestSuggestion. PerformAction passes only AutomationId to IRunTestCapability and runs it.
 * The guards match GenerateUnitTestsSuggestionFactory, so both suggestions show under the same
 * conditions.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.RunTest;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Suggestions.RunTest
{
    [Service(typeof(IRunTestSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class RunTestSuggestion : BaseSuggestion, IRunTestSuggestion
    {
        public RunTestSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public ComponentIdentity AutomationId { get; set; }
        public string AutomationName { get; set; }
        public override string SuggestionText => $"Test {AutomationName}";
        /// <summary>
        /// Ties with Analyze and Interrogate at 110. Unlike GenerateUnitTests, Requires is not
        /// overridden here.
        /// </summary>
        public override int Priority => 110;
        protected override void PerformAction()
        {
            IRunTestCapability runTestCapability = DIProvider.GetInstance<IRunTestCapability>();
            runTestCapability.AutomationId = AutomationId;
            ExecuteCapability(runTestCapability);
        }
    }

    [Service(typeof(IRunTestSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class RunTestSuggestionFactory : BaseSuggestionFactory, IRunTestSuggestionFactory
    {
        private readonly IDebuggerService mDebuggerService;
        public RunTestSuggestionFactory(IDIProvider diProvider, IDebuggerService debuggerService) : base(diProvider)
        {
            mDebuggerService = debuggerService;
        }

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType,
            ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Any designer other than Automation, or a debugger that is not stopped, yields an
            // empty collection.
            if (suggestionDesignerType != SuggestionDesignerType.Automation)
                return [];
            if (mDebuggerService.State != DebuggerState.Stopped)
                return [];
            // AutomationName feeds only SuggestionText; if it is left unset, the text reads "Test
            // " with a trailing space.
            IRunTestSuggestion suggestion = DIProvider.GetInstance<IRunTestSuggestion>();
            suggestion.AutomationId = activeDesignCompId;
            suggestion.AutomationName = activeDesignCompName;
            return [suggestion];
        }
    }
}
