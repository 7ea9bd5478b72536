namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of ProjectAssemblyReferenceContributor to a package.
    /// </summary>
    public interface IProjectAssemblyReferenceContributor : IDeploymentContributor
    {
    }
}
