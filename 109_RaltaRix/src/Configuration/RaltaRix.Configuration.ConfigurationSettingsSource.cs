/*
 * Sources a configuration setting can come from: ambient, runtime, common or analytics.
 */
namespace RaltaRix.Configuration;

public enum ConfigurationSettingsSource
{
    Ambient,
    Runtime,
    Common,
    Analytics
}
