/*
 * Upgrade step that also exposes the name of its backup directory.
 */
namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    public interface IBackupStep : ILegacyUpgradeStep
    {
        string GetBackupDirectoryName();
    }
}
