/*
 * Drives the Studio dialog that downloads a deployment asset into the project's assets folder,
 * either as a new asset or as a newer version replacing an existing one. InitializeDialog picks
 * the mode: with no argument it prepares a plain browser, and with an asset path it preselects
 * that asset and marks its installed version. AddExecute then checks the selection, downloads the
 * file, validates it and reports the new and replaced paths through Result. During a replacement
 * the old asset's files wait in the temp folder, so a failed download or validation can restore
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Data;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using System.Linq;

namespace Torrovio.Deployment.Design.ViewModels
{
    /// <summary>
    /// Registered as a singleton in the Studio container, so one instance and its cached services
    /// serve every opening of the dialog.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(AssetsViewModel), ServiceType.Singleton, SupportedContainers.Studio)]
    public class AssetsViewModel : AssetBrowserViewModelBase<AssetsResult>
    {
        private readonly IAssetManager mAssetManager;
        private readonly IWorkspaceAssetIndexService mWorkspaceAssetIndexService;
        private readonly IOriginalServiceProvider mOriginalServiceProvider;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly IMessageService mMessageService;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IAssetValidationService mAssetValidationService;
        private readonly IFileNameValidationService mFileNameValidationService;
        /// <summary>
        /// Not readonly because GetCoreFileService fills it on first use and reuses it after that.
        /// </summary>
        private IFileService mFileService;
        private IDirectoryService mDirectoryService;
        private const string FAILED_ASSET_DOWNLOAD_MESSAGE = "Failed to download asset.";

        [ExcludeFromCodeCoverage]
        public AssetsViewModel() //For design time
        {
            // Fills both collection sources with sample rows so the designer has something to
            // show; none of the services are set on this path.
            Header = "Assets";
            mAssets = new CollectionViewSource
            {
                Source = new SortedObservableCollection<AssetItemModel>( 
                    new []
                    {
                        new AssetItemModel{ PackageName = "Parcel Tracker", PackageVersion = "1.7",PackageType = "Application",DisplayPackageType = "Application", RuntimeVersion = "22.1", Description = "Matched new components"},
                        new AssetItemModel{ PackageName = "BankerInsight", PackageVersion = "2.1",PackageType = "Application",DisplayPackageType = "Application", RuntimeVersion = "22.2", Description = "Updated login"}
                    }
                )
            };
            mAssetVersions = new CollectionViewSource
            {
                Source = new SortedObservableCollection<AssetVersionItemModel>(
                    new[]
                    {
                        new AssetVersionItemModel {PackageVersion = "1.7", PublishedOn = DateTime.Now, PublishedBy = "Jane Doe", RuntimeVersion = "1.2", Description = "Matched new components"},
                        new AssetVersionItemModel {PackageVersion = "1.8", PublishedOn = DateTime.Now, PublishedBy = "Jane Doe", RuntimeVersion = "1.2", Description = "Matched new components"},
                    }
                )
            };
        }

        public AssetsViewModel(
            ICommandFactory commandFactory,
            IAssetManager assetManager,
            IAssetModelHelper assetModelHelper,
            IWorkspaceAssetIndexService workspaceAssetIndexService,
            IOriginalServiceProvider originalServiceProvider,
            IProcessingIndicator processingIndicator,
            IAssetDownloadFactory assetDownloadFactory,
            IApplicationInformation applicationInformation,
            IMessageService messageService,
            IKnownFolderService knownFolderService,
            IAssetValidationService assetValidationService, 
            IFileNameValidationService fileNameValidationService):base(commandFactory, assetModelHelper, processingIndicator, assetDownloadFactory)
        {
            mAssetManager = assetManager;
            mWorkspaceAssetIndexService = workspaceAssetIndexService;
            mOriginalServiceProvider = originalServiceProvider;
            mApplicationInformation = applicationInformation;
            mMessageService = messageService;
            mKnownFolderService = knownFolderService;
            mAssetValidationService = assetValidationService;
            mFileNameValidationService = fileNameValidationService;
        }

        /// <summary>
        /// Builds the browser, then switches between add mode (no argument) and update mode (an
        /// asset path string); any other argument type throws.
        /// </summary>
        public override void InitializeDialog(object arguments = null)
        {
            InitializeBrowser();
            Header = mAssetDownloadService.GetDescription();
            if (arguments == null)
            {
                // Without an asset path the Studio version filter starts at a fixed default.
                SelectedStudioVersion = "25.1";
            }
            else
            {
                if (!(arguments is string assetPath))
                {
                    throw new ArgumentException("path");
                }
                
                // A path the asset manager cannot resolve stops the dialog with an exception
                // rather than opening a half-filled update view.
                var assetInformation = mAssetManager.GetAssetInfo(assetPath);

                if (assetInformation == null)
                {
                    throw new ApplicationException("Failed to retrieve asset info for: " + assetPath);
                }
                IsUpdateMode = true;
                AddText = "Replace";
                SelectedAssetItem = new AssetItemModel
                {
                    PackageName = assetInformation.Name,
                    PackageId = assetInformation.Id,
                    PackageVersion = assetInformation.Version.ToString(),
                };

                // Loads the versions of this asset's Id so AssetVersionsModel can be read below.
                LoadVersionMode(assetInformation.Id);

                var firstVersion = AssetVersionsModel.FirstOrDefault();

                // The name from the first version entry replaces the local name. The property is
                // raised by hand because changing a member of the existing object sends no
                // notification for SelectedAssetItem.
                if (firstVersion != null && SelectedAssetItem.PackageName != firstVersion.PackageName)
                {
                    SelectedAssetItem.PackageName = firstVersion.PackageName;
                    RaisePropertyChanged("SelectedAssetItem");
                }

                // Compares version strings, so "1.7" matches only "1.7" and not "1.7.0".
                var current = AssetVersionsModel.FirstOrDefault(m => m.PackageVersion == assetInformation.Version.ToString());

                if (current != null)
                {
                    current.IsCurrent = true;
                }                
            }
        }

        /// <summary>
        /// Adds or replaces one asset. Every early return leaves an error and the folder unchanged,
        /// and the finally block puts everything back if a replacement fails.
        /// </summary>
        protected internal override void AddExecute(object parameter)
        {
            ClearErrors();
            var selectedAsset = (AssetItemModel)parameter;

            // Compares major versions only, and only when the runtime version parses; for example
            // runtime "22.1" against product major 25 is rejected, while "25.3" is accepted.
            if (System.Version.TryParse(selectedAsset.RuntimeVersion, out var productVersion)) 
            {
                if (productVersion.Major != mApplicationInformation.ProductVersion.Major)
                {
                    RaiseError("The selected asset cannot be used with the current version of Studio.");
                    return;
                }
            }

            var path = mAssetManager.GetAssetsFolder();
            var newAssetFileName = selectedAsset.PackageName + DeploymentConsts.ASSET_EXTENSION;
            var newAssetPath = Path.Combine(path, newAssetFileName);
            // The package version must parse because it is compared with the installed file
            // version below.
            if (!System.Version.TryParse(selectedAsset.PackageVersion, out var newVersion))
            {
                RaiseError("Selected asset has invalid package version '" + selectedAsset.PackageVersion + "' specified.");
                return;
            }
            var coreFileService = GetCoreFileService();
            var isFileExists = coreFileService.FileExists(newAssetPath);
            var assetInfoById = mAssetManager.GetAssetInfoById(selectedAsset.PackageId);

            // No asset with this Id is known, yet a file with the target name exists, so another
            // asset already holds the name and the add is refused.
            if (assetInfoById == null && isFileExists)
            {
                RaiseError("Project asset addition cancelled.");
                mMessageService.ShowError($"An asset named \'{selectedAsset.PackageName}\' already exists with a different Id. You must remove the existing asset before adding this one.");
                return;
            }

            List<string> existingAssetFiles = null;
            string currentAssetFileName = null;
            string currentAssetPath = null;
            if (assetInfoById != null)
            {
                currentAssetFileName = assetInfoById.Name + DeploymentConsts.ASSET_EXTENSION;
                currentAssetPath = Path.Combine(path, currentAssetFileName);
                var currentVersion = mAssetManager.GetAssetFileVersion(currentAssetPath);
                // The same version is already installed, so there is nothing to replace.
                if (currentVersion == newVersion)
                {
                    RaiseError($"'{selectedAsset.PackageName}' asset of version '{selectedAsset.PackageVersion}' already exists.");
                    return;
                }
                // The workspace index can veto the replacement, and in that case the method
                // returns without raising an error.
                if (!mWorkspaceAssetIndexService.NotifyAssetAdding(currentAssetPath, newVersion))
                {
                    return;
                }
                // Moves every file that belongs to the current asset into the temp folder, keyed
                // only by file name, so the download can write to the asset path and the old files
                // can be restored later.
                existingAssetFiles = new List<string>();
                GetAssetFiles(path, currentAssetFileName).ForEach(file =>
                {
                    var tempPath = Path.Combine(mKnownFolderService.TempFolder, Path.GetFileName(file));
                    existingAssetFiles.Add(tempPath);
                    coreFileService.MoveFile(file, tempPath);
                });
            }
            else
            {
                // A new asset's path has to pass file-name validation; the reason text it returns
                // is thrown away.
                if (!mFileNameValidationService.IsValidAssetName(newAssetPath, out string _)) //out parameter not used.
                {
                    RaiseError("A file named \'" + selectedAsset.PackageName + "\' already exists.");
                    return;
                }
            }
            mProcessingIndicator.Show("Downloading asset...");
            var downloadedAssetDeleted = false;
            var assetReplaced = false;
            string errorMessage = null;
            try
            {
                var downloadAsset = false;
                var errorMessageText = "";
                try
                {
                    // The processing indicator is cleared even when DownloadAsset throws; such an
                    // exception still runs the outer finally.
                    downloadAsset = mAssetDownloadService.DownloadAsset(selectedAsset.PackageId, selectedAsset.PackageVersion, selectedAsset.PackageName, newAssetPath, selectedAsset.PackageType, out string downloadResult);
                    errorMessageText = downloadResult;
                }
                finally
                {
                    mProcessingIndicator.Clear();
                }

                if (!downloadAsset)
                {
                    string errorMessageString = FAILED_ASSET_DOWNLOAD_MESSAGE;
                    if (!string.IsNullOrWhiteSpace(errorMessageText))
                    {
                        errorMessageString += "Error Message : " + errorMessageText + ".";
                    }                   
                    RaiseError(errorMessageString);
                    return;
                }

                // A file that downloads but fails validation is deleted straight away. Its message
                // is stored in errorMessage and shown only after the cleanup in the finally block.
                if (!mAssetValidationService.IsValidAsset(newAssetPath, out errorMessage))
                {
                    RaiseError("Project asset addition cancelled.");
                    GetAssetFiles(path, newAssetFileName).ForEach(f => coreFileService.DeleteFile(f));
                    downloadedAssetDeleted = true;
                    return;
                }

                if (existingAssetFiles != null)
                {
                    // The old asset is reported as removed only when a replacement succeeds and
                    // only after validation has passed.
                    mWorkspaceAssetIndexService.NotifyAssetRemoving(currentAssetPath);
                }

                assetReplaced = true;
                // currentAssetPath stays null when a new asset is added rather than replaced.
                Result = new AssetsResult(newAssetPath, currentAssetPath);
                CloseWindow = true;
            }
            finally
            {
                // The three flags decide the cleanup. Download failure or exception: the new files
                // are deleted here and the old ones moved back. Validation failure: the new files
                // are already gone and the old ones are moved back. Success: the temp copies of
                // the old files are deleted. With no existing asset, nothing is moved.
                if (existingAssetFiles != null && !assetReplaced && !downloadedAssetDeleted)
                {
                    GetAssetFiles(path, newAssetFileName).ForEach(f => coreFileService.DeleteFile(f));
                    downloadedAssetDeleted = true;
                }
                existingAssetFiles?.ForEach(file =>
                {
                    if (downloadedAssetDeleted)
                    {
                        coreFileService.MoveFile(file, Path.Combine(path, Path.GetFileName(file)));
                    }
                    else
                    {
                        coreFileService.DeleteFile(file);
                    }
                });
                if (errorMessage != null)
                {
                    mMessageService.ShowError(errorMessage);
                }
            }
        }

        /// <summary>
        /// The result used when the dialog closes without adding anything: no new path and no
        /// replaced path.
        /// </summary>
        protected override AssetsResult CreateEmptyResult()
        {
            return new AssetsResult(null, null);
        }

        /// <summary>
        /// The file service is taken from the original service provider on first use and cached in
        /// mFileService.
        /// </summary>
        private IFileService GetCoreFileService()
        {
            mFileService = mFileService ?? mOriginalServiceProvider.GetInstance<IFileService>();
            return mFileService;
        }

        /// <summary>
        /// The directory service is loaded and cached in the same way, in mDirectoryService.
        /// </summary>
        private IDirectoryService GetCoreDirectoryService()
        {
            mDirectoryService = mDirectoryService ?? mOriginalServiceProvider.GetInstance<IDirectoryService>();
            return mDirectoryService;
        }

        /// <summary>
        /// Matches the exact asset file name, or any file whose name without its last extension
        /// equals it; so the asset file name with one more extension added is also treated as part
        /// of the asset. Both comparisons ignore case.
        /// </summary>
        private IEnumerable<string> GetAssetFiles(string folder, string assetFileName)
        {
            return GetCoreDirectoryService().GetFiles(folder)
                .Where(file => Path.GetFileName(file).Equals(assetFileName, StringComparison.OrdinalIgnoreCase) || Path.GetFileNameWithoutExtension(file).Equals(assetFileName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
