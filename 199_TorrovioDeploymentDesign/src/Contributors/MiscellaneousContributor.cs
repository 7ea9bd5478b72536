/*
 * Copies everything under a folder named "Miscellaneous Files" in the deployment root into the
 * package as miscellaneous entries, walking subfolders recursively. When that folder is missing,
 * nothing is added.
 */
using System;
using System.IO;
using RaltaRix;
using Torrovio.Core;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes miscellaneous files to a package.
    /// </summary>
    [Service(typeof(IMiscellaneousContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class MiscellaneousContributor : BaseContributor, IMiscellaneousContributor
    {
        /// <summary>
        /// The directory service is used both for the existence check and for listing folders and
        /// files at each level.
        /// </summary>
        private readonly IDirectoryService mDirectoryService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiscellaneousContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="directoryService">The directory service.</param>
        public MiscellaneousContributor(IDeploymentContributorManager contributorManager, IDirectoryService directoryService)
            : base(contributorManager)
        {
            mDirectoryService = directoryService;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // The folder name is fixed and joined to the resolver's root directory, so a root of
            // D:\Work gives D:\Work\Miscellaneous Files.
            var miscellaneousPath = Path.Combine(deploymentFileResolver.RootDirectory, "Miscellaneous Files");
            if (!mDirectoryService.DirectoryExists(miscellaneousPath))
            {
                return;
            }

            // This calls the private overload, which takes a directory rather than a resolver.
            AddFiles(packageCreator, miscellaneousPath);
        }

        /// <summary>
        /// The walk is depth-first: each subdirectory is fully processed before the files directly
        /// in the current directory, so deeper files are added first. The recursion depth equals
        /// the folder nesting depth.
        /// </summary>
        private void AddFiles(IPackageCreator packageCreator, string directory)
        {
            var subdirectories = mDirectoryService.GetDirectoriesInDirectory(directory);
            foreach (var subdirectory in subdirectories)
            {
                AddFiles(packageCreator, subdirectory);
            }

            var files = mDirectoryService.GetFilesInDirectory(directory);
            foreach (var file in files)
            {
                // Every file is added with a null Id and a null description and typed as
                // Miscellaneous, with no filtering or duplicate check.
                packageCreator.AddFile(file, null, null, PackageFileType.Miscellaneous);
            }
        }
    }
}
