namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that updates the values related to script components.
    /// </summary>
    public interface IUpdateScriptStep : ILegacyUpgradeStep
    {
    }
}
