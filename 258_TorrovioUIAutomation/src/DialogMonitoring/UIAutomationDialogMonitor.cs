/*
 * Abstract base that tracks the top-level windows and dialogs of a monitored application through
 * UI Automation events. It keeps three shared collections, each locked on itself: the handles of
 * watched top-level containers, a runtime-id-to-container map, and a runtime-id-to-dialog map. A
 * separate mLock serialises event handler subscription. StartMonitoring subscribes the subclass's
 * global events and registers each starting window. After that, root window open and close events
 * add and remove containers, child window events either reach the subclass through
 * HandleUIAutomationEvent or remove dialogs, and each focus change sweeps out dialogs whose
 * elements no longer exist. StopMonitoring tears all of this down in reverse.
 */
using UIAutomationClient;
using System;
using System.Collections.Generic;
using System.Linq;
using NativeUIAutomation = UIAutomationClient;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters;
using Torrovio.UIAutomation.EventHandlers;
using RaltaRix.Adapters.Windows;
using WindowEventHandler = Torrovio.UIAutomation.EventHandlers.WindowEventHandler;
using WindowEventArgs = Torrovio.UIAutomation.EventHandlers.WindowEventArgs;

namespace Torrovio.UIAutomation.DialogMonitoring
{
    public abstract class UIAutomationDialogMonitor
    {
        #region Inner classes

        /// <summary>
        /// Pairs a container element with the native window handle read when it was registered, so
        /// the handle can still be found by runtime id when the container is removed.
        /// </summary>
        public class ContainerInfo
        {
            public IntPtr HWnd { get; }
            public IUIAutomationElement Element { get; }

            public ContainerInfo(IUIAutomationElement element, IntPtr hwnd)
            {
                Element = element;
                HWnd = hwnd;
            }
        }

        #endregion

        #region  Constants

        private const string CLASSNAME = "UIAutomationDialogMonitor";

        /// <summary>
        /// Shorthands for the WindowOpened and WindowClosed event ids and the two tree scopes, so
        /// they can be used as switch case labels.
        /// </summary>
        private const int eWindowOpen = UIA_EventIds.UIA_Window_WindowOpenedEventId;
        private const int eWindowClose = UIA_EventIds.UIA_Window_WindowClosedEventId;
        private const TreeScope nsDescendants = TreeScope.TreeScope_Descendants;
        private const TreeScope nsElement = TreeScope.TreeScope_Element;

        #endregion

        #region Fields


        /// <summary>
        /// Guards creation and subscription of the event handler objects; the collections below are
        /// locked on themselves instead.
        /// </summary>
        protected object mLock = new object();
        private List<IntPtr> mTopLevelContainers = new List<IntPtr>();
        /// <summary>
        /// Keyed by the runtime id string; filled and emptied together with mTopLevelContainers,
        /// always while the mTopLevelContainers lock is held.
        /// </summary>
        private Dictionary<string, ContainerInfo> mRuntimeIdToInfo = new Dictionary<string, ContainerInfo>();
        /// <summary>
        /// Keyed by the dialog element's runtime id string; an entry is added only by CreateDialog
        /// and removed only by RemoveDialog.
        /// </summary>
        protected Dictionary<string, UIAutomationDialog> mActiveDialogs = new Dictionary<string, UIAutomationDialog>();

        /// <summary>
        /// Set only while StopMonitoring runs, so failures to get elements for windows that are
        /// already gone are not logged during teardown.
        /// </summary>
        protected bool mStopping = false;

        private FocusChangedEventHandler mFocusChangedHandler = null;


        private RootWindowOpenedEventHandler mRootWindowOpenedEventHandler = null;
        private WindowEventHandler mRootWindowClosedEventHandler = null;
        private WindowEventHandler mChildWindowEventHandler = null;

        #endregion

        #region Protected abstract methods

        protected abstract void SubscribeGlobalEvents();

        protected abstract void UnsubscribeGlobalEvents();

        protected abstract void SubscribeContainerEvents(IUIAutomationElement container);

        protected abstract void UnsubscribeContainerEvents(IUIAutomationElement container);

        protected abstract void HandleUIAutomationEvent(UIAutomationEventType eventType,
            IUIAutomationElement element,
            EventHandlerEventArgs eventArgs);

