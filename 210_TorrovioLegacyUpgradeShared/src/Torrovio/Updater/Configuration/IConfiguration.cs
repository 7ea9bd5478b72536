namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Defines capabilities that provide access to config settings.<br />
    /// Related derivations:
    /// - BasicConfiguration
    /// </summary>
    internal interface IConfiguration
    {
        /// <summary>
        /// Gets the configuration value.
        /// </summary>
        /// <param name="key">The configuration key.</param>
        /// <returns>string.</returns>
        string GetValue(string key);

        /// <summary>
        /// Gets the configuration value using the specified section and key.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="key">The key.</param>
        /// <returns>string.</returns>
        string GetValue(string section, string key);

        /// <summary>
        /// Gets the configuration value and converts it to the requested type.
        /// </summary> 
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The value key.</param>
        /// <returns>T</returns>
        T GetValue<T>(string key);

        /// <summary>
        /// Gets the configuration value and converts it to the requested type.
        /// </summary> 
        /// <typeparam name="T"></typeparam> 
        /// <param name="section">The section.</param>
        /// <param name="key">The key.</param>
        /// <returns>T</returns>
        T GetValue<T>(string section, string key);
    }
}
