/*
 * Declares read-only folder paths used by the application, such as application data, program data,
 * logs, public assemblies, install, temp and recordings folders.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IKnownFolderService
    {
        string AppDataFolder { get; }

        string BaseAppDataFolder { get; }

        string ProgramDataFolder { get; }

        string LogFolder { get; }

        string PublicAssembliesFolder { get; }

        string InstallFolder { get; }

        string PnfInstallFolder { get; }

        string TempFolder { get; }

		string TaskModelRecordingsFolder { get; }
	}
}
