/*
 * Sends asset packages and their metadata to the package upload service. Each method loads the
 * package from disk, reads its manifest and derives a package type label. Project packages are
 * labelled project assets, ids passing the StartsWithIgnoreCase test against "AutomationSet" are
 * labelled automation sets, and everything else is labelled an automation. UploadPackage sends the
 * file along with that label in a metadata dictionary. UploadMetadata sends only manifest fields
 * plus a comment and the joined version history. A package that cannot be loaded yields false and
 * an error message rather than an exception.
 */
using RaltaRix;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to interact with Build service for assets.
    /// </summary>
    [Service(typeof(IAssetUploadService), ServiceType.Singleton, SupportedContainers.All)]
    public class AssetUploadService : IAssetUploadService
    {
        private readonly IPackageUploadService mPackageUploadService;
        private readonly IPackageLoader mPackageLoader;
        public AssetUploadService(
            IPackageUploadService packageUploadService,
            IPackageLoader packageLoader)
        {
            mPackageUploadService = packageUploadService;
            mPackageLoader = packageLoader;
        }

        /// <summary>
        /// Uploads a file package to build service.
        /// </summary>
        /// <param name="packagePath">The path to package file to upload.</param>
        public bool UploadPackage(string packagePath, out string errorMessage, out int statusCode)
        {
            if (string.IsNullOrWhiteSpace(packagePath))
            {
                throw new ArgumentNullException(nameof(packagePath));
            }

            // A load failure is reported through the out values, with -1 as the status code to
            // mark a local failure before any upload was attempted.
            if (!mPackageLoader.TryLoadPackage(packagePath, out var package))
            {
                errorMessage = "Failed to load package from path: " + packagePath;
                statusCode = -1;
                return false;
            }

            var manifest = package.GetManifest(true);

            // Example: a manifest of type Asset with Id "AutomationSet.Billing" is labelled as an
            // automation set, while the same type with Id "Billing" is labelled as an automation.
            var knownPackageType = manifest.PackageType == PackageType.Project ?
                KnownFileType.ProjectAsset.GetEnumDescription() :
                manifest.Id.StartsWithIgnoreCase("AutomationSet") ?
                    KnownFileType.AutomationSet.GetEnumDescription() :
                    KnownFileType.Automation.GetEnumDescription();

            // package_base_version is null when the manifest has no base version. The binary type
            // constant is the same one UploadMetadata sends.
            var meta = new Dictionary<string, string>() {
                { "package_type", knownPackageType},
                { "package_base_version", manifest.BasedOnVersion?.ToString()},
                { "package_binary_type", DeploymentConsts.BINARY_TYPE_PEGAASSET }
            };

            // Name, asset extension, id and version identify the stored package, and the out
            // values come straight from the upload service.
            return mPackageUploadService.UploadPackage(
                packagePath,
                manifest.Name,
                DeploymentConsts.ASSET_EXTENSION,
                manifest.Id,
                manifest.Version.ToString(),
                meta,
                out errorMessage,
                out statusCode);
        }

        /// <inheritdoc />
        public bool UploadMetadata(string packagePath, string comment, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(packagePath))
            {
                throw new ArgumentNullException(nameof(packagePath));
            }

            // Unlike UploadPackage, this method reports no status code; a load failure only sets
            // the message and returns false.
            if (!mPackageLoader.TryLoadPackage(packagePath, out var package))
            {
                errorMessage = "Failed to load package from path: " + packagePath;
                return false;
            }

            var manifest = package.GetManifest(true);

            var knownPackageType = manifest.PackageType == PackageType.Project ?
                KnownFileType.ProjectAsset.GetEnumDescription() :
                manifest.Id.StartsWithIgnoreCase("AutomationSet") ?
                    KnownFileType.AutomationSet.GetEnumDescription() :
                    KnownFileType.Automation.GetEnumDescription();

            // The version history is flattened into one comma-separated string; for example,
            // versions 1.0 and 1.1 become "1.0,1.1", and an empty history gives an empty string.
            var versionHistory = string.Join(",", manifest.VersionHistory);

            return mPackageUploadService.UploadPackageMetadata(
                manifest.Name,
                manifest.Id,
                knownPackageType,
                manifest.Version.ToString(),
                comment,
                versionHistory,
                manifest.BasedOnVersion?.ToString(),
                DeploymentConsts.BINARY_TYPE_PEGAASSET,
                out errorMessage);
        }
    }
}
