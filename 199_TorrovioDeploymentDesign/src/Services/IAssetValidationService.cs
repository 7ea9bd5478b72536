/*
 * Checks whether an asset file is valid, giving errorMessage when it is not.
 */
using Torrovio.Deployment.Design.Contributors;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetValidationService
{
    bool IsValidAsset(string assetFile, out string errorMessage);
}
