using System.Collections.Generic;
using System.Linq;
using RaltaRix.Server;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// The assets of the asset folder the shell configuration names (<see cref="IAssetConfigurationService"/>): each asset
/// package there is one version of the asset its manifest names, offered under the id the asset manager gives it (the part
/// after its repository's name); the asset list holds each asset of the studio versions asked at its latest version.
/// </summary>
[Service(typeof(ILocalAssetDownloadService), ServiceType.Singleton, SupportedContainers.Studio)]
public class LocalAssetDownloadService : ILocalAssetDownloadService
{
    private readonly IAssetConfigurationService mAssetConfigurationService;
    private readonly IDirectoryService mDirectoryService;
    private readonly IFileService mFileService;
    private readonly IPackageLoader mPackageLoader;

    public LocalAssetDownloadService(IAssetConfigurationService assetConfigurationService, IDirectoryService directoryService,
        IFileService fileService, IPackageLoader packageLoader)
    {
        mAssetConfigurationService = assetConfigurationService;
        mDirectoryService = directoryService;
        mFileService = fileService;
        mPackageLoader = packageLoader;
    }

    public string GetDescription()
    {
        return "Local assets";
    }

    public bool GetAssets(IEnumerable<string> robotStudioVersions, out IEnumerable<PackageAsset> assets, out string errorMessage)
    {
        assets = Packages().Where(p => robotStudioVersions.Contains(p.Manifest.RuntimeVersion.ToString(2)))
            .GroupBy(p => p.Id).Select(g => g.OrderByDescending(p => p.Manifest.Version).First())
            .Select(p => new PackageAsset
            {
                PackageId = p.Id,
                PackageName = p.Manifest.Name,
                PackageType = p.Manifest.PackageType.ToString(),
                Description = string.Empty,
                PackageVersion = p.Manifest.Version.ToString(),
                RuntimeVersion = p.Manifest.RuntimeVersion.ToString()
            }).ToList();
        errorMessage = string.Empty;
        return true;
    }

    public bool GetAssetVersions(string packageId, out IEnumerable<PackageAssetVersion> assetVersions, out string errorMessage)
    {
        assetVersions = Packages().Where(p => p.Id == packageId).Select(p => new PackageAssetVersion
        {
            PackageId = p.Id,
            PackageName = p.Manifest.Name,
            PackageType = p.Manifest.PackageType.ToString(),
            PackageVersion = p.Manifest.Version.ToString(),
            RuntimeVersion = p.Manifest.RuntimeVersion.ToString()
        }).ToList();
        errorMessage = string.Empty;
        return true;
    }

    public bool DownloadAsset(string packageId, string packageVersion, string packageName, string filePath, string assetType, out string errorMessage)
    {
        var package = Packages().FirstOrDefault(p => p.Id == packageId && p.Manifest.Version.ToString() == packageVersion);
        if (package.File == null)
        {
            errorMessage = $"The asset folder {mAssetConfigurationService.GetAssetPath()} holds no version {packageVersion} of asset {packageId}";
            return false;
        }

        errorMessage = string.Empty;
        return mFileService.CopyFile(package.File, filePath, true);
    }

    // the asset packages of the asset folder: their files, manifests and asset ids
    private IEnumerable<(string File, PackageManifest Manifest, string Id)> Packages()
    {
        foreach (var file in mDirectoryService.GetFiles(mAssetConfigurationService.GetAssetPath(), "*" + DeploymentConsts.ASSET_EXTENSION, false))
        {
            if (mPackageLoader.TryLoadPackage(file, out var package))
            {
                using (package)
                {
                    var manifest = package.GetManifest(true);
                    var id = manifest.Id.Split('-');
                    yield return (file, manifest, id.Length == 2 ? id[1] : manifest.Id);
                }
            }
        }
    }
}
