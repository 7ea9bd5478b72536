/*
 * Makes a pre-save backup of the project directory through the backup service. The step runs only
 * if the directory exists. An empty directory counts as success without any backup being made.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IBackupStep), ServiceType.Singleton, SupportedContainers.All)]
public class BackupStep : BaseStep, IBackupStep
{
    private readonly IDirectoryService mDirectoryService;
    private readonly IBackupService mBackupService;

    public BackupStep(IDirectoryService directoryService, IBackupService backupService, IConsoleLogger logger) : base(logger)
    {
        mDirectoryService = directoryService;
        mBackupService = backupService;
    }

    public override string Name { get => "Backup project"; }

    public override string RunDescription { get => "Creating project backup"; }

    public override bool ShouldRun()
    {
        return mDirectoryService.DirectoryExists(ProjectDirectory);
    }

    public override StepResult Run()
    {
        var files = mDirectoryService.GetFiles(ProjectDirectory);
        if (!files.Any())
        {
            return StepResult.Success;
        }

        string backupDir = GetBackupDirectoryName();

        // The backup service's returned directory name is the only success signal. A blank name is
        // treated as a failed backup and aborts the upgrade.
        if (!string.IsNullOrWhiteSpace(backupDir))
        {
            return StepResult.Success;
        }

        return StepResult.ErrorAbort;
    }

    /// <summary>
    /// Every call runs the backup service again rather than returning a stored name.
    /// </summary>
    public string GetBackupDirectoryName()
    {
        return mBackupService.Backup(ProjectDirectory, BackupOption.PreSave);
    }
}
