using Torrovio.Core.Services;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// The project settings of the package a run runs: its settings file (project.pSettings, the project's settings as the
    /// deployment's settings contributor writes them), read through the run's project content. The runtime container factory
    /// registers it with the package.
    /// </summary>
    public class RuntimeProjectSettingsService : Torrovio.Studio.Services.ProjectSettingsService
    {
        private readonly IProjectContentService mProjectContentService;
        private readonly IProjectSettingsFilePathService mProjectSettingsFilePathService;

        public RuntimeProjectSettingsService(IProjectContentService projectContentService, IProjectSettingsFilePathService projectSettingsFilePathService)
            : base(null, null)
        {
            mProjectContentService = projectContentService;
            mProjectSettingsFilePathService = projectSettingsFilePathService;
        }

        /// <summary>Loads the settings of the package (none where it holds no settings file).</summary>
        public override void Initialize()
        {
            Load(mProjectContentService.TryGetContent(mProjectSettingsFilePathService.SettingsFilePath, out string content) ? content : null);
        }
    }
}
