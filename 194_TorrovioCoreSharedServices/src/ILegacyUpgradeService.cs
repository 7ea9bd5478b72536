namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Upgrades a project of an earlier version; gives the upgraded project's path and whether to open it.
    /// </summary>
    public interface ILegacyUpgradeService
    {
        bool PerformUpgrade(out string upgradedProjectPath, out bool openProject);
    }
}
