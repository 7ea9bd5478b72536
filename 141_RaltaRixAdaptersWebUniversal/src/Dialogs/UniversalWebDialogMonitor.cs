/*
 * Decides which UI Automation events from watched browser windows stand for browser dialogs, and
 * turns each new dialog into a target handed to the web adapters that monitor the browser's
 * process. Events from the base monitor, from Chrome permission polling and from synthetic
 * window-open events all enter HandleUIAutomationEvent, which drops anything outside a watched
 * top-level window or not in an HTML content form. Surviving events are either deferred through a
 * DeferredUIAutomationEvent or processed at once; processing runs under one lock, asks the
 * browser-specific heuristics whether a dialog should exist, then finds its owner and notifies the
 * adapters. Browser forms are classified per window handle over time in a shared dictionary, and
 * newly created HTML document targets can upgrade that classification. StopMonitoring undoes the
 * subscriptions made by AddBrowserTarget and SubscribeContainerEvents before the base class stops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.UIAutomation;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.UIAutomation.EventHandlers;
using Torrovio.Xray;
using UIAutomationClient;
using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    using HtmlUtilities = RaltaRix.Adapters.Web.WebBase.HtmlUtilities;

    /// <summary>
    /// Monitors dialog events for supported browsers
    /// </summary>
    internal class UniversalWebDialogMonitor : UIAutomationDialogMonitor
    {
        #region Private fields
        
        /// <summary>
        /// Used as the prefix of every trace stage string so messages can be traced back to this
        /// monitor.
        /// </summary>
        private const string ClassName = nameof(UniversalWebDialogMonitor);
        /// <summary>
        /// Created lazily by DialogIdentificationHeuristics and stays null for browser types other
        /// than Chrome and Edge.
        /// </summary>
        private BrowserUIAutomationHeuristics mUIAutomationHeuristics;
        /// <summary>
        /// Read once from the manager in the constructor; it selects the heuristics and whether
        /// Chrome permission polling starts.
        /// </summary>
        private readonly BrowserType mBrowserType;
        private readonly DialogMonitorManager mDialogMonitorManager;
        /// <summary>
        /// Classification state per browser form, keyed by window handle; every access is made
        /// while holding a lock on this dictionary itself.
        /// </summary>
        private Dictionary<IntPtr, TrackedBrowserForm> mTrackedBrowserForms = new();
        /// <summary>
        /// Browser targets whose TargetCreated event is hooked to OnTargetCreated; the same set is
        /// unhooked in StopMonitoring.
        /// </summary>
        private SynchronizedCollection<VirtualBrowserTarget> mTrackedBrowserTargets = new();
        /// <summary>
        /// Created on the first event that must be deferred and shared by all later ones until
        /// StopMonitoring disposes it.
        /// </summary>
        private DeferredUIAutomationEvent mDeferredEventHandler;
        private object mDeferredEventHandlerLock = new();
        /// <summary>
        /// Serializes dialog processing so events arriving from polling, deferral and direct
        /// handlers cannot create the same dialog twice.
        /// </summary>
        private readonly object mProcessUIAutomationEventLock = new();
        /// <summary>
        /// Only used for Chrome; shared by all subscribed containers and discarded in
        /// StopMonitoring so the next subscription builds a fresh one.
        /// </summary>
        private ChromePermissionDialogPolling mChromePolling;
        
        #endregion
        
        #region Classes and Enums
        
        /// <summary>
        /// One record per browser form: when it was first seen and what it has been classified as
        /// so far.
        /// </summary>
        private class TrackedBrowserForm
        {
            public DateTime TimeFirstSeen = DateTime.Now;
            public BrowserFormType BrowserFormType;
            /// <summary>
            /// Minimum delay before a form left as Unknown after its first look is examined again.
            /// </summary>
            const int CHECK_INTERVAL_MS = 1500;

            /// <summary>
            /// True once 1500 ms have passed since first sight; for a form first seen at T, a check
            /// at T+1000 ms gives false and one at T+1600 ms gives true.
            /// </summary>
            public bool CanCheck
            {
                get
                {
                    var timeSinceFirstSeen = DateTime.Now - TimeFirstSeen;
                    return (timeSinceFirstSeen.TotalMilliseconds >= CHECK_INTERVAL_MS);
                }
            }
        }
        
        /// <summary>
        /// Unknown means not yet decided, HtmlContent means a target exists for the form, Other
        /// means the recheck still found none.
        /// </summary>
        private enum BrowserFormType
        {
            Unknown,
            HtmlContent,
            Other
        }
        
        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Instantiate a new UniversalWebDialogMonitor
        /// </summary>
        public UniversalWebDialogMonitor(DialogMonitorManager dialogMonitorManager)
        {
            // The manager supplies the browser type, adapter lookup, dialog queue and broker ids
            // used throughout.
            mDialogMonitorManager = dialogMonitorManager;
            mBrowserType = mDialogMonitorManager.BrowserType;
        }
        
        #endregion
        
        #region Internal methods
        
        /// <summary>
        /// Add a browser target to track for new offspring targets
        /// </summary>
        public void AddBrowserTarget(VirtualBrowserTarget browserTarget)
        {
            // Targets are required to be non-null and unique so OnTargetCreated is attached at
            // most once per target.
            if (browserTarget == null)
            {
                throw new ArgumentNullException(nameof(browserTarget));
            }
            
            if (mTrackedBrowserTargets.Contains(browserTarget))
            {
                throw new ArgumentException("Target already in tracked browser targets.", nameof(browserTarget));
            }
            
            // The handler is attached before the target is added to the tracked set, so
            // StopMonitoring can always find and detach it.
            browserTarget.TargetCreated += OnTargetCreated;
            mTrackedBrowserTargets.Add(browserTarget);
        }
        
        /// <summary>
        /// Cease monitoring UIAutomation dialogs.
        /// </summary>
        public override void StopMonitoring()
        {
            // Disposing the deferral handler first stops pending deferred events from reaching
            // processing while the rest is being torn down.
            if (mDeferredEventHandler != null)
            {
                try
                {
                    mDeferredEventHandler.Dispose();
                    mDeferredEventHandler = null;
                }
                catch
                {
                }
            }

            // A snapshot sharing the same SyncRoot is taken so the live collection can be cleared
            // before handlers are detached from each former member.
            SynchronizedCollection<VirtualBrowserTarget> trackedBrowserTargetsCopy = new
                SynchronizedCollection<VirtualBrowserTarget>(mTrackedBrowserTargets.SyncRoot, mTrackedBrowserTargets);

            mTrackedBrowserTargets.Clear();
            foreach (var trackedTarget in trackedBrowserTargetsCopy)
            {
                trackedTarget.TargetCreated -= OnTargetCreated;
            }

            // Chrome polling is stopped and dropped so a later SubscribeContainerEvents creates a
            // new instance instead of restarting this one.
            if (mChromePolling != null)
            {
                mChromePolling.StopAll();
            }
            mChromePolling = null;

            // The base class is called last, after all of this class's own event sources are shut
            // down.
            base.StopMonitoring();
        }

        /// <summary>
        /// Called by polling timer and main EventHandlers to determine if event represents a dialog
        /// </summary>
        public bool ProcessUIAutomationEvent(UIAutomationEventType eventType, IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            // All callers share this lock, so a deferred event and a direct event for the same
            // dialog are handled one after the other; IsNewDialog then rejects the second.
            lock (mProcessUIAutomationEventLock)
            {
                return ProcessUIAutomationEventInternal(eventType, element, eventArgs);
            }
        }

        /// <summary>
        /// Document elements are reported under the UI Automation document target type; everything
        /// else, including a null element, falls back to the base class.
        /// </summary>
        public override string GetAlternateTargetTypeName(IUIAutomationElement element)
        {
            if (element != null)
            {
                if (element.CurrentControlType == (int)UIA_ControlTypeIds.UIA_DocumentControlTypeId)
                {
                    return typeof(VirtualUIAutomationDocumentTarget).FullName;
                }
            }

            return base.GetAlternateTargetTypeName(element);
        }
        
        #endregion
        
        #region Protected methods
        
        /// <summary>
        /// Register all global scope events.
        /// </summary>
        protected override void SubscribeGlobalEvents()
        {
            // Global scope here means focus changes plus root window events;
            // UnsubscribeGlobalEvents removes the same pair.
            SubscribeFocusChanged();
            SubscribeRootWindowEvents();
        }

        /// <summary>
        /// Unregister all global scope events.
        /// </summary>
        protected override void UnsubscribeGlobalEvents()
        {
            UnsubscribeFocusChanged();
            UnsubscribeRootWindowEvents();
        }
        
        /// <summary>
        /// Subscribe to container events, such as a top level window or browser frame.
        /// </summary>
        protected override void SubscribeContainerEvents(IUIAutomationElement container)
        {
            // Each container gets child window events; for Chrome, permission dialogs are also
            // polled, with results routed back through HandleUIAutomationEvent.
            SubscribeChildWindowEvent(container);
            if (mBrowserType == BrowserType.Chrome)
            {
                if (mChromePolling == null)
                {
                    mChromePolling = new ChromePermissionDialogPolling(this, HandleUIAutomationEvent, mDialogMonitorManager);
                }
                
                // StartMonitoring runs on every container subscription, not only when the polling
                // object is first created.
                mChromePolling.StartMonitoring();
            }
        }

        /// <summary>
        /// Unsubscribe to container events, such as a top level window or browser frame.
        /// </summary>
        protected override void UnsubscribeContainerEvents(IUIAutomationElement container)
        {
            // The stage string only labels the trace written when a tracked form is removed.
            string stage = $"{ClassName}.UnsubscribeContainerEvents";
            UnsubscribeChildWindowEvent(container);

            // The form record for the container's window is dropped, so a window handle seen again
            // later is classified from scratch.
            lock (mTrackedBrowserForms)
            {
                var runtimeWindowHandle = GetHwndForRuntimeId(container.GetRuntimeId());
                if (mTrackedBrowserForms.ContainsKey(runtimeWindowHandle))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{stage}: Browser form {WindowHelper.HwndToString(runtimeWindowHandle)} removed from tracking.  " +
                                                                 $"Final state was {mTrackedBrowserForms[runtimeWindowHandle].BrowserFormType}");

                    mTrackedBrowserForms.Remove(runtimeWindowHandle);
                }
            }
        }

        /// <summary>
        ///  Called after dialog polling timer finds the target window has valid dialogs
        /// </summary>
        protected override void HandleUIAutomationEvent(UIAutomationEventType eventType, IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            // Stays false unless every check below passes, so events outside watched browser
            // windows are ignored without further work.
            var isForBrowserWindow = false;

            // Only watched top level windows
            IntPtr topLevelWindowHwnd = UIAutomationUtilities.GetToplevelWindowHwnd(element);   
            if (topLevelWindowHwnd != IntPtr.Zero && IsTopLevelWatched(topLevelWindowHwnd))
            {
                // When WPF hosting is in use, the element doesn't always have a native window handle.  So we can't just assume it isn't a browser dialog
                // when GetElementNativeHandle returns 0.  Rather, we start with the assumption it isn't a browser window,
                // then we require that the element is not in one of our process IDs.


                IntPtr elementHandle = UIAutomationUtilities.GetElementNativeHandle(element);
                // The adapter is found from the top-level window so its infix name can limit the
                // process and form checks to that browser.
                UniversalWebAdapter representativeAdapter = mDialogMonitorManager.FindAdapterForBrowserWindow(topLevelWindowHwnd);
                string infixName = representativeAdapter?.InfixName;
                // An element with a zero native handle still gets the HTML content check, since
                // hosted content may have no handle of its own.
                if (elementHandle == IntPtr.Zero || !mDialogMonitorManager.WindowInAnyAdapterProcess(elementHandle, infixName))
                {
                    // Do a simple HTML content check using the valid window handle of the element's topmost native parent.
                    isForBrowserWindow = IsHtmlContentForm(topLevelWindowHwnd, infixName);
                }
            }

            // Events that fail the browser window checks are dropped here without further
            // handling.
            if (isForBrowserWindow)
            {
                if (DialogIdentificationHeuristics.ShouldDeferUIAutomationEvent(eventType))
                {
                    // Many dialog events depend on detecting a dialog problem happening, which
                    // takes some time to resolve.  Instead of potentially creating a false positive,
                    // the event is deferred for a brief time, so a dialog can be reported with the
                    // detected problem, or the event dismissed before it ever becomes a problem.
                    lock (mDeferredEventHandlerLock)
                    {
                        // The deferral handler is created once and reused; the lock keeps two
                        // threads from each creating one.
                        mDeferredEventHandler ??= new DeferredUIAutomationEvent(this, mBrowserType, mDialogMonitorManager);
                        mDeferredEventHandler.DeferEvent(eventType, element, eventArgs);
                    }
                }
                else
                {
                    // Events invoked directly by the system (not dialog state detection) may
                    // fire after a dialog event, and indicate that a dialog is ready for
                    // notification.  The event is processed immediately, without delay.
                    ProcessUIAutomationEvent(eventType, element, eventArgs);
                }
            }
        }
        
        /// <summary>
        /// Which top-level windows to monitor is decided entirely by the manager.
        /// </summary>
        protected override bool ShouldMonitorTopLevelWindow(IUIAutomationElement window)
        {
            return mDialogMonitorManager.ShouldMonitorTopLevelWindow(window);
        }
        
        /// <summary>
        /// Every adapter in the copy returned for a null infix name is told the dialog with this
        /// runtime id is gone.
        /// </summary>
        protected override void OnRemoveDialog(string runtimeId)
        {
            SynchronizedCollection<UniversalWebAdapter> uniqueMonitoringAdapters = mDialogMonitorManager.GetMonitoringAdaptersCopy(null);
            
            foreach (var adapter in uniqueMonitoringAdapters)
            {
                adapter.HandleDialogDestroyed(runtimeId);
            }
        }
        
        #endregion
        
        #region Private methods
        
        /// <summary>
        /// Processing order is: heuristics decide a dialog exists, duplicates are rejected, then
        /// owner lookup and target creation follow.
        /// </summary>
        private bool ProcessUIAutomationEventInternal(UIAutomationEventType eventType, IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            // The stage string is assigned but not passed to any trace in this method.
            string stage = $"{ClassName}.ProcessUIAutomationEventInternal";
            // When a dialog is shown, there are a few messages received, depending on the user and dialog options. (Window Open, Focus Change, Property Change)
            // Rather than trying to process each one, the desired method is to handle complicated sequences of events through a state machine.
            // Since no event is guaranteed to be received from within a particular event handler, the ones involved are simply events
            // that may indicate that the dialog is ready for processing (e.g. Window Open or Property Change, and which one depends on the dialog.)
            // After one of those events is received, the state machine will wake to handle how long it has been since a dialog was identified and act accordingly.
            if (DialogIdentificationHeuristics.ShouldCreateDialog(eventType, element, eventArgs,
                    out IUIAutomationElement dialogElement, out Type dialogType))
            {
                // A dialog already known returns false, so repeated events for one dialog create
                // only one target.
                if (!IsNewDialog(dialogElement))
                {
                    return false;
                }
                bool isWindowOpensEvent = false;
                // Only a WindowEventArgs carrying event id 20016 sets the flag that is passed to
                // CreateDialog as isWindowOpened.
                if (eventArgs is Torrovio.UIAutomation.EventHandlers.WindowEventArgs windowEventArgs && windowEventArgs.EventId == 20016)
                {
                    isWindowOpensEvent = true;
                }
                return FindOwnerAndCreateDialog(dialogElement, dialogType, isWindowOpensEvent);
            }
            return false;
        }

        /// <summary>
        /// Resolves the owning top-level window and adapter, then takes the broker id either from a
        /// queued client request or from the window owner, and hands the dialog to
        /// NotifyAdaptersOfDialogCreation.
        /// </summary>
        private bool FindOwnerAndCreateDialog(IUIAutomationElement dialogElement, Type dialogType, bool isWindowOpened)
        {
            string stage = $"{ClassName}.FindOwnerAndCreateDialog";

            try
            {
                // Identify the top-level ancestor of the dialog element
                IntPtr parentWindowHandle = UIAutomationUtilities.GetToplevelWindowHwnd(dialogElement);
                // Without a top-level window no adapter or owner can be found, so the method fails
                // early with a specific message.
                if (parentWindowHandle == IntPtr.Zero)
                {
                    throw new ApplicationException($"Failed getting the top-level hwnd for dialog type {dialogType}");
                }

                // Determine the adapter that can represent the dialog box to this process as a target.
                UniversalWebAdapter representativeAdapter = mDialogMonitorManager.FindAdapterForBrowserWindow(parentWindowHandle);
                // A null adapter would leave no infix name to match monitoring adapters against,
                // so this also fails early.
                if (representativeAdapter == null)
                {
                    throw new ApplicationException($"Failed getting representative adapter for hwnd {parentWindowHandle.ToInt64():X}, dialog type {dialogType}");
                }

                ulong brokerId = 0;
                BlockingDialogType resolvedBlockingDialogType = BlockingDialogType.None;
                bool fromDialogQueue = false;

                // A queued request for this adapter takes priority and supplies both the broker id
                // and the dialog type in place of the ones found by the heuristics.
                if (mDialogMonitorManager.GetNextQueuedDialog(out brokerId, dialogType, out resolvedBlockingDialogType, representativeAdapter))
                {
                    // We were called by the regular IUIAutomation monitoring, but we identified
                    // a dialog of another type, as having been queued from a client call.  Create a target
                    // of that type instead.
                    dialogType = GetBlockingDialogTargetType(resolvedBlockingDialogType);
                    // Passed on to the adapters so they can tell a dialog that answers a client
                    // request from one seen only by monitoring.
                    fromDialogQueue = true;
                }
                else
                {
                    // Normal handling for a call from the regular IUIAutomation monitoring.
                    try
                    {
                        // If this throws for any reason other than a still-loading document, the
                        // exception is swallowed and brokerId stays 0 for the notification below.
                        brokerId = IdentifyDialogOwner(dialogElement, dialogType, parentWindowHandle, representativeAdapter);
                    }
                    catch (Exception ex)
                    {
                        // On a still-loading document no owner is passed; target creation is
                        // forced instead, without broker id or queue flag.
                        if (HtmlUtilities.ContainsInnerWebException(ex, new[] { HtmlUtilities.DOCUMENT_STILL_LOADING_EXCEPTION }))
                        {
                            // If we think we've found a dialog, but the document is still loading, we need to make sure
                            // Any outstanding document load monitors know that the document finished loading.
                            return NotifyAdaptersOfDialogCreation(dialogElement, dialogType, isWindowOpened, forceTargetCreation: true,
                                representativeAdapter);
                        }
                    }
                }

                return NotifyAdaptersOfDialogCreation(dialogElement, dialogType, isWindowOpened, forceTargetCreation: false, representativeAdapter, brokerId, fromDialogQueue);
            }
            catch (Exception ex)
            {
                // COM exceptions are rethrown as they are; every other failure, including the
                // ApplicationExceptions above, is wrapped in a DialogCreationException.
                if (ex is COMException comException)
                {
                    throw comException;
                }

                var dialogCreationException = new DialogCreationException("Exception while Creating Dialog", ex);
                throw dialogCreationException;
            }
        }

        /// <summary>
        /// Creates the dialog once and hands it to each adapter monitoring the representative
        /// adapter's infix name; returns false only when no such adapter is monitoring.
        /// </summary>
        private bool NotifyAdaptersOfDialogCreation(IUIAutomationElement dialogElement, Type dialogType, bool isWindowOpened, bool forceTargetCreation, UniversalWebAdapter representativeAdapter,
            ulong? targetBrokerId = null, bool? fromDialogQueue = null)
        {
            string stage = $"{ClassName}.NotifyAdaptersOfDialogCreation";
            string infixName = representativeAdapter.InfixName;
            
            // We want to plumb the creation through to all monitoring adapters that manage the process infix.  That ensures they can flush an unmatched
            // document load to a new target, or other similar circumstances.  But we can't trigger multiple dialogs because we can only create one target
            // in response to the event that does NOT resolve through the queue, and multiple adapters will respond with HandleDialogCreationForcedTarget
            // if we pass ForceTargetCreation as true to all of them.
            SynchronizedCollection<UniversalWebAdapter> monitoringAdaptersForInfixName = mDialogMonitorManager.GetMonitoringAdaptersCopy(infixName);

            // With no monitoring adapters, no dialog object is created at all and a warning is
            // traced instead.
            if (monitoringAdaptersForInfixName.Count > 0)
            {
                // CreateDialog returning null is treated as the dialog already existing, which
                // aborts the notification with an exception.
                var universalDialog = CreateDialog(dialogElement, dialogType, isWindowOpened);
                
                if (universalDialog == null)
                {
                    throw new ApplicationException($"{dialogType} dialog has already been created.");
                }
            
                // Every monitoring adapter receives the same dialog object, so one event never
                // produces more than one dialog.
                foreach (var adapter in monitoringAdaptersForInfixName)
                {
                    if (forceTargetCreation)
                    {
                        adapter.HandleDialogCreationForcedTarget(universalDialog);
                    }
                    else
                    {
                        // Missing optional values become 0 and false, so the forced-target path
                        // never reaches this branch with real broker data.
                        adapter.HandleDialogCreation(universalDialog, targetBrokerId.GetValueOrDefault(), fromDialogQueue.GetValueOrDefault());
                    }
                }
                
                return true;
            }
            
            Diagnostic.TraceWarning(TraceCategory.ADAPTERS,
                                    $"{stage}: No Adapters are currently monitoring for {mBrowserType}. ${dialogType} dialog not created.");
                    
            return false;
        }

        /// <summary>
        /// Maps the dialog to a native browser window id, then to the broker id active for that
        /// window; a non-positive window id raises an exception.
        /// </summary>
        private ulong IdentifyDialogOwner(IUIAutomationElement dialogElement, Type dialogType, IntPtr parentWindowHandle, UniversalWebAdapter representativeAdapter)
        {
            string stage = $"{ClassName}.IdentifyDialogOwner";

            // How we find the owner depends on the type of dialog.
            int nativeWindowOwner = GetNativeWindowOwner(dialogElement, parentWindowHandle, representativeAdapter);
            if (nativeWindowOwner > 0)
            {
                return (ulong)mDialogMonitorManager.GetActiveBrokerId(nativeWindowOwner, representativeAdapter);
            }

            throw new ApplicationException($"{stage}: Could not find a owning BrokerId for DialogType: {dialogType}.");
        }
        
        /// <summary>
        /// Tries three sources in order and returns the first positive id: the top-level window,
        /// then the owning ancestor of the dialog's own native window, then the adapter's top-most
        /// browser window.
        /// </summary>
        private int GetNativeWindowOwner(IUIAutomationElement dialogElement, IntPtr parentWindowHandle, UniversalWebAdapter representativeAdapter)
        {
            if (TryGetWindowIdFromHandle(parentWindowHandle, out int windowId))
            {
                return windowId;
            }

            // Reached when the top-level window is not a known browser window, for example when
            // the dialog is a separate owned window.
            IntPtr hwndRoot = WindowHelper.GetOwningAncestor(dialogElement.CurrentNativeWindowHandle);
            if (TryGetWindowIdFromHandle(hwndRoot, out windowId))
            {
                return windowId;
            }

            // This last fallback is returned unchecked, so IdentifyDialogOwner's positive test is
            // what rejects a zero from it.
            return mDialogMonitorManager.GetTopMostBrowserWindowId(representativeAdapter);
        }
        
        /// <summary>
        /// Returns false for a zero handle without asking the manager, and for any id the manager
        /// reports as zero or negative.
        /// </summary>
        private bool TryGetWindowIdFromHandle(IntPtr windowHandle, out int nativeWindowId)
        {
            if (windowHandle == IntPtr.Zero)
            {
                nativeWindowId = 0;
                return false;
            }
            
            nativeWindowId = mDialogMonitorManager.GetNativeBrowserWindowId(windowHandle);

            if (nativeWindowId <= 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Caller holds the lock on mTrackedBrowserForms; the record is stored before the check so
        /// the time of first sight starts the 1500 ms wait.
        /// </summary>
        private BrowserFormType ClassifyFormOnFirstLook(IntPtr hwnd, string infixName)
        {
            var trackedWindow = new TrackedBrowserForm();
            // The indexer overwrites any earlier record for the same handle rather than throwing.
            mTrackedBrowserForms[hwnd] = trackedWindow;
            
            // If the target exists right away, we can identify it.  Otherwise we may
            // need additional samples over some time period.
            bool isHtmlContentDialog = mDialogMonitorManager.DoesTargetForFormExist(hwnd, infixName);

            if (isHtmlContentDialog)
            {
                trackedWindow.BrowserFormType = BrowserFormType.HtmlContent;
            }
            else
            {
                // Try at least one more time.
                trackedWindow.BrowserFormType = BrowserFormType.Unknown;
            }

            return trackedWindow.BrowserFormType;
        }

        /// <summary>
        /// Caller holds the lock and has confirmed the handle is tracked; before CanCheck becomes
        /// true the stored type, still Unknown, is returned unchanged.
        /// </summary>
        private BrowserFormType ClassifyFormAfterFirstLook(IntPtr hwnd, string infixName)
        {
            var trackedWindow = mTrackedBrowserForms[hwnd];
            if (trackedWindow.CanCheck)
            {
                bool isHtmlContentDialog = mDialogMonitorManager.DoesTargetForFormExist(hwnd, infixName);

                if (isHtmlContentDialog)
                {
                    // After the wait the form settles on HtmlContent or Other; IsHtmlContentForm
                    // does not recheck Other, and only OnTargetCreated can change it later.
                    trackedWindow.BrowserFormType = BrowserFormType.HtmlContent;
                }
                else
                {
                    trackedWindow.BrowserFormType = BrowserFormType.Other;
                }
            }

            return trackedWindow.BrowserFormType;
        }

        /// <summary>
        /// Built on first use under the base class's lock; for unsupported browser types it stays
        /// null and the error is traced on every access.
        /// </summary>
        private BrowserUIAutomationHeuristics DialogIdentificationHeuristics
        {
            get
            {
                string stage = $"{ClassName}.DialogIdentificationHeuristics";
                lock (mLock)
                {
                    if (mUIAutomationHeuristics == null)
                    {
                        switch (mBrowserType)
                        {
                            case BrowserType.Chrome:
                                mUIAutomationHeuristics = new ChromeUIAutomationHeuristics();
                                break;

                            case BrowserType.Edge:
                                mUIAutomationHeuristics = new EdgeUIAutomationHeuristics();
                                break;

                            default:
                                Diagnostic.TraceError(TraceCategory.WEB,
                                    $"{stage}: Dialog monitoring is not supported for browser type {mBrowserType}");
                                break;
                        }
                    }

                    return mUIAutomationHeuristics;
                }
            }
        }

        /// <summary>
        /// Forwards a window finder trace message at its own level under the web category.
        /// </summary>
        private void HandleWindowFinderTraceEvent(TraceLevel traceLevel, string message)
        {
            Diagnostic.Trace(traceLevel, TraceCategory.WEB, message);
        }

        /// <summary>
        /// Returns true only for forms classified as HtmlContent; for a new form the first look
        /// decides, an Unknown form is rechecked after 1500 ms, and an Other form returns false.
        /// </summary>
        private bool IsHtmlContentForm(IntPtr ancestoryHwnd, string infixName)
        {
            string stage = $"{ClassName}.IsHtmlContentForm";
            bool isHtmlContentForm = false;

            lock (mTrackedBrowserForms)
            {
                TrackedBrowserForm trackedWindow = null;
                if (mTrackedBrowserForms.ContainsKey(ancestoryHwnd))
                {
                    trackedWindow = mTrackedBrowserForms[ancestoryHwnd];

                    // Forms already classified as Other match no case and leave the result false.
                    switch (trackedWindow.BrowserFormType)
                    {
                        case BrowserFormType.HtmlContent:
                            isHtmlContentForm = true;
                            break;

                        case BrowserFormType.Unknown:
                            // For a form first seen at T and still Unknown, an event at T+800 ms
                            // returns Unknown and false, while one at T+1700 ms rechecks and
                            // settles the type.
                            var type = ClassifyFormAfterFirstLook(ancestoryHwnd, infixName);
                            if (type == BrowserFormType.HtmlContent)
                            {
                                // Either IsHtmlContentDialog() returned true, or a queued request for
                                // a browser target resulted in valdiating it already as a browser form.
                                isHtmlContentForm = true;
                                const string MSG_FORMAT = "{0}: Browser form {1} was verified as HTML content after {2} ms"; 

                                string traceCategory = TraceCategory.ADAPTERS;
                                Diagnostic.TraceInfo(traceCategory, String.Format(MSG_FORMAT, stage, WindowHelper.HwndToString(ancestoryHwnd), (DateTime.Now - trackedWindow.TimeFirstSeen).TotalMilliseconds));
                            }
                            else if (type == BrowserFormType.Other)
                            {
                                const string MSG_FORMAT = "{0}: Browser form {1} was verified as Other after {2} ms";

                                string traceCategory = TraceCategory.ADAPTERS;
                                Diagnostic.TraceInfo(traceCategory, String.Format(MSG_FORMAT, stage, WindowHelper.HwndToString(ancestoryHwnd), (DateTime.Now - trackedWindow.TimeFirstSeen).TotalMilliseconds));
                            }
                            else
                            {
                                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, stage + ": Browser form " + WindowHelper.HwndToString(ancestoryHwnd) + " not yet verified");
                            }
                            break;
                    }
                }
                else
                {
                    // The first sighting both records the form and answers at once, so a form
                    // whose target already exists passes on its first event.
                    isHtmlContentForm = ClassifyFormOnFirstLook(ancestoryHwnd, infixName) == BrowserFormType.HtmlContent;
                    if (isHtmlContentForm)
                    {
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, stage + ": Browser form " + WindowHelper.HwndToString(ancestoryHwnd) + " was verified as HTML content on first look");
                    }
                }
            }

            return isHtmlContentForm;
        }
        
        /// <summary>
        /// Reacts to new targets from tracked browser targets; only HTML document targets with a
        /// non-zero window handle matter.
        /// </summary>
        private void OnTargetCreated(object sender, GeneralVirtualTargetEventArgs e)
        {
            string stage = $"{ClassName}.OnTargetCreated";
            
            if (e.Target is VirtualHtmlDocumentTarget htmlDocumentTarget)
            {
                var targetWindowHandle = htmlDocumentTarget.WindowHandle;
                if (targetWindowHandle == IntPtr.Zero)
                {
                    return;
                }

                lock (mTrackedBrowserForms)
                {
                    // A form already marked Other is upgraded once a document target appears for
                    // it, so later events from that window pass IsHtmlContentForm.
                    if (mTrackedBrowserForms.ContainsKey(targetWindowHandle))
                    {
                        TrackedBrowserForm trackedWindow = mTrackedBrowserForms[targetWindowHandle];
                        if (trackedWindow.BrowserFormType == BrowserFormType.Other)
                        {
                            mTrackedBrowserForms[targetWindowHandle].BrowserFormType = BrowserFormType.HtmlContent;

                            Diagnostic.TraceInfo(TraceCategory.WEB, $"{stage}: Updated document with handle:{targetWindowHandle.ToInt32():X8} to type {BrowserFormType.HtmlContent}");
                        }
                    }
                }

                // For a window the base monitor does not yet watch, a synthetic window-open event
                // is raised so the new document's window is picked up.
                if (!IsTopLevelWatched(targetWindowHandle))
                {
                    RaiseSyntheticWindowOpenEvent(targetWindowHandle);
                }
            }
        }

        /// <summary>
        /// Maps a queued blocking dialog kind to its target type; None and any unlisted value give
        /// null.
        /// </summary>
        public Type GetBlockingDialogTargetType(BlockingDialogType dialogType)
        {
            Type targetType = null;

            switch (dialogType)
            {
                case BlockingDialogType.Alert:
                    targetType = typeof(VirtualBrowserAlertDialogTarget);
                    break;
                case BlockingDialogType.Confirm:
                    targetType = typeof(VirtualBrowserConfirmDialogTarget);
                    break;
                case BlockingDialogType.Prompt:
                    targetType = typeof(VirtualBrowserPromptDialogTarget);
                    break;
                case BlockingDialogType.Print:
                    targetType = typeof(VirtualBrowserPrintDialogTarget);
                    break;
            }

            return targetType;
        }
        #endregion
    }
}
