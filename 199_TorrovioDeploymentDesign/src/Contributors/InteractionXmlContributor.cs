/*
 * Adds the interaction configuration file to the package, but only for non-asset deployments and
 * only when the interaction manager reports that a configuration exists and names a non-empty
 * file. The file is entered with an empty Id and typed as a message manifest.
 */
using System;
using RaltaRix;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes interaction config xml to a package.
    /// </summary>
    [Service(typeof(IInteractionXmlContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class InteractionXmlContributor : BaseContributor, IInteractionXmlContributor
    {
        /// <summary>
        /// This service supplies both the existence check and the configuration file path.
        /// </summary>
        private readonly IInteractionManagerService mInteractionManagerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionXmlContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="interactionManagerService">The interaction manager service.</param>
        public InteractionXmlContributor(IDeploymentContributorManager contributorManager, IInteractionManagerService interactionManagerService)
            : base(contributorManager)
        {
            mInteractionManagerService = interactionManagerService;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Null arguments throw before the asset-deployment check, so an asset deployment also
            // needs both arguments.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // Asset deployments never receive the interaction configuration.
            if (deploymentFileResolver.IsAssetDeployment)
            {
                return;
            }

            // The existence check runs first, and GetInteractionConfigurationFile is only called
            // when that check passes.
            if (!mInteractionManagerService.InteractionConfigurationExists())
            {
                return;
            }

            var fileToDeploy = mInteractionManagerService.GetInteractionConfigurationFile();
            // A null or empty path from the service is treated the same as a missing
            // configuration, so nothing is added.
            if (!string.IsNullOrEmpty(fileToDeploy))
            {
                packageCreator.AddFile(fileToDeploy, string.Empty, PackageFileType.MessageManifest);
            }
        }
    }
}
