/*
 * Contract shared by initializers that turn a packaged item path into an AssetItemInfo.
 */
using Torrovio.Deployment.Design.Services;

namespace Torrovio.Deployment.Design.AssetFileInitializers;

public interface IAssetFileInitializer
{
    AssetItemInfo InitializeFile(IAssetReader reader, string assetFile, string itemFile, string assetDir, string projectDir);
}
