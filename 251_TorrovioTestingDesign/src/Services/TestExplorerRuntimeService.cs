/*
 * Runs test cases for the test explorer. A run request is queued on the task runner, which starts
 * the runtime and waits for the Started status. It then runs one test case, or each set in turn,
 * and a continuation calls StopRun when the task ends. Runner events are subscribed in Initialize
 * and removed in Dispose. Completed-run events update the case status, store results unless a
 * debugger was attached, and are raised again to this service's listeners. The run methods and a
 * forced stop share mCurrentProgressIndicatorGroupId. IsRunning is set when a run starts and
 * cleared only by a non-forced stop.
 */
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

using System;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using TestRunConfig = Torrovio.Testing.Models.TestRunConfig;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestExplorerRuntimeService), ServiceType.WorkspaceService, SupportedContainers.Workspace)]
    public class TestExplorerRuntimeService : ITestExplorerRuntimeService, IStartupInitialization, IDisposable
    {
        const string STOPPING_TESTCASE_EXECUTION_MESSAGE = "Stopping test case execution...";
        readonly IRuntimeService mRuntimeService;
        readonly IRuntimeStatusService mRuntimeStatusService;
        /// <summary>
        /// Not readonly because Dispose sets it to null, which marks the runner events as already
        /// unsubscribed.
        /// </summary>
        ITestRunner mTestRunner;
        readonly IProcessingIndicator mProcessingIndicator;
        readonly ITaskRunner mTaskRunner;
        readonly ITestCaseResultManager mTestCaseResultManager;
        readonly ITestExplorerIndexService mTestExplorerIndexService;
        readonly ITestCaseManager mTestCaseManager;
        readonly IActiveEnvironmentService mActiveEnvironmentService;
        readonly IProjectInformationService mProjectInformationService;
        readonly IWorkspaceSettingsService mWorkspaceSettingsService;
        readonly IUIThreadInvoker mUIThreadInvoker;
        readonly IExtendedApplicationUIService mExtendedApplicationUIService;
        /// <summary>
        /// Id of the processing-indicator group for the current run. It is null when no group is
        /// open. The run methods set it and clear it in their finally blocks, and a forced stop may
        /// also end the group and clear it from the UI thread.
        /// </summary>
        string mCurrentProgressIndicatorGroupId;

        public TestExplorerRuntimeService(IRuntimeService runtimeService,
            IRuntimeStatusService runtimeStatusService,
            ITestRunner testRunner,
            IProcessingIndicator processingIndicator,
            ITaskRunner taskRunner,
            ITestCaseResultManager testCaseResultManager,
            ITestExplorerIndexService testExplorerIndexService,
            ITestCaseManager testCaseManager,
            IActiveEnvironmentService activeEnvironmentService,
            IProjectInformationService projectInformationService,
            IWorkspaceSettingsService workspaceSettingsService,
            IUIThreadInvoker uIThreadInvoker,
            IExtendedApplicationUIService extendedApplicationUIService)
        {
            mRuntimeService = runtimeService;
            mRuntimeStatusService = runtimeStatusService;
            mTestRunner = testRunner;
            mProcessingIndicator = processingIndicator;
            mTaskRunner = taskRunner;
            mTestCaseResultManager = testCaseResultManager;
            mTestExplorerIndexService = testExplorerIndexService;
            mTestCaseManager = testCaseManager;
            mActiveEnvironmentService = activeEnvironmentService;
            mProjectInformationService = projectInformationService;
            mWorkspaceSettingsService = workspaceSettingsService;
            mUIThreadInvoker = uIThreadInvoker;
            mExtendedApplicationUIService = extendedApplicationUIService;
        }

        /// <summary>
        /// Runner events are only observed after this call, so step progress, status updates and
        /// result storage do nothing for runs started before it.
        /// </summary>
        public void Initialize()
        {
            mTestRunner.TestStepRunning += TestRunner_TestStepRunning;
            mTestRunner.TestCaseRunStarted += TestRunner_TestCaseRunStarted;
            mTestRunner.TestCaseRunCompleted += TestRunner_TestCaseRunCompleted;
            mTestRunner.TestCaseRunSkipped += TestRunner_TestCaseRunSkipped;
        }

        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless, since the first call nulls the
            // runner and later calls skip unsubscribing.
            if (mTestRunner != null)
            {
                mTestRunner.TestStepRunning -= TestRunner_TestStepRunning;
                mTestRunner.TestCaseRunStarted -= TestRunner_TestCaseRunStarted;
                mTestRunner.TestCaseRunCompleted -= TestRunner_TestCaseRunCompleted;
                mTestRunner.TestCaseRunSkipped -= TestRunner_TestCaseRunSkipped;
                mTestRunner = null;
            }
        }

        public event EventHandler<TestCaseEventArgs> TestCaseRunStarted;
        public event EventHandler<TestCaseRunEventArgs> TestCaseRunCompleted;
        public event EventHandler<TestCaseRunSkippedEventArgs> TestCaseRunSkipped;
        public event EventHandler<AutomationTestEventArgs> AutomationTestRunStarted;
        public event EventHandler<AutomationTestRunEventArgs> AutomationTestRunCompleted;
        public event EventHandler RuntimeStarted;
        public event EventHandler RuntimeStopped;

        /// <summary>
        /// Returns at once; the run happens on the task runner. The continuation has no condition,
        /// so StopRun(false) follows whether the task completed or threw.
        /// </summary>
        public void RunTestCase(TestCase testCase, AutomationTestCaseSet testCaseSet, bool attachDebugger)
        {
            mTaskRunner.Run(() =>
            {
                InternalRunTestCase(testCase, testCaseSet, attachDebugger);

            }).ContinueWith(result => StopRun(false));
        }

        /// <summary>
        /// Same pattern as RunTestCase, but all sets share one runtime start and one stop.
        /// </summary>
        public void RunTestCases(System.Collections.Generic.IEnumerable<AutomationTestCaseSet> testCaseSets, bool attachDebugger)
        {
            mTaskRunner.Run(() =>
            {
                InternalRunTestCaseSets(testCaseSets, attachDebugger);

            }).ContinueWith(result => StopRun(false));
        }

        /// <summary>
        /// The stop work is queued in the background, while UpdateUI runs right away on the calling
        /// thread. The UI can therefore react to the request before the runtime has actually
        /// stopped.
        /// </summary>
        public void StopRun(bool forceStop = false)
        {
            mTaskRunner.Run(() =>
            {
                // process the stop in the background
                InternalStopRun(forceStop);
            });
            mExtendedApplicationUIService.UpdateUI(true, forceStop);
        }

        public bool IsRunning { get; private set; }

        protected internal IRuntime StartRun(bool attachDebugger)
        {
            // Set before the runtime starts, so callers see a run in progress during the blocking
            // wait below.
            IsRunning = true;
            var arguments = new RuntimeStartArguments()
            {
                SuppressProjectStarted = mWorkspaceSettingsService.GetSettingValue(ProjectSettingsConsts.SUPPRESS_PROJECT_STARTED, false),
                RuntimeInfo = new Runtime.Core.RuntimeInfo() { ProjectPath = mProjectInformationService.ProjectPath }
            };

            // start run
            mRuntimeService.Start(attachDebugger, false, arguments);
            // Blocks the background thread until the status service reports Started. Only after
            // that is the IRuntime requested and RuntimeStarted raised.
            mRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);

            // fire event
            RuntimeStarted?.Invoke(this, null);

            // This runtime instance is passed into TestRunConfig by both run methods.
            return mRuntimeService.GetRuntimeService<IRuntime>();
        }

        protected internal void InternalStopRun(bool forceStop)
        {
            mRuntimeService.Stop();
            mRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);

            // Note that we need to force clear the progress indicator if the user requested a stop
            if (forceStop)
            {
                // The group is ended inside the UI-thread callback, so it may close before the run
                // method's finally block reaches its own EndGroup.
                mUIThreadInvoker.ScheduleInvoke(() =>
                {
                    // clear the running/complete message
                    if (!string.IsNullOrWhiteSpace(mCurrentProgressIndicatorGroupId))
                    {
                        mProcessingIndicator.EndGroup(mCurrentProgressIndicatorGroupId);
                        mCurrentProgressIndicatorGroupId = null;
                    }

                    // show the test run stopping message
                    mProcessingIndicator.Show(STOPPING_TESTCASE_EXECUTION_MESSAGE);
                });
                // The forced path returns here, so IsRunning stays true and RuntimeStopped is not
                // raised by this call. The StopRun continuation after the run finishes takes the
                // non-forced path below.
                return;
            }
            else
            {
                // Only the non-forced path clears the indicator, then resets IsRunning and raises
                // RuntimeStopped.
                mUIThreadInvoker.ScheduleInvoke(() => mProcessingIndicator.Clear());
            }

            IsRunning = false;
            RuntimeStopped?.Invoke(this, null);
        }

        protected internal void InternalRunTestCase(TestCase testCase, AutomationTestCaseSet testCaseSet, bool attachDebugger)
        {
            try
            {
                // The group is opened inside the try, so the finally ends it even when StartRun or
                // the runner throws.
                mCurrentProgressIndicatorGroupId = mProcessingIndicator.BeginGroup();

                var runtime = StartRun(attachDebugger);

                var testRun = StartAutomationTestRun(testCaseSet.AutomationId);

                var config = new TestRunConfig(runtime, attachDebugger)
                {
                    BatchRun = false,
                    ActiveEnvironment = mActiveEnvironmentService.GetActiveEnvironment()
                };

                // The single case is wrapped in a one-element array. BatchRun is false here, while
                // InternalRunTestCaseSets sets it true.
                mTestRunner.RunTests(config, testCaseSet, new[] { testCase });

                CompleteAutomationTestRun(testRun);
            }
            finally
            {
                mProcessingIndicator.EndGroup(mCurrentProgressIndicatorGroupId);
                mCurrentProgressIndicatorGroupId = null;
            }
        }

        protected internal void InternalRunTestCaseSets(System.Collections.Generic.IEnumerable<AutomationTestCaseSet> testCaseSets, bool attachDebugger)
        {
            // The runtime is started before the try and before any group is opened. One config,
            // and so one runtime and one environment, is shared by every set.
            var runtime = StartRun(attachDebugger);

            var config = new TestRunConfig(runtime, attachDebugger)
            {
                BatchRun = true,
                ActiveEnvironment = mActiveEnvironmentService.GetActiveEnvironment(),
            };

            try
            {
                mCurrentProgressIndicatorGroupId = mProcessingIndicator.BeginGroup();
                // Sets run one after another on this thread, each between its own
                // AutomationTestRunStarted and AutomationTestRunCompleted events. An exception
                // stops the remaining sets, but the finally still ends the group.
                testCaseSets.ForEach(eachSet =>
                {
                    var testRun = StartAutomationTestRun(eachSet.AutomationId);

                    mTestRunner.RunTests(config, eachSet, eachSet.TestCases);

                    CompleteAutomationTestRun(testRun);

                });

            }
            finally
            {
                mProcessingIndicator.EndGroup(mCurrentProgressIndicatorGroupId);
                mCurrentProgressIndicatorGroupId = null;
            }

        }

        void TestRunner_TestCaseRunStarted(object sender, TestCaseEventArgs e)
        {
            TestCaseRunStarted?.Invoke(this, e);
        }

        void TestRunner_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
        {
            // The status is updated for every completed run, including runs with a debugger
            // attached.
            mTestCaseManager.UpdateTestCaseStatus(e.TestCaseRun.AutomationId, e.TestCaseRun.TestCaseId, 
                GetExecutionStatus(e.TestCaseRun.TestResult));

            // Runs made with a debugger attached are not added to the stored results or the index.
            if (!e.TestCaseRun.DebuggerAttached)
            {
                mTestCaseResultManager.AddTestCaseResult(e.TestCaseRun.AutomationId, e.TestCaseRun.TestCaseId, e.TestCaseRun);
                mTestExplorerIndexService.NotifyTestCaseResultAdded(e.TestCaseRun);
            }

            // Listeners are notified after status and results are recorded, so they can read the
            // updated state.
            TestCaseRunCompleted?.Invoke(this, e);
        }

        void TestRunner_TestCaseRunSkipped(object sender, TestCaseRunSkippedEventArgs e)
        {
            TestCaseRunSkipped?.Invoke(this, e);
        }

        ExecutionStatus GetExecutionStatus(TestResult testResult)
        {
            // Any result other than Success maps to Fail; there is no third status.
            return testResult == TestResult.Success ? ExecutionStatus.Pass : ExecutionStatus.Fail;
        }

        AutomationTestRun StartAutomationTestRun(ComponentIdentity automationId)
        {
            AutomationTestRunStarted?.Invoke(this, new AutomationTestEventArgs(automationId));
            // Success starts as true and StartTime uses local time. Nothing in this class changes
            // either value before CompleteAutomationTestRun passes the object to listeners.
            return new AutomationTestRun()
            {
                Success = true,
                AutomationId = automationId,
                StartTime = DateTime.Now
            };
        }

        void CompleteAutomationTestRun(AutomationTestRun testRun)
        {
            AutomationTestRunCompleted?.Invoke(this, new AutomationTestRunEventArgs(testRun));
        }

        void TestRunner_TestStepRunning(object sender, TestStepEventArgs e)
        {
            // Each running step replaces the indicator text with that step's name, so the
            // indicator shows the latest step.
            mProcessingIndicator.Show(e.StepName, false);
        }
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
