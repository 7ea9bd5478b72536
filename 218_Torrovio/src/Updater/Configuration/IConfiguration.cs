namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// The interface for the class that reads the updater configuration file
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Read a config value with no section
        /// </summary>
        /// <param name="key">The key to read.</param>
        /// <returns>The value requested or null if the key was not found.</returns>
        string GetValue(string key);

        /// <summary>
        /// Read a config value.
        /// </summary>
        /// <param name="section">The section that contains the <paramref name="key"/></param>
        /// <param name="key">The key to read.</param>
        /// <returns>
        /// The value read from the configuration or <c>null</c> if the key was not found.
        /// </returns>
        string GetValue(string section, string key);

        /// <summary>
        /// Read a config value with no section
        /// </summary>
        /// <param name="key">The key to read.</param>
        /// <returns>The value requested or <c>null</c> if the key was not found.</returns>
        T GetValue<T>(string key);

        /// <summary>
        /// Read a config value.
        /// </summary>
        /// <param name="section">The section that contains the <paramref name="key"/></param>
        /// <param name="key">The key to read.</param>
        /// <returns>The value read from the configuration or <c>null</c> if the key was not found.</returns>
        T GetValue<T>(string section, string key);

        /// <summary>
        /// Attempts to secure UpdaterConfig.xml file.
        /// </summary>
        void SecureConfigFile();
    }
}
