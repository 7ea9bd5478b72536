namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of XrayContributor to a package.
    /// </summary>
    public interface IXrayContributor : IDeploymentContributor
    {
    }
}
