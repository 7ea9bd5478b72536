namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of ProjectSettingsContributor to a package.
    /// </summary>
    public interface IProjectSettingsContributor : IDeploymentContributor
    {
    }
}
