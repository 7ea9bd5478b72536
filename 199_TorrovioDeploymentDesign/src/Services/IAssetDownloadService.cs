/*
 * Contract for listing package assets for given robotStudioVersions, listing the versions of one
 * package and downloading a single version to filePath. Each query reports failure by returning
 * false with errorMessage.
 */
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

using RaltaRix;
using RaltaRix.Server;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetDownloadService
{
    string GetDescription();

    bool GetAssets(IEnumerable<string> robotStudioVersions, out IEnumerable<PackageAsset> assets, out string errorMessage);

    bool GetAssetVersions(string packageId, out IEnumerable<PackageAssetVersion> assetVersions, out string errorMessage);

    bool DownloadAsset(string packageId, string packageVersion, string packageName, string filePath, string assetType, out string errorMessage);
}
