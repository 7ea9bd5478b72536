namespace Torrovio.Upgrade.Upgraders.Finalizer
{
    /// <summary>
    /// Finalizes the project.pProperties file of a project.
    /// </summary>
    public interface IProjectPropertiesFinalizer : IProjectFinalizerUpgrader
    {
    }
}
