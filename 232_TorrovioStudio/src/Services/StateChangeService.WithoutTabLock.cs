/*
 * Keeps one shell-wide ShellState value and raises StateChanged with the previous and new state
 * each time it changes. The value is driven by two sources: workspace lifecycle events, subscribed
 * with an explicit order value, and debugger state changes. Both sources go through ChangeState,
 * which skips unchanged states and stops handler exceptions from reaching the caller.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton, typeof(IStateChangeService))]
    public class StateChangeService : IStateChangeService, IWorkspaceEvents
    {
        public event StateChangeEventHandler StateChanged;

        /// <summary>
        /// Until the first transition this holds the default ShellState value.
        /// </summary>
        public ShellState State { get; protected internal set; }

        private readonly ILogger mLogger;
        private readonly IMessageService mMessageService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IDebuggerService mDebuggerService;

        /// <summary>
        /// This order value is passed with the workspace subscription, which puts this service at a
        /// set position among the workspace subscribers.
        /// </summary>
        private const int SUBSCRIBER_ORDER = 10;

        public StateChangeService(ILogger logger, IMessageService messageService, IWorkspaceService workspaceService, IDebuggerService debuggerService)
        {
            mLogger = logger;
            mMessageService = messageService;
            mWorkspaceService = workspaceService;
            mDebuggerService = debuggerService;
            mWorkspaceService.Subscription.SubscribeEvents(this, SUBSCRIBER_ORDER);
            mDebuggerService.StateChanged += DebuggerService_StateChanged;
        }

        public void NotifyWorkspaceOpening(string workspace)
        {
            ChangeState(ShellState.LOADED);
        }

        public void NotifyWorkspaceOpened(string workspace)
        {
        }

        public bool NotifyWorkspaceClosing(string workspace)
        {
            // Closing moves the state to CLOSING and never vetoes the close.
            ChangeState(ShellState.CLOSING);
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
            // A cancelled close returns the state to LOADED.
            ChangeState(ShellState.LOADED);
        }

        public void NotifyWorkspaceClosed(string workspace)
        {
            ChangeState(ShellState.NONE);
        }

        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
        }

        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
        }

        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        private void ChangeState(ShellState state)
        {
            // Repeated transitions to the same state are silent: nothing is logged and no event is
            // raised.
            if (state == State)
            {
                return;
            }
            mLogger.LogInformation<StateChangeService>(ShellLoggerConsts.SHELL, $"Shell state changing from {State} to {state}");
            ShellState previous = State;
            // State is assigned before the event is raised, so handlers that read State already
            // see the new value; the old value travels in the event arguments.
            State = state;
            try
            {
                StateChanged?.Invoke(this, new StateChangeEventArgs(previous, state));
            }
            catch (Exception e)
            {
                // A throwing handler is reported through the message service instead of
                // propagating, but the new state stays in place. Handlers later in the multicast
                // list are not invoked after the exception.
                mMessageService.ShowError(ShellLoggerConsts.SHELL, e);
            }
        }

        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArg e)
        {
            // Debugger states map as follows: STARTED becomes LOADED, PAUSED becomes PAUSED, and
            // any other debugger state becomes DEBUG.
            if (e.CurrentState == DebuggerState.STARTED)
            {
                ChangeState(ShellState.LOADED);
                return;
            }
            if (e.CurrentState == DebuggerState.PAUSED)
            {
                ChangeState(ShellState.PAUSED);
                return;
            }
            ChangeState(ShellState.DEBUG);
        }
    }
}
