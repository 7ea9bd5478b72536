namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Upgrades a workspace in place and reports success as a bool.
    /// </summary>
    public interface IWorkspaceUpgradeHelper
    {
        /// <summary>
        /// Upgrades a workspace at the specified location.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>returns true if the upgrade is successful, false otherwise</returns>
        bool Upgrade(string path);
    }
}
