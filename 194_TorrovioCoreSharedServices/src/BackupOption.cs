using System;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// How a backup archive is named. <see cref="Number"/> appends the first free number ("_1", "_2" ...),
    /// <see cref="Timestamp"/> puts the time in front of the name. The other values tell what the backup is
    /// taken for; each keeps earlier backups by numbering.
    /// </summary>
    [Flags]
    public enum BackupOption
    {
        Number = 1,
        Timestamp = 2,
        IncludeTools = 4 | Number,
        Auto = 8 | Number,
        PreSave = 16 | Number,
        UpgradeBackup = 32 | Number
    }
}
