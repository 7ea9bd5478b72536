/*
 * Declares configuration lookups by key, or by section and key, returning strings or typed values.
 */
namespace Torrovio.Updater.Configuration
{
    internal interface IConfiguration
    {
        string GetValue(string key);
        string GetValue(string section, string key);

        T GetValue<T>(string key);
        T GetValue<T>(string section, string key);
    }
}
