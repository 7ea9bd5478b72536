namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Provides read access to hierarchical application configuration.
    /// </summary>
    internal interface IConfiguration
    {
        /// <summary>
        /// Reads a string value by key from the configuration hierarchy.
        /// </summary>
        string GetValue(string key);

        /// <summary>
        /// Reads a string value from the specified section by key.
        /// </summary>
        string GetValue(string section, string key);

        /// <summary>
        /// Reads and converts a value by key to the specified type.
        /// </summary>
        T GetValue<T>(string key);

        /// <summary>
        /// Reads and converts a value from the specified section by key.
        /// </summary>
        T GetValue<T>(string section, string key);
    }
}
