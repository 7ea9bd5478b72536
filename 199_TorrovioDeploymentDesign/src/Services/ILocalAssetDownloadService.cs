namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// Downloads assets from the asset folder of the shell configuration (see <see cref="IAssetConfigurationService"/>).
/// </summary>
public interface ILocalAssetDownloadService : IAssetDownloadService
{
}
