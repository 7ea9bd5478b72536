namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Backs up a directory into a zip archive and returns the archive's path (null when the directory does not exist).
    /// </summary>
    public interface IBackupService
    {
        /// <summary>
        /// Backs up the directory into "Backups" beside it, numbering the archive.
        /// </summary>
        string Backup(string path);

        /// <summary>
        /// Backs up the directory into "Backups" beside it.
        /// </summary>
        string Backup(string path, BackupOption backupOption);

        /// <summary>
        /// Backs up the directory to the destination path (the archive's name is made from it).
        /// </summary>
        string Backup(string path, string destinationPath, BackupOption backupOption);
    }
}
