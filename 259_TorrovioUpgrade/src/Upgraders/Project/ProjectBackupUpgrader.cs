/*
 * Backs up the project's folder through the backup service, using the upgrade backup option.
 * UpgraderOrder gives it order 10. Upgrade counts as successful only when the service returns a
 * non-empty backup path.
 */
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Upgrade.Upgraders.Project
{
    [Service(typeof(IProjectBackupUpgrader))]
    [UpgraderOrder(10)]
    public class ProjectBackupUpgrader : BaseProjectUpgrader, IProjectBackupUpgrader
    {
        #region Constructors
        public ProjectBackupUpgrader(IBackupService backupService)
        {
            mBackupService = backupService;
        }
        #endregion

        #region Fields
        readonly IBackupService mBackupService;
        #endregion

        #region Inherited member
        public override bool ShouldUpgrade()
        {
            return true;
        }

        public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
        {
            errors = null;
            // GetDirectoryName takes the folder that holds ProjectPath; for example,
            // C:\Work\App\App.proj gives C:\Work\App.
            string path = mBackupService.Backup(Path.GetDirectoryName(ProjectPath), BackupOption.UpgradeBackup);
            return !string.IsNullOrEmpty(path);
        }
        #endregion
    }
}
