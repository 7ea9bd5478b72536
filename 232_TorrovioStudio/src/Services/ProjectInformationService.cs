using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Information about the open project, read from its project file: its path, id and name, the patterns of
	/// the files a deployment leaves out, and the versions of the project format and of the XML transformations
	/// it was upgraded to. With no project open each is null.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Singleton)]
	public class ProjectInformationService : IProjectInformationService
	{
		// The names the project format and transformation verifiers of Torrovio.Upgrade record their versions under in
		// the project file's "Upgrade" entry.
		private const string PROJECT_FORMAT_UPGRADE = "Project";
		private const string TRANSFORMATION_UPGRADE = "Transformation";

		private readonly IWorkspaceService mWorkspaceService;
		private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;

		public ProjectInformationService(IWorkspaceService workspaceService, IWorkspaceFileInformationService workspaceFileInformationService)
		{
			mWorkspaceService = workspaceService;
			mWorkspaceFileInformationService = workspaceFileInformationService;
		}

		public string ProjectPath => mWorkspaceService.WorkspaceFile;

		public string ProjectId => GetModel()?.Id;

		public string ProjectName => ProjectPath == null ? null : Path.GetFileNameWithoutExtension(ProjectPath);

		public IEnumerable<string> DeploymentExcludePatterns => GetModel()?.DeploymentExcludePatterns;

		public Version ProjectUpgradeVersion => GetUpgradeVersion(PROJECT_FORMAT_UPGRADE);

		public Version XmlTransformationVersion => GetUpgradeVersion(TRANSFORMATION_UPGRADE);

		private WorkspaceFileInfo GetModel()
		{
			return ProjectPath == null ? null : mWorkspaceFileInformationService.GetModel(ProjectPath);
		}

		private Version GetUpgradeVersion(string name)
		{
			var upgrade = GetModel()?.Upgrade;
			return upgrade != null && upgrade.TryGetValue(name, out string version) ? new Version(version) : null;
		}
	}
}
