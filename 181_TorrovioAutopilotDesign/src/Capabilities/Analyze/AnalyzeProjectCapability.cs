/*
 * Runs an analysis of the whole project and reports progress in the autopilot. Execute attaches to
 * the analysis manager's start and completion events before starting the analysis. The start
 * handler shows an indicator and the debugger tools view. The completion handler posts a response
 * and detaches both handlers again.
 */
using RaltaRix;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities.Analyze
{
    [Service(typeof(IAnalyzeProjectCapability), ServiceType.Singleton, SupportedContainers.All)]
    public class AnalyzeProjectCapability : BaseCapability, IAnalyzeProjectCapability, IDisposable
    {
        private readonly IProjectAnalysisManager mProjectAnalysisManager;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly IUIThreadInvoker mUiThreadInvoker;

        public AnalyzeProjectCapability(IDIProvider diProvider, IProjectAnalysisManager projectAnalysisManager, IDebuggerToolsDisplayService debuggerToolsDisplayService,
            IUIThreadInvoker uiThreadInvoker)
            : base(diProvider)
        {
            mProjectAnalysisManager = projectAnalysisManager;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mUiThreadInvoker = uiThreadInvoker;
        }

        /// <summary>
        /// Also detaches the handlers when a run never reached completion.
        /// </summary>
        public void Dispose()
        {
            if (mProjectAnalysisManager != null)
            {
                mProjectAnalysisManager.AnalysisStarted -= OnAnalysisStarted;
                mProjectAnalysisManager.AnalysisCompleted -= OnAnalysisCompleted;
            }
        }

        public override void Execute()
        {
            // Handlers are attached before Analyze so a start event raised during the call is not
            // missed, and a completed run removes them again.
            mProjectAnalysisManager.AnalysisStarted += OnAnalysisStarted;
            mProjectAnalysisManager.AnalysisCompleted += OnAnalysisCompleted;

            mProjectAnalysisManager.Analyze(true);
        }

        private void OnAnalysisStarted(object sender, EventArgs e)
        {
            AutopilotController.ShowIndicator("Analyzing project...");

            // The indicator is updated directly, while the debugger tools view is shown through
            // the UI thread invoker.
            mUiThreadInvoker.Invoke(() =>
            {
                mDebuggerToolsDisplayService.ShowDebuggerToolsView();
            });
        }

        private void OnAnalysisCompleted(object sender, ProjectAnalysisEventArgs e)
        {
            AutopilotController.ClearIndicator();
            AutopilotController.AddResponse("Project analysis completed.");

            mProjectAnalysisManager.AnalysisStarted -= OnAnalysisStarted;
            mProjectAnalysisManager.AnalysisCompleted -= OnAnalysisCompleted;
        }
    }
}
