namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the Oracle client components and their parameters.
    /// </summary>
    public interface IUpdateOracleClientStep : ILegacyUpgradeStep
    {
    }
}
