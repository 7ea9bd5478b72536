/*
 * Five Deploy overloads build a deployment package, differing in whether output directory, package
 * file name, asset deployment and error suppression are given. Each returns false with
 * errorMessage on failure.
 */
namespace Torrovio.Deployment.Design.Services;

public interface IDeploymentCreator
{
    bool Deploy(out string createdPackageFileName, out string errorMessage);

    bool Deploy(string outputDirectory, out string createdPackageFileName, out string errorMessage);

    bool Deploy(string outputDirectory, string packageFileName, out string errorMessage);

    bool Deploy(string outputDirectory, string packageFileName, out string createdPackageFileName, out string errorMessage);

    bool Deploy(string outputDirectory, string packageFileName, bool deployAsAsset, bool suppressErrors, out string createdPackageFileName, out string errorMessage);
}
