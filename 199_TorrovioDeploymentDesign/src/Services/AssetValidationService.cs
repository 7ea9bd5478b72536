/*
 * Checks that an asset package's contents do not clash with what the workspace already holds
 * before the asset is added to the current project. IsValidAsset loads the package and picks a
 * check by manifest type. A plain asset is compared file by file against the workspace index by
 * file id. A project asset is walked recursively: nested asset packages are loaded from the
 * parent's bytes, a package that is the current project itself is rejected, and each script's
 * component id is compared with the index. Every check returns false with a formatted message on
 * the first conflict. A package that cannot be loaded is logged and treated as valid.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Deployment.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System.Linq;
using System.IO;
using System;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to validate that asset will not cause rule conflict with the current project.
    /// </summary>
    [Service(typeof(IAssetValidationService), ServiceType.Singleton, SupportedContainers.All)]
    public class AssetValidationService : IAssetValidationService
    {
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly ILogger mLogger;
        private readonly IPackageLoader mPackageLoader;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IEnumService mEnumService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAssetManager mAssetManager;
        private readonly IAssetSettingsService mAssetSettingsService;

        /// <summary>
        /// Optional fourth argument of DUPLICATE_ADAPTER_ERROR; with parent asset "Core" it becomes
        /// " within asset 'Core'".
        /// </summary>
        private const string DUPLICATE_ASSET_MESSAGE_PART = " within asset '{0}'";
        /// <summary>
        /// Placeholders: {0} is the asset being added, {1} and {4} are the lowercased file type
        /// description, {2} is the conflicting file or script name, and {3} is empty or the
        /// within-asset part.
        /// </summary>
        private const string DUPLICATE_ADAPTER_ERROR = "The asset '{0}' contains {1} '{2}', which is already present in the current project{3}. An {4} cannot be added to a project twice.";
        private const string DUPLICATE_PROJECT_ERROR = "The asset '{0}' contains the local project. A project cannot use itself as an asset.";
        private const string DUPLICATE_ID_ERROR = "Existing file conflicts with this asset. You must delete '{0}' before you can add this asset.";

        public AssetValidationService(IDesignComponentHelperService designComponentHelperService, ILogger logger, IPackageLoader packageLoader, IProjectInformationService projectInformationService, IFileSupportService fileSupportService, IEnumService enumService, IWorkspaceIndexService workspaceIndexService, IAssetManager assetManager, IAssetSettingsService assetSettingsService)
        {
            mDesignComponentHelperService = designComponentHelperService;
            mLogger = logger;
            mPackageLoader = packageLoader;
            mProjectInformationService = projectInformationService;
            mFileSupportService = fileSupportService;
            mEnumService = enumService;
            mWorkspaceIndexService = workspaceIndexService;
            mAssetManager = assetManager;
            mAssetSettingsService = assetSettingsService;
        }

        /// <summary>
        /// Validates that asset will not cause a conflict with current project.
        /// </summary>
        /// <param name="assetFile">The asset file to validate.</param>
        /// <param name="errorMessage">Output error message</param>
        /// <returns>True for success or false for fail.</returns>
        public bool IsValidAsset(string assetFile, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(assetFile))
            {
                throw new ArgumentNullException(nameof(assetFile));
            }

            errorMessage = null;
            IRuntimePackage assetPackage = null;

            try
            {
                var parentAssetsFolder = mAssetManager.GetAssetsFolder();
                // The root package is loaded here only to read its manifest type, and a package
                // that fails to load is not reported as a conflict. For project assets,
                // IsValidProjectAsset loads the file again and disposes that second instance
                // itself.
                if (!TryLoadPackage(assetFile, parentAssetsFolder, null, out assetPackage))
                {
                    return true;
                }

                var manifest = assetPackage.GetManifest(true);
                switch (manifest.PackageType)
                {
                    case PackageType.Asset:
                        return IsValidSimpleAsset(assetFile, manifest, out errorMessage);
                    case PackageType.Project:
                        return IsValidProjectAsset(assetFile, parentAssetsFolder, null, assetFile, manifest.Id, out errorMessage);
                    default:
                        return true;
                }
            }
            finally
            {
                // The finally block releases the package on every return path, including after the
                // type-specific checks.
                assetPackage?.Dispose();
            }
        }

        /// <summary>
        /// Loads a top-level package from disk when parentPackage is null. Otherwise it loads a
        /// nested package stored as binary content inside parentPackage, wrapping the bytes in a
        /// MemoryStream and using the combined folder as the load location. It returns false and
        /// logs when no package results, which includes nested bytes that are missing.
        /// </summary>
        private bool TryLoadPackage(string assetFile, string parentAssetsFolder, IRuntimePackage parentPackage, out IRuntimePackage currentAssetPackage)
        {
            currentAssetPackage = null;
            // If assetFile is rooted, Path.Combine returns assetFile unchanged. The value serves
            // as the load folder for nested packages and as the name in the failure log.
            var currentAssetsFolder = Path.Combine(parentAssetsFolder, assetFile);

            if (parentPackage == null)
            {
                mPackageLoader.TryLoadPackage(assetFile, out currentAssetPackage);
            }
            else
            {
                if (parentPackage.TryGetBinaryContent(assetFile, out byte[] assetPackageBytes))
                {
                    bool success = false;
                    MemoryStream ms = null;
                    try
                    {
                        ms = new MemoryStream(assetPackageBytes);
                        success = mPackageLoader.TryLoadPackage(ms, currentAssetsFolder, out currentAssetPackage);
                    }
                    finally
                    {
                        // The stream is disposed only when loading fails; after a successful load
                        // this method leaves it undisposed.
                        if (!success)
                        {
                            ms?.Dispose();
                            ms = null;
                        }
                    }
                }
            }

            if (currentAssetPackage == null)
            {
                mLogger.LogError<AssetValidationService>(StudioLoggerConsts.STUDIO, $"Failed to load asset package for '{currentAssetsFolder}'.");
                return false;
            }

            return true;
        }

        private bool IsValidSimpleAsset(string assetFile, PackageManifest manifest, out string errorMessage)
        {
            errorMessage = null;

            // Manifest entries are mapped into the folder the asset would occupy, the assets
            // folder plus the asset name without extension, only so each can be classified by
            // type. Example: an entry "Config/app" of asset Billing maps to <assets
            // folder>/Billing/Config/app. File types not listed in the switch are never checked.
            var assetsFolder = Path.Combine(mAssetManager.GetAssetsFolder(), Path.GetFileNameWithoutExtension(assetFile));

            foreach (var file in manifest.Files)
            {
                var fileFullPath = Path.Combine(assetsFolder, file.File);
                FileInformation duplicateFile = null;

                switch (mFileSupportService.GetFileType(fileFullPath))
                {
                    case KnownFileType.Configuration:
                    case KnownFileType.Code:
                        // if project properties or script found
                        duplicateFile = mWorkspaceIndexService.GetFilesById(file.Id).FirstOrDefault(
                        matchingFile => !IsFileFromSameAsset(matchingFile, manifest.Id));
                        break;
                    case KnownFileType.AutomationSet:
                        // if asset smart util found
                        duplicateFile = mWorkspaceIndexService.GetFilesById(file.Id).FirstOrDefault(
                            matchingFile => !mAssetManager.IsProjectAssetItem(matchingFile.Path) &&
                                            !IsFileFromSameAsset(matchingFile, manifest.Id));
                        break;

                }

                if (duplicateFile != null)
                {
                    // find conflicting asset name if it exists
                    var rootAssetPath = mAssetManager.GetRootAsset(new ComponentIdentity(duplicateFile.Id));
                    // When the duplicate belongs to no asset, the duplicate file's own name is
                    // reported instead; for example, a file Login with no root asset is reported
                    // as 'Login'.
                    var assetName = Path.GetFileNameWithoutExtension(string.IsNullOrWhiteSpace(rootAssetPath) ? duplicateFile.Path : rootAssetPath);

                    errorMessage = string.Format(
                                DUPLICATE_ID_ERROR,
                                assetName);
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// True only when the asset manager knows an asset for the file and that asset's manifest
        /// id equals the one being validated; files outside any asset give false.
        /// </summary>
        private bool IsFileFromSameAsset(FileInformation fileInfo, string manifestId)
        {
            var assetInfo = mAssetManager.GetAssetInfo(fileInfo.Path);
            return assetInfo != null && assetInfo.ManifestId == manifestId;
        }

        /// <summary>
        /// Recursively checks a project asset and every asset package nested in it. rootAssetFile
        /// and rootAssetId stay fixed through the recursion, so messages name the asset being added
        /// and matches that this same root installed earlier are ignored. parentPackage is null
        /// only for the top-level call.
        /// </summary>
        private bool IsValidProjectAsset(string assetFile, string parentAssetsFolder, IRuntimePackage parentPackage, string rootAssetFile, string rootAssetId, out string errorMessage)
        {
            errorMessage = null;
            IRuntimePackage currentAssetPackage = null;

            try
            {
                if (!TryLoadPackage(assetFile, parentAssetsFolder, parentPackage, out currentAssetPackage))
                {
                    return true;
                }

                var manifest = currentAssetPackage.GetManifest(true);
                var currentAssetsFolder = Path.Combine(parentAssetsFolder, Path.GetFileNameWithoutExtension(assetFile));

                // A package that is not a project is accepted without inspecting its files,
                // whether it is top-level or nested.
                if (manifest.PackageType != PackageType.Project)
                {
                    return true;
                }

                // check if this is an exported version of the original project
                AssetSettingsModel oldProject = mAssetSettingsService.GetSettings(mProjectInformationService.ProjectId);
                // A package is refused when its id equals the project id or the AssetId stored in
                // the project's own asset settings. GetSettings with the project id reads the
                // workspace settings and, by default, creates and saves empty settings if none
                // exist.
                if (manifest.Id == mProjectInformationService.ProjectId ||
                    oldProject?.AssetId == manifest.Id )
                {
                    var assetName = Path.GetFileNameWithoutExtension(rootAssetFile);
                    errorMessage = string.Format(
                        DUPLICATE_PROJECT_ERROR,
                        assetName);
                    return false;
                }

                // Nested assets are looked for in this project's asset import subfolder, which
                // becomes the parent folder of the recursive call. Their bytes are still read from
                // currentAssetPackage by manifest path.
                var subAssetsFolder = Path.Combine(currentAssetsFolder, DeploymentConsts.ASSET_IMPORT_DIRECTORY);
                foreach (var file in manifest.Files.Select(f => f.File))
                {
                    var currentFileFullPath = Path.Combine(currentAssetsFolder, file);
                    if (mAssetManager.IsAssetPackage(currentFileFullPath))
                    {
                        // The recursion writes the same errorMessage out variable, so the first
                        // nested conflict is passed unchanged up every level.
                        if (!IsValidProjectAsset(file, subAssetsFolder, currentAssetPackage, rootAssetFile, rootAssetId, out errorMessage))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var fileType = mFileSupportService.GetFileType(currentFileFullPath);
                        switch (fileType)
                        {
                            case KnownFileType.Code://only scripts will generate conflicts
                                // A script that cannot be read or parsed is logged and skipped
                                // rather than failing validation.
                                if (!currentAssetPackage.TryGetTextContent(file, out var content))
                                {
                                    mLogger.LogError<AssetValidationService>(StudioLoggerConsts.STUDIO, $"Failed to read '{currentFileFullPath}'.");
                                    continue;
                                }

                                if (!mDesignComponentHelperService.TryParseFileComponentId(content, out var componentIdentity, out var ids))
                                {
                                    mLogger.LogError<AssetValidationService>(StudioLoggerConsts.STUDIO, $"Failed to retrieve Id from '{currentFileFullPath}'. {ids}");
                                    continue;
                                }

                                // The parsed component identity, as a string, is the lookup key
                                // into the workspace index; when there is no match, this script
                                // causes no conflict.
                                var matchingFile = mWorkspaceIndexService.GetFileById(componentIdentity.ToString());
                                if (matchingFile != null)
                                {
                                    var rootAssetPath = mAssetManager.GetRootAsset(componentIdentity);
                                    // A match is excused only when its root asset's manifest id
                                    // equals the id of the asset being added.
                                    if (!string.IsNullOrWhiteSpace(rootAssetPath))
                                    {
                                        var assetInfo = mAssetManager.GetAssetInfo(rootAssetPath);
                                        if (assetInfo != null && assetInfo.ManifestId == rootAssetId)
                                        {
                                            //if this asset has been implicitly added earlier, ignore the error.
                                            //meant, for nested assets and smart utils import asset
                                            continue;
                                        }
                                    }
                                    var knownFileType = mEnumService.GetDescription(fileType).ToLower();
                                    var assetName = Path.GetFileNameWithoutExtension(rootAssetFile);
                                    // A match outside any asset is reported by the existing file's
                                    // name, with an empty within-asset part. Example: adding
                                    // Billing whose script clashes with the project script Login
                                    // yields "The asset 'Billing' contains <type> 'Login', which
                                    // is already present in the current project. An <type> cannot
                                    // be added to a project twice."
                                    if (string.IsNullOrWhiteSpace(rootAssetPath))
                                    {
                                        var fileName = Path.GetFileNameWithoutExtension(matchingFile.Path);
                                        errorMessage = string.Format(
                                            DUPLICATE_ADAPTER_ERROR,
                                            assetName,
                                            knownFileType,
                                            fileName,
                                            string.Empty,
                                            knownFileType);
                                        return false;
                                    }

                                    // A match inside another asset is reported by the incoming
                                    // script's name plus " within asset '<root asset name>'".
                                    var parentAssetName = Path.GetFileNameWithoutExtension(rootAssetPath);
                                    var assetNamePart = string.Format(DUPLICATE_ASSET_MESSAGE_PART, parentAssetName);

                                    //check for script name conflicts
                                    var ruleName = Path.GetFileNameWithoutExtension(currentFileFullPath);
                                    errorMessage = string.Format(
                                        DUPLICATE_ADAPTER_ERROR,
                                        assetName,
                                        knownFileType,
                                        ruleName,
                                        assetNamePart,
                                        knownFileType);
                                    return false;
                                }
                                break;
                        }
                    }
                }

                return true;
            }
            finally
            {
                // Each recursion level disposes only the package it loaded itself.
                currentAssetPackage?.Dispose();
            }
        }
    }
}
