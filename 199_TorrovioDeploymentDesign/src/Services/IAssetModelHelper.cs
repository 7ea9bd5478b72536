/*
 * Maps PackageAsset and PackageAssetVersion records to AssetItemModel and AssetVersionItemModel
 * instances, one model per record.
 */
using RaltaRix.Server;

using Torrovio.Deployment.Design.Contributors;
using Torrovio.Deployment.Design.Models;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetModelHelper
{
    AssetItemModel CreateModel(PackageAsset packageAsset);
    AssetVersionItemModel CreateVersionModel(PackageAssetVersion packageAssetVersion);
}
