/*
 * Runs a dialog monitor on its own background multithreaded-apartment thread. StartMonitoring
 * resets the events, starts the thread and blocks for up to two seconds until the thread signals
 * that it has built the monitor. The thread then collects the existing top-level windows from the
 * manager, starts the monitor and waits on the stop event. StopMonitoring sets that event, and the
 * thread then stops the monitor and drops it. AddBrowserTarget forwards to the monitor that the
 * thread creates.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    internal class DialogMonitorHelper
    {
        private const string ClassName = nameof(DialogMonitorHelper);
        /// <summary>
        /// Upper bound for the wait in StartMonitoring; when it runs out, only a warning is traced
        /// and the thread keeps running.
        /// </summary>
        private const int DIALOG_MONITOR_START_TIMEOUT = 2000;   // Two seconds;
        private UniversalWebDialogMonitor mDialogMonitor;
        private Thread mDialogMonitorThread;
        private BrowserType mBrowserType;
        private DialogMonitorManager mDialogMonitorManager;

        /// <summary>
        /// Used by the monitoring thread to join the multithreaded COM apartment before it builds
        /// the monitor.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 CoInitializeEx([In, Optional] IntPtr pvReserved, [In] COINIT dwCoInit);

        /// <summary>
        /// Set true by StartMonitoring before the thread exists and false by StopMonitoring, so a
        /// second call while monitoring starts no second thread.
        /// </summary>
        public bool IsMonitoring { get; set; }
        /// <summary>
        /// Manual-reset, so the thread's single wait sees the signal whether it was set before or
        /// after the thread reached it.
        /// </summary>
        private ManualResetEvent mStopMonitoring = new ManualResetEvent(false);
        /// <summary>
        /// Set by the thread once the monitor object exists, which releases the wait in
        /// StartMonitoring.
        /// </summary>
        private ManualResetEvent mStartedMonitoring = new ManualResetEvent(false);

        public DialogMonitorHelper(DialogMonitorManager dialogMonitorManager)
        {
            mDialogMonitorManager = dialogMonitorManager;
            mBrowserType = mDialogMonitorManager.BrowserType;
            IsMonitoring = false;
        }

        public void StartMonitoring()
        {
            if (IsMonitoring) 
                return;

            string CallingMethod = $"{ClassName}.{nameof(StartMonitoring)}";
            // Both events are reset before the thread starts; a stop signal left from an earlier
            // run would otherwise make the new thread exit as soon as it reached its wait.
            mStartedMonitoring.Reset();
            mStopMonitoring.Reset();
            IsMonitoring = true;

            // Launch monitoring thread
            mDialogMonitorThread = new Thread(DialogThreadProc) { IsBackground = true, Name = $"Dialogs-{mBrowserType}" };
            // The apartment must be chosen before Start; MTA matches the COINIT_MULTITHREADED call
            // made on the thread. The thread is a background thread, so it does not keep the
            // process alive.
            mDialogMonitorThread.SetApartmentState(ApartmentState.MTA);

            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{CallingMethod}: Waiting {DIALOG_MONITOR_START_TIMEOUT} milliseconds for dialog monitor to start");
            mDialogMonitorThread.Start();

            // Wait for the monitor thread to indicate that monitoring has started
            if (!mStartedMonitoring.WaitOne(DIALOG_MONITOR_START_TIMEOUT))
            {
                // A timeout does not fail the call, and the thread may still finish its setup
                // afterwards.
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS,
                    $"{CallingMethod}: Timed out waiting {DIALOG_MONITOR_START_TIMEOUT} milliseconds for dialog monitor to start");
            }
        }

        public void StopMonitoring()
        {
            // The flag is cleared at once, so StartMonitoring can run again even before the old
            // thread has finished stopping.
            IsMonitoring = false;
            mStopMonitoring.Set();
        }

        public void AddBrowserTarget(Adapters.Web.WebBase.Targets.VirtualBrowserTarget virtualBrowser)
        {
            mDialogMonitor.AddBrowserTarget(virtualBrowser);
        }

        private void DialogThreadProc()
        {
            string CallingMethod = $"{ClassName}.{nameof(DialogThreadProc)}";
            // COM is initialised first, before the thread does any other work.
            CoInitializeEx(IntPtr.Zero, COINIT.COINIT_MULTITHREADED);

            mDialogMonitor = new UniversalWebDialogMonitor(mDialogMonitorManager);
            // Signalled before the window scan and monitor start, so the caller's wait covers only
            // construction; the rest of startup is timed and traced below.
            mStartedMonitoring.Set();

            List<IntPtr> existingTopLevelWindows = mDialogMonitorManager.GetExistingTopLevelWindows();

            Stopwatch endMonitoringDelayBeforeMonitoring = Stopwatch.StartNew();
            mDialogMonitor.StartMonitoring(existingTopLevelWindows);
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                $"{CallingMethod}: Dialog monitoring started after {endMonitoringDelayBeforeMonitoring.ElapsedMilliseconds / 1000.0} seconds");

            // Blocks until StopMonitoring sets the event.
            mStopMonitoring.WaitOne(); // Wait for signal to stop

            if (mDialogMonitor != null)
            {
                try
                {
                    // A failure while stopping is published rather than rethrown, so the thread
                    // still exits and the reference is still cleared.
                    mDialogMonitor.StopMonitoring();
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }

                mDialogMonitor = null;
            }
        }

        /// <summary>
        /// Flag values as passed to CoInitializeEx; this class only uses COINIT_MULTITHREADED.
        /// </summary>
        public enum COINIT : uint
        {
            COINIT_MULTITHREADED = 0,
            COINIT_APARTMENTTHREADED = 2,
            COINIT_DISABLE_OLE1DDE = 4,
            COINIT_SPEED_OVER_MEMORY = 8
        }
    }
}
