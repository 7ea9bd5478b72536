/*
 * Tracks whether the open project contains legacy unit tests and updates them one automation at a
 * time. The project model's CacheReady and CacheUpdated events schedule a check on the UI thread.
 * That check compares the current answer with the cached mIsLegacyUnitTests and raises
 * StateChanged only when it changes. Closing the workspace clears the cache, so the next check
 * always raises. UpdateLegacyUnitTest opens the automation's designer, has the automation UI
 * bridge do the update, then saves and closes the designer; Dispose unsubscribes from both
 * services.
 */
using System;
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(ILegacyUnitTestsUpdateService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class LegacyUnitTestsUpdateService : ILegacyUnitTestsUpdateService, IDisposable
    {
        private IProjectModelService mProjectModelService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IAutomationUIBridge mAutomationUiBridge;
        private readonly ILogger mLogger;
        private IWorkspaceIndexService mWorkspaceIndexService;

        public LegacyUnitTestsUpdateService(
            IProjectModelService projectModelService,
            IUIThreadInvoker uiThreadInvoker,
            IDesignerIndexService designerIndexService,
            IAutomationUIBridge automationUiBridge,
            ILogger logger,
            IWorkspaceIndexService workspaceIndexService)
        {
            mProjectModelService = projectModelService;
            mUiThreadInvoker = uiThreadInvoker;
            mDesignerIndexService = designerIndexService;
            mAutomationUiBridge = automationUiBridge;
            mLogger = logger;
            mWorkspaceIndexService = workspaceIndexService;

            mProjectModelService.CacheReady += ProjectModelService_CacheReady;
            mProjectModelService.CacheUpdated += ProjectModelService_CacheUpdated;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        }

        public void Dispose()
        {
            // Each service is unsubscribed and cleared once; the null checks make a second Dispose
            // call do nothing.
            if (mProjectModelService != null)
            {
                mProjectModelService.CacheReady -= ProjectModelService_CacheReady;
                mProjectModelService.CacheUpdated -= ProjectModelService_CacheUpdated;
                mProjectModelService = null;
            }

            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
                mWorkspaceIndexService = null;
            }
        }

        /// <summary>
        /// Carries the new state: true when at least one automation is a legacy unit test. It is
        /// raised from the check scheduled on the UI thread.
        /// </summary>
        public event System.EventHandler<bool> StateChanged;

        public bool UpdateLegacyUnitTest(string automationId)
        {
            if (string.IsNullOrWhiteSpace(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // The designer has to be open before the bridge is called, so it is opened here
            // whether or not it already was.
            mDesignerIndexService.OpenDesigner(automationId, true);

            try
            {
                return mAutomationUiBridge.UpdateLegacyUnitTest(new ComponentIdentity(automationId));
            }
            catch (Exception ex)
            {
                // The automation's file is looked up only to name it in the log message; after
                // logging, the method returns false through the statement after the try.
                var file = mWorkspaceIndexService.GetFileById(automationId.ToString());
                var name = System.IO.Path.GetFileNameWithoutExtension(file.Path);
                mLogger.LogError<LegacyUnitTestsUpdateService>(StudioLoggerConsts.UNIT_TESTS, "Update legacy unit test failed for the automation: " + name + " : " + ex.Message);
            }
            finally
            {
                // Runs after both success and failure, so a designer still open at this point is
                // saved and closed whatever the bridge returned.
                if (mDesignerIndexService.IsDesignerOpen(automationId))
                {
                    mDesignerIndexService.SaveDesigner(automationId);
                    mDesignerIndexService.CloseDesigner(automationId);
                }
            }

            return false;
        }

        private void ProjectModelService_CacheUpdated(object sender, ProjectAnalysis.Services.CacheUpdatedEventArgs e)
        {
            CheckForLegacyUnitTests();
        }

        private void ProjectModelService_CacheReady(object sender, EventArgs e)
        {
            CheckForLegacyUnitTests();
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            // Cleared to null so that the next check, which compares against null, raises
            // StateChanged even when the state equals the last one sent.
            mIsLegacyUnitTests = null;
        }

        /// <summary>
        /// Null means no state has been reported for the current workspace; true or false is the
        /// last value sent through StateChanged.
        /// </summary>
        private bool? mIsLegacyUnitTests;

        private void CheckForLegacyUnitTests()
        {
            mUiThreadInvoker.ScheduleInvoke(new Action(() =>
            {
                if (!mWorkspaceIndexService.IsOpen())
                {
                    return;
                }

                var model = mProjectModelService.GetProjectModel();
                // A project with no automations leaves the cached state as it is and raises
                // nothing.
                if (!model.Automations.Any())
                {
                    return;
                }

                // Example: cached false and one automation now flagged as legacy gives true, which
                // differs, so the field becomes true and StateChanged(true) fires. A later check
                // with the same result returns without raising.
                var currentIsLegacyUnitTests = model.Automations.Values.Any(a => a.IsLegacyUnitTest);
                if (mIsLegacyUnitTests == currentIsLegacyUnitTests)
                {
                    return;
                }

                mIsLegacyUnitTests = currentIsLegacyUnitTests;
                StateChanged?.Invoke(this, mIsLegacyUnitTests.Value);
            }));
        }
    }
}
