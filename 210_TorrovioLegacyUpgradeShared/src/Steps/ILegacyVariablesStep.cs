namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that upgrades the legacy variables.
    /// </summary>
    public interface ILegacyVariablesStep : ILegacyUpgradeStep
    {
    }
}
