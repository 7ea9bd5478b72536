/*
 * Wraps one download, identified by its id, that a browser download manager target holds. Each
 * property read fetches live details from that target, and only the status and its time are
 * cached. The status is fetched on first read and is then kept current by OnDownloadStatusChanged
 * pushes. While a DownloadMonitor is attached through StartMonitoring, each pushed status becomes
 * a running-state transition (Running, Frozen or Completed) that is reported to the monitor. After
 * that report, an interrupted download may be resumed automatically from a limited number of
 * attempts. StopMonitoring detaches the monitor and clears that number.
 */
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.TypeManagement;
using System;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Object model for exposure of a download item.
    /// </summary>
    public class DownloadItem : IComponent
    {
        #region Class Variables and Constants

        /// <summary>
        /// Used only as the prefix of trace messages.
        /// </summary>
        private const string ClassName = nameof(DownloadItem);
        /// <summary>
        /// Resume attempts left for the current monitoring session. StartMonitoring sets it, each
        /// automatic resume spends one, and it is zeroed by StopMonitoring or when monitoring is
        /// not started.
        /// </summary>
        private int mResumeAttemptsRemaining = 0;
        /// <summary>
        /// The monitor to notify on transitions. It is null when the item is not monitored, and
        /// then status pushes only update the cached status.
        /// </summary>
        private DownloadMonitor mDownloadMonitor = null;
        /// <summary>
        /// The running state last computed. GetChangedState compares against it to decide which
        /// transition, if any, to report.
        /// </summary>
        private RunningState mPriorRunningState = RunningState.Unknown;
        private readonly VirtualBrowserDownloadManagerTarget mDownloadManagerTarget = null;
        /// <summary>
        /// Guards the monitor reference, the resume count and the prior running state, which
        /// status-change notifications and Start/StopMonitoring both use.
        /// </summary>
        private object mLockMonitor = new object();
        /// <summary>
        /// True until the status has been either fetched from the target or pushed through
        /// OnDownloadStatusChanged.
        /// </summary>
        private bool mLazyInitStatus;
        private DownloadStatus mCurrentStatus;
        private DateTime mStatusDateTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new download item object.
        /// </summary>
        /// <param name="downloadManagerTarget">The associated host download manager.</param>
        /// <param name="downloadId">The download Id of the download item.</param>
        public DownloadItem(VirtualBrowserDownloadManagerTarget downloadManagerTarget, int downloadId)
        {
            mDownloadManagerTarget = downloadManagerTarget;
            DownloadID = downloadId;
            // The status is not read here; the first CurrentStatus or StatusDateTime read fetches
            // it from the target.
            mLazyInitStatus = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Download Id of this Item.
        /// </summary>
        [Description("The Download Id of this Item.")]
        public int DownloadID { get; }

        /// <summary>
        /// The current DownloadStatus of this Item without validating that it has been initialized.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        [Description("The current DownloadStatus of this Item without validating that it has been initialized.")]
        public DownloadStatus RawStatus => mCurrentStatus;
        
        /// <summary>
        /// The current DownloadStatus of this Item.
        /// </summary>
        [Description("The current DownloadStatus of this Item.")]
        public DownloadStatus CurrentStatus
        {
            get
            {
                // Fetches the status and its time from the target on first access only; later
                // reads return the cached value.
                InitializeStatus();
                return mCurrentStatus;
            }
        }

        /// <summary>
        /// The DateTime when the DownloadStatus of this Item was set.
        /// </summary>
        [Description("The DateTime when the DownloadStatus of this Item was set.")]
        public DateTime StatusDateTime
        {
            get
            {
                // Uses the same one-time fetch as CurrentStatus, so the status and its time always
                // come from the same source.
                InitializeStatus();
                return mStatusDateTime;
            }
        }

        /// <summary>
        /// The name of the file already downloaded, or to be downloaded.
        /// </summary>
        [Description("The name of the file already downloaded, or to be downloaded.")]
        public string FilePath => mDownloadManagerTarget.GetFileName(DownloadID);

        /// <summary>
        /// The URL of the download before any redirects.
        /// </summary>
        [Description("The URL of the download before any redirects.")]
        public string URL => mDownloadManagerTarget.GetURL(DownloadID);

        /// <summary>
        /// The URL of the download after any redirects.
        /// </summary>
        [Description("The URL of the download after any redirects.")]
        public string FinalURL => mDownloadManagerTarget.GetFinalURL(DownloadID);

        /// <summary>
        /// The file size for the download in bytes.
        /// </summary>
        [Description("The file size for the download in bytes.")]
        public long TotalFileSize => mDownloadManagerTarget.GetTotalFileSize(DownloadID);

        /// <summary>
        /// The number of bytes received for the download.
        /// </summary>
        [Description("The number of bytes received for the download.")]
        public long BytesReceived => mDownloadManagerTarget.GetBytesReceived(DownloadID);

        /// <summary>
        /// The percent complete for the download or -1 if the file size is unknown.
        /// </summary>
        [Description("The percent complete for the download or -1 if the file size is unknown.")]
        public int PercentComplete => mDownloadManagerTarget.GetPercentComplete(DownloadID);

        /// <summary>
        /// The estimated end time for the download or DateTime.MinValue if no estimate exists.
        /// </summary>
        [Description("The estimated end time for the download or DateTime.MinValue if no estimate exists.")]
        public DateTime EstimatedEndTime => mDownloadManagerTarget.GetEstimatedEndTime(DownloadID);

        /// <summary>
        /// The InterruptReason for the download.
        /// </summary>
        [Description("The InterruptReason for the download.")]
        public string InterruptReason => mDownloadManagerTarget.GetInterruptReason(DownloadID);

        #endregion

        #region Methods

        /// <summary>
        /// Resumes an interrupted download.
        /// </summary>
        [Description("Resumes an interrupted download.")]
        public void ResumeDownload()
        {
            // Forwards to the target by id. ResumeSuspendedDownload also calls it for automatic
            // resumes.
            mDownloadManagerTarget.ResumeDownload(DownloadID);
        }

        /// <summary>
        /// Pauses an active download.
        /// </summary>
        [Description("Pauses an active download.")]
        public void PauseDownload()
        {
            mDownloadManagerTarget.PauseDownload(DownloadID);
        }

        /// <summary>
        /// Cancels an incomplete download.
        /// </summary>
        [Description("Cancels an incomplete download.")]
        public void CancelDownload()
        {
            mDownloadManagerTarget.CancelDownload(DownloadID);
        }

        /// <summary>
        /// Receives a new status for this download. The cached status and time are replaced, and
        /// lazy loading is switched off so a later read never overwrites the pushed value. With a
        /// monitor attached, the transition is reported before any automatic resume is attempted.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public void OnDownloadStatusChanged(DownloadStatus newStatus)
        {
            mCurrentStatus = newStatus;
            mStatusDateTime = DateTime.Now;
            mLazyInitStatus = false;

            lock (mLockMonitor)
            {
                if (mDownloadMonitor != null)
                {
                    // Example: prior state Running, new status ForcedStop, attempts left. The
                    // current state still counts as Running, so Unknown is reported and the counts
                    // are unchanged, and then the download is resumed on the next line.
                    mDownloadMonitor.OnChangedState(GetChangedState(), this);
                    ResumeInterruptedDownload();
                }
            }
        }

        /// <summary>
        /// Occurs when the component is disposed.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public event EventHandler Disposed;

        /// <summary>
        /// Gets or sets the component's site.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public ISite Site { get; set; }

        #endregion

        #region Internal Methods

        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public void Dispose()
        {
        }

        /// <summary>
        /// Attaches the monitor and returns this item's running state so the monitor can count it.
        /// Only Running or Frozen items get the monitor. Any other state, such as Completed, leaves
        /// the item unattached with no resume attempts, so it sends no notifications.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public RunningState StartMonitoring(DownloadMonitor monitor, int resumeAttempts)
        {
            const string message = ClassName + ".StartMonitoring";
            RunningState runningState = RunningState.Unknown;

            lock (mLockMonitor)
            {
                // Set before the state is computed, because ForcedStop and Resume count as Running
                // only while attempts remain.
                mResumeAttemptsRemaining = resumeAttempts;
                runningState = GetCurrentState();
                // Becomes the baseline for the first transition that GetChangedState reports.
                mPriorRunningState = runningState;

                if (runningState == RunningState.Running || runningState == RunningState.Frozen)
                {
                    mDownloadMonitor = monitor;
                }
                else
                {
                    mResumeAttemptsRemaining = 0;
                }
            }

            // The plus sign before the id marks the start of monitoring in the trace;
            // StopMonitoring uses a minus sign.
            Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: +{DownloadID}: Download State: {CurrentStatus}, Running Status: {runningState}, " +
                $"Resumes Left: {mResumeAttemptsRemaining}");
            return runningState;
        }

        /// <summary>
        /// Detaches the monitor and resets the attempt count and baseline, so later status pushes
        /// only update the cached status. The trace is written before the reset, so it shows the
        /// values in effect during monitoring.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public void StopMonitoring()
        {
            const string message = ClassName + ".StopMonitoring";

            Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: -{DownloadID}: Download State: {CurrentStatus}, " +
                $"Running Status: {mPriorRunningState}, Resumes Left: {mResumeAttemptsRemaining}");

            lock (mLockMonitor)
            {
                mDownloadMonitor = null;
                mResumeAttemptsRemaining = 0;
                mPriorRunningState = RunningState.Unknown;
            }
        }

        /// <summary>
        /// Attempts an automatic resume for the current status and discards the computed running
        /// state. OnDownloadStatusChanged calls it, and so does DownloadMonitor when it counts a
        /// Running item.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VisibleOnDesign)]
        public void ResumeInterruptedDownload()
        {
            RunningState runningState = RunningState.Unknown;
            ResumeSuspendedDownload(true, ref runningState);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Compares the current running state with the baseline and returns the transition to
        /// report. Running to Frozen gives Frozen, Running to Completed gives Completed, and Frozen
        /// to Running gives Running. Every other pair, including no change, gives Unknown, which
        /// leaves the monitor's counts alone. The baseline always moves to the current state.
        /// Example: baseline Running and status Stop map to Frozen, so Frozen is returned.
        /// </summary>
        private RunningState GetChangedState()
        {
            RunningState runningState = RunningState.Unknown;
            RunningState currentState = GetCurrentState();

            if (mPriorRunningState == RunningState.Running)
            {
                if (currentState == RunningState.Frozen)
                {
                    runningState = RunningState.Frozen;
                }
                else if (currentState == RunningState.Completed)
                {
                    runningState = RunningState.Completed;
                }
            }
            else if (mPriorRunningState == RunningState.Frozen && currentState == RunningState.Running)
            {
                runningState = currentState;
            }
            mPriorRunningState = currentState;

            return runningState;
        }

        private RunningState GetCurrentState()
        {
            RunningState runningState = RunningState.Unknown;

            // InProgress and Allow map to Running, Stop to Frozen and Done to Completed; any other
            // status stays Unknown. ForcedStop and Resume are Running while attempts remain and
            // Frozen otherwise, and here that is only checked, not acted on.
            switch (CurrentStatus)
            {
                case DownloadStatus.InProgress:
                case DownloadStatus.Allow:
                    runningState = RunningState.Running;
                    break;
                case DownloadStatus.ForcedStop:
                case DownloadStatus.Resume:
                    ResumeSuspendedDownload(false, ref runningState);
                    break;
                case DownloadStatus.Stop:
                    runningState = RunningState.Frozen;
                    break;
                case DownloadStatus.Done:
                    runningState = RunningState.Completed;
                    break;
            }

            return runningState;
        }

        // Assigns the resulting running state to the interruptedState param and resumes the download when requested and attempts remain.
        private void ResumeSuspendedDownload(bool shouldResume, ref RunningState interruptedState)
        {
            const string message = ClassName + ".ResumeInterruptedDownload";

            // Frozen is the result for an interrupted status with no attempts left.
            interruptedState = RunningState.Frozen;

            // Statuses other than ForcedStop and Resume are not interruptions, so nothing is
            // resumed and Running is reported.
            if (CurrentStatus != DownloadStatus.ForcedStop && CurrentStatus != DownloadStatus.Resume)
            {
                interruptedState = RunningState.Running;
                return;
            }

            // Example: monitoring starts with 2 attempts. The first two ForcedStop pushes each
            // resume, leaving 1 and then 0, and a third push reports Frozen. When shouldResume is
            // false the count is only checked, not spent.
            if (mResumeAttemptsRemaining > 0)
            {
                interruptedState = RunningState.Running;
                if (shouldResume)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, $"{message}: {DownloadID}: " +
                        $"Resuming with {mResumeAttemptsRemaining} resume attempts remaining");

                    // Decremented before the target is called, so the attempt is used up even if
                    // ResumeDownload throws.
                    mResumeAttemptsRemaining -= 1;
                    ResumeDownload();
                }
            }
        }

        /// <summary>
        /// Fetches the status and time once through the wrapper; the out parameters write the
        /// cached fields directly.
        /// </summary>
        private void InitializeStatus()
        {
            if (!mLazyInitStatus)
            {
                return;
            }

            // GetStatusAndDate is reached through the nested wrapper, which derives from the
            // target type.
            VirtualBrowserDownloadManagerTargetWrapper.GetStatusAndDate(mDownloadManagerTarget, DownloadID, out mCurrentStatus, out mStatusDateTime);

            mLazyInitStatus = false;
        }

        #endregion

        /// <summary>
        /// Consumes the base target and exposes protected members through virtualization.
        /// </summary>
        private class VirtualBrowserDownloadManagerTargetWrapper : VirtualBrowserDownloadManagerTarget
        {
            /// <summary>
            /// Hides the base method with new and forwards to it. Because this class is a subclass
            /// of the target type, it can call the base GetStatusAndDate from inside DownloadItem.
            /// </summary>
            public new static void GetStatusAndDate(VirtualBrowserDownloadManagerTarget target, int downloadId, out DownloadStatus status,
                    out DateTime statusTime)
            {
                VirtualBrowserDownloadManagerTarget.GetStatusAndDate(target, downloadId, out status, out statusTime);
            }
        }
    }
}
