namespace Torrovio.Upgrade.Upgraders.Project
{
    /// <summary>
    /// Upgrades the assembly references of a project.
    /// </summary>
    public interface IProjectAssemblyReferencesUpgrader : IProjectUpgrader
    {
    }
}
