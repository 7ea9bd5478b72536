namespace Torrovio.Upgrade.Upgraders.Project
{
    /// <summary>
    /// Upgrades the user settings of a project.
    /// </summary>
    public interface IProjectUserSettingsUpgrader : IProjectUpgrader
    {
    }
}
