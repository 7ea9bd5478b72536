/*
 * Adds the project's .pResources files to the package as Resource entries. Candidates come from
 * every file the resolver lists and are narrowed by extension. A candidate is then kept only when
 * the file matcher accepts it against the project's deployment exclude patterns.
 */
using System;
using System.IO;
using System.Linq;
using RaltaRix;
using RaltaRix.Collections.Generic;
using RaltaRix.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Adds localized resources files to the deployment package.
    /// </summary>
    [Service(typeof(IResourceContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class ResourceContributor : BaseContributor, IResourceContributor
    {
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        /// <summary>
        /// The file matcher decides, file by file, whether each candidate passes the pattern check
        /// below.
        /// </summary>
        private readonly IFileMatcher mFileMatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="projectInformationService">The project information service.</param>
        /// <param name="workspaceIndexService">The workspace index service.</param>
        /// <param name="fileMatcher">The file matcher.</param>
        public ResourceContributor(
            IDeploymentContributorManager contributorManager,
            IProjectInformationService projectInformationService,
            IWorkspaceIndexService workspaceIndexService,
            IFileMatcher fileMatcher)
            : base(contributorManager)
        {
            mProjectInformationService = projectInformationService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileMatcher = fileMatcher;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Null arguments throw before GetAllFiles is called.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // The extension comparison ignores case, so both Strings.de.pResources and
            // STRINGS.PRESOURCES qualify. A file with no extension yields an empty string and is
            // dropped.
            var allFiles = deploymentFileResolver.GetAllFiles().Where(f => ".pResources".Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase));
            var deploymentExcludePatterns = mProjectInformationService.DeploymentExcludePatterns;
            // A file is kept only when IsMatched returns true for its directory, its full path,
            // the deployment exclude patterns and an empty second list. Both Where filters are
            // deferred and only run as the loop enumerates them.
            var filteredFiles = allFiles.Where(f => mFileMatcher.IsMatched(Path.GetDirectoryName(f), f, deploymentExcludePatterns, Array.Empty<string>()));

            foreach (var file in filteredFiles)
            {
                // Each remaining file is added with a null Id and a null description, with no
                // duplicate check.
                packageCreator.AddFile(file, null, null, PackageFileType.Resource);
            }
        }
    }
}
