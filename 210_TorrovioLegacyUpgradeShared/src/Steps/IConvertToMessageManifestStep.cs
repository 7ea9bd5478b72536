namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts MessageManifest of design component files to the MessageManifestService.
    /// </summary>
    public interface IConvertToMessageManifestStep : ILegacyUpgradeStep
    {
    }
}
