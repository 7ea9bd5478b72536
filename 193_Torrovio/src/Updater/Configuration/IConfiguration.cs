namespace Torrovio.Updater.Configuration;

/// <summary>
/// Represents a configuration interface that provides methods to retrieve typed configuration values.
/// </summary>
internal interface IConfiguration
{
    /// <summary>
    /// Gets the value associated with the specified key.
    /// </summary>
    string GetValue(string key);

    /// <summary>
    /// Gets the value associated with the specified section and key.
    /// </summary>
    string? GetValue(string section, string key);

    /// <summary>
    /// Gets the value associated with the specified key converted to the specified type.
    /// </summary>
    T GetValue<T>(string key);

    /// <summary>
    /// Gets the value associated with the specified section and key converted to the specified type.
    /// </summary>
    T? GetValue<T>(string section, string key);
}
