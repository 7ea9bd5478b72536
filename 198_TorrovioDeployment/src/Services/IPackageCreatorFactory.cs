namespace Torrovio.Deployment.Services
{
    /// <summary>
    /// Represents a package creator factory interface.
    /// </summary>
    public interface IPackageCreatorFactory
    {
        /// <summary>
        /// Gets the package creator instance.
        /// </summary>
        /// <param name="packageUri">Package URI.</param>
        /// <returns></returns>
        IPackageCreator GetCreator(string packageUri, DeploymentInfo deploymentInfo);
    }
}
