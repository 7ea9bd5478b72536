namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of NonDesignComponentContributor to a package.
    /// </summary>
    public interface INonDesignComponentContributor : IDeploymentContributor
    {
    }
}
