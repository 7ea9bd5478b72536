/*
 * Reads configuration values by key, optionally within a section, either as raw strings or
 * converted to a requested type.
 */
namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Basic interface to get app settings from Configuration.
    /// </summary>
    internal interface IConfiguration
    {
        string GetValue(string key);

        string GetValue(string section, string key);

        T GetValue<T>(string key);

        T GetValue<T>(string section, string key);
    }
}
