namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// The contributor that adds the files of ScriptContributor to a package.
    /// </summary>
    public interface IScriptContributor : IDeploymentContributor
    {
    }
}
