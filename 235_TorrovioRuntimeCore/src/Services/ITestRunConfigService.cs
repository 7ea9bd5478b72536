namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Defines a method for retrieving the Test Run Configuration information
    /// passed to V2 (REST only) runtime instances via JSON.
    /// </summary>
    public interface ITestRunConfigService
    {
        /// <summary>
        /// Retrieves the Test Run Configuration information.
        /// </summary>
        TestRunConfig Configuration { get; }
    }
}
