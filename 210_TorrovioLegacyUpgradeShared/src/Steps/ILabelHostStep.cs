namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the Label parameters of automation files.
    /// </summary>
    public interface ILabelHostStep : ILegacyUpgradeStep
    {
    }
}
