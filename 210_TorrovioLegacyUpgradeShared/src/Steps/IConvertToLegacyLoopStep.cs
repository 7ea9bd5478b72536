namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts the loops using the input break port to LegacyLoop.
    /// </summary>
    public interface IConvertToLegacyLoopStep : ILegacyUpgradeStep
    {
    }
}
