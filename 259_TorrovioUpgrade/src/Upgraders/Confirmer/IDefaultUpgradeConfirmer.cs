namespace Torrovio.Upgrade.Upgraders.Confirmer
{
    /// <summary>
    /// Asks the user to confirm the upgrade of a project (the confirmer asked last).
    /// </summary>
    public interface IDefaultUpgradeConfirmer : IUpgradeConfirmer
    {
    }
}
