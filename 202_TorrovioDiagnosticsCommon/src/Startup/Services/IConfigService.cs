namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Provides methods for working with Robotics configuration files.
/// </summary>
public interface IConfigService
{
    /// <summary>
    /// The Robotics Configuration folder location (can be null if not specified).
    /// </summary>
    string? ConfigurationLocation { get; }

    /// <summary>
    /// The Robotics Configuration file name (not path).
    /// </summary>
    string ConfigurationFileName { get; }

    /// <summary>
    /// Retrieves configuration setting values from an internal AppSettings (name|value) pair configuration section.
    /// </summary>
    /// <param name="sectionName">The name of the AppSettings (name|value) pair configuration section.</param>
    /// <returns>Returns a string dictionary of configuration setting names and values.</returns>
    Dictionary<string, string> GetAppSettingsSection(string sectionName);

    /// <summary>
    /// Retrieves configuration setting values from an internal, custom RkiConfigurationSection configuration section.
    /// </summary>
    /// <param name="sectionName">The name of the RkiConfiguration configuration section.</param>
    /// <returns>Returns a string dictionary of configuration setting names and values.</returns>
    Dictionary<string, string>? GetConfigSection(string sectionName);

    /// <summary>
    /// Retrieves configuration setting values from an internal, custom RkiConfigurationSection configuration section
    /// associated with a specific service name.
    /// </summary>
    /// <param name="serviceName">Root configuration service name to retrieve configuration settings from.</param>
    /// <returns>Returns a string dictionary of configuration setting names and values.</returns>
    Dictionary<string, string> GetConfigServiceSettings(string serviceName);

    /// <summary>
    /// Sets the value of configuration property for the folder location type based on it's current value.
    /// </summary>
    /// <param name="setting">The configuration setting.</param>
    /// <param name="value">The configuration setting folder value/location.</param>
    /// <returns>The expanded folder location or NULL.</returns>
    string? ResolveFolderLocation(string? setting, string? value);

    /// <summary>
    /// Updates a Robotics configuration setting for a configuration section with name/value pairs.
    /// </summary>
    /// <param name="sectionName">The name of the AppSetting configuration section.</param>
    /// <param name="sectionKeyName">The name of the section setting key.</param>
    /// <param name="sectionSettingsNameValuePair">A dictionary of key/value pairs to be added/updated in the configuration setting.</param>
    /// <returns>Returns TRUE if the configuration setting was successfully updated.</returns>
    bool UpdateRoboticsConfigurationSetting(string sectionName, string sectionKeyName, Dictionary<string, string> sectionSettingsNameValuePair);

    /// <summary>
    /// Updates a Robotics configuration setting for a service with name/value pairs.
    /// </summary>
    /// <param name="serviceName">Root configuration service name to update configuration settings.</param>
    /// <param name="serviceSettingsNameValuePair">A dictionary of key/value pairs to be added/updated in the configuration setting.</param>
    /// <returns>Returns TRUE if the configuration setting was successfully updated.</returns>
    bool UpdateRoboticsConfigurationServiceSettings(string serviceName, Dictionary<string, string> serviceSettingsNameValuePair);
}
