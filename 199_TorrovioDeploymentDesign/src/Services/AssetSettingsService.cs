/*
 * Stores and retrieves AssetSettingsModel either for the current project or for an individual
 * asset file. The id picks the store. When it equals the current project id, settings live in the
 * workspace settings under a fixed key and are persisted by saving the workspace settings. For any
 * other id, the asset file is found in the workspace index, and its settings sit in a dependency
 * file registered against that file, read and written through the persistence service. Both stores
 * can create default settings on first read when initializeIfMissing is true.
 */
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using System;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// The asset setting's service provides methods to get and save asset setting for a given asset file.
    /// </summary>
    [Service(typeof(IAssetSettingsService), ServiceType.Singleton, SupportedContainers.All)]
    public class AssetSettingsService : IAssetSettingsService
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
        /// <summary>
        /// Dependency name that links an asset file to its settings file in the file dependency
        /// service.
        /// </summary>
        private const string ASSET_SETTINGS = "Asset.pSettings";
        /// <summary>
        /// Key under which the project's own asset settings are kept in the workspace settings.
        /// </summary>
        private const string PROJECT_ASSET_SETTINGS = "ProjectAsset";

        public AssetSettingsService(IWorkspaceIndexService workspaceIndexService, IWorkspaceFileDependencyService workspaceFileDependencyService, IPersistenceService persistenceService, IProjectInformationService projectInformationService, IWorkspaceSettingsService workspaceSettingsService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceFileDependencyService = workspaceFileDependencyService;
            mPersistenceService = persistenceService;
            mProjectInformationService = projectInformationService;
            mWorkspaceSettingsService = workspaceSettingsService;
        }

        /// <summary>
        /// Reads asset settings from the settings worker file.
        /// </summary>
        public AssetSettingsModel GetSettings(string id, bool initializeIfMissing = true)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            // Any id other than the project id is treated as an asset file id. An id missing from
            // the index makes GetSettingsFile throw instead of returning null.
            if (mProjectInformationService.ProjectId != id)
            {
                return GetSettingsForAsset(id, initializeIfMissing);
            }
            return GetSettingsForProject(initializeIfMissing);
        }

        /// <summary>
        /// Writes asset settings to the settings worker file.
        /// </summary>
        public void SaveSettings(string id, AssetSettingsModel settings)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if (mProjectInformationService.ProjectId == id)
            {
                SaveSettingsForProject(settings);
                return;
            }
            SaveSettingsForAsset(id, settings);
        }

        /// <summary>
        /// Returns null only when the dependency service yields no settings path; otherwise it
        /// loads whatever file the dependency names.
        /// </summary>
        private AssetSettingsModel GetSettingsForAsset(string id, bool initializeIfMissing)
        {
            string baseFile = GetSettingsFile(id, initializeIfMissing);
            if (string.IsNullOrEmpty(baseFile))
            {
                return null;
            }
            return mPersistenceService.Load<AssetSettingsModel>(baseFile);
        }

        private AssetSettingsModel GetSettingsForProject(bool initializeIfMissing)
        {
            // With initializeIfMissing true, a first read creates an empty model, stores it and
            // saves the workspace settings so later calls find the key. With it false, null is
            // returned and nothing is written.
            if (!mWorkspaceSettingsService.HasSetting(PROJECT_ASSET_SETTINGS))
            {
                if (!initializeIfMissing)
                {
                    return null;
                }
                AssetSettingsModel assetSettingsModel = new AssetSettingsModel();
                mWorkspaceSettingsService.SetSettingValue(PROJECT_ASSET_SETTINGS, assetSettingsModel);
                mWorkspaceSettingsService.Save();
                return assetSettingsModel;
            }
            return mWorkspaceSettingsService.GetSettingValue<AssetSettingsModel>(PROJECT_ASSET_SETTINGS);
        }

        private void SaveSettingsForAsset(string id, AssetSettingsModel settings)
        {
            // Passing false registers the settings dependency if it is missing, without writing a
            // default model, since the given settings are saved right after.
            string baseFile = GetSettingsFile(id, false);
            mPersistenceService.Save(baseFile, settings);
        }

        private void SaveSettingsForProject(AssetSettingsModel settings)
        {
            mWorkspaceSettingsService.SetSettingValue(PROJECT_ASSET_SETTINGS, settings);
            mWorkspaceSettingsService.Save();
        }

        /// <summary>
        /// Resolves the settings file path for an asset id and throws ApplicationException when the
        /// index has no file or no path for it. An existing dependency is returned as is. Otherwise
        /// a new dependency is registered even when initializeIfMissing is false, and a default
        /// model is written to it only when initializeIfMissing is true.
        /// </summary>
        private string GetSettingsFile(string id, bool initializeIfMissing)
        {
            FileInformation assetFile = mWorkspaceIndexService.GetFileById(id);
            string assetFilePath = assetFile?.Path;
            if (string.IsNullOrEmpty(assetFilePath))
            {
                throw new ApplicationException("File is not found for " + id);
            }
            string settingsFilePath = mWorkspaceFileDependencyService.GetDependency(assetFilePath, ASSET_SETTINGS);
            if (string.IsNullOrEmpty(settingsFilePath))
            {
                settingsFilePath = mWorkspaceFileDependencyService.AddDependency(assetFilePath, ASSET_SETTINGS);

                //This is needed for project assets added by an older versions of studio and had no settings file.
                if (initializeIfMissing)
                {
                    mPersistenceService.Save(settingsFilePath, new AssetSettingsModel());
                }
            }
            return settingsFilePath;
        }
    }
}
