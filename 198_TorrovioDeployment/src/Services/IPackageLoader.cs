/*
 * Contract for opening a package from a URI or a stream into an IRuntimePackage, reporting failure
 * through a false result.
 */
namespace Torrovio.Deployment.Services
{
    public interface IPackageLoader
    {
        bool TryLoadPackage(string packageUri, out IRuntimePackage runtimePackage);

        bool TryLoadPackage(string packageUri, out IRuntimePackage runtimePackage, out string error);

        bool TryLoadPackage(System.IO.Stream stream, string packageUri, out IRuntimePackage runtimePackage);

        bool IsValidPackage(string packageUri);
    }
}
