/*
 * Adds every non-design component file listed by the deployment file resolver, using the package
 * file type the resolver has already assigned to each, so no classification happens here.
 */
using System;
using RaltaRix;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes non-design component files to a package.
    /// </summary>
    [Service(typeof(INonDesignComponentContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class NonDesignComponentContributor : BaseContributor, INonDesignComponentContributor
    {
        private readonly IDeploymentFileResolver mDeploymentFileResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="NonDesignComponentContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public NonDesignComponentContributor(IDeploymentContributorManager contributorManager, IDeploymentFileResolver deploymentFileResolver)
            : base(contributorManager)
        {
            mDeploymentFileResolver = deploymentFileResolver;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Null arguments throw before any file is added.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // Each entry pairs a FileInformation with its PackageFileType, and an empty list adds
            // nothing.
            var fileInfos = deploymentFileResolver.GetNonDesignComponentFileInfos();
            foreach (var info in fileInfos)
            {
                // Entries are added by path with an empty Id and the type carried by the
                // resolver's entry, so an entry typed as Resource is added as Resource.
                packageCreator.AddFile(info.FileInformation.Path, string.Empty, info.PackageFileType);
            }
        }
    }
}
