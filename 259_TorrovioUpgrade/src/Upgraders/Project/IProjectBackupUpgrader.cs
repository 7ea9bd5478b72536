namespace Torrovio.Upgrade.Upgraders.Project
{
    /// <summary>
    /// Backs a project up before it is upgraded.
    /// </summary>
    public interface IProjectBackupUpgrader : IProjectUpgrader
    {
    }
}
