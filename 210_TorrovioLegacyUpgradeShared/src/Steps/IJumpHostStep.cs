namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that upgrades the JumpHosts.
    /// </summary>
    public interface IJumpHostStep : ILegacyUpgradeStep
    {
    }
}
