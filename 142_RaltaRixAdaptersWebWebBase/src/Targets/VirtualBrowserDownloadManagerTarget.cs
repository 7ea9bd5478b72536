/*
 * Wraps a browser's native download manager so callers can control downloads, query their details
 * and wait for them to start or finish. Initialize picks the IVirtualBrowserDownloadManager out of
 * the supplied controls, and Attach hooks its status-change event. Every later call goes to that
 * native object together with this target's object id. A dictionary of DownloadItem objects keyed
 * by download id serves as a local cache, filled by lookups, by one full paged fetch and by status
 * events. Each status event is handled on its own thread, chained so that handlers run in arrival
 * order, and is then raised through DownloadStatusChanged, while WaitForDownloadsToStart opens a
 * window during which Started items are collected.
 */
using System;
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Adapters.Virtual;
using System.Linq;
using RaltaRix.Diagnostics;
using Torrovio;
using Torrovio.Exceptions;
using RaltaRix.Adapters;
using Torrovio.Remoting;
using RaltaRix.Adapters.Design;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Globalization;
using Torrovio.Xray;
using System.Reflection.Emit;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase.Targets;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Automation;
using System.ComponentModel.Design;


namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualBrowserDownloadManagerDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualBrowserDownloadManagerTarget : VirtualObject
    {
        /// <summary>
        /// This lock is used to hold threads when any thread is waiting for downloads.
        /// </summary>
        private static object sWaitingForDownloadsLock = new object();

        private const string ClassName = nameof(VirtualBrowserDownloadManagerTarget);

        /// <summary>
        /// Set by Initialize, which throws if none is found, so every other member relies on it
        /// being non-null once initialization has succeeded.
        /// </summary>
        private IVirtualBrowserDownloadManager mNativeDownloadManager;
        /// <summary>
        /// Cache of known downloads keyed by download id; GetOrCreateDownloadItem adds entries, and
        /// they are removed only when an erased event arrives.
        /// </summary>
        private SafeDictionary<int, DownloadItem> mDownloadItems = new SafeDictionary<int, DownloadItem>();
        /// <summary>
        /// Held while DownloadStatusChanged is raised, so subscribers never run concurrently even
        /// though each event is handled on its own thread.
        /// </summary>
        private object mHandleEventLock = new object();
        /// <summary>
        /// Guards mLastEventThread, so reading the previous handler thread and installing the new
        /// one happen as one step.
        /// </summary>
        private object mEventThreadLock = new object();
        /// <summary>
        /// Most recently started event-handler thread; each new handler joins it first, which keeps
        /// event handling in arrival order.
        /// </summary>
        private Thread mLastEventThread;
        /// <summary>
        /// Set after the first complete paged fetch in RefreshDownloadItems, after which every
        /// later refresh returns at once.
        /// </summary>
        private bool mDownloadItemsRetrieved = false;
        /// <summary>
        /// Non-null only while WaitForDownloadsToStart is waiting; HandleDownloadEventThread adds
        /// each item that reaches Started to it.
        /// </summary>
        private List<DownloadItem> mStartedDownloads;

        /// <summary>
        /// Raised after an item has applied a new status, with the download id, the item, the file
        /// path, the inferred previous status and the new status.
        /// </summary>
        public DownloadStatusChangedDelegate DownloadStatusChanged;

        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            string METHOD_NAME = $"{ClassName}.Initialize";

            // The native manager must be among the supplied controls, and it is looked up before
            // base.Initialize, so a missing one fails before the base class is set up.
            mNativeDownloadManager = virtualControls.OfType<IVirtualBrowserDownloadManager>().FirstOrDefault();

            if (mNativeDownloadManager == null)
            {
                throw new BaseApplicationException("IVirtualBrowserDownloadManager not found in virtualControls list");
            }

            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, $"{METHOD_NAME}: Initializing new browser download manager");

            base.Initialize(uri, virtualControls, container);
        }

        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public override void Attach(IControl control)
        {
            string METHOD_NAME = $"{ClassName}.Attach";

            // The native event is hooked here rather than in SubscribeToEvents, which does
            // nothing; the null check only matters if Attach runs without a successful Initialize.
            base.Attach(control);
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, $"{METHOD_NAME}: Subscribing to DownloadStatusChanged event");

            if (mNativeDownloadManager != null)
            {
                mNativeDownloadManager.DownloadStatusChanged += OnDownloadStatusChanged;
            }
        }


        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public override string VirtualClassName { get; }


        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public override void SubscribeToEvents()
        {
            return;
        }

        public void ResumeDownload(int downloadId)
        {
            // The status shown in the trace comes from the local cache, so it reads
            // UnknownDownloadState for an id that has never been cached.
            Diagnostic.TraceVerbose(TraceCategory.WEB,
                $"{ClassName}.{nameof(ResumeDownload)}: Attempting to resume Download with id {downloadId} " +
                $"whose current status is: {GetDownloadStatus(downloadId)}");
            // The object id is passed by reference to the native call, as with every call into
            // mNativeDownloadManager in this class.
            mNativeDownloadManager.ResumeDownload(ref mObjectId, downloadId);
        }

        public void PauseDownload(int downloadId)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB,
                $"{ClassName}.{nameof(PauseDownload)}: Attempting to pause Download with id {downloadId} " +
                $"whose current status is: {GetDownloadStatus(downloadId)}");
            mNativeDownloadManager.PauseDownload(ref mObjectId, downloadId);
        }

        public void CancelDownload(int downloadId)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB,
                $"{ClassName}.{nameof(CancelDownload)}: Attempting to cancel Download with id {downloadId} " +
                $"whose current status is: {GetDownloadStatus(downloadId)}");
            mNativeDownloadManager.CancelDownload(ref mObjectId, downloadId);
        }

        /// <summary>Removes a single download item from the downloads list from the browser's
        /// in-memory list of download items. This method does not delete the downloaded file.
        /// </summary>
        /// <param name="downloadId">The id of the download that should be removed.</param>
        public void ClearItemFromList(int downloadId)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB,
                $"{ClassName}.{nameof(ClearItemFromList)}: Attempting to clear Download with id {downloadId} " +
                $"whose current status is: {GetDownloadStatus(downloadId)}");
            mNativeDownloadManager.EraseSingleDownload(ref mObjectId, downloadId);
        }

        /// <summary>Removes all download items from the browser's
        /// in-memory list of download items. This method does not delete the downloaded files.
        /// </summary>
        public void ClearAllItemsFromList()
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB,
                $"{ClassName}.{nameof(ClearAllItemsFromList)}: Attempting to clear Download List");
            mNativeDownloadManager.EraseAllDownloads(ref mObjectId);
        }

        public void ClearItemsFromList(DateTime? fromDateTimeNullable, DateTime? toDateTimeNullable)
        {
            // A missing lower bound becomes DateTime.MinValue and a missing upper bound becomes
            // DateTime.MaxValue, so null on either side leaves that side open.
            DateTime fromDateTime;
            if (!fromDateTimeNullable.HasValue)
            {
                fromDateTime = DateTime.MinValue;
            }
            else
            {
                fromDateTime = fromDateTimeNullable.Value;
            }

            DateTime toDateTime; 
            if (!toDateTimeNullable.HasValue)
            {
                toDateTime = DateTime.MaxValue;
            }
            else
            {
                toDateTime = toDateTimeNullable.Value;
            }

            // Bounds must be strictly increasing; equal bounds are rejected too, so a single
            // instant cannot be erased.
            if (toDateTime <= fromDateTime)
                throw new BaseApplicationException("toDateTime must be greater than fromDateTime.");

            // Both bounds go to the native manager as UTC text in the round-trip "o" format with
            // invariant culture, so the request does not depend on the local time zone or culture.
            var utcFromDateTime = fromDateTime.ToUniversalTime();
            var utcToDateTime = toDateTime.ToUniversalTime();
            string utcFromDateTimeString = utcFromDateTime.ToString("o", CultureInfo.InvariantCulture);
            string utcToDateTimeString = utcToDateTime.ToString("o", CultureInfo.InvariantCulture);

            mNativeDownloadManager.EraseDownloadsInRange(ref mObjectId, utcFromDateTimeString, utcToDateTimeString);
        }

        public string GetFileName(int downloadId)
        {
            return mNativeDownloadManager.GetFileName(ref mObjectId, downloadId);
        }

        public string GetURL(int downloadId)
        {
            return mNativeDownloadManager.GetURL(ref mObjectId, downloadId);
        }

        public string GetFinalURL(int downloadId)
        {
            return mNativeDownloadManager.GetFinalURL(ref mObjectId, downloadId);
        }

        public long GetTotalFileSize(int downloadId)
        {
            return mNativeDownloadManager.GetTotalFileSize(ref mObjectId, downloadId);
        }

        public long GetBytesReceived(int downloadId)
        {
            return mNativeDownloadManager.GetBytesReceived(ref mObjectId, downloadId);
        }

        /// <summary>
        /// Returns -1 when the total size is zero or negative; otherwise it returns received over
        /// total times 100, rounded by Convert.ToInt32. For example, 1 of 3 bytes gives 33.33,
        /// which becomes 33.
        /// </summary>
        public int GetPercentComplete(int downloadId)
        {
            long bytesReceived = GetBytesReceived(downloadId);
            long totalFileSize = GetTotalFileSize(downloadId);
            int percentComplete = 0;

            if (totalFileSize <= 0)
                percentComplete = -1;
            else
                percentComplete = Convert.ToInt32((((double)bytesReceived / (double)totalFileSize) * 100.0));

            return percentComplete;
        }

        /// <summary>
        /// Returns DateTime.MinValue when no estimate is available even after the retries; a
        /// non-empty string is parsed with DateTime.Parse under the current culture.
        /// </summary>
        public DateTime GetEstimatedEndTime(int downloadId)
        {
            string estimatedEndTimeStr = GetEstimatedEndTimeWithRetries(downloadId);
            if (!string.IsNullOrEmpty(estimatedEndTimeStr))
                return DateTime.Parse(estimatedEndTimeStr);
            return DateTime.MinValue;
        }
        
        public string GetInterruptReason(int downloadId)
        {
            return mNativeDownloadManager.GetInterruptReason(ref mObjectId, downloadId);
        }

        public bool IsDownloading()
        {
            return mNativeDownloadManager.IsDownloading(ref mObjectId);
        }

        /// <summary>
        /// Get the latest downloaded items as an array of Base64 encoded strings containing JSON.
        /// </summary>
        /// <param name="limit">Number of download items to return.</param>
        public string[] GetRawLatestDownloadItems(int limit)
        {
            // Passes limit straight to the native manager; no caching or decoding happens here.
            var items = mNativeDownloadManager.GetLatestDownloadItems(ref mObjectId, limit);
            return items;
        }

        /// <summary>
        /// With refresh set, the one-time full fetch runs if it has not run yet; the result is a
        /// snapshot of the cache, ordered by descending download id.
        /// </summary>
        public List<DownloadItem> GetDownloadItems(bool refresh)
        {
            if (refresh)
            {
                RefreshDownloadItems();
            }

            return mDownloadItems.Values.OrderByDescending(item => item.DownloadID).ToList();
        }

        public int GetDownloadItemsCount()
        {
            // Runs the one-time fetch if needed, then counts the cache, which also holds items
            // added since by events or lookups and leaves out erased ones.
            RefreshDownloadItems();
            return mDownloadItems.Values.Count;
        }

        /// <summary>
        /// Looks only in the local cache and returns null for an unknown id; it never queries the
        /// native manager.
        /// </summary>
        public DownloadItem GetDownloadItem(int downloadId)
        {

            if (!mDownloadItems.TryGetValue(downloadId, out var item))
            {
                item = null;
            }

            return item;
        }

        #region Private Methods
        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public ResumeDownloadsResult ResumeDownloads(int resumeAttempts, int timeout, List<DownloadItem> fileList)
        {
            // TimedOut stays the result for any RunningState not handled in the switch.
            ResumeDownloadsResult result = ResumeDownloadsResult.TimedOut;

            resumeAttempts = (resumeAttempts == 0) ? 0 : resumeAttempts;
            // A zero timeout becomes 30000.
            timeout = (timeout == 0) ? 30000 : timeout;

            // WaitForCompletion receives resumeAttempts + 1, so zero resume attempts still means
            // one wait. Completed maps to Completed, Frozen to Interrupted, and Running to
            // TimedOut.
            switch (DownloadMonitor.WaitForCompletion(fileList, timeout, resumeAttempts + 1))
            {
                case RunningState.Completed:
                    result = ResumeDownloadsResult.Completed;
                    break;
                case RunningState.Frozen:
                    result = ResumeDownloadsResult.Interrupted;
                    break;
                case RunningState.Running:
                    result = ResumeDownloadsResult.TimedOut;
                    break;
            }

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.INTERNAL)]
        public List<DownloadItem> WaitForDownloadsToStart(int startTimeout, Action readyToExecuteSetup)
        {

            string METHOD_NAME = $"{ClassName}.WaitForDownloadsToStart";
            List<DownloadItem> startedDownload = null;

            // The lock is static, so only one waiter across all instances collects started
            // downloads at a time, and the setup action runs while the lock is held.
            lock (sWaitingForDownloadsLock)
            {
                try
                {
                    // The list is created before the setup runs, so Started events that the setup
                    // triggers are captured. The thread then sleeps the full startTimeout rather
                    // than returning on the first start.
                    mStartedDownloads = new List<DownloadItem>();
                    readyToExecuteSetup();
                    Diagnostic.TraceVerbose(TraceCategory.WEB,
                        this, METHOD_NAME + ": Waiting for downloads.");

                    Thread.Sleep(startTimeout);
                }
                finally
                {
                    // Runs even when the setup throws, so the field is always reset to null and
                    // event threads stop adding to the list.
                    startedDownload = mStartedDownloads;
                    mStartedDownloads = null;
                }
            }

            return startedDownload;
        }

        public void GetDownloadDetails(int downloadId,
                                       out string filePath,
                                       out DownloadStatus currentStatus,
                                       out DateTime statusDateTime,
                                       out string URL,
                                       out string finalURL,
                                       out long totalFileSize,
                                       out long bytesReceived,
                                       out double percentComplete,
                                       out string interruptReason,
                                       out DateTime estimatedEndTime)
        {
            // Validation applies only to ids that are not cached yet: an unknown id is checked
            // against the native manager before an item is created, and all values are then read
            // from the DownloadItem.
            var downloadItem = GetOrCreateDownloadItem(downloadId, validateNewItem: true);

            filePath = downloadItem.FilePath;
            currentStatus = downloadItem.CurrentStatus;
            statusDateTime = downloadItem.StatusDateTime;
            URL = downloadItem.URL;
            finalURL = downloadItem.FinalURL;
            totalFileSize = downloadItem.TotalFileSize;
            bytesReceived = downloadItem.BytesReceived;
            percentComplete = downloadItem.PercentComplete;
            interruptReason = downloadItem.InterruptReason;
            estimatedEndTime = downloadItem.EstimatedEndTime;
        }

        /// <summary>
        /// Reads a JSON object from the native manager and takes its downloadStatus and statusTime
        /// properties; the defaults set first are overwritten, and missing text or a missing
        /// property ends in an exception.
        /// </summary>
        protected static void GetStatusAndDate(VirtualBrowserDownloadManagerTarget target, 
                                               int downloadId, 
                                               out RaltaRix.Virtual.Web.Interfaces.DownloadStatus status, 
                                               out DateTime statusTime)
                                               
        {
            status = RaltaRix.Virtual.Web.Interfaces.DownloadStatus.UnknownDownloadState;
            statusTime = DateTime.MinValue;
            string statusAndStatusTimeStr = target.mNativeDownloadManager.GetStatusAndDate(ref target.mObjectId, downloadId);

            JObject jo = JObject.Parse(statusAndStatusTimeStr);
            status = jo.Property("downloadStatus").Value.ToObject<RaltaRix.Virtual.Web.Interfaces.DownloadStatus>();
            statusTime = jo.Property("statusTime").Value.ToObject<DateTime>();
        }

        /// <summary>
        /// Uses the cached item's status, so no native call is made; UnknownDownloadState means the
        /// id is not cached.
        /// </summary>
        private RaltaRix.Virtual.Web.Interfaces.DownloadStatus GetDownloadStatus(int downloadId)
        {
            var currentStatus = RaltaRix.Virtual.Web.Interfaces.DownloadStatus.UnknownDownloadState;
            var downloadItem = GetDownloadItem(downloadId);

            if (downloadItem != null)
            {
                currentStatus = downloadItem.CurrentStatus;
            }

            return currentStatus;
        }

        /// <summary>
        /// Completed events look up an existing item, erased events drop the cache entry and start
        /// no handler, and all other events create the item if it is missing. The method always
        /// returns false.
        /// </summary>
        private bool OnDownloadStatusChanged(int downloadId, string filePath, RaltaRix.Virtual.Web.Interfaces.DownloadStatus newStatus, bool erased, string rawEvent)
        {
            string METHOD_NAME = $"{nameof(VirtualBrowserDownloadManagerTarget)}.{nameof(OnDownloadStatusChanged)}";

            Diagnostic.TraceVerbose(TraceCategory.WEB,
                                    $"{METHOD_NAME} Download {(erased ? "erased" : newStatus.ToString())} event fired for id {downloadId}, " +
                                    $"filePath:'{filePath}'");

            Diagnostic.TraceVerbose(TraceCategory.WEB, "Raw Event: " + rawEvent);
            DownloadItem downloadItem = null;

            if (newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.Completed)
            {
                downloadItem = mDownloadItems[downloadId];
            }
            else if (erased)
            {
                mDownloadItems.Remove(downloadId);
            }
            else
            {
                downloadItem = GetOrCreateDownloadItem(downloadId, validateNewItem: false);
            }

            if (downloadItem != null)
            {
                lock (mEventThreadLock)
                {
                    // Each new thread captures the previous one and joins it before handling, so
                    // handlers finish in the order events arrived; for example, events A then B
                    // give thread B waiting on thread A.
                    var previousEventThread = mLastEventThread;
                    var handleDownloadEventThread = new Thread(() =>
                    {
                        previousEventThread?.Join();
                        previousEventThread = null;
                        HandleDownloadEventThread(downloadItem, filePath, newStatus);
                    });
                    mLastEventThread = handleDownloadEventThread;
                    handleDownloadEventThread.Start();
                }
            }
            
            return false;
        }

        private void HandleDownloadEventThread(DownloadItem downloadItem, string filePath, RaltaRix.Virtual.Web.Interfaces.DownloadStatus newStatus)
        {

            // When the item has no known status yet, the previous status is inferred from the new
            // one. InProgress reports it as DownloadInterrupted, and ReceiptConfirmed,
            // DownloadInterrupted, Completed or DownloadCancelled report it as Started.
            var prevStatus = downloadItem.RawStatus;
            if (prevStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.UnknownDownloadState)
            {
                if (newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.InProgress)
                {
                    prevStatus = RaltaRix.Virtual.Web.Interfaces.DownloadStatus.DownloadInterrupted;
                }
                else if (newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.ReceiptConfirmed ||
                         newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.DownloadInterrupted ||
                         newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.Completed ||
                         newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.DownloadCancelled)
                {
                    prevStatus = RaltaRix.Virtual.Web.Interfaces.DownloadStatus.Started;
                }
            }

            // The item applies the new status before subscribers are told, so handlers see the
            // updated item.
            downloadItem.OnDownloadStatusChanged(newStatus);
            
            if (newStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.Started)
            {
                // Added only while a WaitForDownloadsToStart window is open; outside it the field
                // is null and nothing is recorded.
                mStartedDownloads?.Add(downloadItem);
            }

            lock (mHandleEventLock)
            {
                DownloadStatusChanged?.Invoke(downloadItem.DownloadID, downloadItem, filePath, prevStatus, newStatus);
            }
        }

        private void RefreshDownloadItems()
        {
            // Only the first call fetches; after that, the cache is kept current only by events
            // and lookups.
            if (mDownloadItemsRetrieved)
            {
                return;
            }

            // we should loop until we have all the items
            int[] newItems = mNativeDownloadManager.GetLatestDownloadItemIDs(ref mObjectId, 500, 0);
            while (newItems.Length > 0)
            {
                foreach (var item in newItems)
                {
                    GetOrCreateDownloadItem(item, validateNewItem: false);
                }

                if (newItems.Length < 500) break;
                newItems = mNativeDownloadManager.GetLatestDownloadItemIDs(ref mObjectId, 500, newItems[newItems.Length-1]);
            }

            mDownloadItemsRetrieved = true;
        }

        private DownloadItem GetOrCreateDownloadItem(int downloadId, bool validateNewItem)
        {
            // Existing entries are returned unchanged, so validation and creation happen at most
            // once per id.
            if (!mDownloadItems.ContainsKey(downloadId))
            {
                if (validateNewItem)
                {
                    // GetFileName is a verification that the id specified is a valid id in the system. An invalid id will
                    // result in an exception.
                    GetFileName(downloadId);
                }

                mDownloadItems[downloadId] = new DownloadItem(this, downloadId);
            }

            return mDownloadItems[downloadId];
        }

        /// <summary>
        /// Retries only while the cached status is Started or InProgress, with up to seven more
        /// native calls 750 ms apart, and stops at the first non-empty result; this adds at most
        /// about 5.25 seconds.
        /// </summary>
        private string GetEstimatedEndTimeWithRetries(int downloadId)
        {
            string METHOD_NAME = $"{ClassName}.GetEstimatedEndTimeWithRetries";
            string estimatedEndTime = mNativeDownloadManager.GetEstimatedEndTime(ref mObjectId, downloadId);

            if (IsRunning(downloadId))
            {
                for (int retryCount = 0; retryCount < 7; retryCount++)
                {
                    if (!string.IsNullOrEmpty(estimatedEndTime))
                    {
                        break;
                    }
                    
                    Diagnostic.TraceVerbose(TraceCategory.WEB, 
                        $"{METHOD_NAME} Attempt {retryCount + 1} of 7 " +
                         $"failed to get estimated end time for id {downloadId}");

                    Thread.Sleep(750);
                    estimatedEndTime = mNativeDownloadManager.GetEstimatedEndTime(ref mObjectId, downloadId);
                }
            }

            return estimatedEndTime;

        }

        /// <summary>
        /// Decides from the cached status alone, without asking the native manager.
        /// </summary>
        private bool IsRunning(int downloadId)
        {
            var currentStatus = GetDownloadStatus(downloadId);
            return currentStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.Started || currentStatus == RaltaRix.Virtual.Web.Interfaces.DownloadStatus.InProgress;
        }
        #endregion



    }

}
