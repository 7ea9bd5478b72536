namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of AgileDesktopContributor to a package.
    /// </summary>
    public interface IAgileDesktopContributor : IDeploymentContributor
    {
    }
}
