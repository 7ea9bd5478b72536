/*
 * Moves four settings out of the standalone project.pSettings file beside the project into the
 * project's properties, then deletes that file. ShouldUpgrade selects this upgrader only while the
 * file exists, so once a move completes a later pass skips it. Upgrade loads the file's text into
 * the settings service and reads each value with a fallback default. It then unloads the service,
 * hands the collected list to the properties service and finally removes the old file.
 */
using System.Collections.Generic;
using System.IO;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Services;

namespace Torrovio.Upgrade.Upgraders.Project;

/// <summary>
/// Upgrades project settings.
/// </summary>
[Service(typeof(IProjectSettingsUpgrader))]
[UpgraderOrder(11)]
public class ProjectSettingsUpgrader : BaseProjectUpgrader, IProjectSettingsUpgrader
{
    #region Fields
    private readonly IProjectSettingsService mProjectSettingsService;
    private readonly IPersistenceService mPersistenceService;
    private readonly IFileService mFileService;
    private readonly IProjectPropertiesUpgradeService mProjectPropertiesUpgradeService;

    private const string PROJECT_SETTINGS = "project.pSettings";
    #endregion

    #region Constructors

    /// <summary>
    /// Constructs a new project settings upgrader.
    /// </summary>
    public ProjectSettingsUpgrader(
        IProjectSettingsService projectSettingsService,
        IPersistenceService persistenceService,
        IFileService fileService,
        IProjectPropertiesUpgradeService projectPropertiesUpgradeService)
    {
        this.mProjectSettingsService = projectSettingsService;
        this.mPersistenceService = persistenceService;
        this.mFileService = fileService;
        this.mProjectPropertiesUpgradeService = projectPropertiesUpgradeService;
    }

    #endregion

    #region Methods

    public override bool ShouldUpgrade()
    {
        return this.mFileService.FileExists(this.GetProjectSettingsFile());
    }

    public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
    {
        List<ProjectSetting> projectSettings = new List<ProjectSetting>();
        var projectSettingsFile = this.GetProjectSettingsFile();
        string content = mPersistenceService.Load(projectSettingsFile);
        // The settings service holds this content until Unload, and the reads below depend on it.
        this.mProjectSettingsService.Load(content);
        // The finally makes Unload run even when a read throws, so the service never keeps this
        // file's content loaded.
        try
        {
            // Each read supplies the value used when the setting is absent. A file without
            // DeploymentVersion still yields 1.0, IncrementVersion defaults to true, and
            // references default to an empty array.
            var deploymentVersion = this.mProjectSettingsService.GetSettingValue<System.Version>("DeploymentVersion", new System.Version(1, 0));
            var incrementVersion = this.mProjectSettingsService.GetSettingValue<bool>("IncrementVersion", true);
            var assemblyReferences = this.mProjectSettingsService.GetSettingValue<string[]>("AssemblyReferences", new string[0]);
            var messageManifest = this.mProjectSettingsService.GetSettingValue<MessageManifestModel>("MessageManifest", new MessageManifestModel());

            // The names written here are the same as those read above, so each setting keeps its
            // key when moved into the properties.
            projectSettings.Add(new ProjectSetting { Name = "DeploymentVersion", Value = deploymentVersion });
            projectSettings.Add(new ProjectSetting { Name = "IncrementVersion", Value = incrementVersion });
            projectSettings.Add(new ProjectSetting { Name = "AssemblyReferences", Value = assemblyReferences });
            projectSettings.Add(new ProjectSetting { Name = "MessageManifest", Value = messageManifest });
        }
        finally
        {
            this.mProjectSettingsService.Unload();
        }

        this.mProjectPropertiesUpgradeService.Initialize(ProjectPath);
        this.mProjectPropertiesUpgradeService.SetSettings(projectSettings);

        // Deletion comes last, so if anything above throws, the old file survives and
        // ShouldUpgrade will select this upgrader again.
        this.mFileService.DeleteFile(projectSettingsFile);
        errors = null;
        return true;
    }

    /// <summary>
    /// Resolves the settings file in the same directory as the project file.
    /// </summary>
    private string GetProjectSettingsFile()
    {
        var directoryName = Path.GetDirectoryName(this.ProjectPath);
        return Path.Combine(directoryName, PROJECT_SETTINGS);
    }
    #endregion
}
