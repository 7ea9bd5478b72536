/*
 * Starts, stops and tests the project's runtime from the Studio. A run is either in-process,
 * inside a DI container built for that run, or external, through a controller. IsRunning is true
 * while either mRuntime or mExternalRuntimeController is set: the start paths set one of them, and
 * StopRuntime or StopExternalRuntime clears it under mLock and then raises Stopped. RunTest
 * registers the test configuration in RuntimeContainer and queues InternalRunTest, which runs an
 * automation in its context container, shows the results on the UI thread and may close adapter
 * applications or stop the runtime. Invoke, ScheduleInvoke and GetMainWindow need a running
 * in-process runtime and throw without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RaltaRix;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.RaltaRix.Design;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.RaltaRix.Models;
using Torrovio.Studio.Exports;
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Registered as a singleton in the Studio container, so every consumer that resolves
    /// IRuntimeService there shares this run state.
    /// </summary>
    [Service(typeof(IRuntimeService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class RuntimeService : IRuntimeService, IWindowManagementService, IUIThreadInvoker, IRuntimeTerminationService
    {
        /// <summary>
        /// Project setting key. When it is present and true, InternalStart requires the
        /// controller's product, or the user's consent to run without it.
        /// </summary>
        protected internal const string AGILE_DESKTOP = "AgileDesktop";

        /// <summary>
        /// Text shown by the processing indicator during both stop paths.
        /// </summary>
        private const string STOPPING_MESSAGE = "Stopping...";

        /// <summary>
        /// Serializes StopRuntime and StopExternalRuntime, so a stop from the test thread and a
        /// stop from the user cannot tear down at the same time.
        /// </summary>
        private readonly object mLock = new object();

        /// <summary>
        /// Tells the replay manager whether to load a replay once the runtime stops. It is reset on
        /// each start and set by StopRuntime(TestResult) or by the test results dialog.
        /// </summary>
        private bool mReplayOnStop;

        /// <summary>
        /// The in-process runtime. It is set by InternalStart and cleared by StopRuntime, and
        /// Invoke and ScheduleInvoke dispatch through its message loop.
        /// </summary>
        private IRuntime mRuntime;

        /// <summary>
        /// Set only for external runs. StartExternalRuntime clears it when the run ends or fails to
        /// begin, and StopExternalRuntime clears it after the runtime reports Stopped.
        /// </summary>
        private IExternalRuntimeController mExternalRuntimeController;

        private readonly ILogger mLogger;

        private readonly IComponentInfoService mComponentInfoService;

        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;

        private readonly IProjectInformationService mProjectInformationService;

        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;

        /// <summary>
        /// Container of the current in-process run; it stays null for external runs and after a
        /// stop.
        /// </summary>
        public IDIContainer RuntimeContainer { get; private set; }

        /// <summary>
        /// True during either kind of run; InternalStart refuses a second start while it is true.
        /// </summary>
        public bool IsRunning => mRuntime != null || mExternalRuntimeController != null;

        public bool IsRunningExternal => mExternalRuntimeController != null;

        private readonly IApplicationInformation mApplicationInformation;

        private readonly IProcessingIndicator mProcessingIndicator;

        private readonly IRuntimeContainerDictionary mRuntimeContainerDictionary;

        private readonly IReplayManager mReplayManager;

        private readonly IRuntimeStatusService mRuntimeStatusService;

        private readonly IAutomationDebugger mDebugger;

        private readonly IMessageService mMessageService;

        private readonly IStartupIdResolver mStartupIdResolver;

        private readonly ITaskRunner mTaskRunner;

        private readonly IUIThreadInvoker mUiThreadInvoker;

        private readonly ITestAutomationDialogService mTestAutomationDialogService;

        private readonly IDependencyStarter mDependencyStarter;

        private readonly ITestStatusService mTestStatusService;

        private readonly IComponentDictionaryService mComponentDictionary;

        private readonly IDesignerIndexService mDesignerIndexService;

        private readonly IDIProvider mDIProvider;

        private readonly IStudioContextHelperService mContextHelperService;

        private readonly IAutomationTestStartupIdResolver mAutomationTestStartupIdResolver;

        private readonly ITestDataService mTestDataService;

        private readonly IProjectSettingsService mProjectSettingsService;

        private readonly IAgileDesktopController mAgileDesktopController;

        private readonly IServerConnectionService mServerConnectionService;

        /// <summary>
        /// The process-wide Diagnostic.Logger that was replaced for an in-process run; StopRuntime
        /// restores it.
        /// </summary>
        private ILogger mLegacyLogger;

        /// <summary>
        /// Adapter dependencies of the last automation tested. StopAdapters uses them to close
        /// those applications.
        /// </summary>
        private IEnumerable<string> mAdapterIds;

        /// <summary>
        /// True while a stop is tearing down. InternalRunTest checks it to skip result handling and
        /// to avoid stopping a second time.
        /// </summary>
        protected internal bool Stopping { get; set; }

        /// <summary>
        /// Raised from the UI-thread callback after a non-event test finishes, and only if no stop
        /// had begun.
        /// </summary>
        public event TestCompletionHandler TestCompleted;

        /// <summary>
        /// Raised at the end of either stop path, even when a teardown step threw.
        /// </summary>
        public event EventHandler Stopped;

        public RuntimeService(
            IRuntimeStatusService runtimeStatusService,
            IAutomationDebugger debugger,
            IMessageService messageService,
            IStartupIdResolver startupIdResolver,
            ITaskRunner taskRunner,
            IUIThreadInvoker uiThreadInvoker,
            ITestAutomationDialogService testAutomationDialogService,
            IDependencyStarter dependencyStarter,
            ITestStatusService testStatusService,
            IComponentDictionaryService componentDictionary,
            IDesignerIndexService designerIndexService,
            IDIProvider diProvider,
            IStudioContextHelperService contextHelperService,
            IAutomationTestStartupIdResolver automationTestStartupIdResolver,
            ILogger logger,
            IComponentInfoService componentInfoService,
            IDesignComponentDependenciesService designComponentDependenciesService,
            IProjectInformationService projectInformationService,
            IWorkspaceSettingsService workspaceSettingsService,
            IApplicationInformation applicationInformation,
            IProcessingIndicator processingIndicator,
            IRuntimeContainerDictionary runtimeContainerDictionary,
            IReplayManager replayManager,
            ITestDataService testDataService,
            IProjectSettingsService projectSettingsService,
            IAgileDesktopController agileDesktopController,
            IServerConnectionService serverConnectionService)
        {
            mRuntimeStatusService = runtimeStatusService;
            mDebugger = debugger;
            mMessageService = messageService;
            mStartupIdResolver = startupIdResolver;
            mTaskRunner = taskRunner;
            mUiThreadInvoker = uiThreadInvoker;
            mTestAutomationDialogService = testAutomationDialogService;
            mDependencyStarter = dependencyStarter;
            mTestStatusService = testStatusService;
            mComponentDictionary = componentDictionary;
            mDesignerIndexService = designerIndexService;
            mDIProvider = diProvider;
            mContextHelperService = contextHelperService;
            mAutomationTestStartupIdResolver = automationTestStartupIdResolver;
            mLogger = logger;
            mComponentInfoService = componentInfoService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mProjectInformationService = projectInformationService;
            mWorkspaceSettingsService = workspaceSettingsService;
            mApplicationInformation = applicationInformation;
            mProcessingIndicator = processingIndicator;
            mRuntimeContainerDictionary = runtimeContainerDictionary;
            mReplayManager = replayManager;
            mTestDataService = testDataService;
            mProjectSettingsService = projectSettingsService;
            mAgileDesktopController = agileDesktopController;
            mServerConnectionService = serverConnectionService;
        }

        /// <summary>
        /// Passes runningTest false and startExternalRuntime true. With attachDebugger false this
        /// starts an external runtime; with true, InternalStart falls through to an in-process run
        /// with the debugger attached.
        /// </summary>
        public void Start(bool attachDebugger)
        {
            Start(null, null, attachDebugger, false, true);
        }

        public void Start(bool attachDebugger, bool startExternalRuntime, RuntimeStartArguments runtimeStartArguments)
        {
            // Caller-supplied arguments are passed through unchanged, so a null here would reach
            // the runtime's Start.
            if (runtimeStartArguments == null)
                throw new ArgumentNullException(nameof(runtimeStartArguments));

            InternalStart(null, attachDebugger, false, startExternalRuntime, runtimeStartArguments);
        }

        public void Start(
            IEnumerable<ComponentIdentity> designCompIds,
            ComponentIdentity automationId,
            bool attachDebugger,
            bool runningTest,
            bool startExternalRuntime)
        {
            // The deployment version uses an as-cast, so it is null when the workspace setting is
            // missing or is not a Version.
            var runtimeStartArguments = new RuntimeStartArguments
            {
                RuntimeInfo = new RuntimeInfo
                {
                    ProjectPath = mProjectInformationService.ProjectPath,
                    DeploymentVersion = mWorkspaceSettingsService.GetSettingValue(ProjectSettingsConsts.DEPLOYMENT_VERSION, out _) as Version,
                    RuntimeVersion = mApplicationInformation.ProductVersion
                }
            };

            InternalStart(designCompIds, attachDebugger, runningTest, startExternalRuntime, runtimeStartArguments);
        }

        private void InternalStart(
            IEnumerable<ComponentIdentity> designCompIds,
            bool attachDebugger,
            bool runningTest,
            bool startExternalRuntime,
            RuntimeStartArguments runtimeStartArguments)
        {
            // Only one run at a time: a second start is logged and ignored.
            if (IsRunning)
            {
                mLogger.LogWarning<RuntimeService>(StudioLoggerConsts.RUNTIME, "Cannot start Runtime.  There is already a Runtime started.");
                return;
            }

            // All three must hold: the setting exists, it is true, and the controller reports its
            // product unavailable. Declining the prompt returns before any state is cleared.
            if (mProjectSettingsService.HasSetting(AGILE_DESKTOP) &&
                mProjectSettingsService.GetSettingValue<bool>(AGILE_DESKTOP) &&
                !mAgileDesktopController.IsAgileDesktopAvailable)
            {
                var answer = mMessageService.ShowMessageConfirmation($"This project requires {mAgileDesktopController.ProductName}, which is not currently installed.\n\nDo you want to run the project without {mAgileDesktopController.ProductName}?");
                if (!answer)
                {
                    return;
                }
            }

            // Open designers are saved before the run is prepared.
            mDesignerIndexService.SaveAllDesigners();

            // Containers and replay left from a previous run are cleared. mReplayOnStop is reset
            // so an earlier test's choice does not carry over.
            mRuntimeContainerDictionary.Clear();

            mReplayManager.ClearReplay();
            mReplayOnStop = false;

            // Only a plain run may go external. The controller is assigned before the task is
            // queued, so IsRunning is already true and a concurrent start is refused.
            if (!attachDebugger && !runningTest && startExternalRuntime)
            {
                mExternalRuntimeController = mDIProvider.GetInstance<IExternalRuntimeController>();

                mTaskRunner.Run(StartExternalRuntime);
                return;
            }

            var containerFactory = mDIProvider.GetInstance<IStudioRuntimeContainerFactory>();

            // A test run uses the automation-test resolver seeded with designCompIds; any other
            // run uses the workspace startup resolver.
            IStartupIdResolver startupIdResolver;
            if (runningTest)
            {
                startupIdResolver = mAutomationTestStartupIdResolver;
                mAutomationTestStartupIdResolver.Initialize(designCompIds);
            }
            else
            {
                startupIdResolver = mStartupIdResolver;
            }

            RuntimeContainer = containerFactory.CreateContainer(null, startupIdResolver, false);

            var runtimeLogger = RuntimeContainer.GetInstance<ILogger>();
            // The global Diagnostic.Logger is switched to the runtime container's logger, and the
            // previous one is kept for StopRuntime to restore.
            mLegacyLogger = Diagnostic.Logger;
            Diagnostic.Logger = runtimeLogger;

            if (attachDebugger)
            {
                // The debugger is attached before the runtime is resolved and started.
                mDebugger.Attach();
            }

            mRuntime = RuntimeContainer.GetInstance<IRuntime>();
            if (runningTest)
            {
                mTestStatusService.SetStatus(TestStatus.Testing, TestMode.None);
            }

            // Options are marked as Studio-started and RunLocal is computed from the contexts,
            // then written back before Start runs.
            var optsSvc = RuntimeContainer.GetInstance<IRuntimeOptionsService>();
            var options = optsSvc.GetOptions();
            options.StartedByStudio = true;
            options.RunLocal = GetRunLocal();

            optsSvc.SetOptions(options);
            // Queued on the task runner, so InternalStart returns without waiting for the runtime
            // to start.
            mTaskRunner.Run(() => mRuntime.Start(runtimeStartArguments));
        }

        /// <summary>
        /// Chooses the external path whenever a controller exists and does nothing when neither
        /// runtime exists. Both teardowns run on the task runner.
        /// </summary>
        public void Stop()
        {
            if (mExternalRuntimeController != null)
            {
                mTaskRunner.Run(StopExternalRuntime);
            }
            else
            {
                if (mRuntime != null)
                {
                    mTaskRunner.Run(StopRuntime);
                }
            }
        }

        public void RunTest(
            ComponentIdentity automationId,
            TestRunConfig testRunConfig,
            object[] paramValues,
            bool showUI)
        {
            // Rejects a null or empty automation id before any status changes.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // External runs have no RuntimeContainer, so tests are refused there as well. The
            // status is reset to NotTesting so the UI does not stay in test mode.
            if (!IsRunning || RuntimeContainer == null)
            {
                mLogger.LogError<RuntimeService>(StudioLoggerConsts.RUNTIME, $"{nameof(RuntimeService)} - cannot execute automation (Id: {automationId}).  No Runtime exists.");
                mMessageService.ShowError("Cannot run test.  Project is not running.");
                mTestStatusService.SetStatus(TestStatus.NotTesting, TestMode.None);
                return;
            }

            mTestStatusService.SetStatus(TestStatus.Testing, TestMode.None);

            // A new config service is seeded with this run's config and registered as a singleton
            // in the runtime container, so runtime-side services resolve this test's settings.
            var testRunConfigService = mDIProvider.GetInstance<ITestRunConfigService>();
            ((ITestRunConfigInitialize) testRunConfigService).Initialize(testRunConfig);

            RuntimeContainer.AddSingleton(() => testRunConfigService);

            // Execution runs off the calling thread; results come back through TestCompleted.
            mTaskRunner.Run(() => InternalRunTest(automationId, testRunConfig, paramValues, showUI));
        }

        public T GetRuntimeService<T>(string contextId = null)
        {
            // Resolves the container registered for contextId; the default null is passed to the
            // dictionary as it is.
            var container = mRuntimeContainerDictionary.Get(contextId);
            return container.GetInstance<T>();
        }

        /// <summary>
        /// Closes adapter applications if the result asks for it, records the replay choice, then
        /// stops synchronously on the caller's thread.
        /// </summary>
        public void StopRuntime(TestResult testResult)
        {
            if (testResult == null) throw new ArgumentNullException(nameof(testResult));

            StopAdapters(testResult.CloseApplications);
            mReplayOnStop = testResult.PerformReplay;
            StopRuntime();
        }

        /// <summary>
        /// Runs on the task runner. If Start returns false the controller is cleared at once, so
        /// IsRunning becomes false; otherwise this blocks until the runtime reports Stopped, then
        /// clears the controller.
        /// </summary>
        protected internal void StartExternalRuntime()
        {
            if (!mExternalRuntimeController.Start())
            {
                mExternalRuntimeController = null;
                return;
            }

            mRuntimeStatusService.WaitForStatus(RuntimeStatus.Stopped);
            mExternalRuntimeController = null;
        }

        protected internal void StopRuntime()
        {
            // Teardown order: disconnect links, detach the debugger, then stop and dispose the
            // runtime before its container is disposed. The logger is restored, the status reset,
            // and the replay loaded according to mReplayOnStop.
            lock (mLock)
            {
                Stopping = true;
                mProcessingIndicator.Show(STOPPING_MESSAGE, true);
                try
                {
                    if (mRuntime != null)
                    {
                        mRuntime.DisconnectLinks();
                        if (mDebugger.IsAttached)
                        {
                            mDebugger.Detach();
                        }
                        mRuntime.Stop(true);
                        mRuntime.Dispose();
                        mRuntime = null;
                        // The server connection flag is reset only when an in-process runtime
                        // existed.
                        mServerConnectionService.StartedByStudio = false;
                    }

                    if (mLegacyLogger != null)
                    {
                        // The logger is restored before the container whose logger it replaced is
                        // disposed.
                        Diagnostic.Logger = mLegacyLogger;
                        mLegacyLogger = null;
                    }
                    RuntimeContainer?.Dispose();
                    RuntimeContainer = null;

                    mRuntimeContainerDictionary.Clear();
                    mTestStatusService.SetStatus(TestStatus.NotTesting, TestMode.None);

                    // Runs after the container is cleared and uses the choice made by the test
                    // dialog or by StopRuntime(TestResult).
                    mReplayManager.LoadReplay(mReplayOnStop);
                }
                finally
                {
                    // Whatever fails above, Stopping is cleared, the indicator hidden and Stopped
                    // raised.
                    Stopping = false;
                    mProcessingIndicator.Clear();
                    Stopped?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected internal void StopExternalRuntime()
        {
            lock (mLock)
            {
                Stopping = true;
                mProcessingIndicator.Show(STOPPING_MESSAGE, true);
                try
                {
                    // After the controller is told to stop, this waits for the Stopped status. The
                    // wait in StartExternalRuntime returns on that same status, and both paths
                    // clear the controller.
                    mExternalRuntimeController.Stop();
                    mRuntimeStatusService.WaitForStatus(RuntimeStatus.Stopped);
                    mExternalRuntimeController = null;
                }
                finally
                {
                    Stopping = false;
                    mProcessingIndicator.Clear();
                    Stopped?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected internal void InternalRunTest(
            ComponentIdentity automationId,
            TestRunConfig testRunConfig,
            object[] paramValues,
            bool showUI)
        {
            // Event tests report WaitForEvents; all others report EntryPoint.
            mTestStatusService.SetStatus(TestStatus.Testing, testRunConfig.IsEventTest ? TestMode.WaitForEvents : TestMode.EntryPoint);
            // Finds the context container that owns the automation and blocks until that runtime
            // reports Started before the automation is resolved.
            var contextId = mContextHelperService.GetContextId(automationId.ToString());
            var container = mRuntimeContainerDictionary.Get(contextId);
            var containerRuntimeStatusService = container.GetInstance<IRuntimeStatusService>();
            containerRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);

            var containerComponentDictionaryService = container.GetInstance<IComponentDictionaryService>();
            var automation = containerComponentDictionaryService.GetDesignComponent(automationId, true);
            // Dependencies are filtered to adapter components. At least one adapter enables the
            // close-applications option in the results dialog.
            mAdapterIds = mDesignComponentDependenciesService.GetDependencies(automation)
                .Where(d => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Adapter));
            var showCloseAppsOption = mAdapterIds.Any();

            if (testRunConfig.StartApplications)
            {
                // Dependency applications are started only when the run config asks for it, and
                // before any execution.
                mDependencyStarter.StartDependencies(automation);
            }

            if (testRunConfig.IsEventTest)
            {
                // Event tests stop here. Nothing is executed, no results are shown, and the status
                // stays Testing.
                return;
            }

            // The dialog sets this inside the UI callback. It stays false when showUI is false, so
            // no adapters are closed.
            var closeApplications = false;
            try
            {
                // The start time is taken before execution, but the stop time inside the UI
                // callback after the dialog closes, so the recorded span includes the time the
                // dialog was open.
                var testStartTime = DateTime.Now;
                var containerRuntime = container.GetInstance<IRuntime>();
                var automationResult = containerRuntime.ExecuteAutomation(automationId, paramValues);

                // Parameter values and the result are stored before any UI, whether or not a stop
                // has begun.
                mTestDataService.AddTestData(automationId, automationResult.ParameterValues, automationResult.Result);

                // If a stop began during execution, the designer, dialog, event and adapter
                // shutdown are all skipped.
                if (!Stopping)
                {
                    mUiThreadInvoker.Invoke(new Action(() =>
                        {
                            mDesignerIndexService.OpenDesigner(automationId.ToString(), true);

                            if (showUI)
                            {
                                // The dialog writes mReplayOnStop directly, so a later StopRuntime
                                // loads the replay the user chose.
                                mTestAutomationDialogService.ShowTestResultsDialog(automationResult, showCloseAppsOption, out closeApplications, out mReplayOnStop, out _);
                            }

                            var handler = TestCompleted;
                            if (handler != null)
                            {
                                var testCompletionArgs = new TestCompletionEventArgs(automationId, automationResult, showUI)
                                {
                                    CloseApplications = closeApplications,
                                    ReplayOnStop = mReplayOnStop,
                                    ExecutionStartTime = testStartTime,
                                    ExecutionStopTime = DateTime.Now
                                };

                                handler(this, testCompletionArgs);
                            }
                        }
                    ));
                    // Reads closeApplications after the UI invoke returns, closing the adapters of
                    // this automation only if the user chose to.
                    StopAdapters(closeApplications);
                }
            }
            finally
            {
                // Only UI runs finish here: the runtime stops when StopAfterExecute is set and no
                // stop is under way, and the status resets. Without UI, the runtime keeps running
                // and the status stays Testing.
                if (showUI)
                {
                    if (testRunConfig.StopAfterExecute && !Stopping)
                    {
                        StopRuntime();
                    }
                    mTestStatusService.SetStatus(TestStatus.NotTesting, TestMode.None);
                }
            }
        }

        public Window GetMainWindow()
        {
            // Only in-process runs have a container; external runs and stopped states throw here.
            if (RuntimeContainer == null)
            {
                throw new ApplicationException("Runtime is not available.");
            }

            var runtimeWindowService = RuntimeContainer.GetInstance<IRuntimeWindowService>();
            return runtimeWindowService.GetMainWindow();
        }

        public Window GetTopMostWindow()
        {
            // Returns the runtime's main window.
            return GetMainWindow();
        }

        public WindowSize GetTopMostWindowSize()
        {
            throw new NotImplementedException();
        }

        public Window GetWindow<T>() where T : Window
        {
            throw new NotImplementedException();
        }

        public Window GetTopMostWindow<T>() where T : Window
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Window> GetAllWindows()
        {
            throw new NotImplementedException();
        }

        public void ActivateWindow<T>() where T : Window
        {
            throw new NotImplementedException();
        }

        public bool ActivateWindowById<T>(string id) where T : Window
        {
            throw new NotImplementedException();
        }

        public void RestoreWindow<T>() where T : Window
        {
            throw new NotImplementedException();
        }

        public bool Invoke(Action action, params object[] args)
        {
            return Invoke(action, UIPriority.Normal, args);
        }

        public bool Invoke(Action action, UIPriority priority, params object[] args)
        {
            // Throws during external runs too, since only an in-process runtime has a message
            // loop.
            if (mRuntime == null)
            {
                throw new ApplicationException("Runtime is not available.");
            }

            return mRuntime.MessageLoop.Invoke(action, priority, args);
        }

        public bool ScheduleInvoke(Action action, params object[] args)
        {
            return ScheduleInvoke(action, UIPriority.Normal, args);
        }

        /// <summary>
        /// Same rule as Invoke, but passes the action to the message loop's ScheduleInvoke.
        /// </summary>
        public bool ScheduleInvoke(Action action, UIPriority priority, params object[] args)
        {
            if (mRuntime == null)
            {
                throw new ApplicationException("Runtime is not available.");
            }

            return mRuntime.MessageLoop.ScheduleInvoke(action, priority, args);
        }

        public void Terminate(int timeout)
        {
            // Delegates to Stop, which returns once the teardown is queued.
            Stop();
        }

        private bool GetRunLocal()
        {
            // Returns true at the first context whose component has the boolean property set, and
            // false when there are no contexts or none have it.
            foreach (var fileInfo in mContextHelperService.GetContexts())
            {
                var runLocal = mComponentInfoService.GetPropertyValue<bool>(new ComponentIdentity(fileInfo.Id), "CitrixRunLocal");
                if (runLocal)
                {
                    return true;
                }
            }

            return false;
        }

        private void StopAdapters(bool closeApplications)
        {
            // Does nothing unless closing was requested and the last test found adapter
            // dependencies.
            if (!closeApplications)
            {
                return;
            }

            if (mAdapterIds == null || !mAdapterIds.Any())
            {
                return;
            }

            foreach (var adapterCompId in mAdapterIds)
            {
                // Each adapter is resolved in the Studio component dictionary, not in the runtime
                // container, and then stopped.
                var applicationAdapter = mComponentDictionary.Get<IDesignComponent>(new ComponentIdentity(adapterCompId), true);
                applicationAdapter.Stop();
            }
        }
    }
}
