namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Provides typed access to configuration settings.
    /// </summary>
    internal interface IConfiguration
    {
        /// <summary>
        /// Returns the value for the specified key in the configuration.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <returns>Returns a string or null.</returns>
        string GetValue(string key);

        /// <summary>
        /// Returns the value for the specified key in the specified section.
        /// </summary>
        /// <param name="section">The section to use.</param>
        /// <param name="key">The key to get.</param>
        /// <returns>Returns a string or null.</returns>
        string GetValue(string section, string key);

        /// <summary>
        /// Returns the value for the specified key as a specific type.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key used to retrieve the setting.</param>
        /// <returns>Returns the value.</returns>
        T GetValue<T>(string key);

        /// <summary>
        /// Returns the value for the specified key in the given section as a specific type.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="section">The section used to retrieve the setting.</param>
        /// <param name="key">The key used to retrieve the setting.</param>
        /// <returns>Returns the value.</returns>
        T GetValue<T>(string section, string key);
    }
}
