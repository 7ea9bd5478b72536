/*
 * Blocks the caller until a set of download items has finished, stalled or timed out, by keeping
 * counts of running and frozen items. WaitForCompletion builds a private monitor, attaches it to
 * every item through StartMonitoring and counts the states that come back. Items then push
 * transitions into OnChangedState, which adjusts the counts under one lock. When no item is
 * running, one of two events is set: Frozen if any item is frozen, Completed otherwise. Every item
 * is then detached through StopMonitoring.
 */
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// The download monitor class.
    /// </summary>
    public class DownloadMonitor
    {
        #region Constants / Variables

        private const string ClassName = nameof(DownloadMonitor);
        /// <summary>
        /// Items that may still produce data; the wait ends when this reaches zero or less.
        /// </summary>
        private int mRunningItems;
        private int mFrozenItems;
        /// <summary>
        /// Manual-reset events stay set once signalled, and nothing here resets them during the
        /// single wait each monitor serves.
        /// </summary>
        private ManualResetEvent mCompletedEvent = new ManualResetEvent(false);
        private ManualResetEvent mFrozenEvent = new ManualResetEvent(false);
        private object mLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so monitors are created only inside WaitForCompletion.
        /// </summary>
        private DownloadMonitor()
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Wait for downloads to complete (or fail).
        /// </summary>
        /// <param name="downloadItems">The list of download items to wait for.</param>
        /// <param name="timeout">The timeout to wait in milliseconds or -1 to wait forever.</param>
        /// <param name="resumeAttempts">The number of times an interrupted download may be resumed.</param>
        /// <returns>The completion result.  Valid states are Completed, Frozen, and Running (if timeout).</returns>
        public static RunningState WaitForCompletion(List<DownloadItem> downloadItems, int timeout, int resumeAttempts = 0)
        {
            const string message = ClassName + ".WaitForCompletion";
            RunningState finalState = RunningState.Unknown;
            Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: Waiting {timeout} milliseconds for {downloadItems.Count} items with {resumeAttempts} resume attempt(s)");

            DownloadMonitor monitor = new DownloadMonitor();
            monitor.InitializeDownloadItems(downloadItems, resumeAttempts);

            // WaitAny returns the index of the signalled handle, so the array order sets the
            // meaning: 0 is Completed and 1 is Frozen. If both are set, the lower index wins. A
            // timeout of -1 waits without limit, and on timeout the result is Running.
            int waitIndex = WaitHandle.WaitAny(new WaitHandle[]{monitor.mCompletedEvent, monitor.mFrozenEvent}, timeout);
            switch (waitIndex)
            {
            case 0:
                finalState = RunningState.Completed;
                break;
            case 1:
                finalState = RunningState.Frozen;
                break;
            case WaitHandle.WaitTimeout:
                finalState = RunningState.Running;
                break;
            default:
                Diagnostic.TraceError(TraceCategory.WEB, $"{message}: Unexpected wait index {waitIndex} returned");
                break;
            }

            Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: Returning {finalState} [Running={monitor.mRunningItems}, Frozen={monitor.mFrozenItems}]");

            // Detaching under the monitor lock makes it wait for any OnChangedState call in
            // progress. After StopMonitoring, an item no longer calls this monitor.
            lock (monitor.mLock)
            {
                foreach (DownloadItem item in downloadItems)
                {
                    item.StopMonitoring();
                }
            }

            return finalState;
        }

        /// <summary>
        /// Notification that a download item has changed state.
        /// </summary>
        /// <param name="newState">The new state of the item.</param>
        /// <param name="downloadItem">The download item associated with the state change or null for the initial state.</param>
        public void OnChangedState(RunningState newState, DownloadItem downloadItem = null)
        {
            const string message = ClassName + ".OnChangedState";

            lock (mLock)
            {
                // Completed removes one running item. Frozen moves one item from running to
                // frozen, and Running moves one back. Unknown changes nothing but still runs the
                // check below. Example: two running items and one frozen; when both running items
                // complete, running is 0 and frozen is 1, so the Frozen event is set.
                switch (newState)
                {
                case RunningState.Completed:
                    mRunningItems -= 1;
                    break;
                case RunningState.Frozen:
                    mRunningItems -= 1;
                    mFrozenItems += 1;
                    break;
                case RunningState.Running:
                    mRunningItems += 1;
                    mFrozenItems -= 1;
                    break;
                case RunningState.Unknown:
                    break;
                }

                string itemText = downloadItem == null ? "Initial State" : $"{downloadItem.DownloadID}";
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: [{itemText} => Running={mRunningItems}, Frozen={mFrozenItems}]");

                // The check is <= 0, so it also holds if the count has gone below zero.
                if (mRunningItems <= 0)
                {
                    if (mFrozenItems > 0)
                    {
                        mFrozenEvent.Set();
                    }
                    else
                    {
                        mCompletedEvent.Set();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private void InitializeDownloadItems(List<DownloadItem> downloadItems, int resumeAttempts)
        {
            // An empty list is rejected with ApplicationException before any item is touched.
            if (downloadItems.Count == 0)
            {
                throw new ApplicationException("No download items specified");
            }

            // The lock is held for the whole loop, so a transition pushed by an item already
            // attached waits until all initial counts are in place. The lock is reentrant, so the
            // OnChangedState call inside it does not block.
            lock (mLock)
            {
                foreach (DownloadItem item in downloadItems)
                {
                    // Completed and Unknown items are neither counted nor attached. A Running item
                    // may be interrupted but still have attempts; ResumeInterruptedDownload
                    // resumes it now and spends one attempt, and for an item that is really
                    // running it does nothing.
                    RunningState state = item.StartMonitoring(this, resumeAttempts);
                    if (state == RunningState.Running)
                    {
                        mRunningItems += 1;
                        item.ResumeInterruptedDownload();
                    }
                    else if (state == RunningState.Frozen)
                    {
                        mFrozenItems += 1;
                    }
                }

                // Unknown leaves the counts as they are and only applies the end check, so if no
                // item is running the matching event is set at once. For example, a list whose
                // items are all Done sets Completed, and the wait returns immediately.
                OnChangedState(RunningState.Unknown);
            }
        }

        #endregion
    }
}
