/*
 * Contract for preparing a package creator with a package URI and its deployment information.
 */
namespace Torrovio.Deployment.Services
{
    public interface IPackageCreatorInitialize
    {
        /// <summary>
        /// Initializes the package creator.
        /// </summary>
        /// <param name="packageUri">Package URI.</param>
        void Initialize(string packageUri, DeploymentInfo deploymentInfo);
    }
}
