/*
 * Tracks the windows of processes started by a Windows adapter and decides which of them a
 * reparenting container should host. When the adapter reports a new process, the manager
 * subscribes to that process's window-created, window-destroyed, idle and disposed events, but
 * only once NotifyDesignComponentRegisteredForReparenting has set the registration flag. New
 * windows are queued in mCreatedWindows and tested when the process goes idle. Top-level windows
 * that pass the checks are offered to the container through WindowCreated. Popups are attached to
 * a tracked owner, and that owner may itself be reported so the user can reach the popup. Every
 * tracked window carries a status in mTrackedWindows; window events move it between statuses and
 * raise the container-facing events, while the container calls back with selection, unselection
 * and closing notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Common.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Interop.External.Windows;
using System.Windows.Forms;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Windows.Reparenting
{
	/// <summary>
	/// Windows adapter specific implementation of <see cref="IReparentingManager"/>.
	/// </summary>
	public class WindowsReparentingManager : IReparentingManager, IDisposable, IReparentWindowHelper
	{
		#region Member Data

		/// <summary>
		/// Message number compared in window_WindowsMessageProcessed, so that only text-setting
		/// messages to reported windows raise WindowTextChanged.
		/// </summary>
		private const int WM_SETTEXT = 0x000C;

		/// <summary>
		/// Supplies process events, window lookups and the stop method, and serves as the design
		/// component. Dispose sets it to null, so any later call that uses it throws
		/// NullReferenceException.
		/// </summary>
		private WindowsAdapterBase mAdapter = null;
		/// <summary>
		/// Handle of the window the container last selected, or IntPtr.Zero when there is none.
		/// NotifyWindowSelected sets it. NotifyWindowUnselected clears it whichever tracked handle
		/// is passed in. CheckPopUpCandidate reads it to decide whether a new popup is shown at
		/// once.
		/// </summary>
		private IntPtr mSelectedWindow = IntPtr.Zero;
		/// <summary>
		/// One-way flag, set only by NotifyDesignComponentRegisteredForReparenting. While it is
		/// false, Adapter_ProcessCreated neither records nor subscribes to new processes, so their
		/// windows never reach this manager.
		/// </summary>
		private bool mIsAdapterRegisteredForReparenting = false;

		// Maintain a list of running Process 
		private List<IWindowsProcess> mRunningProcesses = null;

		// Maintains a list of windows that are created between the individual WindowCreated event subscribed from Processes
		// Window objects in this list can be accessed only through a lock statement
		private List<IWindow> mCreatedWindows = null;

		// Window objects are part of trackedWindows based on
		// (1) Window is top level and reparented -> toplevel window reported to the reparentMan
		// (2) Window is top level and is not reparentable -> time being only its owner is tracked
		// (3) Window is child window -> owner to which this window belongs is tracked
		// Window objects in this list can be accessed only through a lock statement
		Dictionary<IntPtr, TrackedWindowInfo> mTrackedWindows = null;

		// Maintain a list of windows to which we subscribe to the window specific events
		List<IWindow> mSubscribedCandidates = null;

		// Holds a list of process for which we need to reset the idle status once the process becomes idle again 
		Dictionary<IWindowsProcess, int> mIdleRequests = null;

		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="adapter"></param>
		public WindowsReparentingManager(WindowsAdapterBase adapter)
		{
			// The capacities below are only initial sizes; each collection grows as needed. All of
			// them must exist before the adapter subscriptions that follow, because the handlers
			// use mRunningProcesses and mIdleRequests as soon as they run.
			mAdapter = adapter;
			mRunningProcesses = new List<IWindowsProcess>(10);
			mCreatedWindows = new List<IWindow>(100);
			mSubscribedCandidates = new List<IWindow>(100);
			mTrackedWindows = new Dictionary<IntPtr, TrackedWindowInfo>(50);
			mIdleRequests = new Dictionary<IWindowsProcess, int>(50);

			// Receive process created notifications
			mAdapter.ProcessCreated += new WindowsProcessEventHandler(Adapter_ProcessCreated);
			// These two adapter subscriptions are the entry point for every per-process
			// subscription; Dispose removes both of them.
			mAdapter.ProcessDestroyed += new WindowsProcessEventHandler(Adapter_ProcessDestroyed);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Returns true if the Adapter is registered for reparenting
		/// </summary>
		public bool IsAdapterRegisteredForReparenting
		{
			get { return mIsAdapterRegisteredForReparenting; }
		}

		/// <summary>
		/// Is this Window owned by a popup window
		/// <para>
        /// Used in adapters to ensure that popup child windows are not processed (e.g. RaltaRix controls) if
		/// their owner is not visible in a reparent container
		/// </para>
		/// </summary>
		/// <param name="windowHandle"></param>
		/// <returns>True if it's owned by a window that is unselected in a reparent container or not visible</returns>
		public bool IsOwnedByNonActiveWindow(IntPtr windowHandle)
		{
			// Easy first check - iterate through just the reparented 
			if (mTrackedWindows.ContainsKey(windowHandle))
				return !IsTheSelectedWindow(windowHandle);

			// Not quite as quick - Loop popup owners
			IntPtr owner = TrackedWindowInfo.FindPopupOwner(windowHandle, mTrackedWindows);
			// FindPopupOwner returns IntPtr.Zero when no owner is found. A non-zero owner is still
			// checked against mTrackedWindows before its selection state is used.
			if (owner != IntPtr.Zero && mTrackedWindows.ContainsKey(owner))
				return !IsTheSelectedWindow(owner);

			// Last lookup - status of the window itself
			WindowStatus status = GetWindowStatus(mAdapter.GetWindow(windowHandle));
			// The window is neither tracked nor owned by a tracked window, so its own status
			// decides. An unknown window, or a null result from GetWindow, gives Other and returns
			// false. A window still queued in mCreatedWindows, or subscribed as a candidate,
			// returns true.
			return status != WindowStatus.Other;

		}

		#endregion

		#region IReparentingManager Implementation

		/// <summary>
		/// This event is raised by the adapter when an eligible window has been created and 
		/// is ready to be reparented into a reparenting container.
		/// </summary>
		public event WindowCreatedDelegate WindowCreated;

		/// <summary>
		/// This event is raised by the adapter when a reparented or visible window is destroyed.
		/// </summary>
		public event WindowDestroyedDelegate WindowDestroyed;

		/// <summary>
		/// This event is raised when the text of a window has changed.
		/// </summary>
		public event WindowTextChangedDelegate WindowTextChanged;

		/// <summary>
		/// This event is raised by the adapter when a reparented window is resized or moved
		/// </summary>
		public event WindowNotificationDelegate WindowResized;

		/// <summary>
		/// This event is raised by the adapter when a reparented window is needs to be displayed.
		/// This may happen, for example, when a reparented window is clicked on or selected programatically.
		/// </summary>
		public event WindowNotificationDelegate WindowSelected;

		/// <summary>
		/// This event is raised by the adapter when a reparented window is needs to be activated.
		/// This may happen, for example, when the window receives the focus.
		/// </summary>
		public event WindowNotificationDelegate WindowActivated;

		#endregion

		#region Methods

		/// <summary>
		/// This method returns the text associated with a given window.
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		/// <returns></returns>
		public string GetWindowText(IntPtr windowHandle)
		{
			// Only tracked windows are answered. Any other handle throws BaseApplicationException;
			// for example, handle 0x3F0 produces "Window 0x3F0 not found".
			if (mTrackedWindows.ContainsKey(windowHandle))
				return mTrackedWindows[windowHandle].IWindow.Text;

			// ToInt64 lets the same hex format work for handles of either pointer size.
			throw new BaseApplicationException(string.Format("Window 0x{0:X} not found", windowHandle.ToInt64()));
		}

		/// <summary>
		/// GetWindowVisible
		/// </summary>
		/// <param name="windowHandle"></param>
		/// <returns></returns>
		public bool GetWindowVisible(IntPtr windowHandle)
		{
			// Same lookup rule as GetWindowText: tracked handles return the IWindow's Visible
			// value, and any other handle throws.
			if (mTrackedWindows.ContainsKey(windowHandle))
				return mTrackedWindows[windowHandle].IWindow.Visible;

			throw new BaseApplicationException(string.Format("Window 0x{0:X} not found", windowHandle.ToInt64()));
		}

		/// <summary>
		/// This method returns the handle to the window's parent.
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		/// <returns></returns>
		public IntPtr GetWindowParent(IntPtr windowHandle)
		{
			// The parent comes from the tracked IWindow, not from a fresh native query.
			if (mTrackedWindows.ContainsKey(windowHandle))
				return mTrackedWindows[windowHandle].IWindow.ParentHandle;

			throw new BaseApplicationException(string.Format("Window 0x{0:X} not found", windowHandle.ToInt64()));
		}

		/// <summary>
		/// This method returns the handle to the window that a reparented modal window is modal to (its owner).
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		/// <returns>The owner window, IntPtr.Zero if the window has none.</returns>
		public IntPtr GetWindowToWhichWindowIsModal(IntPtr windowHandle)
		{
			// Tracking is only a gate here. The owner itself comes from a native GW_OWNER query,
			// so it reflects the window's current owner rather than the owner recorded in
			// mTrackedWindows.
			if (mTrackedWindows.ContainsKey(windowHandle))
				return RaltaRix.Adapters.Windows.Win32.NativeMethods.GetWindow(windowHandle, RaltaRix.Adapters.Windows.Win32.NativeMethods.GW_OWNER);

			throw new BaseApplicationException(string.Format("Window 0x{0:X} not found", windowHandle.ToInt64()));
		}

		/// <summary>
		/// This method is called by the reparenting container to notify the adapter that a reparented 
		/// window is no longer visible
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		public void NotifyWindowUnselected(IntPtr windowHandle)
		{
			if (mTrackedWindows.ContainsKey(windowHandle))
			{
				// Logged before the selection is cleared, so the trace shows the window that was
				// selected until now.
				Diagnostic.TraceVerbose(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Notification of window [{1}] Unselected",
					FormatForLogging(mTrackedWindows[windowHandle].IWindow), WindowHelper.HwndToString(mSelectedWindow)));
				// Cleared without checking that windowHandle matches the current selection.
				mSelectedWindow = IntPtr.Zero;

				// If the process is not a WindowsProcess, wp is null and the null-conditional call
				// below skips hiding the popups.
				WindowsProcess wp = mTrackedWindows[windowHandle].IWindow.Process as WindowsProcess;
				// PopUpWindows is also changed from CheckPopUpCandidate and
				// Process_WindowDestroyed, so it is only enumerated under this lock.
				lock (mTrackedWindows)
				{
					// Hide any popup windows owned by this window
					foreach (IWindow window in mTrackedWindows[windowHandle].PopUpWindows)
						wp?.HideWindow(window);
				}

			}
			else
			{
				Diagnostic.TraceWarning(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Tracked window not found during notification of window Unselected",
					WindowHelper.HwndToString(windowHandle)));
			}
		}

		/// <summary>
		/// This method is called by the reparenting container when a window within the container gets focus.
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		public void NotifyWindowClicked(IntPtr windowHandle)
		{
			// All focus work should have been handled in the windowEvents we subscribed to
			WindowHelper.SetForegroundWindow(windowHandle);
		}

		/// <summary>
		/// This method is called by the reparenting container to notify the adapter that a reparented 
		/// window is now visible and should be brought to the front.
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		public void NotifyWindowSelected(IntPtr windowHandle)
		{
			// Untracked handles only produce a warning; both the selection and the popups stay
			// unchanged.
			if (mTrackedWindows.ContainsKey(windowHandle))
			{
				Diagnostic.TraceVerbose(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Notification of window selection",
					FormatForLogging(mTrackedWindows[windowHandle].IWindow)));

				// Save the current selected window
				mSelectedWindow = windowHandle;

				// Popups are shown through the owner's process. When it is not a WindowsProcess,
				// the selection is still recorded but nothing is shown.
				WindowsProcess wp = mTrackedWindows[windowHandle].IWindow.Process as WindowsProcess;
				if (wp != null)
				{
					// The window itself is not raised here. Only its popups are shown again, and
					// none are shown if its list is empty.
					lock (mTrackedWindows)
					{
						// Do we need to make a pop up window visible again or just raise the window itself
						if (mTrackedWindows[windowHandle].PopUpWindows.Count > 0)
						{
							// Show all the pop up windows
							foreach (IWindow window in mTrackedWindows[windowHandle].PopUpWindows)
								wp.ShowWindow(window, true);

							// Focus on the last pop up window
							int lastPopUpIndex = mTrackedWindows[windowHandle].PopUpWindows.Count - 1;
							// The last entry gets the foreground. With three popups, Count - 1 =
							// 2, so PopUpWindows[2] is focused after all three have been shown.
							WindowHelper.SetForegroundWindow(mTrackedWindows[windowHandle].PopUpWindows[lastPopUpIndex].Handle);
						}
					}
				}
			}
			else
			{
				Diagnostic.TraceWarning(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Tracked window not found during notification of window selection",
					WindowHelper.HwndToString(windowHandle)));
			}
		}

		/// <summary>
		/// Notification that a hyperlink has been clicked
		/// </summary>
		/// <param name="windowHandle"></param>
		public void NotifyWindowLinkClicked(IntPtr windowHandle)
		{
			// Raise it!
			NotifyWindowSelected(windowHandle);
		}

		/// <summary>
		/// This method is called by the reparenting container to notify the adapter that a reparented 
		/// window is closing or being closed.
		/// </summary>
		/// <param name="windowHandle">A handle to a reparented window.</param>
		public void NotifyWindowClosing(IntPtr windowHandle)
		{
			// Handles that are not tracked are ignored without a trace.
			if (mTrackedWindows.ContainsKey(windowHandle))
			{
				LogWindowInfo(windowHandle, "Received notification to close window from reparent container");

				// Close the window
				IWindow window = mTrackedWindows[windowHandle].IWindow;

				// Use a forceClose parameter regardless of RestartSecondaryWindows setting such that 
				// the current StopMethod setting is used to determine how to close a reparented window
				bool forceClose = mAdapter.StopMethod == WindowsProcessStopMethod.ForceClose ||
					mAdapter.StopMethod == WindowsProcessStopMethod.ForceCloseThenTerminate;
				
				// forceClose is true only for the ForceClose and ForceCloseThenTerminate stop
				// methods and false for every other method.
				WindowHelper.CloseWindowSync(window.Handle, forceClose, 1);
			}
		}

		/// <summary>
		/// This method is called by the reparenting container to determine which window is currently 
		/// visible/selected/focused. This method is used to ensure that modal forms can be unloaded.
		/// </summary>
		public IntPtr GetSelectedReparentedWindow()
		{
			return mSelectedWindow;
		}

		#endregion

		#region IReparentWindowHelper Implementation

		/// <summary>
		/// Design Component
		/// </summary>
		public IDesignComponent DesignComponent
		{
			// The adapter is exposed as the component that registers for reparenting.
			get { return mAdapter; }
		}

		/// <summary>
		/// GetWindowForComponent
		/// </summary>
		/// <param name="component"></param>
		/// <returns></returns>
		public IntPtr GetWindowForComponent(IComponent component)
		{
			// Make sure we have a control
			IControl control = component as IControl;
			// A null component also ends here, because the as-cast yields null.
			if(control == null)
				throw new BaseApplicationException(string.Format("Component {0} is not a control", component));

			// Make sure we have a window control
			IWindow window = control.Target as IWindow;
			// A control whose Target is not an IWindow has no window handle to give.
			if(window == null)
				throw new BaseApplicationException(string.Format("Component {0} is not a window control", component));

			// Return the hwnd
			return window.Handle;
		}

		/// <summary>
		/// NotifyDesignComponentRegisteredForReparenting
		/// </summary>
		public void NotifyDesignComponentRegisteredForReparenting()
		{
			// No code resets the flag. Processes whose creation events arrived earlier stay
			// unwatched, because Adapter_ProcessCreated never recorded them.
			mIsAdapterRegisteredForReparenting = true;
		}

		/// <summary>
		/// BeforeWindowReparented
		/// </summary>
		/// <param name="windowHandle"></param>
		public void BeforeWindowReparented(IntPtr windowHandle)
		{
			// Ensure this window is displayed just before it is about to be reparented into its container
			//It may be possible that normal windows started OFFSCREEN (mapped) and it is the ONLY top-level window for that
			// process.   In this case, we MUST do the initial Show just before reparenting in order to be assigned a
			// good parent hWnd so it will show correctly in the container
			WindowsProcess wp = mTrackedWindows[windowHandle].IWindow.Process as WindowsProcess;
			// The handle must already be tracked; the dictionary indexer throws
			// KeyNotFoundException otherwise. A process that is not a WindowsProcess leaves the
			// window as it is.
			wp?.ShowWindow(mTrackedWindows[windowHandle].IWindow, false);
		}

		public Size GetCurrentWindowSize(IntPtr windowHandle)
		{
			// Stays empty (0 x 0) when the tracked IWindow is not a Window. An untracked handle
			// throws from the indexer instead.
			Size currentSize = new Size();
			Window window = mTrackedWindows[windowHandle].IWindow as Window;
			if (window != null)
				currentSize = WindowsReparentingHelper.GetCurrentWindowSize(window);
			return currentSize;
		}

		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Unsubscribe from process events
			if (mRunningProcesses != null)
			{
				// New delegate instances remove the earlier handlers because delegate equality
				// compares target and method. Processes already dropped by
				// Adapter_ProcessDestroyed are no longer in this list.
				foreach (IWindowsProcess process in mRunningProcesses)
				{
					process.WindowCreated -= new WindowEventHandler(Process_WindowCreated);
					process.WindowDestroyed -= new WindowEventHandler(Process_WindowDestroyed);
					process.Idle -= new EventHandler<IdleEventArgs>(Process_Idle);
					((IComponent) process).Disposed -= new EventHandler(Process_Disposed);
				}
			}

			// Unsubscribe from tracked window and popup window events
			if (mTrackedWindows != null)
			{
				// Every tracked window is unsubscribed as Reparented whatever its status, and each
				// popup's ForegroundWindowSet handler is released.
				lock (mTrackedWindows)
				{
					foreach (TrackedWindowInfo info in mTrackedWindows.Values)
					{
						UnsubscribeFromWindowEvents(info.IWindow, WindowStatus.Reparented);
						info.RemovePopUpWindows(new WindowEventHandler(window_ForegroundWindowSet));
					}
				}
			}

			// Unsubscribe from candidate window events
			if (mSubscribedCandidates != null)
			{
				// Iterates over a copy because UnsubscribeFromWindowEvents removes entries from
				// mSubscribedCandidates. Enumerating the live list would throw
				// InvalidOperationException.
				foreach (IWindow window in new List<IWindow>(mSubscribedCandidates))
				{
					UnsubscribeFromWindowEvents(window, WindowStatus.Candidate);
					// Candidate unsubscription leaves Activated attached, so it is removed here
					// separately.
					window.Activated -= window_Activated;
				}
			}

			if (mAdapter != null)
			{
				// Unsubscribe from adapter events
				mAdapter.ProcessCreated -= new WindowsProcessEventHandler(Adapter_ProcessCreated);
				mAdapter.ProcessDestroyed -= new WindowsProcessEventHandler(Adapter_ProcessDestroyed);
				// After this point, handlers still attached elsewhere and any public method that
				// uses mAdapter or the collections throw NullReferenceException.
				mAdapter = null;
			}

			// Nulling the collections is the last step, after every loop above has used them.
			mRunningProcesses = null;

			mCreatedWindows = null;
			mSubscribedCandidates = null;
			mTrackedWindows = null;
			mIdleRequests = null;
		}

		#endregion

		#region Private Helper Methods

		/// <summary>
		/// Returns false when nobody subscribes. The container answers synchronously by setting
		/// WindowAccepted on the args during the invocation, which is why the value is read only
		/// after the call returns.
		/// </summary>
		private bool FireWindowCreated(IWindow window, bool reparentWindow, string linkText)
		{
			bool windowAccepted = false;
			if (WindowCreated != null)
			{
				WindowCreatedEventArgs args = new(window.Handle, reparentWindow, linkText);
				WindowCreated(this, args);
				// Event expects to get a response back from Reparent Container
				windowAccepted = args.WindowAccepted;
			}

			return windowAccepted;
		}

		/// <summary>
		/// Raised only for windows that were Reported or Reparented when they were destroyed, and
		/// for Reported owners that have lost all their popups.
		/// </summary>
		private void FireWindowDestroyed(IWindow window)
		{
			if (WindowDestroyed != null)
				WindowDestroyed(this, new WindowNotificationEventArgs(window.Handle));
		}

		/// <summary>
		/// Sends the text as it reads at the moment the message is handled.
		/// </summary>
		private void FireTextChanged(IWindow window)
		{
			if (WindowTextChanged != null)
				WindowTextChanged(this, new WindowTextChangedEventArgs(window.Handle, window.Text));
		}

		/// <summary>
		/// Raised from window_SizeChanged, for reported windows only.
		/// </summary>
		private void FireResized(IWindow window)
		{
			if (WindowResized != null)
				WindowResized(this, new WindowNotificationEventArgs(window.Handle));
		}

		/// <summary>
		/// RequstActivation
		/// </summary>
		/// <param name="window"></param>
		private void FireWindowSelected(IWindow window)
		{
			// For a popup, window_ForegroundWindowSet passes the owner in, so the container
			// selects the owner.
			if (WindowSelected != null)
				WindowSelected(this, new WindowNotificationEventArgs(window.Handle));
		}

		/// <summary>
		/// FireActivated
		/// </summary>
		/// <param name="window"></param>
		private void FireActivated(IWindow window)
		{
			// Raised from window_Activated, for reported windows only.
			if (WindowActivated != null)
				WindowActivated(this, new WindowNotificationEventArgs(window.Handle));
		}

		/// <summary>
		/// Test the created windows to determine if they are valid for future reparenting
		/// </summary>
		private void HandleCreatedWindows()
		{
			// The queue is copied and cleared under the lock, and the checks then run outside it.
			// A window that CheckTopLevelCandidate queues again during this pass waits for the
			// next idle rather than being rechecked in this loop.
			List<IWindow> windows;

			// Take a local copy
			lock (mCreatedWindows)
			{
				windows = new List<IWindow>(mCreatedWindows);
				mCreatedWindows.Clear();
			}

			foreach (IWindow window in windows)
			{
				// Check each window to see if we want to reparent it
				CheckCandidateWindow(window);
			}
		}

		/// <summary>
		/// Locates tracked popup windows that are no longer associated with windows and are thus orphaned
		/// </summary>
		private void HandleOrphanedFromPopups()
		{
			// We need to find any windows that are popups that don't have owners - these may still not have been destroyed
			// Take a local copy
			Dictionary<IntPtr, TrackedWindowInfo> localTracking;
			// A snapshot is taken so the loop, which changes statuses and raises WindowDestroyed,
			// never enumerates the live dictionary.
			lock (mTrackedWindows)
			{
				localTracking = new Dictionary<IntPtr, TrackedWindowInfo>(mTrackedWindows);
			}

			//Now manipulate from the copy
			foreach (KeyValuePair<IntPtr, TrackedWindowInfo> entry in localTracking)
			{
				TrackedWindowInfo info = entry.Value;
				// Targets owners reported only for their popups. For example, an owner reported
				// for one popup whose popup is then destroyed has Count 0 here, and is reset at
				// the next idle.
				if (info.WindowStatus == WindowStatus.Reported && info.PopUpWindows.Count == 0)
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}.{1}: Removing orphaned popup window {2}",
						nameof(WindowsReparentingManager), nameof(HandleOrphanedFromPopups), FormatForLogging(info.IWindow)));

					// Unsubscribe from window events we were subscribed to
					UnsubscribeFromWindowEvents(info.IWindow, WindowStatus.Reparented);

					// Now allow window to be tested again in case it has become eligible
					info.WindowStatus = WindowStatus.Candidate;

					// Ensure this window is removed from the reparent container if it has been reported 
					FireWindowDestroyed(info.IWindow);
				}
			}
		}

		/// <summary>
		/// Evaluate the candidate window to see if it meets the criteria for
		/// either being reparented (if it is top level) or being tracked (if it is a child)
		/// </summary>
		private void CheckCandidateWindow(IWindow window)
		{
			// Normal path from idle processing: both the visibility test and the size test apply.
			CheckCandidateWindow(window, false, false);
		}

		/// <summary>
		/// Evaluate the window
		/// </summary>
		/// <param name="window"></param>
		/// <param name="skipVisibleCheck"></param>
		/// <param name="skipResizeCheck"></param>
		private void CheckCandidateWindow(IWindow window, bool skipVisibleCheck, bool skipResizeCheck)
		{
			// Top-level windows may be reported for reparenting. Everything else can only be
			// attached to an owner as a popup.
			if (WindowsReparentingHelper.IsTopLevel(window))
			{
				//This is either a Main top-level window, Popup window with NO parent, or a non-paired Javascript window
				//The idea behind using invisibility is that JavaScript does not immediately become visible and we are
				//using the resize event to determine when a JS window becomes viable for reparenting
				//Therefore, any top-level JS windows will be cached here and wait on a notification.
				CheckTopLevelCandidate(window, skipVisibleCheck, skipResizeCheck);
			}
			else
			{
				//This is either a child of a top-level window OR a paired JavaScript window
				CheckPopUpCandidate(window, skipVisibleCheck, skipResizeCheck);
			}
		}

		/// <summary>
		/// Check top level candidates for eligibility to be displayed within a reparent container
		/// </summary>
		/// <param name="window"></param>
		/// <param name="skipVisibleCheck"></param>
		/// <param name="skipResizeCheck"></param>
		private void CheckTopLevelCandidate(IWindow window, bool skipVisibleCheck, bool skipResizeCheck)
		{
			// All three tests must pass, checked left to right; IsWindowCandidate traces why a
			// window fails.
			if (WindowsReparentingHelper.IsSysMenuOrNonPopUp(window) &&
				IsWindowCandidate(window, skipVisibleCheck, skipResizeCheck) &&
				!WindowsReparentingHelper.IsTopMostToolWindow(window))
			{
				//Normal window
				if (WindowsReparentingHelper.IsOwnerEnabled(window.Handle))
				{
					// Set only on the retests from the Shown, SizeChanged and Activated handlers.
					// Those windows are queued for the next idle pass, so only the full check from
					// HandleCreatedWindows reports a window immediately.
					if (skipResizeCheck || skipVisibleCheck)
					{
						//This is probably a Modal window that we have already reported and it is being checked again
						//Likely because focus has been shifted onto this modal after the fact. This is a little iffy, oh well.
						//Save this window in the created window list so we don't perpetually miss notifications
						lock (mCreatedWindows)
							mCreatedWindows.Add(window);
					}
					else
					{
						//Otherwise this is a good top-level window, so lets report it to the container 
						//to see if it will be reparented
						ReportWindowToControl(window);
						// Reported windows get their subscriptions in ReportWindowToControl, and
						// only if the container accepts them.
						return;//we don't need to subscribe to anything else to this window at this point
					}
				}
				else
				{
					//This is probably a non-MDI Modal form here. STILL have to go through the motions of
					//tracking this window as a sub window, because it it may FIRST get reported as disabled,
					//then later as an ENABLED main window.
					//Also, have to check this first, because some of these tests would fall through the
					//Record as a candidate window otherwise
					CheckPopUpCandidate(window, skipVisibleCheck, skipResizeCheck);
					// A window whose owner is disabled is handled as a popup of that owner, so a
					// later retest can still report it as a normal window once the owner is
					// enabled.
					return;
				}
			}

			else//This is not suitable for reparenting, so just Track it in case it later becomes a modal
			{
				// An ineligible top-level window is still tracked as a Candidate. This lets
				// FindPopupOwner resolve it as an owner later, and lets CheckPopUpCandidate report
				// it for its popups.
				if (!mTrackedWindows.ContainsKey(window.Handle))
				{
					lock (mTrackedWindows)
					{
						// The window starts with an empty popup list.
						mTrackedWindows[window.Handle] = new TrackedWindowInfo(window, WindowStatus.Candidate, []);
					}
				}

				// The traced status belongs to any existing entry, so it can be Reported or
				// Reparented rather than Candidate.
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Ineligible top level window {1} [status={2}] will NOT be reported to the reparenting user control at this time",
					nameof(WindowsReparentingManager)+"."+nameof(CheckTopLevelCandidate), FormatForLogging(window), mTrackedWindows[window.Handle].WindowStatus));
			}
		}


		/// <summary>
		/// Final Pub Up resting place method of 3 candidate window specific methods
		/// </summary>
		/// <param name="window"></param>
		/// <param name="skipVisibleCheck"></param>
		/// <param name="skipResizeCheck"></param>
		private void CheckPopUpCandidate(IWindow window, bool skipVisibleCheck, bool skipResizeCheck)
		{
			// Only windows that are off screen or have the popup style are attached to an owner.
			if (WindowsReparentingHelper.IsWindowMovedOffScreen(window) || WindowHelper.IsPopUp(window.Handle))
			{
				//This is a child popup or javascript window that is off the main desktop so should not normally be visible to users.
				//VB6 and Java are the best examples of this.

				//Check if this candidate window is in the right state to be tracked
				if (IsWindowCandidate(window, skipVisibleCheck, skipResizeCheck))
				{
					//The basic idea here is:
					//(1) Figure out those windows to which owner windows are reported to the container
					//(2) Continue tracking the candidate window and until it is eligible to be reported to the container
					//(3) Later reparent the popup window into the parent for smooth display when window is removed from the reparent container
					//Advantages:
					//(1) Every tracked window is either shown OR parented into a container. No windows are allowed to float around
					//(2) Activation and deactivation can be better controlled (does not free float i.e. not in a container)

					// Find the owner for this popup window
					IntPtr owner = TrackedWindowInfo.FindPopupOwner(window.Handle, mTrackedWindows); ;
					// With no owner, the window is neither tracked nor unsubscribed. Its candidate
					// events stay attached, so a later Shown, SizeChanged or Activated event
					// retests it.
					if (owner == IntPtr.Zero)
					{
						Diagnostic.TraceError(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
							string.Format("{0}: Owner window not found for {1}",
							nameof(WindowsReparentingManager)+"."+nameof(CheckPopUpCandidate), FormatForLogging(window)));
						return;
					}

					// Unsubscribe the pop up from the candidate pool (if application or dialog is popup without an owner that can still
					// be window maximized - different cases!)
					UnsubscribeFromWindowEvents(window, WindowStatus.Candidate);

					// Tracking already exists for owner
					IWindow ownerWindow = mTrackedWindows[owner].IWindow;
					// A Candidate owner has not been shown to the container yet. It is offered
					// with reparentWindow false and a link text, and marked Reported whatever the
					// container answers.
					if (mTrackedWindows[owner].WindowStatus == WindowStatus.Candidate)
					{
						Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
							string.Format("{0}: Owner window {1} will be reported to user control",
							nameof(WindowsReparentingManager)+"."+nameof(CheckPopUpCandidate), FormatForLogging(ownerWindow)));

						// Owner has not yet been reported to the container. Report the window. A condition has been removed which 
						// states that we need to wait for the window resizing to move the owner on-screen -- doing this would cause owners to never be displayed. 
						// This issue (JIRA OSIE-17307) was causing flash windows to never show in a reparent container.
						if (!IsIEDropdown(window))
						{
							// Dropdowns matched by IsIEDropdown do not trigger the offer, but the
							// owner is still subscribed and marked Reported.
							FireWindowCreated(ownerWindow, false, "Click here to show pop-up window");
						}

						// Subscribing as Reparented means focus, text and activation changes on
						// the owner reach the container.
						SubscribeToWindowEvents(ownerWindow, WindowStatus.Reparented);

						lock (mTrackedWindows)
						{
							mTrackedWindows[owner].WindowStatus = WindowStatus.Reported;
						}
					}

					// Check if the popup should be shown since the owner is visible already
					bool showWindow = mSelectedWindow == owner && 
						(mTrackedWindows[owner].WindowStatus == WindowStatus.Reported ||
						!WindowsReparentingHelper.IsWindowMovedOffScreen(ownerWindow));
			
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}: Popup window {1} will be tracked{2} [Selected {3}] [Owner {4}]",
						nameof(WindowsReparentingManager)+"."+nameof(CheckPopUpCandidate), FormatForLogging(window),
						showWindow ? " (and shown)" : "",
						WindowHelper.HwndToString(mSelectedWindow), FormatForLogging(ownerWindow)));

					// The popup is shown only if its owner is the selected window and the owner is
					// either Reported or on screen. For example, a new popup of an unselected
					// owner stays hidden until NotifyWindowSelected shows every popup of that
					// owner.
					if (showWindow)
					{
						// If the popup should be made visible then go ahead and make it visible and set focus
						WindowsProcess wp = ownerWindow.Process as WindowsProcess;
						if (wp != null)
						{
							// Shown through the owner's process, then brought to the foreground.
							wp.ShowWindow(window, true);
							// Needed for Yahoo notepad to show popup
							WindowHelper.SetForegroundWindow(window.Handle);
						}
					}

					// Store this combination in the tracked list
					lock (mTrackedWindows)
					{
						// The popup is recorded whether or not it was shown. The
						// ForegroundWindowSet handler makes any later foreground change on the
						// popup select its owner in the container.
						mTrackedWindows[owner].AddPopUpWindow(window, new WindowEventHandler(window_ForegroundWindowSet));
					}
				}
				else
				{
					// The window passed the placement test but failed the visibility or size test;
					// a later event may retest it.
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}: Ineligible popup window {1} will NOT be tracked at this time",
						nameof(WindowsReparentingManager)+"."+nameof(CheckPopUpCandidate), FormatForLogging(window)));
				}
			}
			else
			{
				// The window is on screen and lacks the popup style, so it is neither tracked nor
				// reported.
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Ineligible popup window {1} will NOT be tracked at this time",
					nameof(WindowsReparentingManager)+"."+nameof(CheckPopUpCandidate), FormatForLogging(window)));
			}
		}

		/// <summary>
		/// Asks the reparenting container if it wants to accept this window. 
		/// If container accepts, then subscribe to events for this window and its owned popup windows
		/// </summary>
		/// <param name="window"></param>
		private void ReportWindowToControl(IWindow window)
		{
			// Becomes false only when the window is already Reparented, so a window is never
			// offered for reparenting twice.
			bool potentialReparenting = true;

			// An existing entry can be a Candidate (an ineligible top-level window) or Reported
			// (an owner of popups); both move to Reparented.
			if (mTrackedWindows.ContainsKey(window.Handle))
			{
				// Tracking exists
				if (mTrackedWindows[window.Handle].WindowStatus == WindowStatus.Reparented)
				{
					Diagnostic.TraceWarning(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}: Reparentable top level window {1} has already been reported to be reparented by the reparenting user control",
						nameof(WindowsReparentingManager)+"."+nameof(ReportWindowToControl), FormatForLogging(window)));

					//BUG161542 - this situation has likely happened because an External main window has already been reparented for a
					//download button, but another window has decided to get reparented prematurely or improperly
					potentialReparenting = false;
				}
				else
				{
					// The window has been hidden before and is already being tracked - usually the case with MDI-type apps
					// where a non-MDI app hides itself?
					if (mTrackedWindows[window.Handle].WindowStatus == WindowStatus.Reported)
					{
						// CheckPopUpCandidate subscribed this Reported owner as Reparented.
						// Removing those handlers first stops the subscription below from doubling
						// the message and foreground handlers.
						Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
							string.Format("{0}: Previously hidden top level window {1} will be reported to the reparenting user control for reparenting",
							nameof(WindowsReparentingManager)+"."+nameof(ReportWindowToControl), FormatForLogging(window)));

						// Unsubscribe from candidate event subscription for this window
						UnsubscribeFromWindowEvents(window, WindowStatus.Reparented);
					}

					// Set before the container is asked, so handlers that run during the
					// WindowCreated event already see Reparented.
					lock (mTrackedWindows)
						mTrackedWindows[window.Handle].WindowStatus = WindowStatus.Reparented;
				}
			}
			else
			{
				// First time we've seen this window - start tracking it
				lock (mTrackedWindows)
					mTrackedWindows[window.Handle] = new TrackedWindowInfo(window, WindowStatus.Reparented, []);
			}

			// The reparenting event is raised only when potentialReparenting is still true, that
			// is, when the window was not already Reparented.
			if (potentialReparenting)
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("{0}: Reparentable top level window {1} will be reported to the reparenting user control",
					nameof(WindowsReparentingManager)+"."+nameof(ReportWindowToControl), FormatForLogging(window)));

				// Tell the reparenting container about this window
				if (FireWindowCreated(window, true, ""))
				{
					// Handlers are attached only after the container accepts the window.
					SubscribeToWindowEvents(window, WindowStatus.Reparented);
				}
				else
					// Remove from tracking list
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}: Window {1} was not accepted by the reparenting container. Stopping tracking of this window",
						nameof(WindowsReparentingManager)+"."+nameof(ReportWindowToControl), FormatForLogging(window)));

					// A rejected window loses its entry whatever its earlier status, including its
					// popup list.
					lock (mTrackedWindows)
						mTrackedWindows.Remove(window.Handle);
				}
			}
		}

		/// <summary>
		/// Reparented adds the message, foreground and activation handlers; Candidate adds the
		/// shown, size and activation handlers. The same window can receive both sets.
		/// </summary>
		private void SubscribeToWindowEvents(IWindow window, WindowStatus status)
		{
			if (status == WindowStatus.Reparented)
			{
				window.WindowsMessageProcessed += window_WindowsMessageProcessed;
				window.ForegroundWindowSet += window_ForegroundWindowSet;
				// Activated is shared by both sets, so it is removed before being added. This
				// keeps it attached once however many times either set is applied.
				window.Activated -= window_Activated;

				window.Activated += window_Activated;
			}
			else if (status == WindowStatus.Candidate)
			{
				// mSubscribedCandidates guards the candidate handlers, so Shown and SizeChanged
				// are attached at most once per window.
				lock (mSubscribedCandidates)
				{
					// Subscribe only once
					if (!mSubscribedCandidates.Contains(window))
					{
						((IControlTarget) window).Shown += window_Shown;
						window.SizeChanged += window_SizeChanged;
						window.Activated -= window_Activated;
						window.Activated += window_Activated;

						mSubscribedCandidates.Add(window);
					}
				}
			}
		}

		private void UnsubscribeFromWindowEvents(IWindow window, WindowStatus status)
		{
			// The Reparented set includes Activated. The Candidate set leaves Activated attached,
			// which Dispose removes separately for candidates.
			if (status == WindowStatus.Reparented)
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter,
					$"UnsubscribeFromWindowEvents:Unsubscribing reparented window {FormatForLogging(window)}");

				window.WindowsMessageProcessed -= window_WindowsMessageProcessed;
				window.ForegroundWindowSet -= window_ForegroundWindowSet;
				window.Activated -= window_Activated;
			}
			else if (status == WindowStatus.Candidate)
			{
				lock (mSubscribedCandidates)
				{
					// Windows that were never subscribed as candidates are skipped without a
					// trace.
					if (mSubscribedCandidates.Contains(window))
					{
						Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter,
							$"UnsubscribeFromWindowEvents:Unsubscribing candidate window {FormatForLogging(window)}");

						((IControlTarget) window).Shown -= window_Shown;
						window.SizeChanged -= window_SizeChanged;

						mSubscribedCandidates.Remove(window);
					}
				}
			}
		}

		/// <summary>
		/// A window is eligible to be reported to the reparenting container if its resizable, visible, 
		/// and has a width
		/// </summary>
		/// <param name="window"></param>
		/// <param name="skipVisibleCheck"></param>
		/// <param name="skipResizeCheck"></param>
		/// <returns></returns>
		private bool IsWindowCandidate(IWindow window, bool skipVisibleCheck, bool skipResizeCheck)
		{
			bool isCandidate = false;

			// Check visible
			if (skipVisibleCheck || window.Visible)
			{
				// skipResizeCheck accepts any visible window, or any window at all when
				// skipVisibleCheck is also set.
				if (skipResizeCheck)
				{
					isCandidate = true;
				}
				else
				{
					// Check width
					Rectangle screenRect = WindowHelper.GetScreenRectangle(window.Handle);
					// Both dimensions must be positive or equal to Int32.MinValue. For example,
					// 800 x 600 passes, while 800 x 0 and 0 x 600 are skipped.
					if (screenRect.Width > 0 || screenRect.Width == Int32.MinValue)
					{
						if (screenRect.Height > 0 || screenRect.Height == Int32.MinValue)
						{
							isCandidate = true;
						}
						else
						{
							Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
								string.Format("{0}: Skipping zero width/height window {1}",
								nameof(WindowsReparentingManager)+"."+nameof(IsWindowCandidate), FormatForLogging(window)));
						}
					}
					else
					{
						Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
							string.Format("{0}: Skipping zero width/height window {1}",
							nameof(WindowsReparentingManager)+"."+nameof(IsWindowCandidate), FormatForLogging(window)));
					}
				}
			}
			else
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					$"{nameof(WindowsReparentingManager)+"."+nameof(IsWindowCandidate)}: Skipping invisible window {FormatForLogging(window)}");
			}

			return isCandidate;
		}

		/// <summary>
		/// FormatForLogging
		/// </summary>
		/// <param name="window"></param>
		/// <returns></returns>
		private static string FormatForLogging(IWindow window)
		{
			// Produces the handle string followed by the window class name in parentheses.
			return $"{WindowHelper.HwndToString(window.Handle)} ({window.WindowClassName})";
		}

		/// <summary>
		/// FormatForLogging
		/// </summary>
		/// <param name="hwnd"></param>
		/// <returns></returns>
		private static string FormatForLogging(IntPtr hwnd)
		{
			// Same format as the IWindow overload, but it asks WindowHelper for the class name of
			// a raw handle.
			return $"{WindowHelper.HwndToString(hwnd)} ({WindowHelper.GetWindowClassName(hwnd)})";
		}

		/// <summary>LogWindowInfo
		/// 
		/// </summary>
		/// <param name="hwnd"></param>
		/// <param name="message"></param>
		private void LogWindowInfo(IntPtr hwnd, string message)
		{
			// Adds style, extended style, owner and parent to the message, for tracing close
			// requests.
			Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
				$"WindowsReparentingManager.WindowInfo: "+
					$"{message} {FormatForLogging(hwnd)} [Style:{WindowHelper.GetStyle(hwnd)}] [Ex Style:{WindowHelper.GetExtendedStyle(hwnd)}] [Owner:{WindowHelper.GetOwner(hwnd)}] [Parent:{WindowHelper.GetParent(hwnd)}]");
		}

		/// <summary>
		/// Precedence is tracked status, then queued (Created), then candidate-subscribed, then
		/// Other; a null window gives Other. Process_WindowCreated both queues a window and
		/// subscribes it, so it reads as Created until the next idle pass empties the queue.
		/// </summary>
		private WindowStatus GetWindowStatus(IWindow window)
		{
			WindowStatus status = WindowStatus.Other;
			if (window != null)
			{
				if (mTrackedWindows.ContainsKey(window.Handle))
					status = mTrackedWindows[window.Handle].WindowStatus;
				else if (mCreatedWindows.Contains(window))
					status = WindowStatus.Created;
				else if (mSubscribedCandidates.Contains(window))
					status = WindowStatus.Candidate;
			}
			return status;
		}

		/// <summary>
		/// Reported owners count as candidates as well, so events on them trigger retests that can
		/// turn them into Reparented windows.
		/// </summary>
		private bool IsCandidateWindow(IWindow window)
		{
			WindowStatus status = GetWindowStatus(window);
			return status == WindowStatus.Candidate || status == WindowStatus.Reported;
		}

		/// <summary>
		/// Reported and Reparented windows both forward size, activation, text and foreground
		/// events to the container.
		/// </summary>
		private bool IsReportedWindow(IWindow window)
		{
			WindowStatus status = GetWindowStatus(window);
			return status == WindowStatus.Reported || status == WindowStatus.Reparented;
		}

		private bool IsTheSelectedWindow(IntPtr windowHandle)
		{
			return windowHandle == mSelectedWindow;
		}

		/// <summary>
		/// True only for a dropdown window whose process name matches a fixed executable name,
		/// ignoring case.
		/// </summary>
		private bool IsIEDropdown(IWindow window)
		{
			return (WindowHelper.IsDropdown(window.Handle) && string.Equals(window.Process.Name.ToLower(), "iexplore.exe", StringComparison.OrdinalIgnoreCase));
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Stop watching a process that has been destroyed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Adapter_ProcessDestroyed(object sender, WindowsProcessEventArgs args)
		{
			// Only the WindowCreated handler is removed here; Process_Disposed removes the
			// destroyed and disposed handlers.
			if (mRunningProcesses.Contains(args.Process))
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("WindowsReparentingManager.ProcessDestroyed: Process {0} ({1}) destroyed",
					args.Process.Id, args.Process.Name));

				args.Process.WindowCreated -= new WindowEventHandler(Process_WindowCreated);
				mRunningProcesses.Remove(args.Process);
			}

			// Any pending idle request for the process is dropped, whether or not it was being
			// watched.
			lock (mIdleRequests)
			{
				if (mIdleRequests.ContainsKey(args.Process))
					mIdleRequests.Remove(args.Process);
			}
		}

		/// <summary>
		/// Start watching the windows of a newly created process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Adapter_ProcessCreated(object sender, WindowsProcessEventArgs args)
		{
			// Repeated creation events for a process already watched are ignored.
			if (!mRunningProcesses.Contains(args.Process))
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("WindowsReparentingManager.ProcessCreated: Process {0} ({1}) created [Reparent={2}]",
					args.Process.Id, args.Process.Name, IsAdapterRegisteredForReparenting));

				if (IsAdapterRegisteredForReparenting)
				{
					// The process is recorded first, so Dispose can find it and remove these four
					// handlers.
					mRunningProcesses.Add(args.Process);
					args.Process.WindowDestroyed += new WindowEventHandler(Process_WindowDestroyed);
					((IComponent) args.Process).Disposed += new EventHandler(Process_Disposed);
					args.Process.WindowCreated += new WindowEventHandler(Process_WindowCreated);
					args.Process.Idle += new EventHandler<IdleEventArgs>(Process_Idle);
				}
			}
		}

		/// <summary>
		/// Process the created and orphaned windows once the process becomes idle
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Process_Idle(object sender, EventArgs e)
		{
			// If the sender is not a WindowsProcess, the trace prints an empty name, but
			// processing still runs.
			WindowsProcess process = sender as WindowsProcess;
			Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
				string.Format("Process_Idle: Performing idle process [{0}]", process));

			// Queued windows are checked before the orphan sweep. An owner that gains a popup in
			// this pass therefore has a non-empty list and is not reset by
			// HandleOrphanedFromPopups.
			HandleCreatedWindows();
			HandleOrphanedFromPopups();
		}

		/// <summary>
		/// Queue the created window for testing and subscribe to it if it may become a candidate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Process_WindowCreated(object sender, WindowEventArgs args)
		{
			// Windows are only queued here; testing waits until the process reports idle.
			lock (mCreatedWindows)
				mCreatedWindows.Add(args.Window);

			// Windows that might qualify later get the Shown, SizeChanged and Activated handlers,
			// so a change of state triggers a retest.
			if (WindowsReparentingHelper.IsWindowMovedOffScreen(args.Window) ||
				WindowsReparentingHelper.IsTopLevel(args.Window) ||
				WindowHelper.IsPopUp(args.Window.Handle))
			{
				SubscribeToWindowEvents(args.Window, WindowStatus.Candidate);
			}
		}

		/// <summary>
		/// Stop tracking a destroyed window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Process_WindowDestroyed(object sender, WindowEventArgs args)
		{
			IWindow window = args.Window;

			// The destroyed window may be tracked itself, merely queued, or a popup of a tracked
			// owner.
			if (mTrackedWindows.ContainsKey(window.Handle))
			{
				// Read before the entry is removed, because IsReportedWindow looks up
				// mTrackedWindows.
				bool reported = IsReportedWindow(window);
				if (reported)
					UnsubscribeFromWindowEvents(window, WindowStatus.Reparented);

				UnsubscribeFromWindowEvents(window, WindowStatus.Candidate);

				// Release the popup windows owned by this window
				mTrackedWindows[window.Handle].RemovePopUpWindows(new WindowEventHandler(window_ForegroundWindowSet));

				// WindowDestroyed is raised only after removal, so the container's handlers no
				// longer find the window tracked.
				lock (mTrackedWindows)
					mTrackedWindows.Remove(window.Handle);

				// Ensure the reparent container removes this window
				if (reported)
					FireWindowDestroyed(window);
			}
			else
			{
				// Untracked windows may still hold candidate handlers from Process_WindowCreated.
				UnsubscribeFromWindowEvents(window, WindowStatus.Candidate);

				bool removed;
				lock (mCreatedWindows)
					removed = mCreatedWindows.Remove(window);

				// A window removed from the queue was never tested, so nothing else refers to it.
				if (!removed)
				{
					// This may be a popup window of a tracked owner
					IntPtr owner = TrackedWindowInfo.FindPopupOwner(window.Handle, mTrackedWindows);
					// If no owner is found the window was never attached, and nothing more is
					// done.
					if (owner != IntPtr.Zero)
					{
						TrackedWindowInfo ownerInfo = mTrackedWindows[owner];
						lock (mTrackedWindows)
							ownerInfo.RemovePopUpWindow(window, new WindowEventHandler(window_ForegroundWindowSet));

						// The owner was only reported for its popups - have it rechecked once the process is idle
						if (ownerInfo.WindowStatus == WindowStatus.Reported && ownerInfo.PopUpWindows.Count == 0)
							window.Process.ResetIdle(IdleChange.HierarchyChanged);
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribe from a disposed process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Process_Disposed(object sender, EventArgs args)
		{
			// Senders that are not IWindowsProcess are ignored.
			IWindowsProcess process = sender as IWindowsProcess;
			if (process != null)
			{
				process.WindowDestroyed -= new WindowEventHandler(Process_WindowDestroyed);
				((IComponent) process).Disposed -= new EventHandler(Process_Disposed);
			}
		}

		/// <summary>
		/// Retest a candidate window once it is shown
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void window_Shown(object sender, EventArgs e)
		{
			// Only Candidate or Reported windows are retested. The visibility test is skipped, so
			// CheckTopLevelCandidate queues an eligible window for the next idle pass instead of
			// reporting it.
			IWindow window = sender as IWindow;
			if (window != null && IsCandidateWindow(window))
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("Shown event fired - retesting to see if window eligible for reparenting [{0}]", FormatForLogging(window)));
				CheckCandidateWindow(window, true, false);
			}
		}

		/// <summary>
		/// Report resizing of reported windows and retest candidate windows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void window_SizeChanged(object sender, EventArgs e)
		{
			// A Reported window matches both checks: the container gets the resize and the window
			// is retested.
			IWindow window = sender as IWindow;
			if (window != null)
			{
				if (IsReportedWindow(window))
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("SizeChanged event fired - reported to the reparenting user control [{0}]", FormatForLogging(window)));
					FireResized(window);
				}

				if (IsCandidateWindow(window))
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("SizeChanged event fired - retesting to see if window eligible for reparenting [{0}]", FormatForLogging(window)));
					// The size test is skipped on retest, so only visibility and placement decide.
					CheckCandidateWindow(window, false, true);
				}
			}
		}

		/// <summary>
		/// Report activation of reported windows and retest candidate windows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void window_Activated(object sender, EventArgs e)
		{
			// Same two branches as window_SizeChanged; a Reported owner is both announced as
			// activated and retested.
			IWindow window = sender as IWindow;
			if (window != null)
			{
				if (IsReportedWindow(window))
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("Activated event fired - reported to the reparenting user control [{0}]", FormatForLogging(window)));
					FireActivated(window);
				}

				if (IsCandidateWindow(window))
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("Activated event fired - retesting to see if window eligible for reparenting [{0}]", FormatForLogging(window)));
					CheckCandidateWindow(window, false, true);
				}
			}
		}

		/// <summary>
		/// Report text changes of reported windows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void window_WindowsMessageProcessed(object sender, WindowsMessageEventArgs args)
		{
			// Any other message is ignored, as is text set on a window that is not reported.
			int msg = args.WindowsMessage.Msg;
			if (msg == WM_SETTEXT && IsReportedWindow(args.Window))
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
					string.Format("TextChanged event fired - reported to the reparenting user control [{0}]", FormatForLogging(args.Window)));
				FireTextChanged(args.Window);
			}
		}

		/// <summary>
		/// Ask the reparent container to select the window (or the owner of a popup window) that became the foreground window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void window_ForegroundWindowSet(object sender, WindowEventArgs args)
		{
			// Only a window that is reported, or a popup with a tracked owner, selects anything;
			// other windows only log a warning.
			IWindow window = sender as IWindow;
			if (window != null)
			{
				string message = "ForegroundWindowSet event fired - reported to the reparenting user control ";
				bool reported = IsReportedWindow(window);
				if (!reported)
				{
					IntPtr owner = TrackedWindowInfo.FindPopupOwner(window.Handle, mTrackedWindows);
					if (owner == IntPtr.Zero)
					{
						Diagnostic.TraceWarning(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
							string.Format("ForegroundWindowSet event fired - could not find popup owner for [{0}]", FormatForLogging(window)));
					}
					else
					{
						reported = true;
						message += string.Format("(Pop {0}) ", WindowHelper.HwndToString(window.Handle));
						// The owner takes the popup's place, so the container selects the tab it
						// actually hosts.
						window = mTrackedWindows[owner].IWindow;
					}
				}

				if (reported)
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, mAdapter, null,
						string.Format("{0}[{1}]", message, FormatForLogging(window)));
					FireWindowSelected(window);
				}
			}
		}

		#endregion
	}
}
