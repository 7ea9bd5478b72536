/*
 * Contract for components that add files to a package being built, using a resolver to find
 * candidates.
 */
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;

namespace Torrovio.Deployment.Design.Contributors
{
    public interface IDeploymentContributor
    {
        void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver);
    }
}
