/*
 * Runs an automation as a test for Autopilot and blocks the calling thread until the test
 * finishes, is stopped or is cancelled. RunTest resets state and asks the UI thread to open the
 * designer and either start at once or show a start-test control, then waits on the test result
 * monitor. Event handlers chain the rest. The start control's completion starts the debugger run,
 * and runtime completion records the status and may show a results control. The results control
 * either restarts the cycle or releases the wait, and a detach or the Stop choice also release it.
 * mTestStatus and mTestCompletionEventArgs carry the outcome back to RunTest.
 */
using System;
using System.Windows.Threading;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Design.Messages;
using Torrovio.Design;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates starting and stopping automation. Manages inputs and results prior to and after testing.
/// </summary>
[Service(typeof(IAutopilotTestRunner), ServiceType.Static, SupportedContainers.Studio)]
public class AutopilotTestRunner : IAutopilotTestRunner, IDisposable
{
    private readonly ITestInputProvider mTestInputProvider;
    private readonly IAutopilotController mAutopilotController;
    private readonly ITestResultMonitor mTestResultMonitor;
    /// <summary>
    /// mDebuggerService, mRuntimeService and mEventAggregator are not readonly because Dispose
    /// nulls them after unhooking; RemoveHandlers dereferences all three, so it must run before
    /// they are cleared.
    /// </summary>
    private IAutomationDebuggerService mDebuggerService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly ITaskRunner mTaskRunner;
    private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IAutopilotService mAutopilotService;
    private IRuntimeService mRuntimeService;
    private IEventAggregator mEventAggregator;

    /// <summary>
    /// Filled by GetStartTestInputs with exactly two entries: index 0 holds the managed parameter
    /// values and index 1 the parameter values passed to the run, and both are read as object
    /// arrays.
    /// </summary>
    private object[] mUserInputs;
    /// <summary>
    /// Written by event handlers and by the Stop-choice task, then read by RunTest after the
    /// monitor wait ends.
    /// </summary>
    private TestDialogResultStatus mTestStatus;
    private TestCompletionEventArgs? mTestCompletionEventArgs;
    /// <summary>
    /// Non-null once the results control has completed; the Detached handler uses it to tell a
    /// finished test from one ended by detaching.
    /// </summary>
    private ResultsViewModelCompletedMessage? mTestResult;

    public AutopilotTestRunner(IEventAggregator eventAggregator, ITestInputProvider testInputProvider,
        IAutopilotController autopilotController, ITestResultMonitor testResultMonitor, IRuntimeService runtimeService,
        IAutomationDebuggerService debuggerService, IUIThreadInvoker uiThreadInvoker,
        IAutopilotConfigurationService autopilotConfigurationService, IDesignerIndexService designerIndexService,
        ITaskRunner taskRunner, IAutopilotService autopilotService)
    {
        mTestInputProvider = testInputProvider;
        mAutopilotController = autopilotController;
        mTestResultMonitor = testResultMonitor;
        mDebuggerService = debuggerService;
        mUIThreadInvoker = uiThreadInvoker;
        mTaskRunner = taskRunner;
        mAutopilotConfigurationService = autopilotConfigurationService;
        mDesignerIndexService = designerIndexService;
        mAutopilotService = autopilotService;
        mRuntimeService = runtimeService;
        mEventAggregator = eventAggregator;
    }

