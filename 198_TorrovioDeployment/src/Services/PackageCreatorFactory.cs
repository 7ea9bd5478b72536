/*
 * Produces ready-to-use package creators: it resolves an IPackageCreator from the DI container and
 * initializes it with the target path and DeploymentInfo before returning it, so callers never
 * call Initialize themselves.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Deployment.Services;

[Service(typeof(IPackageCreatorFactory), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
public class PackageCreatorFactory : IPackageCreatorFactory {
    private readonly IDIContainer mDIContainer;

    public PackageCreatorFactory(IDIContainer diContainer) {
        mDIContainer = diContainer;
    }

    public IPackageCreator GetCreator(string packageUri, DeploymentInfo deploymentInfo) {
        if (string.IsNullOrWhiteSpace(packageUri)) {
            throw new ArgumentNullException(nameof(packageUri));
        }
        ArgumentNullException.ThrowIfNull(deploymentInfo);

        // The cast requires the resolved implementation to also implement
        // IPackageCreatorInitialize, as PackageCreator does; otherwise an InvalidCastException is
        // thrown.
        var packageCreator = mDIContainer.GetInstance<IPackageCreator>();
        ((IPackageCreatorInitialize)packageCreator).Initialize(packageUri, deploymentInfo);

        return packageCreator;
    }
}
