using System;
using System.IO;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.UI.Windows;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Adds, replaces and removes the assets of the open workspace: the assets window picks the asset, the asset
    /// manager knows the assets folder and the registered assets, and the workspace model gets the asset files.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IWorkspaceAssetService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class WorkspaceAssetService : IWorkspaceAssetService
    {
        private readonly IDialogService mDialogService;
        private readonly IAssetManager mAssetManager;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IFileService mFileService;

        public WorkspaceAssetService(IDialogService dialogService, IAssetManager assetManager, IWorkspaceService workspaceService, IFileService fileService)
        {
            mDialogService = dialogService;
            mAssetManager = assetManager;
            mWorkspaceService = workspaceService;
            mFileService = fileService;
        }

        public void AddAsset()
        {
            Apply(mDialogService.ShowDialog<AssetsWindow, AssetsResult>(null));
        }

        public void AddAsset(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (!mFileService.FileExists(path))
            {
                throw new FileNotFoundException("Asset file not found.", path);
            }

            // An asset file outside the assets folder is copied in, under its own name or, where that is
            // taken, the first of name1, name2, ... that is free.
            var assetsFolder = mAssetManager.GetAssetsFolder();
            var assetPath = path;
            if (!string.Equals(Path.GetDirectoryName(path), assetsFolder, StringComparison.OrdinalIgnoreCase))
            {
                var name = Path.GetFileNameWithoutExtension(path);
                assetPath = Path.Combine(assetsFolder, name + DeploymentConsts.ASSET_EXTENSION);
                for (var index = 1; mFileService.FileExists(assetPath); index++)
                {
                    assetPath = Path.Combine(assetsFolder, name + index + DeploymentConsts.ASSET_EXTENSION);
                }

                if (!mFileService.CopyFile(path, assetPath))
                {
                    throw new IOException($"Failed to copy asset '{path}' to '{assetPath}'.");
                }
            }

            mWorkspaceService.AddItem(assetPath, ItemType.File);
        }

        public void UpdateAsset(string itemPath)
        {
            if (string.IsNullOrWhiteSpace(itemPath))
            {
                throw new ArgumentNullException(nameof(itemPath));
            }

            Apply(mDialogService.ShowDialog<AssetsWindow, AssetsResult>(itemPath));
        }

        public void RemoveAsset(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (AssetExists(path))
            {
                mAssetManager.DeleteAsset(path);
            }

            var item = mWorkspaceService.Model?.GetItem(path);
            if (item != null)
            {
                mWorkspaceService.RemoveItem(item, false);
            }
        }

        public bool AssetExists(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            return mAssetManager.IsAssetPackage(path) && mAssetManager.GetAssetInfo(path) != null;
        }

        // The assets window leaves the new asset in the assets folder and, when it replaced one, names the one
        // it replaced (whose files it deleted already).
        private void Apply(AssetsResult result)
        {
            if (result?.AddedAssetPath == null)
            {
                return;
            }

            if (result.RemovedAssetPath != null && !string.Equals(result.RemovedAssetPath, result.AddedAssetPath, StringComparison.OrdinalIgnoreCase))
            {
                RemoveAsset(result.RemovedAssetPath);
            }

            AddAsset(result.AddedAssetPath);
        }
    }
}
