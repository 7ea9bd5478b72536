namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of MessageManifestContributor to a package.
    /// </summary>
    public interface IMessageManifestContributor : IDeploymentContributor
    {
    }
}
