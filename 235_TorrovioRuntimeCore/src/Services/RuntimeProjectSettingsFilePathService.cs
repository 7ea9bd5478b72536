/*
 * Gives the runtime container a fixed settings file path taken from a constant, the same for every
 * project.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IProjectSettingsFilePathService), ServiceType.Plugin, SupportedContainers.Runtime)]
    public class RuntimeProjectSettingsFilePathService : IProjectSettingsFilePathService
    {
        public string SettingsFilePath => ProjectSettingsConsts.PROJECT_SETTINGS_FILE;
    }
}
