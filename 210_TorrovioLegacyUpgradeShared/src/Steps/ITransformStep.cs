namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that applies the xsl transformations to the design documents.
    /// </summary>
    public interface ITransformStep : ILegacyUpgradeStep
    {
    }
}
