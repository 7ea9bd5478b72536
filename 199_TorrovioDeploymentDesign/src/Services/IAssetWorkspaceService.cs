/*
 * Looks up the workspace FileInformation that belongs to an asset id.
 */
using Torrovio.Core.Shared;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetWorkspaceService
{
    FileInformation GetFileByAssetId(string assetId);
}
