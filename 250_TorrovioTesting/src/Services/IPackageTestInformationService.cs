using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Gathers the tests of a package.
    /// </summary>
    public interface IPackageTestInformationService
    {
        /// <summary>
        /// Gets the package's test case sets and, with <paramref name="includeLegacyTests"/>, its legacy test automations.
        /// </summary>
        ProjectTestInformation GetTestInformation(IRuntime runtime, IRuntimePackage runtimePackage, bool includeLegacyTests);
    }
}
