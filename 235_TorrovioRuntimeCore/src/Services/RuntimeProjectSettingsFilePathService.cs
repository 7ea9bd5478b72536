using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IProjectSettingsFilePathService), ServiceType.Plugin)]
    public class RuntimeProjectSettingsFilePathService : IProjectSettingsFilePathService
    {
        public string SettingsFilePath => ProjectSettingsConsts.PROJECT_SETTINGS_FILE;
    }
}
