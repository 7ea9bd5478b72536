namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that adds the dependencies of the legacy project to the upgraded project.
    /// </summary>
    public interface IAddDependenciesStep : ILegacyUpgradeStep
    {
    }
}
