using System;
using System.IO;
using System.Linq;
using Torrovio.Deployment;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The assets the studio offers (the deployment designer's AssetDownloadFactory, which the Assets dialog and the asset manager's update check
    /// ask) when it is not connected to a server and its Shell configuration names an asset folder: those of the folder.
    /// </summary>
    public class StudioAssetDownloadTests
    {
        [Fact]
        public void OfflineTheAssetFolderListsItsAssetsAndVersionsAndDownloadsThem() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.DownloadFromTheAssetFolder));
    }

    internal partial class StudioStart
    {
        public void DownloadFromTheAssetFolder()
        {
            var folder = Path.Combine(mTemp, "assets");
            Directory.CreateDirectory(folder);
            WriteShellConfiguration("{\"Shell\":{\"pluginAssembly\":\"Torrovio.Product.dll\",\"assetPath\":\"" + folder + "\"}}");
            Start();
            // two versions of one asset, as the studio's asset creation writes them
            string Write(string file, Version version)
            {
                var path = Path.Combine(folder, file + DeploymentConsts.ASSET_EXTENSION);
                using (mContainer.GetInstance<IPackageCreatorFactory>().GetCreator(path, new DeploymentInfo
                {
                    Id = "Automator-invoices", Name = "Invoices", Path = folder, PackageType = PackageType.Asset, DeploymentVersion = version, RuntimeVersion = new Version(25, 1, 0, 0)
                }))
                {
                }
                return path;
            }
            var first = Write("Invoices", new Version(1, 0));
            Write("Invoices 1.1", new Version(1, 1));

            var service = mContainer.GetInstance<IAssetDownloadFactory>().CreateDownloadService();
            Assert.True(service.GetAssets(new[] { "25.1" }, out var assets, out _));
            var asset = Assert.Single(assets);
            Assert.Equal(("invoices", "Invoices", "1.1", "Asset"), (asset.PackageId, asset.PackageName, asset.PackageVersion, asset.PackageType));
            Assert.True(service.GetAssets(new[] { "24.2" }, out assets, out _));
            Assert.Empty(assets);
            Assert.True(service.GetAssetVersions("invoices", out var versions, out _));
            Assert.Equal(new[] { "1.0", "1.1" }, versions.Select(v => v.PackageVersion).OrderBy(v => v));

            var download = Path.Combine(mTemp, "Invoices" + DeploymentConsts.ASSET_EXTENSION);
            Assert.True(service.DownloadAsset("invoices", "1.0", "Invoices", download, "Asset", out var error));
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(download));
            Assert.False(service.DownloadAsset("payments", "1.0", "Payments", download, "Asset", out error));
            Assert.Equal($"The asset folder {folder} holds no version 1.0 of asset payments", error);
        }
    }
}