        protected abstract bool ShouldMonitorTopLevelWindow(IUIAutomationElement window);

        protected abstract void OnRemoveDialog(string runtimeId);

        #endregion

        #region Public virtual methods
        /// <summary>
        /// Default of null; subclasses may return a different target type name for particular
        /// elements.
        /// </summary>
        public virtual string GetAlternateTargetTypeName(IUIAutomationElement element)
        {
            return null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Global events are subscribed before the listed windows are registered. Handles with no
        /// element are logged and skipped, and the logged count is the size of the input list, not
        /// the number of windows actually registered.
        /// </summary>
        public void StartMonitoring(List<IntPtr> windowList)
        {
            string dMethodName = CLASSNAME + ".StartMonitoring";

            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, dMethodName + ": Starting dialog monitoring");
            SubscribeGlobalEvents();

            foreach (IntPtr hWnd in windowList)
            {
                MonitorTopLevelContainer(hWnd);
            }

            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{dMethodName}: Start complete.  {windowList.Count} top-level windows were found to monitor");
        }

        public virtual void StopMonitoring()
        {
            string dMethodName = CLASSNAME + ".StopMonitoring";

            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, dMethodName + ": Stopping dialog monitoring");
            // The flag is reset in the finally block, so a later StartMonitoring runs with normal
            // logging even if teardown threw.
            mStopping = true;
            try
            {
                // Events are unsubscribed first, so no new dialogs or containers arrive while the
                // snapshots below are processed.
                UnsubscribeGlobalEvents();
                UnsubscribeChildWindowEventHandler();

                List<string> runtimeIds;
                // Keys are copied under the lock and removed outside it, because RemoveDialog
                // takes the same lock and calls OnRemoveDialog and Dispose.
                lock (mActiveDialogs)
                {
                    runtimeIds = new List<string>(mActiveDialogs.Keys);
                }
                foreach (string runtimeId in runtimeIds)
                {
                    RemoveDialog(runtimeId);
                }

                List<IntPtr> hWnds;
                lock (mTopLevelContainers)
                {
                    hWnds = new List<IntPtr>(mTopLevelContainers);
                }
                foreach (IntPtr hWnd in hWnds)
                {
                    TryRemoveContainer(hWnd);
                }

                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, dMethodName + ": Stop complete");
            }
            finally
            {
                mStopping = false;
            }
        }

        /// <summary>
        /// Returns a new list built under the lock, so the caller can iterate it while the map
        /// keeps changing.
        /// </summary>
        public List<IUIAutomationElement> GetActiveContainers()
        {
            List<IUIAutomationElement> returnValue = null;
            lock (mRuntimeIdToInfo)
            {
                returnValue = mRuntimeIdToInfo.Select(x => x.Value.Element).ToList();
            }

            return returnValue;
        }

        /// <summary>
        /// Hands the window's element to the root-window-opened handler with the WindowOpened id,
        /// the same handler whose EventFired is wired to HandleRootWindowEvent. The call does
        /// nothing if root window events were never subscribed or the handle has no element.
        /// </summary>
        public void RaiseSyntheticWindowOpenEvent(IntPtr windowHwnd)
        {
            string dMethodName = CLASSNAME + ".RaiseSyntheticWindowOpenEvent";

            IUIAutomationElement windowElement = TryGetElementFromHandle(windowHwnd);
            if (windowElement == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"{dMethodName}: Failed to get automation element from handle:{windowHwnd.ToInt32():X8}");
                return;
            }
            mRootWindowOpenedEventHandler?.OnNativeWindowEvent(windowElement, eWindowOpen);
        }

        #endregion

        #region Protected Functions which give access to global UIAutomation events

        /// <summary>
        /// The handler comes from SingletonEventHandler and is shared; this monitor only adds its
        /// own delegate, and the null check stops the delegate from being added twice.
        /// </summary>
        protected void SubscribeFocusChanged()
        {
            lock (mLock)
            {
                if (mFocusChangedHandler == null)
                {
                    mFocusChangedHandler = SingletonEventHandler<FocusChangedEventHandler>.GetInstance();
                    mFocusChangedHandler.EventFired += HandleFocusChanged;
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, CLASSNAME + $".{nameof(SubscribeFocusChanged)}: Subscribed to {nameof(UIAutomationEventType.FocusChanged)}");
                }
            }
        }

        protected void UnsubscribeFocusChanged()
        {
            lock (mLock)
            {
                if (mFocusChangedHandler != null)
                {
                    mFocusChangedHandler.EventFired -= HandleFocusChanged;
                    mFocusChangedHandler = null;
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{CLASSNAME}.{nameof(UnsubscribeFocusChanged)}: Unsubscribed from {nameof(UIAutomationEventType.FocusChanged)}");
                }
            }
        }

        /// <summary>
        /// The closed handler belongs to this monitor, and its EventSubscribed flag stops double
        /// subscription; it is attached to individual windows later in HandleRootWindowEvent. The
        /// opened handler is the shared singleton instance.
        /// </summary>
        protected void SubscribeRootWindowEvents()
        {
            lock (mLock)
            {
                if (!RootWindowClosedEventHandler.EventSubscribed)
                {
                    RootWindowClosedEventHandler.EventFired += HandleRootWindowEvent;
                    RootWindowClosedEventHandler.EventSubscribed = true;
                }

                if (mRootWindowOpenedEventHandler == null)
                {
                    mRootWindowOpenedEventHandler = SingletonEventHandler<RootWindowOpenedEventHandler>.GetInstance();
                    mRootWindowOpenedEventHandler.EventFired += HandleRootWindowEvent;
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, CLASSNAME + $".{nameof(SubscribeRootWindowEvents)}: Subscribed to root window event");
                }
            }
        }

        protected void UnsubscribeRootWindowEvents()
        {
            lock (mLock)
            {
                if (RootWindowClosedEventHandler.EventSubscribed)
                {
                    RootWindowClosedEventHandler.EventFired -= HandleRootWindowEvent;
                    RootWindowClosedEventHandler.EventSubscribed = false;
                }

                if (mRootWindowOpenedEventHandler != null)
                {
                    mRootWindowOpenedEventHandler.EventFired -= HandleRootWindowEvent;
                    mRootWindowOpenedEventHandler = null;
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{CLASSNAME}.{nameof(UnsubscribeRootWindowEvents)}: Unsubscribed from root window opened event");
                }
            }
        }

        /// <summary>
        /// Attaches HandleChildWindowEvent once, then registers a WindowOpened handler over all
        /// descendants of the given element on every call.
        /// </summary>
        protected void SubscribeChildWindowEvent(IUIAutomationElement element)
        {
            lock (mLock)
            {
                if (!ChildWindowEventHandler.EventSubscribed)
                {
                    ChildWindowEventHandler.EventFired += HandleChildWindowEvent;
                    ChildWindowEventHandler.EventSubscribed = true;
                }

                UIAutomationUtilities.UIAutomation.AddAutomationEventHandler(eWindowOpen,
                    element,
                    nsDescendants,
                    UIAutomationUtilities.UIAutomation.CreateCacheRequest(),
                    ChildWindowEventHandler);
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{CLASSNAME}.{nameof(SubscribeChildWindowEvent)}: Subscribed to child Window events for element {element.GetElementDescription()}");
            }
        }

        protected void UnsubscribeChildWindowEvent(IUIAutomationElement element)
        {
            lock (mLock)
            {
                // The UI Automation handler is removed through AsynchronousEventUnsubscription,
                // with a label and the element, instead of being called directly here.
                AsynchronousEventUnsubscription.Unsubscribe("Child WindowOpened", element, () =>
                {
                    UIAutomationUtilities.UIAutomation.RemoveAutomationEventHandler(eWindowOpen, element, ChildWindowEventHandler);
                });
            }
        }
        /// <summary>
        /// Only detaches HandleChildWindowEvent and clears the flag; the per-element UI Automation
        /// registrations are removed through UnsubscribeChildWindowEvent.
        /// </summary>
        private void UnsubscribeChildWindowEventHandler()
        {
            lock (mLock)
            {
                if (ChildWindowEventHandler.EventSubscribed)
                {
                    ChildWindowEventHandler.EventFired -= HandleChildWindowEvent;
                    ChildWindowEventHandler.EventSubscribed = false;
                }
            }
        }
        #endregion

        #region Protected methods

        protected bool IsNewDialog(IUIAutomationElement dialogElement)
        {
            // Execute on same thread as all opened/closed event handler callbacks
            return !mActiveDialogs.ContainsKey(dialogElement.GetRuntimeId().RuntimeIdToString());
        }

        /// <summary>
        /// A zero handle is never watched, which is also how callers treat lookups that found
        /// nothing.
        /// </summary>
        protected bool IsTopLevelWatched(IntPtr hwnd)
        {
            if (hwnd != IntPtr.Zero)
            {
                lock (mTopLevelContainers)
                {
                    return mTopLevelContainers.Contains(hwnd);
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the handle to an element and registers it; returns false and logs an error when
        /// no element can be obtained.
        /// </summary>
        protected bool MonitorTopLevelContainer(IntPtr hwnd)
        {
            string dMethodName = CLASSNAME + ".MonitorTopLevelContainer";

            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, dMethodName + ": Received request to monitor dialog for " + WindowHelper.HwndToString(hwnd));

            IUIAutomationElement container = TryGetElementFromHandle(hwnd);

            if (container != null)
            {
                return MonitorTopLevelContainer(container);
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, dMethodName + ": No UIAutomation element found for " + WindowHelper.HwndToString(hwnd));
            }

            return false;
        }

        protected bool MonitorTopLevelContainer(IUIAutomationElement container)
        {
            string dMethodName = CLASSNAME + ".MonitorTopLevelContainer";

            if (container != null)
            {
                // IsTopLevelWatched takes this same lock again, which C# monitors allow on the
                // same thread. The handle list and the runtime id map are updated together under
                // this lock, so they stay in step.
                lock (mTopLevelContainers)
                {
                    IntPtr containerHwnd = container.CurrentNativeWindowHandle;
                    if (!IsTopLevelWatched(containerHwnd))
                    {
                        mTopLevelContainers.Add(containerHwnd);
                        lock (mRuntimeIdToInfo)
                        {
                            mRuntimeIdToInfo[container.GetRuntimeId().RuntimeIdToString()] = new ContainerInfo(container, containerHwnd);
                        }
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{dMethodName}: Monitoring container [count={mTopLevelContainers.Count}] {container.GetElementDescription()}");
                        // Container-level subscription is left to the subclass and runs only for a
                        // newly added container; a duplicate only logs a warning and returns
                        // false.
                        SubscribeContainerEvents(container);
                        return true;
                    }
                    else
                    {
                        Diagnostic.TraceWarning(TraceCategory.ADAPTERS, dMethodName + ": Container already registered: " + container.GetElementDescription());
                    }
                }
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, dMethodName + ": Null container provided");
            }
            return false;
        }

        /// <summary>
        /// Returns quietly if the handle no longer yields an element; all exceptions during removal
        /// are logged by TryRemoveContainerInternal and not thrown.
        /// </summary>
        protected void TryRemoveContainer(IntPtr hwnd)
        {
            IUIAutomationElement container = TryGetElementFromHandle(hwnd);
            if (container != null)
            {
                TryRemoveContainerInternal(container);
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero for a runtime id that was never registered or has already been
        /// removed.
        /// </summary>
        protected IntPtr GetHwndForRuntimeId(Array runtimeId)
        {
            string id = runtimeId.RuntimeIdToString();
            lock (mRuntimeIdToInfo)
            {
                if (mRuntimeIdToInfo.ContainsKey(id))
                {
                    return mRuntimeIdToInfo[id].HWnd;
                }
            }
            return IntPtr.Zero;
        }

         #endregion

        #region Private properties

        /// <summary>
        /// Created lazily under mLock and then reused, so subscribe and unsubscribe calls always
        /// act on the same instance.
        /// </summary>
        private WindowEventHandler RootWindowClosedEventHandler
        {
            get
            {
                lock (mLock)
                {
                    if (mRootWindowClosedEventHandler == null)
                        mRootWindowClosedEventHandler = new WindowEventHandler();
                    return mRootWindowClosedEventHandler;
                }
            }
        }

        private WindowEventHandler ChildWindowEventHandler
        {
            get
            {
                lock (mLock)
                {
                    if (mChildWindowEventHandler == null)
                        mChildWindowEventHandler = new WindowEventHandler();
                    return mChildWindowEventHandler;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns null when a dialog with this runtime id is already registered, so a repeated
        /// open event creates nothing and registers no second close handler.
        /// </summary>
        protected UIAutomationDialog CreateDialog(IUIAutomationElement dialogElement, Type dialogType, bool isWindowOpened)
        {
            string dMethodName = CLASSNAME + ".CreateDialog";

            //
            //  This is not an existing dialog, register it and obtain the native window state.
            UIAutomationDialog dialog = null;
            string runtimeId = dialogElement.GetRuntimeId().RuntimeIdToString();

            lock (mActiveDialogs)
            {
                if (!mActiveDialogs.ContainsKey(runtimeId))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                        dMethodName + ": Registering dialog " + dialogElement.GetElementDescription());
                    dialog = new UIAutomationDialog(dialogElement, dialogType, this);
                    mActiveDialogs.Add(runtimeId, dialog);
                }
            }

            // When the dialog came from a WindowOpened event, a WindowClosed handler is put on the
            // dialog element itself, so its closing reaches the WindowClosed branch of
            // HandleChildWindowEvent and removes the dialog.
            if (dialog != null && isWindowOpened)
            // Window-opened hasn't been handled.  Register a child element for
            //  Window-closed events.
            {
                UIAutomationUtilities.UIAutomation.AddAutomationEventHandler(eWindowClose,
                    dialogElement,
                    nsElement,
                    UIAutomationUtilities.UIAutomation.CreateCacheRequest(),
                    mChildWindowEventHandler);
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                    dMethodName + ": Registered for Window-closed for child window " + dialogElement.GetElementDescription());
            }

            return dialog;
        }

        /// <summary>
        /// The entry is taken out under the lock, and OnRemoveDialog and Dispose run outside it; an
        /// unknown or already removed id does nothing.
        /// </summary>
        private void RemoveDialog(string runtimeId)
        {
            string dMethodName = CLASSNAME + ".RemoveDialog";

            UIAutomationDialog dialog = null;
            lock (mActiveDialogs)
            {
                if (mActiveDialogs.ContainsKey(runtimeId))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                        dMethodName + ": Destroying dialog " + runtimeId);
                    dialog = mActiveDialogs[runtimeId];
                    mActiveDialogs.Remove(runtimeId);
                }
            }

            if (dialog != null)
            {
                OnRemoveDialog(runtimeId);
                dialog.Dispose();
            }
        }

        private void TryRemoveContainerInternal(IUIAutomationElement container)
        {
            string dMethodName = CLASSNAME + ".TryRemoveContainerInternal";

            try
            {
                RemoveContainer(container);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"{dMethodName}: {ex.GetType()} exception trying to remove container");
                Diagnostic.PublishException(ex);
            }
        }

        private IUIAutomationElement TryGetElementFromHandle(IntPtr hwnd)
        {
            string dMethodName = CLASSNAME + ".TryGetElementFromHandle";
            try
            {
                return UIAutomationUtilities.UIAutomation.ElementFromHandle(hwnd);
            }
            catch (Exception ex)
            {
                if (!mStopping)
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"{dMethodName}: {ex.GetType()} exception trying to obtain element from {WindowHelper.HwndToString(hwnd)}");
                    Diagnostic.PublishException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// The handle is found through the runtime id map, not read from the element, so the
        /// recorded handle is used. Events are unsubscribed before the handle and map entries are
        /// removed.
        /// </summary>
        private void RemoveContainer(IUIAutomationElement container)
        {
            string dMethodName = CLASSNAME + ".RemoveContainer";

            Array runtimeId = container.GetRuntimeId();
            IntPtr hWnd = GetHwndForRuntimeId(runtimeId);
            if (hWnd != IntPtr.Zero)
            {
                if (IsTopLevelWatched(hWnd))
                {
                    lock (mTopLevelContainers)
                    {
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{dMethodName}: Destroying container [count={mTopLevelContainers.Count}] with {WindowHelper.HwndToString(hWnd)}");
                        UnsubscribeContainerEvents(container);
                        mTopLevelContainers.Remove(hWnd);
                        lock (mRuntimeIdToInfo)
                        {
                            mRuntimeIdToInfo.Remove(runtimeId.RuntimeIdToString());
                        }
                    }
                    return;
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, dMethodName + ": Could not find container with " + WindowHelper.HwndToString(hWnd));
                    return;
                }
            }
            Diagnostic.TraceWarning(TraceCategory.ADAPTERS, dMethodName + ": Unable to find container with " + WindowHelper.HwndToString(hWnd));
        }
        /// <summary>
        /// Elements for which GetToplevelWindowHwnd gives zero are dropped, so they never reach
        /// HandleUIAutomationEvent.
        /// </summary>
        private bool ShouldRaiseEvent(IUIAutomationElement element)
        {
            return element.GetToplevelWindowHwnd() != IntPtr.Zero;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Arguments that are not WindowEventArgs are ignored. Opened windows go to the subclass as
        /// Window events; closed windows are removed using the runtime id carried in the arguments,
        /// not the element.
        /// </summary>
        private void HandleChildWindowEvent(IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            string dMethodName = CLASSNAME + ".HandleChildWindowEvent";

            WindowEventArgs args = eventArgs as WindowEventArgs;
            if (args != null)
            {
                if (args.EventId == eWindowOpen)
                {
                    if (ShouldRaiseEvent(element))
                    {
                        HandleUIAutomationEvent(UIAutomationEventType.Window, element, eventArgs);
                    }
                }
                else if (args.EventId == eWindowClose)
                {
                    RemoveDialog(args.RuntimeId.RuntimeIdToString());
                }
            }
        }

        private void HandleFocusChanged(IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            //
            //  Ignore this event if this element doesn't have an associated top
            //   level window.  There are lots of FocusChanged events which
            //    actually have no value to us.
            if (ShouldRaiseEvent(element))
            {
                HandleUIAutomationEvent(UIAutomationEventType.FocusChanged, element, eventArgs);
            }
            // The sweep runs on every focus change, even one that was filtered out above.
            RemoveClosedDialogs();
        }

        /// <summary>
        /// On open, a window the subclass accepts first gets a WindowClosed handler on itself and
        /// is then registered as a container. On close, the container is removed before its close
        /// handler is removed.
        /// </summary>
        private void HandleRootWindowEvent(IUIAutomationElement window, EventHandlerEventArgs eventArgs)
        {
            WindowEventArgs wargs = eventArgs as WindowEventArgs;
            if (wargs != null)
            {
                switch (wargs.EventId)
                {
                    case eWindowOpen:
                        if (ShouldMonitorTopLevelWindow(window))
                        {
                            UIAutomationUtilities.UIAutomation.AddAutomationEventHandler(eWindowClose,
                                window,
                                nsElement,
                                UIAutomationUtilities.UIAutomation.CreateCacheRequest(),
                                RootWindowClosedEventHandler);

                            MonitorTopLevelContainer(window.CurrentNativeWindowHandle);
                        }
                        break;
                    case eWindowClose:
                        TryRemoveContainerInternal(window);
                        UIAutomationUtilities.UIAutomation.RemoveAutomationEventHandler(eWindowClose,
                            window,
                            RootWindowClosedEventHandler);
                        break;
                }
            }
        }

        /// <summary>
        /// Closed ids are collected under the lock and removed afterwards, because RemoveDialog
        /// changes the dictionary and the dictionary cannot be modified while it is being
        /// enumerated.
        /// </summary>
        private void RemoveClosedDialogs()
        {
            List<string> closedDialogs = new List<string>();
            lock (mActiveDialogs)
            {
                foreach (KeyValuePair<string, UIAutomationDialog> dlg in mActiveDialogs)
                {
                    if (!dlg.Value.NativeElement.ElementExists())
                    {
                        // Item is closed - destroy it.
                        closedDialogs.Add(dlg.Key);
                    }
                }
            }

            foreach (string s in closedDialogs)
            {
                RemoveDialog(s);
            }
        }
        #endregion
    }

}
