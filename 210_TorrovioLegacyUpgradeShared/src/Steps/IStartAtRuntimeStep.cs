namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that adds the start at runtime flag to design component files.
    /// </summary>
    public interface IStartAtRuntimeStep : ILegacyUpgradeStep
    {
    }
}
