namespace Torrovio.Upgrade.Upgraders.File
{
    /// <summary>
    /// Upgrades the Xray files of a project.
    /// </summary>
    public interface IXrayFileUpgrader : IFileUpgrader
    {
    }
}
