/*
 * Guards workspace opening against root assets whose package binaries no longer load. Initialize
 * hooks the workspace index's ContinueOpening event, and Dispose unhooks it. The handler checks
 * every root asset with the package loader. If any fails, it either logs an error and cancels
 * opening when running as the Deploy product, or asks the user and opens the upgrade window.
 * Opening is cancelled if the user declines either step.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.UI.Windows;
using Torrovio.Deployment.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to verify if the asset package binary could be loaded.
    /// If any asset is corrupted it may indicate that asset package binary is from an older version of Torrovio Studio
    /// and may prompt the user to reset the package.
    /// </summary>
    [Service(typeof(IAssetsUpgradeMonitor), ServiceType.Startup, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class AssetsUpgradeMonitor : IAssetsUpgradeMonitor, IStartupInitialization, IDisposable
    {
        private const string INVALID_ASSETS_CONFIRMATION =
            "The project contains assets that were created in an earlier version of {0} and must be updated or removed.\r\n\r\nDo you wish to continue?";

        private const string TORROVIO_DEPLOY_EXE_NAME = "Deploy";
        private const string DEPLOYMENT_ABORTED_MESSAGE = "Deployment aborted. The asset '{0}' must be upgraded to {1}";

        /// <summary>
        /// Not readonly because Dispose clears it after unsubscribing, which also turns a second
        /// Dispose into a no-op.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAssetManager mAssetManager;
        private readonly IPackageLoader mPackageLoader;
        private readonly IDialogService mDialogService;
        private readonly IMessageService mMessageService;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly ILogger mLogger;

        public AssetsUpgradeMonitor(
            IWorkspaceIndexService workspaceIndexService,
            IAssetManager assetManager,
            IPackageLoader packageLoader,
            IDialogService dialogService,
            IMessageService messageService,
            IApplicationInformation applicationInformation,
            ILogger logger)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mAssetManager = assetManager;
            mPackageLoader = packageLoader;
            mDialogService = dialogService;
            mMessageService = messageService;
            mApplicationInformation = applicationInformation;
            mLogger = logger;
        }

        /// <summary>
        /// Initialize startup settings.
        /// </summary>
        public void Initialize()
        {
            // Without this subscription the validity check never runs, since the handler is
            // reached only through the ContinueOpening event.
            mWorkspaceIndexService.ContinueOpening += WorkspaceIndexService_ContinueOpening;
        }

        /// <summary>
        /// Cleanup resources.
        /// </summary>
        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.ContinueOpening -= WorkspaceIndexService_ContinueOpening;
                mWorkspaceIndexService = null;
            }
        }

        private void WorkspaceIndexService_ContinueOpening(object sender, CancelEventArgs e)
        {
            // Every root asset is tested, so the list holds all failing paths, though only the
            // first one is named in the Deploy log message.
            List<string> invalidAssets = mAssetManager.GetAllRootAssets()
                .Where(a => !mPackageLoader.IsValidPackage(a))
                .ToList();

            //no invalid assets
            if (invalidAssets.Count == 0) return;

            // When the product name equals Deploy, ignoring case, no prompt is shown: the first
            // invalid asset and the required version are logged and opening is cancelled. Example:
            // a product version of 8.7.2 gives a required version of "8.7".
            if (mApplicationInformation.ProductName.Equals(TORROVIO_DEPLOY_EXE_NAME, StringComparison.OrdinalIgnoreCase))
            {
                string assetName = Path.GetFileNameWithoutExtension(invalidAssets[0]);
                string requiredVersion = $"{mApplicationInformation.ProductVersion.Major}.{mApplicationInformation.ProductVersion.Minor}";
                mLogger.LogError<AssetsUpgradeMonitor>(StudioLoggerConsts.DESIGN,
                    string.Format(DEPLOYMENT_ABORTED_MESSAGE, assetName, requiredVersion));
                e.Cancel = true;
                return;
            }

            if (mMessageService.ShowMessageConfirmation(
                string.Format(INVALID_ASSETS_CONFIRMATION, mApplicationInformation.ProductName))
               )
            {
                // Opening continues only when the upgrade window returns true; a false result
                // cancels it.
                e.Cancel = !mDialogService.ShowDialog<AssetsUpgradeWindow, bool>(null);
                return;
            }

            // Declining the confirmation also cancels opening.
            e.Cancel = true;
        }
    }
}
