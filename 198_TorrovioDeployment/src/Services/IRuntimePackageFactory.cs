using System.IO;

namespace Torrovio.Deployment.Services
{
    /// <summary>
    /// Represents the runtime package factory interface.
    /// </summary>
    public interface IRuntimePackageFactory
    {
        /// <summary>
        /// Gets the runtime package instance. If a non-null instance is returned, then caller is expected to dispose the instance once usage is complete.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="packagePath">Path to the package.</param>
        /// <param name="stream">Stream containing the package.</param>
        /// <returns></returns>
        IRuntimePackage Create(string packageName, string packagePath, Stream stream);
    }
}
