/*
 * Writes a package to outputFile from DeploymentInfo and the files an IDeploymentFileResolver
 * supplies.
 */
namespace Torrovio.Deployment.Design.Services;

public interface IPackageBuilder
{
    bool CreatePackage(string outputFile, DeploymentInfo deployInfo, IDeploymentFileResolver deploymentFileResolver, out string errorMessage);
}