    /// <summary>
    /// Runs an automation and returns the status. If cancelled safely, the dialog is removed.
    /// </summary>
    /// <param name="automationId">automation id as a ComponentIdentity</param>
    /// <param name="parentAction">cancelable parent action</param>
    /// <returns>TestExecutionResult for running the automation</returns>
    public TestExecutionResult RunTest(ComponentIdentity automationId, ICancelableAction parentAction)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId)) { throw new ArgumentNullException(nameof(automationId)); }
        if (parentAction == null) { throw new ArgumentNullException(nameof(parentAction)); }

        // Reset inputs and monitor
        mUserInputs = Array.Empty<object>();
        mAutopilotController.ClearSuggestions();
        // mTestStatus is not reset here; the results path relies on RuntimeService_TestCompleted
        // having set it earlier in the same run.
        mTestResultMonitor.Reset();

        // Cannot configure testing in a background thread
        mUIThreadInvoker.Invoke(() => TestAutomation(automationId));

        // Block the action until the test is done or cancelled
        mTestResultMonitor.WaitOnTest();

        // Clean up event handlers, regardless of whether or not a result is available
        RemoveHandlers();

        // Remove the response from autopilot so the test execution result is handled appropriately
        mAutopilotController.DeleteLastResponse();

        // Only Cancelled and Stopped need extra work; Success and Failed go straight to the
        // runtime check and are returned as they are.
        switch (mTestStatus)
        {
            case TestDialogResultStatus.Cancelled:
            case TestDialogResultStatus.Stopped:
                // Ensure that the test is cancelled.
                parentAction.Cancel();

                // The user explicitly chose to cancel / stop the test, cancel the action so it is not resolved after this test completes/ is stopped. (RDC-37523)
                mEventAggregator.SendMessage(new CapabilityExecutionCanceledMessage());
                break;
        }

        // Check if the RuntimeService is running. If the test was closed from message control, the test results control, etc., but not stopped
        // from the Test Runner Control, the test is still executing and it's important we stop it.
        if (mRuntimeService.IsRunning)
        {
            // The Stopped handler is attached before Stop is requested so the notification cannot
            // be missed, and it reopens the Autopilot window once the runtime has stopped.
            mRuntimeService.Stopped += OnRuntimeStopped;
            mDebuggerService.Stop();
        }

        // ExecutionStopTime is null for Cancelled and Stopped outcomes, because those paths clear
        // mTestCompletionEventArgs.
        return new TestExecutionResult { Status = mTestStatus, ExecutionStopTime = mTestCompletionEventArgs?.ExecutionStopTime };
    }

    public void Dispose()
    {
        // RemoveHandlers runs first while all three services are still set; each service is then
        // unhooked and nulled, so a second Dispose skips every block.
        if (mEventAggregator is not null)
        {
            RemoveHandlers();
            mEventAggregator = null;
        }

        if (mRuntimeService is not null)
        {
            mRuntimeService.TestCompleted -= RuntimeService_TestCompleted;
            mRuntimeService.Stopped -= OnRuntimeStopped;
            mRuntimeService = null;
        }

        if (mDebuggerService is not null)
        {
            mDebuggerService.Detached -= AutomationDebuggerService_Detached;
            mDebuggerService = null;
        }
    }

    private void TestAutomation(ComponentIdentity automationId)
    {
        // Clearing the previous result matters in the TestAgain loop, where the Detached handler
        // would otherwise ignore a detach from the new run.
        mTestResult = null; // Discard previous results

        // Ensure visible
        if (!mDesignerIndexService.IsDesignerOpen(automationId.ToString()))
        {
            mDesignerIndexService.OpenDesigner(automationId.ToString(), true);
        }

        // GetStartTestInputs receives a new ComponentIdentity built from automationId and also
        // fills mUserInputs through its out parameter.
        ComponentIdentity localAutomationId = new ComponentIdentity(automationId);
        var startTestControlInputs = mTestInputProvider.GetStartTestInputs(localAutomationId, out mUserInputs);
        // Any other count throws inside the UI-thread invoke before a handler is registered or a
        // control is shown.
        if (mUserInputs.Length != 2) { throw new ApplicationException("Expected 2 arguments, but had " + mUserInputs.Length + " for " + nameof(mUserInputs)); }

        // Test immediately when no controls
        object[]? managedParamsValues = mUserInputs[0] as object[];
        // The start control is skipped only when the managed parameters are an empty array, not
        // null, and confirmation verbosity is below Medium; the run then starts applications.
        if (managedParamsValues is { Length: 0 } && mAutopilotConfigurationService.ConfirmationVerbosity < ConfirmationVerbosity.Medium)
        {
            ExecuteTest(automationId.ToString(), mUserInputs[1] as object[], true);
            return;
        }

        // Register handler to handle results
        mEventAggregator.RegisterHandler<TestViewModelCompletedMessage>(TestViewModelCompletedHandler);

        // Push start test control
        mAutopilotController.AddControl<IStartTestControl>(startTestControlInputs);
    }

    private void TestViewModelCompletedHandler(TestViewModelCompletedMessage message)
    {
        // An unsuccessful start result counts as Cancelled and releases RunTest's wait without
        // running anything.
        if (!message.Result.IsSuccess)
        {
            mTestStatus = TestDialogResultStatus.Cancelled;
            mTestCompletionEventArgs = null;
            mTestResultMonitor.TestDone();
            return;
        }

        // Synchronize
        object[]? paramValues = mUserInputs[1] as object[];
        // Managed values overwrite the first entries of paramValues in place, so managed [x] with
        // params [p1, p2] runs with [x, p2].
        if (mUserInputs[0] is object[] managedParams) // Can be null when Torrovio Service not used; Autopilot does not allow configuring managed params without Torrovio Service
        {
            managedParams.CopyTo(paramValues, 0);
        }

        // Test...
        ExecuteTest(message.AutomationId.ToString(), paramValues, message.Result.StartApplications);
    }

    private void RuntimeService_TestCompleted(object sender, TestCompletionEventArgs e)
    {
        // Ensure no longer configuring
        mAutopilotController.CancelUserInput();

        // Note: Due to the nature of how Autopilot Studio, Autopilot and automations interact/threads run, it results in different sequence of events
        // between the two cases. Accounting for AE automations, the automation completes (SE-22731), message control shows (RDC-37621), and the runtime service
        // notifies. Accounting for Exam tests, message control shows (RDC-37621), automation completes (SE-22731), and the runtime service notifies. Ideally,
        // the runtime service would always notify after the automation completes and the message control is shown. So arbitrary checks like ThrewException are
        // removed to differentiate if a test completed or is cancelled (RDC-37618).
        mTestStatus = e.AutomationResult.ThrewException ? TestDialogResultStatus.Failed : TestDialogResultStatus.Success;
        mTestCompletionEventArgs = e;

        // Don't show a control if the runtime service handles the UI (e.g. Message Control)
        if (e.ShowUI) { return; }

        // Register handler to handle results
        mEventAggregator.RegisterHandler<ResultsViewModelCompletedMessage>(ResultsViewModelCompletedHandler);

        // Push test results control
        ComponentIdentity localComponentId = new ComponentIdentity(e.AutomationId);
        // Results inputs are built from the automation result, and the handler registered above
        // receives the control's completion.
        object[] testResultsControlInput = mTestInputProvider.GetTestResultsInputs(localComponentId, e.AutomationResult);
        mAutopilotController.AddControl<ITestResultsControl>(testResultsControlInput);
    }

    private void ResultsViewModelCompletedHandler(ResultsViewModelCompletedMessage message)
    {
        // Set before Stop so that a Detached event raised afterwards is ignored instead of
        // overwriting the status with Stopped.
        mTestResult = message;

        // Resume waiting for continue/verify step
        mDebuggerService.Stop(message.Result);

        // In the event that a test again is performed, do not notify Autopilot yet; restart control instead
        if (message.Result.TestAgain)
        {
            // TestAutomation is called directly here rather than through the UI invoker, and the
            // monitor stays blocked, so RunTest keeps waiting for the new run.
            RemoveHandlers(); // Clean existing handers to reset definition
            TestAutomation(new ComponentIdentity(message.Result.AutomationId)); // Start definition
            return;
        }

        // Ensure automation closed down
        mTestResultMonitor.TestDone();
    }

    private void AutomationDebuggerService_Detached(object sender, EventArgs e)
    {
        // Ensure no longer configuring
        mAutopilotController.CancelUserInput();

        // Ensure caught and resolved asynchrnously properly
        if (mTestResult is not null)
        {
            // A completed results control has already decided the outcome.
            return;
        }

        // Otherwise a detach before any results counts as Stopped and releases the wait.
        mTestStatus = TestDialogResultStatus.Stopped;
        mTestCompletionEventArgs = null;
        mTestResultMonitor.TestDone();
    }

    private void RemoveHandlers()
    {
        // Clears every handler attached by TestAutomation, ExecuteTest and
        // RuntimeService_TestCompleted, so a restarted or later run begins with none attached.
        mEventAggregator.UnregisterHandler<TestViewModelCompletedMessage>(TestViewModelCompletedHandler);
        mEventAggregator.UnregisterHandler<ResultsViewModelCompletedMessage>(ResultsViewModelCompletedHandler);
        mDebuggerService.Detached -= AutomationDebuggerService_Detached;
        mRuntimeService.TestCompleted -= RuntimeService_TestCompleted;
    }

    private void ExecuteTest(string id, object[]? paramValues, bool startApplications)
    {
        // Handlers are attached before the run starts so an early completion or detach is not
        // missed.
        mRuntimeService.TestCompleted += RuntimeService_TestCompleted;
        mDebuggerService.Detached += AutomationDebuggerService_Detached;
        mDebuggerService.TestAutomation(id, true, paramValues, startApplications);

        // Push message control which blocks action
        mTaskRunner.Run(() =>
        {
            // The prompt runs on a task so the thread that started the run is not held. Choosing
            // the only option, index 0, marks the test Stopped and releases the wait; any other
            // return leaves the outcome to the runtime and debugger handlers.
            int userSelectedIndex = mAutopilotController.GetUserChoice("Testing the automation...", new string[] { "Stop test" });
            if (userSelectedIndex == 0)
            {
                mTestStatus = TestDialogResultStatus.Stopped;
                mTestCompletionEventArgs = null;
                mTestResultMonitor.TestDone();
            }
        });
    }

    private void OnRuntimeStopped(object sender, EventArgs e)
    {
        // Unsubscribes first so the handler runs once per stop request.
        mRuntimeService.Stopped -= OnRuntimeStopped;
        // As it is not valid to show autopilot studio until runtime service completes stopping,
        // defer showing Autopilot Studio to the next dispatcher loop (RDC-41476)
        mUIThreadInvoker.Invoke(() => { mAutopilotService.ShowWindow(true); });
    }
}
