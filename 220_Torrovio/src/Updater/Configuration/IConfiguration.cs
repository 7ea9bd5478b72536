/*
 * Reads configuration values by key, optionally within a section, as raw strings or converted to
 * T.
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
