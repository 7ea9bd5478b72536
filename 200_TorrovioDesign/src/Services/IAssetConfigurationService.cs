/*
 * Reports whether assets are configured and supplies the asset path.
 */
namespace Torrovio.Design.Services
{
    public interface IAssetConfigurationService
    {
        bool IsConfigured();
        string GetAssetPath();
    }
}
