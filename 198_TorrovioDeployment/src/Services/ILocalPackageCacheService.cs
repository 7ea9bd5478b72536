/*
 * Contract for mapping a package location to a per-user package location.
 */
namespace Torrovio.Deployment.Services
{
    public interface ILocalPackageCacheService
    {
        string GetUserPackageLocation(string packageLocation);
    }
}
