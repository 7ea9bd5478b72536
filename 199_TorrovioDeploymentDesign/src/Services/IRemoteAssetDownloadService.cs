namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// Downloads assets from the connected Robot Manager server.
/// </summary>
public interface IRemoteAssetDownloadService : IAssetDownloadService
{
}
