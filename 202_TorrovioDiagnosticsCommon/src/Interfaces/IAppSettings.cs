namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// The settings a diagnostics service runs with: defaults, then the configuration file, then the command line.
/// </summary>
public interface IAppSettings
{
    /// <summary>
    /// Adds a setting or replaces its value.
    /// </summary>
    void AddSetting(string key, string value);

    /// <summary>
    /// Gives the settings that must have a value and have none their default.
    /// </summary>
    void EnsureRequiredDefaults();

    /// <summary>
    /// The settings as "key = value" lines.
    /// </summary>
    IList<string> GetAppSettings();
}
