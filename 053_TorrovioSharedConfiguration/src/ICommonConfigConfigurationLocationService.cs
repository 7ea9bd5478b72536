/*
 * Contract for reading the configured location, plus any absolute directory, from common config.
 */
namespace Torrovio.Shared.Configuration
{
    public interface ICommonConfigConfigurationLocationService
    {
        bool GetConfigurationLocation(out ConfigurationLocation? configurationLocation);

        bool GetConfigurationLocation(out ConfigurationLocation? configurationLocation, out string? path);
    }
}
