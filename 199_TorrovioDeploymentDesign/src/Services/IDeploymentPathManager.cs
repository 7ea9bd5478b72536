/*
 * Exposes the deployment target path as a read-write DeployPath property.
 */
namespace Torrovio.Deployment.Design.Services;

public interface IDeploymentPathManager
{
    string DeployPath { get; set; }
}
