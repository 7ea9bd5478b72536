/*
 * Looks up configuration values by key, optionally within a section, as strings or as a typed
 * value.
 */
namespace Torrovio.Updater.Configuration;

internal interface IConfiguration
{
    string GetValue(string key);
    string GetValue(string section, string key);
    T GetValue<T>(string key);
    T GetValue<T>(string section, string key);
}
