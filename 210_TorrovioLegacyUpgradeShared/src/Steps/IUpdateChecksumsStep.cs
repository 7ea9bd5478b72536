namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the UWA properties and the adapter checksums of the upgraded project.
    /// </summary>
    public interface IUpdateChecksumsStep : ILegacyUpgradeStep
    {
    }
}
