/*
 * Singleton that runs one top-level capability at a time on a background task and tracks it as
 * ActiveCapability. Before a run, it asks the context service whether the capability may execute;
 * if not, it reports why and signals a completed cancellation. Controller events drive
 * cancellation: a request cancels the active capability, and the completion event clears it,
 * re-enables input and raises CapabilityExecuted. The task's finally block does that clearing only
 * for runs that ended uncanceled. Initialize must be called to subscribe. Workspace shutdown
 * suppresses controller calls.
 */
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Provides the ability to execute and track the current capability.
    /// </summary>
    [Service(typeof(ICapabilityExecutor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class CapabilityExecutor : ICapabilityExecutor, IStartupInitialization, IDisposable
    {
        #region Fields

        private readonly ITaskRunner mTaskRunner;
        private readonly ILogger mLogger;
        private IAutopilotController mAutopilotController;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAutopilotContextService mAutopilotContextService;
        private readonly ICapabilityProfileService mCapabilityProfileService;
        /// <summary>
        /// Created once and passed to every task run; it is canceled only on workspace shutdown and
        /// never replaced.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Set once shutdown begins and never reset; from then on, the task's finally block skips
        /// clearing and all controller calls.
        /// </summary>
        private bool mShuttingDown;

        #endregion

        #region Constructors

        public CapabilityExecutor(
            ITaskRunner taskRunner,
            ILogger logger,
            IAutopilotController autopilotController,
            IWorkspaceIndexService workspaceIndexService,
            IAutopilotContextService autopilotContextService,
            ICapabilityProfileService capabilityProfileService)
        {
            mTaskRunner = taskRunner;
            mLogger = logger;
            mAutopilotController = autopilotController;
            mWorkspaceIndexService = workspaceIndexService;
            mAutopilotContextService = autopilotContextService;
            mCapabilityProfileService = capabilityProfileService;
            mCancellationTokenSource = new CancellationTokenSource();
        }

        #endregion

        #region IStartupInitialization

        public void Initialize()
        {
            mAutopilotController.CancellationRequested += AutopilotController_CancellationRequested;
            mAutopilotController.CancellationCompleted += AutopilotController_CancellationCompleted;
            mWorkspaceIndexService.ShuttingDown += WorkspaceIndexService_ShuttingDown;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.ShuttingDown -= WorkspaceIndexService_ShuttingDown;
                mWorkspaceIndexService = null;
            }

            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }

            if (mAutopilotController != null)
            {
                mAutopilotController.CancellationRequested -= AutopilotController_CancellationRequested;
                mAutopilotController.CancellationCompleted -= AutopilotController_CancellationCompleted;
                mAutopilotController = null;
            }
        }

        #endregion

        public event EventHandler CapabilityExecuted;

        public bool ExecutionInProgress => ActiveCapability != null;

        /// <summary>
        /// Set before the task starts, so a second Execute call is refused even while the first run
        /// is still queued.
        /// </summary>
        public ICapability ActiveCapability { get; protected internal set; }

        public ICapability LastExecutedCapability { get; private set; }

        public void Execute(ICapability capability)
        {
            // The in-progress check comes before the null check, so a null argument during a run
            // raises ApplicationException.
            if (ActiveCapability != null)
            {
                throw new ApplicationException("Cannot execute capability.  There is already a workflow in progress.");
            }
            if (capability is null)
            {
                throw new ArgumentNullException(nameof(capability));
            }

            if (!mAutopilotContextService.CanExecute(capability, out var contextResult))
            {
                var profile = mCapabilityProfileService.GetCapabilityProfile(capability);
                // For example, the display name "Open file" becomes "OPEN FILE " and the message
                // reads "The OPEN FILE command ..."; with no name, it reads "The command ...".
                var capName = profile?.DisplayName?.ToUpper();
                if (!string.IsNullOrEmpty(capName))
                {
                    capName += " ";
                }
                switch (contextResult)
                {
                    case AutopilotContextResult.Disabled:
                        // Only the Disabled case clears the indicator and re-enables input here;
                        // the other cases only add a response.
                        mAutopilotController.ClearIndicator();
                        mAutopilotController.AddResponse($"The {capName}command isn't currently supported.");
                        mAutopilotController.EnableUserInput();
                        break;
                    case AutopilotContextResult.OpenProjectRequired:
                        mAutopilotController.AddResponse($"The {capName}command requires an open project.");
                        break;
                    case AutopilotContextResult.RobotManagerRequired:
                        mAutopilotController.AddResponse($"The {capName}command requires a connection to a Robot Manager version that includes an active Torrovio GenAI connection.");
                        break;
                    case AutopilotContextResult.DesignStateRequired:
                        mAutopilotController.AddResponse($"The {capName}command cannot be processed while there is an active debug session. End the debug session from Robot Studio and try again.");
                        break;

                }
                // Reached for every refused capability, including results that match none of the
                // cases. ActiveCapability was never set on this path, so the completion handler
                // returns early if this raises its event.
                mAutopilotController.NotifyCancellationCompleted(false);
                return;
            }

            ActiveCapability = capability;
            mTaskRunner.Run(() =>
            {
                try
                {
                    capability.Execute();
                }
                catch (Exception ex)
                {
                    mLogger.LogError<CapabilityExecutor>(StudioLoggerConsts.AI, ex, $"Error executing capability: {capability.GetType().Name}.");
                    // Logged and rethrown, so the fault propagates through the task runner; the
                    // finally block still runs.
                    throw;
                }
                finally
                {
                    // Only notify execution complete if the capability is not canceled.  The cancellation is invoked from autopilot controller.
                    if (!mShuttingDown && !capability.IsCanceled)
                    {
                        // A canceled capability is left active here;
                        // AutopilotController_CancellationCompleted clears it instead, so each run
                        // is cleared by one path only.
                        LastExecutedCapability = ActiveCapability;
                        ActiveCapability = null;

                        // Notify direct subscribers of capability execution
                        CapabilityExecuted?.Invoke(this, EventArgs.Empty);
                    }

                    // Don't call autopilot service in the middle of shutdown - leads to access violations
                    if (!mShuttingDown)
                    {
                        // Input is re-enabled after every run, whether canceled or not, unless
                        // shutdown has begun.
                        mAutopilotController.EnableUserInput();
                    }
                }
            }, mCancellationTokenSource.Token);
        }

        private void AutopilotController_CancellationRequested(object sender, EventArgs e)
        {
            if (ActiveCapability == null)
            {
                return;
            }

            // Cancel the capability - do not mark the capability as null here.  The task will exit with cancellation event handler is raised 
            // and set the ActiveCapability to null.
            var capability = ActiveCapability;
            // This only requests cancellation. ActiveCapability stays set until the completion
            // event, so ExecutionInProgress remains true and new Execute calls are refused in the
            // meantime.
            capability.Cancel();
        }

        private void AutopilotController_CancellationCompleted(object sender, AutopilotCancellationEventArgs e)
        {
            if (ActiveCapability == null)
            {
                return;
            }

            // Cleared before input is re-enabled and subscribers are notified, so handlers of
            // CapabilityExecuted see no execution in progress.
            ActiveCapability = null;

            mAutopilotController.EnableUserInput();

            // Notify direct subscribers of capability execution
            CapabilityExecuted?.Invoke(this, EventArgs.Empty);

            // If the program has been unloaded due to unexpected switch from connected to non-connected mode, don't proceed
            if (!mWorkspaceIndexService.IsOpen())
            {
                // Returning here skips the message and the log; the capability is already cleared
                // and input is already enabled.
                return;
            }

            // The cancel message is added only when the cancellation was not started by the user.
            if (!e.IsUserInitiated)
            {
                mAutopilotController.AddResponse("Operation canceled.");
            }

            mLogger.LogInformation<CapabilityExecutor>(StudioLoggerConsts.AI, "Capability operation canceled.");
        }

        private void WorkspaceIndexService_ShuttingDown(object sender, EventArgs e)
        {
            // The flag is set before the token is canceled, so a task finishing because of the
            // cancellation already skips controller calls.
            mShuttingDown = true;
            mCancellationTokenSource.Cancel();
        }
    }
}
