namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of MiscellaneousContributor to a package.
    /// </summary>
    public interface IMiscellaneousContributor : IDeploymentContributor
    {
    }
}
