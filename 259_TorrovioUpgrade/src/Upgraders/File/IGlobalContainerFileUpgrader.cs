namespace Torrovio.Upgrade.Upgraders.File
{
    /// <summary>
    /// Upgrades the global container files of a project.
    /// </summary>
    public interface IGlobalContainerFileUpgrader : IFileUpgrader
    {
    }
}
