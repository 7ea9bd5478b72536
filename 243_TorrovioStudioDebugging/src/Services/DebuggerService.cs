/*
 * Wraps the automation debugger for the studio, forwarding run, step and stop commands to it. It
 * keeps a single DebuggerState derived from both the debugger and the runtime status.
 * Status-change events from either source recompute that state under a lock and raise StateChanged
 * only when the state actually differs. Closing the workspace stops an active session, and
 * reaching a pause brings the main window forward.
 */
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Debugging;
using Torrovio.Design;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Design.Debugging;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(IDebuggerService), ServiceType.Silent, SupportedContainers.All)]
    public class DebuggerService : IDebuggerService
    {
        private readonly IAutomationDebuggerService mDebugger;
        private readonly IRuntimeStatusService mRuntimeStatusService;
        private readonly ILogger mLogger;
        private readonly IMainWindowService mMainWindowService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        /// <summary>
        /// Serializes state recomputation, since both the debugger and the runtime status service
        /// can trigger it.
        /// </summary>
        private readonly object mLock = new object();

        public DebuggerService(
            IAutomationDebuggerService debugger,
            IRuntimeStatusService runtimeStatusService,
            ILogger logger,
            IMainWindowService mainWindowService,
            IWorkspaceIndexService workspaceIndexService)
        {
            mDebugger = debugger;
            mRuntimeStatusService = runtimeStatusService;
            mLogger = logger;
            mMainWindowService = mainWindowService;
            mWorkspaceIndexService = workspaceIndexService;

            // These subscriptions are made in the constructor, and in the code shown State changes
            // only in response to these events.
            mDebugger.StatusChanged += Debugger_StatusChanged;
            mRuntimeStatusService.StatusChanged += RuntimeStatusService_StatusChanged;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        }

        public bool StepBackSupported => mDebugger.StepBackSupported;

        public event DebuggerStateChangeEventHandler? StateChanged;

        /// <summary>
        /// Holds the result of the last recomputation rather than a live query, so it can lag the
        /// debugger until the next status event arrives.
        /// </summary>
        public DebuggerState State { get; protected internal set; }

        public void Start(bool attach)
        {
            mDebugger.Start(attach);
        }

        public void Stop()
        {
            // Uses the cached State. An Inactive session is logged as an error, and the stop
            // request is not forwarded.
            if (State == DebuggerState.Inactive)
            {
                mLogger.LogError<DebuggerService>(
                    StudioLoggerConsts.DEBUGGING, $"{nameof(DebuggerService)}.{nameof(Stop)} - called with invalid state: {State}");
                return;
            }

            mDebugger.Stop();
        }

        public void Attach()
        {
            mDebugger.Attach();
        }

        public void Detach()
        {
            mDebugger.Detach();
        }

        public void Pause()
        {
            mDebugger.Pause();
        }

        public void Resume()
        {
            mDebugger.Resume();
        }

        public void TestAutomation(string id, bool attach)
        {
            mDebugger.TestAutomation(id, attach);
        }

        public void StepInto()
        {
            mDebugger.StepInto();
        }

        public void StepOver()
        {
            // Step over maps to the debugger's Step call.
            mDebugger.Step();
        }

        public void StepOut()
        {
            mDebugger.StepOut();
        }

        public void StepBack()
        {
            mDebugger.StepBack();
        }

        public void RunToLink(string automationId, int linkPartId)
        {
            // An empty id is also rejected with ArgumentNullException. linkPartId is passed on
            // without any check.
            if (string.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            mDebugger.RunToLink(automationId, linkPartId);
        }

        public void RunToBlock(string automationId, string hostId)
        {
            if (string.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (string.IsNullOrEmpty(hostId))
            {
                throw new ArgumentNullException(nameof(hostId));
            }

            mDebugger.RunToBlock(automationId, hostId);
        }

        private void WorkspaceIndexService_Closed(object? sender, EventArgs e)
        {
            // Makes the same check Stop makes, so closing a workspace with no session writes no
            // error log.
            if (State != DebuggerState.Inactive)
            {
                Stop();
            }
        }

        private void RuntimeStatusService_StatusChanged(object? sender, EventArgs e)
        {
            ProcessStateChange();
        }

        private void Debugger_StatusChanged(object? sender, DebugStatusEventArgs e)
        {
            ProcessStateChange();

            // Checked after the recompute so it reflects the new status. A pause restores and
            // activates the main window so the user sees where execution stopped.
            if (State == DebuggerState.Paused)
            {
                mMainWindowService.RestoreMinimized();
                mMainWindowService.Activate();
            }
        }

        private void ProcessStateChange()
        {
            lock (mLock)
            {
                DebuggerState newState = GetState();

                // Only notify state change when state has changed
                if (State != newState)
                {
                    DebuggerState oldState = State;
                    State = newState;
                    // Raised while the lock is held, so handlers run inside it and any other
                    // recomputation waits for them to finish.
                    StateChanged?.Invoke(this, new DebuggerStateChangeEventArgs(oldState, newState));
                }
            }
        }

        private DebuggerState GetState()
        {
            // An attached debugger takes precedence over the runtime status: Running and Paused
            // map across, and any other debug status becomes Inactive.
            if (mDebugger.IsAttached)
            {
                return mDebugger.Status switch
                {
                    DebugStatus.Running => DebuggerState.Running,
                    DebugStatus.Paused => DebuggerState.Paused,
                    _ => DebuggerState.Inactive
                };
            }

            // When the debugger is not attached, a runtime that is Starting or Started gives
            // Attachable (for example, a started runtime before Attach is called). Anything else
            // gives Inactive.
            RuntimeStatus status = mRuntimeStatusService.GetStatus();

            return status switch
            {
                RuntimeStatus.Starting or RuntimeStatus.Started => DebuggerState.Attachable,
                _ => DebuggerState.Inactive
            };
        }
    }
}
