/*
 * Disposable tracker of upgrade cancellation; a request carries a callback that yields the upgrade
 * status, and CancellationComplete marks it as handled.
 */
using System;
using Torrovio.LegacyUpgrade.Shared.ViewModels;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpgradeCancellationService : IDisposable
    {
        #region Public Methods

        bool IsCancellationRequested();
        bool RequestCancellation(Func<UpgradeStatus> upgradeResultFunc);
        void CancellationComplete();

        #endregion Public Methods
    }
}
