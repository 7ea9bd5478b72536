namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that adds the environment overrides to the upgraded project.
    /// </summary>
    public interface IConfigurationsStep : ILegacyUpgradeStep
    {
    }
}
