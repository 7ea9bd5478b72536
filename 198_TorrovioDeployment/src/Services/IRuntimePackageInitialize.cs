using System.IO;

namespace Torrovio.Deployment.Services
{
    /// <summary>
    /// Represents the runtime package initialization interface.
    /// </summary>
    public interface IRuntimePackageInitialize
    {
        /// <summary>
        /// Initializes the runtime package.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="packagePath">Package path.</param>
        /// <param name="stream">Stream containing the package.</param>
        void Initialize(string packageName, string packagePath, Stream stream);
    }
}
