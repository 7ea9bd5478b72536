/*
 * Tracks the shell's current state and raises StateChanged whenever it moves to a different value.
 * Inputs come from workspace lifecycle notifications, debugger state changes and the designer tab
 * lock. For the debugger, Stopped maps to Idle, Attachable to DebuggerLaunching and any other
 * state to DebuggerStarted. The workspace and debugger subscriptions are made in the constructor.
 * The designer tab service is resolved when a workspace has opened and released when it closes, so
 * lock changes are tracked only while a workspace is open.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using System;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// StudioRegistrationService resolves this registration in CreateMonitorServices, which builds
	/// the singleton and makes the constructor's subscriptions.
	/// </summary>
	[Registration(RegistrationType.Singleton, typeof(IStateChangeService))]
	public class StateChangeService : IStateChangeService, IWorkspaceEvents
	{
		private readonly ILogger mLogger;
		private readonly IMessageService mMessageService;
		private readonly IWorkspaceService mWorkspaceService;
		private readonly IDebuggerService mDebuggerService;
		private readonly IDIProvider mDIProvider;
		private IDesignerTabSelectionService mDesignerTabSelectionService;
		private const int SUBSCRIBER_ORDER = 10;

		public StateChangeService (ILogger logger, 
			IMessageService messageService, 
			IWorkspaceService workspaceService, 
			IDebuggerService debuggerService, 
			IDIProvider dIProvider)
		{
			mLogger = logger;
			mMessageService = messageService;
			mWorkspaceService = workspaceService;
			mDebuggerService = debuggerService;
			mDIProvider = dIProvider;
			mWorkspaceService.Subscription.SubscribeEvents (this, SUBSCRIBER_ORDER);
			mDebuggerService.StateChanged += DebuggerService_StateChanged;
		}

		public event StateChangeEventHandler StateChanged;

		public ShellState State { get; protected internal set; }

		public void NotifyWorkspaceOpening (string workspace)
		{
			ChangeState(ShellState.Idle);
		}

		public void NotifyWorkspaceOpened (string workspace)
		{
			// The service may not be registered, in which case lock changes are simply not
			// tracked.
			mDesignerTabSelectionService = mDIProvider.TryGetInstance<IDesignerTabSelectionService>();
			if(mDesignerTabSelectionService is not null)
			{
				mDesignerTabSelectionService.LockChanged += DesignerTabSelectionService_LockChanged;
			}
		}

		public bool NotifyWorkspaceClosing (string workspace)
		{
			ChangeState(ShellState.Closing);
			// Closing is never vetoed here; a cancellation returns the state to Idle.
			return true;
		}

		public void NotifyWorkspaceClosingCancelled(string workspace)
		{
			ChangeState(ShellState.Idle);
		}
		
		public void NotifyWorkspaceClosed (string workspace)
		{
			if(mDesignerTabSelectionService is not null)
			{
				mDesignerTabSelectionService.LockChanged -= DesignerTabSelectionService_LockChanged;
				// Clearing the field lets the next opened workspace resolve and subscribe afresh.
				mDesignerTabSelectionService = null;
			}
			ChangeState(ShellState.NoWorkspace);
		}
		
		public void NotifyWorkspaceRenamed (string oldWorkspace, string newWorkspace)
		{
		}

		public void NotifyWorkspaceItemAdded (string path, ItemType type)
		{
		}

		public void NotifyWorkspaceItemRenamed (string oldPath, string newPath, ItemType type)
		{
		}

		public void NotifyWorkspaceItemDeleted (string path, ItemType type)
		{
		}

		// Handlers
		private void ChangeState(ShellState state) 
		{
			// Requests for the current state are dropped, so listeners see only real transitions.
			if(state == State)
			{
				return;
			}
			mLogger.LogInformation<StateChangeService>(ShellLoggerConsts.SHELL, $"Shell state changing from {State} to {state}");
			var oldState = State;
			// State is updated before the event, so handlers that read State see the new value; if
			// a handler throws, the error is shown and the new state stays.
			State = state;
			try
			{
				StateChanged?.Invoke(this, new StateChangeEventArgs(oldState, state));
			}
			catch(Exception e)
			{
				mMessageService.ShowError(ShellLoggerConsts.SHELL, e);
			}
		}

		/// <summary>
		/// Handles the event from the debugger handler when its status changes.
		/// This is used update the state according to so that the application can know what
		/// operations are available to the user at all times.
		/// </summary>
		private void DebuggerService_StateChanged (object sender, DebuggerStateChangeEventArgs e)
		{
			// Translates the right state-type from both debugger and studio to-and-from.
			if(e.CurrentState == DebuggerState.Stopped)
				ChangeState(ShellState.Idle);
			else if(e.CurrentState == DebuggerState.Attachable)
				ChangeState(ShellState.DebuggerLaunching);
			else
				ChangeState(ShellState.DebuggerStarted);
		}

		private void DesignerTabSelectionService_LockChanged(object sender, LockChangedEventArgs e)
		{
			// Unlocking always returns to Idle, whatever the state was before the lock.
			ChangeState(e.IsLocked ? ShellState.Locked : ShellState.Idle);
		}
	}
}
