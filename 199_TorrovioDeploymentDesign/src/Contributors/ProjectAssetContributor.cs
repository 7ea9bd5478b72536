/*
 * Adds the project asset package files reported by the asset manager to the package as
 * ProjectAsset entries, for every deployment that is not itself an asset deployment.
 */
using System;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes project asset files to a package.
    /// </summary>
    [Service(typeof(IProjectAssetContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class ProjectAssetContributor : BaseContributor, IProjectAssetContributor
    {
        /// <summary>
        /// The asset manager provides the list of project asset package files.
        /// </summary>
        private readonly IAssetManager mAssetManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectAssetContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="assetManager">The asset manager.</param>
        public ProjectAssetContributor(IDeploymentContributorManager contributorManager, IAssetManager assetManager)
            : base(contributorManager)
        {
            mAssetManager = assetManager;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Null arguments throw before the asset-deployment check.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // An asset deployment gets no project asset files at all, because the method returns
            // before the asset manager is consulted.
            if (deploymentFileResolver.IsAssetDeployment)
            {
                return;
            }

            foreach (var fileInfo in mAssetManager.GetProjectAssetPackageFiles())
            {
                // Each file is passed exactly as the asset manager returns it, with a null Id and
                // a null description, and no de-duplication happens here.
                packageCreator.AddFile(fileInfo, null, null, PackageFileType.ProjectAsset);
            }
        }
    }
}
