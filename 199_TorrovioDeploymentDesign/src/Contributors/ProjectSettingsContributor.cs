/*
 * Places the project settings into the package as a virtual file. The content comes from the
 * workspace file information service, and the path is the settings file name inside the project's
 * directory. Asset deployments are skipped.
 */
using System;
using System.IO;
using RaltaRix;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes the project settings file to a package.
    /// </summary>
    [Service(typeof(IProjectSettingsContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class ProjectSettingsContributor : BaseContributor, IProjectSettingsContributor
    {
        private readonly IProjectInformationService mProjectInformationService;
        /// <summary>
        /// The workspace service supplies the settings content, while the project information
        /// service only supplies the project path.
        /// </summary>
        private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettingsContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="projectInformationService">The project information service.</param>
        /// <param name="workspaceFileInformationService">The workspace file information service.</param>
        public ProjectSettingsContributor(
            IDeploymentContributorManager contributorManager, 
            IProjectInformationService projectInformationService,
            IWorkspaceFileInformationService workspaceFileInformationService)
            : base(contributorManager)
        {
            mProjectInformationService = projectInformationService;
            mWorkspaceFileInformationService = workspaceFileInformationService;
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

            // Asset deployments carry no project settings file.
            if (deploymentFileResolver.IsAssetDeployment)
            {
                return;
            }

            // The content is fetched before the path is built and is attached to the entry; this
            // method does not read it from disk.
            var content = mWorkspaceFileInformationService.GetSettingsContent();
            // The directory of ProjectPath is used, so D:\Work\App.proj gives D:\Work joined with
            // PROJECT_SETTINGS_FILE. If ProjectPath is null or a root, Path.GetDirectoryName
            // returns null and Path.Combine throws ArgumentNullException.
            var projectSettingsFile = Path.Combine(Path.GetDirectoryName(mProjectInformationService.ProjectPath), ProjectSettingsConsts.PROJECT_SETTINGS_FILE);
            // The entry is flagged Virtual and carries the fetched content in VirtualContents
            // alongside the computed path, with an empty Id.
            packageCreator.AddFile(projectSettingsFile, string.Empty, PackageFileType.ProjectSettings, new PackageCreatorFileInfo(projectSettingsFile) { Virtual = true, VirtualContents = content });
        }
    }
}
