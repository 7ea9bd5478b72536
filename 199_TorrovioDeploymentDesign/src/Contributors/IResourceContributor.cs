namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of ResourceContributor to a package.
    /// </summary>
    public interface IResourceContributor : IDeploymentContributor
    {
    }
}
