/*
 * Coordinates a user request to cancel a running upgrade, sharing one token source and an
 * in-progress flag across the application as a singleton. The UI calls RequestCancellation when
 * the upgrade window is closing. The controller polls IsCancellationRequested before each step and
 * calls CancellationComplete once it has stopped, which resets the state for the next run.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using System;
using System.Threading;
using Torrovio.LegacyUpgrade.Shared.ViewModels;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeCancellationService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class UpgradeCancellationService : IUpgradeCancellationService, IDisposable
    {
        private CancellationTokenSource mCancellationTokenSource;
        private bool mIsUpgradeCancelInProgress;
        private readonly IMessageService mMessageService;
        private readonly IExtendedApplicationUIService mExtendedApplicationUIService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private const string CLOSE_UPGRADE_WINDOW_PROMPT =
            "The upgrade is in progress. It must be stopped before you can close the upgrade window.\r\n\r\nDo you wish to stop the upgrade?";

        public UpgradeCancellationService(IProcessingIndicator processingIndicator, IExtendedApplicationUIService extendedApplicationUIService,
            IMessageService messageService)
        {
            mProcessingIndicator = processingIndicator;
            mExtendedApplicationUIService = extendedApplicationUIService;
            mMessageService = messageService;
        }

        /// <summary>
        /// Creates the token source lazily. RequestCancellation uses it without a null check, so
        /// this method or CancellationComplete must have run first.
        /// </summary>
        public bool IsCancellationRequested()
        {
            if (mCancellationTokenSource == null)
                mCancellationTokenSource = new CancellationTokenSource();

            return mCancellationTokenSource.Token.IsCancellationRequested;

        }


        /// <summary>
        /// True means the window may close: the upgrade has already finished or been cancelled, or
        /// cancellation has just started. False covers a null function, a cancellation already in
        /// progress, the user declining the prompt, or a token already cancelled.
        /// </summary>
        public bool RequestCancellation(Func<UpgradeStatus> upgradeResultFunc)
        {
            if (upgradeResultFunc == null)
                return false;

            var upgradeStatus = upgradeResultFunc.Invoke();
            if (upgradeStatus == UpgradeStatus.Cancel || upgradeStatus == UpgradeStatus.Complete)
                return true;

            if (mIsUpgradeCancelInProgress)
                return false;

            if (!mMessageService.ShowMessageConfirmation(CLOSE_UPGRADE_WINDOW_PROMPT))
                return false;

            // The status is read again because the upgrade may have completed while the
            // confirmation dialog was open.
            if (upgradeResultFunc.Invoke() == UpgradeStatus.Complete)
                return true;

            if (mCancellationTokenSource.IsCancellationRequested)
                return false;

            // The controller sees this only at the next step boundary, so the running step
            // finishes first, hence the progress indicator below.
            mCancellationTokenSource.Cancel();
            mIsUpgradeCancelInProgress = true;
            mProcessingIndicator.Show("Upgrade cancellation in progress", false);
            mExtendedApplicationUIService.UpdateUI(true, true);

            return true;
        }

        public void CancellationComplete()
        {
            mIsUpgradeCancelInProgress = false;
            mCancellationTokenSource?.Dispose();
            // A fresh source means the next upgrade run starts uncancelled.
            mCancellationTokenSource = new CancellationTokenSource();
            mExtendedApplicationUIService.UpdateUI(true, false);
            mProcessingIndicator.Clear();

        }
        public void Dispose()
        {
            mCancellationTokenSource?.Dispose();
            // Afterwards IsCancellationRequested creates a new source if it is called again.
            mCancellationTokenSource = null;
        }

    }
}
