namespace Torrovio.Upgrade.Upgraders.Confirmer
{
    /// <summary>
    /// Confirms the upgrade of a project of an earlier major version, into a new location the user picks.
    /// </summary>
    public interface IOldVersionUpgradeConfirmer : IUpgradeConfirmer
    {
    }
}
