/*
 * Loads and saves the workspace file model and reads its settings content through the persistence
 * service. Each operation has an overload taking an explicit workspace path and a parameterless
 * one that fills in the current workspace file. That path comes from a workspace service resolved
 * from the DI provider on first use. Saving pauses the workspace monitor for the duration of the
 * write.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace {

	[Registration()]
	public class WorkspaceFileInformationService : IWorkspaceFileInformationService {

		public WorkspaceFileInformationService(IPersistenceService persistenceService, 
			IWorkspaceMonitorService workspaceMonitorService, IDIProvider diProvider) {

			mPersistenceService = persistenceService;
			mWorkspaceMonitorService = workspaceMonitorService;
			mDIProvider = diProvider;
		}

		public WorkspaceFileInfo GetModel () {

			return GetModel(GetWorkspaceFile());
		}

		/// <summary>
		/// A null or empty path throws ArgumentNullException, and a null result from Load is turned
		/// into an ApplicationException that includes the path.
		/// </summary>
		public WorkspaceFileInfo GetModel (string workspace) {

			if (string.IsNullOrEmpty(workspace)) {

				throw new ArgumentNullException("workspace");
			}

			WorkspaceFileInfo fileInfo = mPersistenceService.Load<WorkspaceFileInfo>(workspace);

			if (fileInfo == null) {

				throw new ApplicationException("Unable to load workspace: '" + workspace + "'");
			}

			return fileInfo;
		}

		public string GetSettingsContent () {

			return GetSettingsContent(GetWorkspaceFile());
		}

		public string GetSettingsContent (string workspace) {

			if (string.IsNullOrEmpty(workspace)) {

				throw new ArgumentNullException("workspace");
			}

			// Passes the literal name "Settings" with the workspace path and returns whatever
			// content LoadContent gives back, including null.
			return mPersistenceService.LoadContent(workspace, "Settings");
		}

		public void Save (WorkspaceFileInfo fileInfo) {

			Save(GetWorkspaceFile(), fileInfo);
		}

		public void Save (string workspace, WorkspaceFileInfo fileInfo) {

			if (string.IsNullOrEmpty(workspace)) {

				throw new ArgumentNullException("workspace");
			}

			if (fileInfo == null) {

				throw new ArgumentNullException("fileInfo");
			}

			// The finally block resumes monitoring even when Save throws, so a failed write does
			// not leave monitoring suspended.
			mWorkspaceMonitorService.SuspendMonitoring();

			try {

				mPersistenceService.Save(workspace, fileInfo);
			}
			finally {

				mWorkspaceMonitorService.ResumeMonitoring();
			}
		}

		/// <summary>
		/// The workspace service is resolved on the first call rather than in the constructor, then
		/// cached; WorkspaceFile is read again on every call, so a changed workspace file is picked
		/// up.
		/// </summary>
		private string GetWorkspaceFile () {

			if (mWorkspaceService == null) {

				mWorkspaceService = mDIProvider.GetInstance<IWorkspaceService>();
			}

			return mWorkspaceService.WorkspaceFile;
		}

		private readonly IPersistenceService mPersistenceService;
		private readonly IWorkspaceMonitorService mWorkspaceMonitorService;
		private readonly IDIProvider mDIProvider;
		private IWorkspaceService mWorkspaceService;
	}
}
