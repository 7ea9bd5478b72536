using System;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents project service.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Singleton)]
	public class ProjectService : IProjectService
	{
		private readonly IWorkspaceService mWorkspaceService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectService"/> class.
		/// </summary>
		/// <param name="workspaceService">A workspace service.</param>
		/// <param name="workspaceIndexService">A workspace index service.</param>
		public ProjectService(IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService)
		{
			this.mWorkspaceService = workspaceService;
			this.mWorkspaceIndexService = workspaceIndexService;
		}

		/// <summary>
		/// Returns value indicating whether a project is open.
		/// </summary>
		public bool IsOpen
		{
			// Open state comes from the workspace index, not from the workspace service that opens
			// and closes projects.
			get { return this.mWorkspaceIndexService.IsOpen(); }
		}

		/// <summary>
		/// Opens a project.
		/// </summary>
		/// <param name="projectFile">A project file.</param>
		/// <returns>True when succeeded; false otherwise.</returns>
		public bool Open(string projectFile)
		{
			// Upgrading is allowed by default.
			return Open(projectFile, true);
		}

		/// <summary>
		/// Opens a project.
		/// </summary>
		/// <param name="projectFile">A project file.</param>
		/// <param name="upgrade">Indicates whether project upgrade is allowed (default: true).</param>
		/// <returns>True when succeeded; false otherwise.</returns>
		public bool Open(string projectFile, bool upgrade)
		{
			// Empty paths are rejected like null ones before the workspace is touched.
			if (string.IsNullOrEmpty(projectFile))
			{
				throw new ArgumentNullException(nameof(projectFile));
			}

			return this.mWorkspaceService.Open(projectFile, upgrade);
		}

		/// <summary>
		/// Closes a project.
		/// </summary>
		/// <returns>True when succeeded; false otherwise.</returns>
		public bool Close()
		{
			return this.mWorkspaceService.Close();
		}
	}
}
