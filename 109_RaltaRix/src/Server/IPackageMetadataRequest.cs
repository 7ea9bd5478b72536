/*
 * Builds a package metadata request from environments, automations with their parameters and
 * adapters, and package-level adapters.
 */
namespace RaltaRix.Server
{
    public interface IPackageMetadataRequest
    {
        /// <summary>
        /// Returns an IPackageEnvironmentMetadata to which that environment's overrides are then
        /// added.
        /// </summary>
        IPackageEnvironmentMetadata AddEnvironment(string environmentId, string environmentName);
        void AddAutomation(string name, string id, string description);
        /// <summary>
        /// Parameters and automation adapters refer to their automation by automationName, the name
        /// passed to AddAutomation.
        /// </summary>
        void AddAutomationParameter(string automationName, bool isInput, string parameterName, string parameterAlias, string parameterType);
        void AddAutomationAdapter(string automationName, string adapterFriendlyName, string adapterType);
        void AddPackageAdapter(string adapterFriendlyName, string adapterType);
    }
}
