namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the values related to Xml document components.
    /// </summary>
    public interface IUpdateXmlDocumentComponentStep : ILegacyUpgradeStep
    {
    }
}
