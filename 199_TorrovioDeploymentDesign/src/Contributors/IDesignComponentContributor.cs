namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of DesignComponentContributor to a package.
    /// </summary>
    public interface IDesignComponentContributor : IDeploymentContributor
    {
    }
}
