namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Defines the methods used to read application configuration values.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Gets the value for the specified key from the default section.
        /// </summary>
        string GetValue(string key);
        /// <summary>
        /// Gets the value for the specified section and key.
        /// </summary>
        string GetValue(string section, string key);

        /// <summary>
        /// Gets the value for the specified key from the default section as a specific type.
        /// </summary>
        T GetValue<T>(string key);
        /// <summary>
        /// Gets the value for the specified section and key as a specific type.
        /// </summary>
        T GetValue<T>(string section, string key);
    }
}
