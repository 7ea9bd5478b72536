namespace Torrovio.Upgrade.Upgraders.File
{
    /// <summary>
    /// Upgrades the data adapter files of a project.
    /// </summary>
    public interface IAdapterFileUpgrader : IFileUpgrader
    {
    }
}
