namespace Torrovio.Upgrade.Upgraders.Project
{
    /// <summary>
    /// Upgrades the properties of a project.
    /// </summary>
    public interface IProjectPropertiesUpgrader : IProjectUpgrader
    {
    }
}
