/*
 * Analyzes a single project item chosen by name. Execute takes ProjectItemName or prompts for it,
 * narrows the workspace files to those the analysis manager can analyze, and hands both to a
 * fuzzy-match workflow with AnalyzeProjectItem as the callback. That callback attaches the start
 * and completion handlers and keeps the item's display name in ComponentName for the progress
 * messages. It then starts either an automation analysis or an asset-container analysis, depending
 * on the component kind.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Analyze
{
    [Service(typeof(IAnalyzeProjectItemCapability), ServiceType.Singleton, SupportedContainers.All)]
    public class AnalyzeProjectItemCapability : BaseProjectItemCapability, IAnalyzeProjectItemCapability, ICapabilityVerbProvider, IDisposable
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly IUIThreadInvoker mUiThreadInvoker;

        /// <summary>
        /// Not readonly because Dispose sets it to null after detaching the handlers.
        /// </summary>
        private IProjectAnalysisManager mProjectAnalysisManager;

        public AnalyzeProjectItemCapability(IDIProvider diProvider, IComponentInfoService componentInfoService,
            IWorkspaceIndexService workspaceIndexService, IProjectAnalysisManager projectAnalysisManager,
            IDebuggerToolsDisplayService debuggerToolsDisplayService, IUIThreadInvoker uiThreadInvoker)
            : base(diProvider)
        {
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mProjectAnalysisManager = projectAnalysisManager;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mUiThreadInvoker = uiThreadInvoker;
        }

        [CapabilityInput]
        public string ProjectItemName { get; set; }

        /// <summary>
        /// Set by AnalyzeProjectItem from its callback argument and read only by the event
        /// handlers' messages.
        /// </summary>
        public string ComponentName { get; set; }

        public void Dispose()
        {
            if (mProjectAnalysisManager != null)
            {
                mProjectAnalysisManager.AnalysisStarted -= OnAnalysisStarted;
                mProjectAnalysisManager.AnalysisCompleted -= OnAnalysisCompleted;
                mProjectAnalysisManager = null;
            }
        }

        /// <summary>
        /// Verb forms used in this capability's prompt and progress text, e.g. the indicator's
        /// 'Analyzing project item ...'.
        /// </summary>
        public string PresentTenseVerb => "analyze";

        public string PresentProgressiveVerb => "analyzing";

        public string PastTenseVerb => "analyzed";

        public override void Execute()
        {
            if (string.IsNullOrEmpty(ProjectItemName))
            {
                string query = "Please enter the name of the project item you want to " + PresentTenseVerb + ".";
                ProjectItemName = AutopilotController.GetUserInput(query);
            }
            // Checked even when no prompt was shown; an empty answer is not rejected and goes to
            // the fuzzy match unchanged.
            if (IsCanceled)
            {
                return;
            }

            // Deferred LINQ query: the CanAnalyze filter runs when the workflow enumerates the
            // sequence, not here.
            IEnumerable<FileInformation> projectItems = mWorkspaceIndexService.GetAllFiles()
                .Where(f => mProjectAnalysisManager.CanAnalyze(f.Id));

            ExecuteWorkflow<IFuzzyMatchProjectItemWorkflow>(ProjectItemName, projectItems, new Action<string, string>(AnalyzeProjectItem));
        }

        private void OnAnalysisStarted(object sender, EventArgs e)
        {
            AutopilotController.ShowIndicator($"{StringExtensions.ToCapitalize(PresentProgressiveVerb)} project item '{ComponentName}'...");

            mUiThreadInvoker.Invoke(() =>
            {
                mDebuggerToolsDisplayService.ShowDebuggerToolsView();
            });
        }

        private void OnAnalysisCompleted(object sender, ProjectAnalysisEventArgs e)
        {
            AutopilotController.ClearIndicator();
            AutopilotController.AddResponse($"Analysis of '{ComponentName}' completed.");

            mProjectAnalysisManager.AnalysisStarted -= OnAnalysisStarted;
            mProjectAnalysisManager.AnalysisCompleted -= OnAnalysisCompleted;
        }

        /// <summary>
        /// Handlers are attached before the analysis starts and are removed again by
        /// OnAnalysisCompleted.
        /// </summary>
        private void AnalyzeProjectItem(string id, string compName)
        {
            mProjectAnalysisManager.AnalysisStarted += OnAnalysisStarted;
            mProjectAnalysisManager.AnalysisCompleted += OnAnalysisCompleted;

            ComponentName = compName;

            ComponentIdentity componentId = new ComponentIdentity(id);
            // Automations use AnalyzeAutomation; any other component kind is treated as an asset
            // container.
            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Automation))
            {
                mProjectAnalysisManager.AnalyzeAutomation(componentId);
            }
            else
            {
                mProjectAnalysisManager.AnalyzeAssetContainer(componentId);
            }
        }
    }
}
