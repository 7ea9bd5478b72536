namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of InteractionXmlContributor to a package.
    /// </summary>
    public interface IInteractionXmlContributor : IDeploymentContributor
    {
    }
}
