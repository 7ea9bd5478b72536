/*
 * Resolves a missing project name to a replacement package asset by asking the user through a
 * dialog shown on the UI thread. The answer is remembered, so later lookups of the same name reuse
 * it. Resolve checks the per-instance cache first and opens AssetSelectorWindow only on a miss.
 */
using RaltaRix.Server;

using Torrovio.Core.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;

using System;
using System.Collections.Generic;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /// <summary>
    /// Handles showing the AssetSelectorWindow and returning the selected asset.
    /// </summary>
    [Service(typeof(IAssetSelectionResolver), ServiceType.Isolated, SupportedContainers.WPF)]
    public class AssetSelectionResolver : IAssetSelectionResolver
    {
        private readonly IDialogService mDialogService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Keyed by project name ignoring case, so "Core" and "CORE" share one answer. The cache
        /// lives as long as this instance and is never cleared.
        /// </summary>
        private readonly Dictionary<string, PackageAsset> mResolvedAssets = new Dictionary<string, PackageAsset>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="dialogService"></param>
        /// <param name="uiThreadInvoker"></param>
        public AssetSelectionResolver(IDialogService dialogService, IUIThreadInvoker uiThreadInvoker)
        {
            mDialogService = dialogService;
            mUIThreadInvoker = uiThreadInvoker;
        }

        /// <summary>
        /// Returns the asset already chosen for the project or asks the user for an alternative project to replace the missing project.
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public PackageAsset Resolve(string projectName)
        {
            // Empty or whitespace-only names are rejected with the same exception type as null.
            if (string.IsNullOrWhiteSpace(projectName))
            {
                throw new ArgumentNullException(nameof(projectName));
            }

            if (mResolvedAssets.TryGetValue(projectName, out var asset))
            {
                return asset;
            }

            PackageAsset selectedAsset = null;
            // The dialog runs inside the UI-thread delegate, and its result is read right after
            // Invoke returns, so this depends on Invoke having run the delegate by then.
            mUIThreadInvoker.Invoke(() =>
            {
                selectedAsset = mDialogService.ShowDialog<AssetSelectorWindow, PackageAsset>(projectName);
            });

            // A null answer is stored too, so later calls for that name return null without
            // showing the dialog again.
            mResolvedAssets[projectName] = selectedAsset;
            return selectedAsset;
        }
    }
}
