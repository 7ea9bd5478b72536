namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// The control that shows the environment overrides of a project.
    /// </summary>
    public interface IEnvironmentOverridesControl
    {
    }
}
