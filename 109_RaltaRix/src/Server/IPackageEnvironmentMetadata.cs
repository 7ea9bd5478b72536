/*
 * Collects property overrides for one environment, each addressed by design component, component
 * and property names.
 */
namespace RaltaRix.Server
{
    public interface IPackageEnvironmentMetadata
    {
        void AddOverride(string designComponentName, string componentName, string propertyName, string propertyValue);
    }
}
