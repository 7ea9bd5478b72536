namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the Entry and Exit point parameters of design component files.
    /// </summary>
    public interface IUpgradeEntryExitPointStep : ILegacyUpgradeStep
    {
    }
}
