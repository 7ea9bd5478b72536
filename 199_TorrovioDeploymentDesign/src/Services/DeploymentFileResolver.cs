using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Resolves the files of the open project that go into its deployment package: the design components of the
	/// workspace, its other files (the environment overrides as overrides) and the files under the project folder
	/// less those the project's deployment exclude patterns name.
	/// </summary>
	[Service(typeof(IDeploymentFileResolver), ServiceType.Factory, SupportedContainers.Design | SupportedContainers.Studio)]
	public class DeploymentFileResolver : IDeploymentFileResolver
	{
		readonly IWorkspaceIndexService mWorkspaceIndexService;
		readonly IProjectInformationService mProjectInformationService;
		readonly IDirectoryFileCollector mDirectoryFileCollector;
		readonly IComponentInfoService mComponentInfoService;

		public DeploymentFileResolver(IWorkspaceIndexService workspaceIndexService, IProjectInformationService projectInformationService, IDirectoryFileCollector directoryFileCollector, IComponentInfoService componentInfoService)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mProjectInformationService = projectInformationService;
			mDirectoryFileCollector = directoryFileCollector;
			mComponentInfoService = componentInfoService;
		}

		/// <summary>
		/// A project deployment, not an asset one.
		/// </summary>
		public bool IsAssetDeployment
		{
			get { return false; }
		}

		/// <summary>
		/// The folder of the project file.
		/// </summary>
		public string RootDirectory
		{
			get { return Path.GetDirectoryName(mProjectInformationService.ProjectPath); }
		}

		public IEnumerable<FileInformation> GetDesignComponentFiles()
		{
			return mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.DesignComponent);
		}

		/// <summary>
		/// The design components that may own X-Ray files: the applications (adapters) of the project.
		/// </summary>
		public IEnumerable<FileInformation> GetPotentialXrayFileOwners()
		{
			return GetDesignComponentFiles().Where(f => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter));
		}

		public IEnumerable<DeploymentFileInfo> GetNonDesignComponentFileInfos()
		{
			return mWorkspaceIndexService.GetAllFiles()
				.Where(f => f.Type != DesignerType.DesignComponent)
				.Select(f => new DeploymentFileInfo
				{
					FileInformation = f,
					PackageFileType = EnvironmentConsts.ENVIRONMENTS_FILE.Equals(Path.GetFileName(f.Path), System.StringComparison.OrdinalIgnoreCase)
						? PackageFileType.Overrides
						: PackageFileType.Miscellaneous
				});
		}

		public IEnumerable<string> GetAllFiles()
		{
			return mDirectoryFileCollector.GetFiles(RootDirectory, mProjectInformationService.DeploymentExcludePatterns, null);
		}
	}
}
