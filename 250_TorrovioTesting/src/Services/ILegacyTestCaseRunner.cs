using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Runs a legacy test automation (one whose entry point is marked as a unit test).
    /// </summary>
    public interface ILegacyTestCaseRunner
    {
        TestCaseRunResult Run(ComponentIdentity automationId, IRuntime runtime);
    }
}
