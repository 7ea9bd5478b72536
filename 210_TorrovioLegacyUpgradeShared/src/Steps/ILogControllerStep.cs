namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that upgrades the log controllers.
    /// </summary>
    public interface ILogControllerStep : ILegacyUpgradeStep
    {
    }
}
