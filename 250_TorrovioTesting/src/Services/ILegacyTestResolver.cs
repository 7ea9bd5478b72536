using RaltaRix.Design;
using System.Collections.Generic;
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Finds the legacy test automations of a package and automations by name.
    /// </summary>
    public interface ILegacyTestResolver
    {
        /// <summary>
        /// Gets the ids of the package's automations that are unit tests.
        /// </summary>
        IEnumerable<ComponentIdentity> GetTestIds(IRuntime runtime, IRuntimePackage runtimePackage);

        /// <summary>
        /// Gets the id of the package's automation of that name (with <paramref name="isLegacy"/>, only one whose
        /// entry point takes no parameters), or null.
        /// </summary>
        ComponentIdentity GetStartupId(IRuntime runtime, IRuntimePackage runtimePackage, string startupAutomationName, bool isLegacy);
    }
}
