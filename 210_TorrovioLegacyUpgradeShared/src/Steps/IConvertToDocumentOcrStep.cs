namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts DocumentOcr and CurrentUser of design component files to services.
    /// </summary>
    public interface IConvertToDocumentOcrStep : ILegacyUpgradeStep
    {
    }
}
