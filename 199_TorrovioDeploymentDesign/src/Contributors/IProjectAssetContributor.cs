namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of ProjectAssetContributor to a package.
    /// </summary>
    public interface IProjectAssetContributor : IDeploymentContributor
    {
    }
}
