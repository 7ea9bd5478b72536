/*
 * Holds the test run configuration for the unattended runtime; Configuration stays null until
 * Initialize sets it, and a later Initialize replaces it.
 */
using Torrovio.RaltaRix;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(ITestRunConfigService), ServiceType = ServiceType.External, SupportedContainers = SupportedContainers.RuntimeUnattended)]
    public class TestRunConfigService : ITestRunConfigService, ITestRunConfigInitialize
    {
        public void Initialize(TestRunConfig configuration)
        {
            Configuration = configuration;
        }

        public TestRunConfig Configuration { get; private set; }
    }
}
