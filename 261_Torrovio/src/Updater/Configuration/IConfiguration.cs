/*
 * Declares lookups of configuration values by key, either on their own or within a named section,
 * returned as raw strings or converted to a caller-chosen type T.
 */
namespace Torrovio.Updater.Configuration
{
    public interface IConfiguration
    {
		string GetValue(string key);
		string GetValue(string section, string key);
		T      GetValue<T>(string key);
        T      GetValue<T>(string section, string key);
	}
}
