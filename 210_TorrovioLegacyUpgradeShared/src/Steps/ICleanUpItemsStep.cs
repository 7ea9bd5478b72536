namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that removes DocumentPosition, DocumentScale and ComparisonOperators from the design component project files.
    /// </summary>
    public interface ICleanUpItemsStep : ILegacyUpgradeStep
    {
    }
}
