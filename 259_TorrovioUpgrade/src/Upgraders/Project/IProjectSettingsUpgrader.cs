namespace Torrovio.Upgrade.Upgraders.Project
{
    /// <summary>
    /// Upgrades the settings of a project.
    /// </summary>
    public interface IProjectSettingsUpgrader : IProjectUpgrader
    {
    }
}
