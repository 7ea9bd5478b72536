/*
 * Coordinates dialog monitoring for one browser type across web adapters, which it groups by infix
 * name. StartMonitoringDialogs registers adapters under a lock. It creates the invocation thread
 * and a single DialogMonitorHelper when they are first needed, and it turns on the browser's
 * blocking-dialog queue the first time an infix name appears. StopMonitoringDialogs reverses these
 * steps and stops the helper when the last adapter leaves. The other public methods are queries
 * the monitor calls back into; they walk copies of the registered adapters, or one representative
 * per infix, to match windows, find adapters or window ids, and dequeue queued dialogs from JSON.
 * DialogMonitorManagerContainer holds one manager per browser type and drops it once it reports
 * empty.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using RaltaRix.Virtual.Web.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UIAutomationClient;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    using HtmlUtilities = RaltaRix.Adapters.Web.WebBase.HtmlUtilities;

    public class DialogMonitorManager
    {
        private readonly string ClassName = nameof(DialogMonitorManager);
        /// <summary>
        /// Serialises registration, helper creation and teardown so that start and stop calls
        /// cannot interleave.
        /// </summary>
        private readonly object mStartMonitoringLock = new object();

        private InvocationThread mSynchronizeInvoke;
        private DialogMonitorHelper mDialogMonitorHelper;
        /// <summary>
        /// Taken from the adapter whose registration created the helper; ShowException uses it.
        /// </summary>
        private Torrovio.Shared.IMessageService mMessageService;
        public BrowserType BrowserType { get; private set; }

        /// <summary>
        /// Keyed by infix name, and each value holds the adapters with that infix in the order they
        /// were added. StopMonitoringDialogs removes any entry that becomes empty, which lets
        /// GetFirstMonitoringAdapters take First() of each value.
        /// </summary>
        private ConcurrentDictionary<string, SynchronizedCollection<UniversalWebAdapter>> mInfixToAdapter =
            new ConcurrentDictionary<string, SynchronizedCollection<UniversalWebAdapter>>();

        public DialogMonitorManager(BrowserType browserType)
        {
            BrowserType = browserType;
        }

        /// <summary>
        /// Collects the option's integer value from every adapter that implements
        /// IAdvancedConfigAdapter; missing or non-numeric values are skipped. Returns -1 when
        /// nothing parsed, the maximum for Highest and the minimum otherwise. Example: values "3",
        /// "x" and "7" give [3, 7], so Highest returns 7 and any other choice returns 3.
        /// </summary>
        public int GetAdvancedConfigValue(string configOption, ConfigValue configValue)
        {
            List<int> values = new List<int>();
            foreach (UniversalWebAdapter adapter in GetMonitoringAdaptersCopy())
            {
                IAdvancedConfigAdapter advAdapter = adapter as IAdvancedConfigAdapter;
                if (advAdapter != null)
                {
                    string attribValue = advAdapter.GetAdvancedConfigOption(configOption, false);
                    int tempConfigValue;
                    if (attribValue != null)
                    {
                        if (int.TryParse(attribValue, out tempConfigValue))
                        {
                            values.Add(tempConfigValue);
                        }
                    }
                }
            }

            if (values.Count == 0)
            {
                return -1;
            }

            if (configValue == ConfigValue.Highest)
            {
                return values.Max();
            }

            return values.Min();
        }

        /// <summary>
        /// Checks only the adapters registered under infixName; an unknown infix yields an empty
        /// copy and so false.
        /// </summary>
        public bool WindowInAnyAdapterProcess(IntPtr hwnd, string infixName)
        {
            foreach (UniversalWebAdapter adapter in GetMonitoringAdaptersCopy(infixName))
            {
                if (WindowHelper.WindowIsInAdapterProcess(hwnd, adapter, false))
                {
                    return true;
                }
            }

            return false;
        }

        public int GetActiveBrokerId(int nativeWindowId, UniversalWebAdapter representativeAdapter)
        {
            return representativeAdapter.VirtualBrowser.GetActiveBrokerId(nativeWindowId);
        }

        /// <summary>
        /// Builds a window finder for this manager's browser type on every call and tests the
        /// element's native handle.
        /// </summary>
        public bool ShouldMonitorTopLevelWindow(IUIAutomationElement window)
        {
            return BrowserWindowFinder.GetBrowserWindowFinder(BrowserType, HandleWindowFinderTraceEvent, false, false).IsBrowserWindow(window.CurrentNativeWindowHandle);
        }

        /// <summary>
        /// Concatenates each adapter's existing browser windows without removing duplicates; the
        /// helper thread passes this list to the monitor as its starting set.
        /// </summary>
        public List<IntPtr> GetExistingTopLevelWindows()
        {
            List<IntPtr> existingTopLevelWindows = new List<IntPtr>();
            foreach (UniversalWebAdapter adapter in GetMonitoringAdaptersCopy())
            {
                existingTopLevelWindows.AddRange(adapter.GetBrowserWindowFinder(HandleWindowFinderTraceEvent, false, false).GetExistingBrowserWindows());
            }

            return existingTopLevelWindows;
        }

        /// <summary>
        /// True when any adapter of that infix has a browser window registered for hwnd.
        /// </summary>
        public bool DoesTargetForFormExist(IntPtr hwnd, string infixName)
        {
            foreach (UniversalWebAdapter adapter in GetMonitoringAdaptersCopy(infixName))
            {
                if (HtmlUtilities.GetBrowserRegistry(adapter).GetBrowserWindow(hwnd) != null)
                {
                    return true;
                }
            }

            return false;
        }

        public void StartMonitoringDialogs(UniversalWebAdapter adapter)
        {
            lock (mStartMonitoringLock)
            {
                // Created and started on the first registration, under the lock.
                if (mSynchronizeInvoke == null)
                {
                    mSynchronizeInvoke = new InvocationThread();
                    mSynchronizeInvoke.Start();
                }

                string infixName = adapter.InfixName;

                // Only the first adapter of an infix creates the entry and enables the dialog
                // queue, so later adapters with the same infix skip that call.
                if (!mInfixToAdapter.ContainsKey(infixName))
                {
                    mInfixToAdapter.TryAdd(infixName, new SynchronizedCollection<UniversalWebAdapter>());

                    EnableDialogInfoCollection(true, adapter);
                }

                mInfixToAdapter[infixName].Add(adapter);
                // One helper per manager; the message service is captured from the adapter that
                // triggers its creation, and StartMonitoring has waited for the monitor before the
                // target is added below.
                if (mDialogMonitorHelper == null)
                {
                    mMessageService = adapter.Site.GetService<Torrovio.Shared.IMessageService>(true);
                    mDialogMonitorHelper = new DialogMonitorHelper(this);
                    mDialogMonitorHelper.StartMonitoring();
                }

                // Every registered adapter's virtual browser is added as a target, including the
                // first adapter's.
                mDialogMonitorHelper.AddBrowserTarget(adapter.VirtualBrowser);
            }
        }

        public bool StopMonitoringDialogs(UniversalWebAdapter adapter)
        {
            string CallingMethod = ClassName + ".StopMonitoringDialogs";

            string infixName = adapter?.InfixName;

            // A null adapter or a null infix throws before the lock is taken.
            if (infixName == null)
                throw new ApplicationException ($"{CallingMethod}: Failed getting infix name.");

            lock (mStartMonitoringLock)
            {
                mInfixToAdapter[infixName].Remove(adapter);

                // When the last adapter of an infix leaves, the entry is removed and the queue is
                // disabled through that adapter. If no infix remains, the helper thread is stopped
                // and dropped, so the next registration creates a new one.
                if (!mInfixToAdapter[infixName].Any())
                {
                    mInfixToAdapter.TryRemove(infixName, out _);
                    EnableDialogInfoCollection(false, adapter);
                    if (mInfixToAdapter.IsEmpty && mDialogMonitorHelper != null)
                    {
                        mDialogMonitorHelper.StopMonitoring();
                        mDialogMonitorHelper = null;
                    }

                    // True only when the manager holds no adapters at all; the container uses this
                    // result to discard the manager.
                    return mInfixToAdapter.IsEmpty;
                }

                return false;
            }
        }

        public void EnableDialogInfoCollection(bool enable, UniversalWebAdapter adapter)
        {
            // Only enabled for the client, enable when the multiple clients is supported
            if (enable || (!enable && adapter.UniversalWebSharingService.Connected))
            {
                if (adapter.VirtualBrowser != null)
                {
                    adapter.VirtualBrowser.EnableBlockingDialogQueue(enable);
                }
            }
        }

        /// <summary>
        /// Maps the requested dialog target type to a print or non-print dequeue; any other type
        /// returns false with both outputs zeroed.
        /// </summary>
        public bool GetNextQueuedDialog(out ulong documentBrokerId, Type dialogType, out BlockingDialogType blockingDialogType, UniversalWebAdapter representativeAdapter)
        {
            if (dialogType == typeof(VirtualBrowserPrintDialogTarget))
            {
                return GetNextQueuedDialogInternal(out documentBrokerId, true, out blockingDialogType, representativeAdapter);
            }
            else if (dialogType == typeof(VirtualBrowserGenericDialogTarget))
            {
                return GetNextQueuedDialogInternal(out documentBrokerId, false, out blockingDialogType, representativeAdapter);
            }
            
            blockingDialogType = 0;
            documentBrokerId = 0;
            return false;
        }

        /// <summary>
        /// Asks one representative adapter per infix and stops at the first whose registry knows
        /// parentHandle; returns -1 when none does.
        /// </summary>
        public int GetNativeBrowserWindowId(IntPtr parentHandle)
        {
            int nativeWindowId = -1;
            foreach (UniversalWebAdapter adapter in GetFirstMonitoringAdapters())
            {
                IBrowserWindow browserWindow = HtmlUtilities.GetBrowserRegistry(adapter).GetBrowserWindow(parentHandle);
                if (browserWindow != null)
                {
                    nativeWindowId = browserWindow.NativeWindowId;
                    break;
                }
            }

            return nativeWindowId;
        }

        /// <summary>
        /// Treats the lowest z-order value as topmost and returns 0 for an empty registry. Example:
        /// windows with z-orders 5 and 2 give the id of the window at 2; on a tie the first window
        /// seen stays, because the comparison is strict.
        /// </summary>
        public int GetTopMostBrowserWindowId(UniversalWebAdapter representativeAdapter)
        {
            int minZOrder = Int32.MaxValue;
            int topMostNativeWindowId = 0;
            List<IBrowserWindow> registeredWindows = HtmlUtilities.GetBrowserRegistry(representativeAdapter).GetBrowserWindows();
            foreach (IBrowserWindow browserWindow in registeredWindows)
            {
                int windowZOrder = WindowHelper.GetZOrder(browserWindow.Handle);
                if (windowZOrder < minZOrder)
                {
                    minZOrder = windowZOrder;
                    topMostNativeWindowId = browserWindow.NativeWindowId;
                }
            }

            return topMostNativeWindowId;
        }

        /// <summary>
        /// Checks in a fixed order. COM exceptions and ignorable web exceptions are traced as
        /// warnings and swallowed. A DialogCreationException is traced and its inner exception is
        /// shown to the user. Anything else is traced and published.
        /// </summary>
        public void HandleException(string callingMethodName, Exception ex)
        {
            string CallingMethod = ClassName + ".HandleException";
            COMException comException = ex as COMException;

            if (comException != null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"{CallingMethod} from {callingMethodName}: Com exception ignored: {comException.Message}");
                return;
            }

            if (HtmlUtilities.IsIgnorableWebException(ex))
            {
                string ignoredInnerExceptionDesc = HtmlUtilities.GetInnermostExceptionDescription(ex);
                Diagnostic.TraceWarning(TraceCategory.WEB,
                    $"{CallingMethod} from {callingMethodName}: Ignorable exception fired: {ignoredInnerExceptionDesc}");
                return;
            }

            DialogCreationException dialogCreationEx = ex as DialogCreationException;
            if (dialogCreationEx != null)
            {
                string Tracecategory = TraceCategory.WEB;
                Diagnostic.TraceError(Tracecategory, $"{CallingMethod} from {callingMethodName}: Exception during Dialog Creation: {dialogCreationEx.InnerException?.Message}");
                // Goes through mMessageService, which is assigned when the helper is first
                // created.
                ShowException(dialogCreationEx.InnerException);
            }
            else
            {
                // Not expected to fire, print the exception in AE Client Log
                Diagnostic.TraceError(TraceCategory.WEB, $"{CallingMethod} from {callingMethodName}: Unexpected exception occurred. {ex.Message}");
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Returns the first representative adapter whose registry contains hwnd, or null.
        /// </summary>
        public UniversalWebAdapter FindAdapterForBrowserWindow(IntPtr hwnd)
        {
            foreach (UniversalWebAdapter adapter in GetFirstMonitoringAdapters())
            {
                IBrowserWindow browserWindow = HtmlUtilities.GetBrowserRegistry(adapter).GetBrowserWindow(hwnd);
                if (browserWindow != null)
                {
                    return adapter;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new collection on each call holding the first adapter added under each infix.
        /// </summary>
        public SynchronizedCollection<UniversalWebAdapter> GetFirstMonitoringAdapters()
        {
            // This will be one adapter per monitoring runtime
            // If all is our representative, it can find targets for any runtime
            SynchronizedCollection<UniversalWebAdapter> representativeAdapters = new SynchronizedCollection<UniversalWebAdapter>();
            foreach (SynchronizedCollection<UniversalWebAdapter> collection in mInfixToAdapter.Values)
            {
                representativeAdapters.Add(collection.First());
            }

            return representativeAdapters;
        }

        /// <summary>
        /// With an infix, returns a copy of that infix's adapters, or an empty collection when the
        /// infix is unknown; without one, returns a flattened copy of all adapters. Callers iterate
        /// these copies while Start and Stop change the live collections.
        /// </summary>
        public SynchronizedCollection<UniversalWebAdapter> GetMonitoringAdaptersCopy(string infixName = null)
        {
            if (infixName != null)
            {
                SynchronizedCollection<UniversalWebAdapter> sc = new SynchronizedCollection<UniversalWebAdapter>();
                SynchronizedCollection<UniversalWebAdapter> adapters;
                if (mInfixToAdapter.TryGetValue(infixName, out adapters))
                {
                    sc = new SynchronizedCollection<UniversalWebAdapter>(new object(), adapters);
                }

                return sc;
            }

            List<UniversalWebAdapter> monitoringAdapters = new List<UniversalWebAdapter>();
            foreach (SynchronizedCollection<UniversalWebAdapter> collection in mInfixToAdapter.Values)
            {
                monitoringAdapters.AddRange(collection);
            }

            SynchronizedCollection<UniversalWebAdapter> adaptersCopy = new SynchronizedCollection<UniversalWebAdapter>(new object(), monitoringAdapters);
            return adaptersCopy;
        }

    #region private_methods
        private void ShowException(Exception ex)
        {
            mMessageService.ShowError(TraceCategory.ADAPTERS, ex);
        }

        /// <summary>
        /// Dequeues a JSON string from the representative's virtual browser, and null or empty
        /// returns false. "brokerId" and "type" are parsed as Int32; for example,
        /// {"brokerId":12,"type":1} gives 12 and (BlockingDialogType)1. A missing or non-integer
        /// field is caught, traced with the JSON, published, and returns false.
        /// </summary>
        private bool GetNextQueuedDialogInternal(out ulong documentBrokerId, bool IsPrintDialogExpected, out BlockingDialogType blockingDialogType, UniversalWebAdapter representativeAdapter)
        {
            documentBrokerId = 0;
            blockingDialogType = 0;
            string jsonDialogInfo = representativeAdapter.VirtualBrowser.DequeueBlockingDialog(IsPrintDialogExpected);
            if (!String.IsNullOrEmpty(jsonDialogInfo))
            {
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(jsonDialogInfo);

                try
                {
                    documentBrokerId = (ulong)Int32.Parse(obj["brokerId"].ToString());
                    blockingDialogType = (BlockingDialogType)Int32.Parse(obj["type"].ToString());
                    return true;

                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{ClassName}.{nameof(GetNextQueuedDialogInternal)} : Error parsing JSON result. Failed JSON: {jsonDialogInfo}");
                    Diagnostic.PublishException(ex);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Forwards window-finder trace messages at their own level under the WEB category.
        /// </summary>
        private void HandleWindowFinderTraceEvent(System.Diagnostics.TraceLevel traceLevel, string message)
        {
            Diagnostic.Trace(traceLevel, TraceCategory.WEB, message);
        }
    #endregion private_methods
    }

    /// <summary>
    /// Holds one manager per browser type and creates it on demand.
    /// </summary>
    public static class DialogMonitorManagerContainer
    {
        private static readonly Dictionary<BrowserType, DialogMonitorManager> mDialogMonitorManagers = new Dictionary<BrowserType, DialogMonitorManager>();

        public static DialogMonitorManager StartMonitoringDialogs(UniversalWebAdapter adapter)
        {
            BrowserType browserType = adapter.BrowserType;
            DialogMonitorManager dialogMonitorManager;

            // The lock stays held while the manager registers the adapter, so a concurrent stop
            // cannot remove the manager between the lookup and the registration.
            lock (mDialogMonitorManagers)
            {
                if (!mDialogMonitorManagers.ContainsKey(browserType))
                {
                    mDialogMonitorManagers[browserType] = new DialogMonitorManager(browserType);
                }
                dialogMonitorManager = mDialogMonitorManagers[browserType];
                dialogMonitorManager.StartMonitoringDialogs(adapter);
            }

            return dialogMonitorManager;
        }

        public static void StopMonitoringDialogs(UniversalWebAdapter adapter)
        {
            lock (mDialogMonitorManagers)
            {
                // An adapter whose browser type has no manager is ignored.
                if (mDialogMonitorManagers.TryGetValue(adapter.BrowserType, out DialogMonitorManager dialogMonitorManager))
                {
                    // The manager is removed only once it holds no adapters; the next start for
                    // that browser type creates a new one.
                    if (dialogMonitorManager.StopMonitoringDialogs(adapter))
                    {
                        mDialogMonitorManagers.Remove(dialogMonitorManager.BrowserType);
                    }
                }
            }
        }
    }
}
