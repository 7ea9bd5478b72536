namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that upgrades the Runtime methods.
    /// </summary>
    public interface IRuntimeMethodsUpgradeStep : ILegacyUpgradeStep
    {
    }
}
