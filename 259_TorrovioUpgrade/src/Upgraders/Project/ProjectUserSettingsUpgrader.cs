/*
 * Deletes the project.pUser file beside the project when the project-format verifier reports a
 * version at or below 22.1.4, and otherwise leaves it in place. ShouldUpgrade limits this to
 * projects where the file exists. Upgrade never reads the file's content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Services;
using Torrovio.Upgrade.Upgraders.Verifier;

namespace Torrovio.Upgrade.Upgraders.Project;

/// <summary>
/// Upgrader for project user settings.
/// </summary>
[Service(typeof(IProjectUserSettingsUpgrader))]
[UpgraderOrder(11)]
public class ProjectUserSettingsUpgrader : BaseProjectUpgrader, IProjectUserSettingsUpgrader
{
    #region Fields

    private readonly IFileService mFileService;
    private readonly IProjectUpgraderProvider mProjectUpgraderProvider;

    private const string USER_SETTINGS_FILE = "project.pUser";
    #endregion

    #region Constructors

    /// <summary>
    /// Constructs a new project user settings upgrader.
    /// </summary>
    public ProjectUserSettingsUpgrader(
        IFileService fileService,
        IProjectUpgraderProvider projectUpgraderProvider)
    {
        this.mFileService = fileService;
        this.mProjectUpgraderProvider = projectUpgraderProvider;
    }

    #endregion

    #region Methods

    public override bool ShouldUpgrade()
    {
        return mFileService.FileExists(this.GetUserSettingsFile());
    }

    public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
    {
        // The null-conditional yields null when no IProjectFormatVerifier is provided, and the
        // null check below then keeps the file.
        var version = this.mProjectUpgraderProvider.GetUpgradeVerifier<IProjectFormatVerifier>()?.Version;
        var legacyUserSettingsGeneratedPriorToPB14WithoutVersionIncrement = new Version("22.1.4");
        if (version != null && version <= legacyUserSettingsGeneratedPriorToPB14WithoutVersionIncrement)
        {
            this.mFileService.DeleteFile(this.GetUserSettingsFile());
        }

        // Success is reported whether or not the file was deleted.
        errors = null;
        return true;
    }

    private string GetUserSettingsFile()
    {
        var directoryName = Path.GetDirectoryName(this.ProjectPath);
        return Path.Combine(directoryName, USER_SETTINGS_FILE);
    }

    #endregion
}
