/*
 * Declares the project settings file path as a read-only string.
 */
namespace Torrovio.RaltaRix.Settings
{
    public interface IProjectSettingsFilePathService
	{
		string SettingsFilePath { get; }
	}
}
