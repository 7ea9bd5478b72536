using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Models;
using System.Reflection;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to get information for given automation.
    /// </summary>
    public interface ITestAutomationInformationService
    {
        /// <summary>
        /// Gets the entry point.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <returns>The MethodInfo instance.</returns>
        MethodInfo GetEntryPoint(ComponentIdentity automationId);
    }
}
