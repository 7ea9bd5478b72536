/*
 * Keeps per-file descriptions for the open workspace in a project.info file beside the project
 * file, and falls back to the asset capabilities service for asset items. The model is loaded on
 * first use and cached with its file name until the shell state becomes NoWorkspace, which drops
 * both so the next call reloads for the next project. Reads match an entry by joining its stored
 * relative path to the info file's folder and comparing case-insensitively with the full path.
 * Writes add, update or remove the entry, save the whole model and raise FileDescriptionChanged.
 * Rename and remove events from the workspace index go through the same get and set pair, so
 * entries follow their files.
 */
using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents file information service.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Singleton)]
	public class FileInformationService : IFileInformationService
	{
		public event FileDescriptionChangedEventHandler FileDescriptionChanged;

		private readonly IPersistenceService mPersistenceService;
		private readonly IProjectInformationService mProjectInformationService;
		private readonly IStateChangeService mStateChangeService;
		private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;

		/// <summary>
		/// Null until GetModel first loads it and again after the workspace closes; mModelFileName
		/// is set and cleared with it.
		/// </summary>
		private FileInfoModel mModel;
		private string mModelFileName;

		private const string INFO_FILE = "project.info";

		public FileInformationService(IPersistenceService persistenceService,
			IProjectInformationService projectInformationService,
			IStateChangeService stateChangeService,
			IWorkspaceIndexService workspaceIndexService,
			IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService)
		{
			this.mPersistenceService = persistenceService;
			this.mProjectInformationService = projectInformationService;
			this.mStateChangeService = stateChangeService;
			this.mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;

			// The index service is used only for these subscriptions, so it is not kept in a
			// field.
			this.mStateChangeService.StateChanged += this.StateChangeService_StateChanged;
			workspaceIndexService.FileRenamed += this.WorkspaceIndexService_FileRenamed;
			workspaceIndexService.FileRemoved += this.WorkspaceIndexService_FileRemoved;
		}

		/// <summary>
		/// Returns file description.
		/// </summary>
		/// <param name="path">A path for a file.</param>
		/// <returns>A description.</returns>
		public string GetFileDescription(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			// Outside a workspace, reads return null and writes do nothing.
			if (!ValidState())
			{
				return null;
			}

			FileInfoModel model = GetModel(out string infoFileName);
			if (model == null)
			{
				return mWorkspaceAssetCapabilitiesService.GetFileDescription(path);
			}

			string basePath = Path.GetDirectoryName(infoFileName);

			// For example, with the info file in C:\Proj, an entry docs\a.txt matches
			// C:\Proj\DOCS\A.TXT.
			FileInfoItemModel item = model.Files.FirstOrDefault(f => Path.Combine(basePath, f.Path).Equals(path, StringComparison.OrdinalIgnoreCase));
			if (!string.IsNullOrWhiteSpace(item?.Description))
			{
				return item.Description;
			}

			// This is reached only when no entry with a non-blank description exists, so a
			// non-asset file then has no description.
			if (mWorkspaceAssetCapabilitiesService.IsAssetItem(path))
			{
				return mWorkspaceAssetCapabilitiesService.GetFileDescription(path);
			}

			return null;
		}

		/// <summary>
		/// Assigns file description.
		/// </summary>
		/// <param name="path">A path for a file.</param>
		/// <param name="description">A description.</param>
		public void SetFileDescription(string path, string description)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			if (!ValidState())
			{
				return;
			}

			// An asset item below its root is skipped; only an asset root or a project asset gets
			// a stored description.
			bool isAssetFolderItem = mWorkspaceAssetCapabilitiesService.IsAssetItem(path);
			if (isAssetFolderItem)
			{
				bool isAssetFolderRoot = mWorkspaceAssetCapabilitiesService.IsProjectAsset(path) || mWorkspaceAssetCapabilitiesService.IsAssetRoot(path);
				if (!isAssetFolderRoot)
				{
					return;
				}
			}

			FileInfoModel model = GetModel(out string infoFileName);
			if (model == null)
			{
				model = new FileInfoModel();
			}

			string basePath = Path.GetDirectoryName(infoFileName);

			FileInfoItemModel item = model.Files.FirstOrDefault(f => Path.Combine(basePath, f.Path).Equals(path, StringComparison.OrdinalIgnoreCase));
			if (item == null)
			{
				if (!string.IsNullOrWhiteSpace(description))
				{
					// The path is stored relative to the info file's folder, so C:\Proj\docs\a.txt
					// becomes docs\a.txt; this needs the path to lie inside that folder.
					item = new FileInfoItemModel
					{
						Path = path.Substring(basePath.Length + 1), // skip the folder separator
						Description = description
					};
					model.Files.Add(item);
				}
				else
				{
					return;
				}
			}
			else
			{
				// An unchanged value returns early, so nothing is saved and no event is raised.
				if (item.Description == description)
				{
					return;
				}

				// A blank description removes the entry instead of storing whitespace.
				if (!string.IsNullOrWhiteSpace(description))
				{
					item.Description = description;
				}
				else
				{
					model.Files.Remove(item);
				}
			}

			mPersistenceService.Save(infoFileName, model);

			// Raised only after the save, with the description as passed, which is empty when the
			// entry was removed.
			FileDescriptionChanged?.Invoke(this, new FileDescriptionChangedEventHandlerArgs(path, description));
		}

		#region Helper Methods

		private bool ValidState()
		{
			return this.mStateChangeService.State != ShellState.NoWorkspace;
		}

		private FileInfoModel GetModel(out string infoFileName)
		{
			if (this.mModel == null)
			{
				// For example, a ProjectPath of C:\Proj\app.proj gives C:\Proj\project.info.
				string basePath = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath);
				this.mModelFileName = Path.Combine(basePath, FileInformationService.INFO_FILE);

				this.mModel = this.mPersistenceService.Load<FileInfoModel>(this.mModelFileName);
			}

			infoFileName = mModelFileName;
			return this.mModel;
		}

		#endregion

		#region Event Handlers

		private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
		{
			if (e.CurrentState == ShellState.NoWorkspace)
			{
				this.mModel = null;
				this.mModelFileName = null;
			}
		}

		private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
		{
			// Renames move only non-empty descriptions: the old entry is cleared first and then
			// written under the new path.
			string description = GetFileDescription(e.OldPath);
			if (string.IsNullOrEmpty(description))
			{
				return;
			}

			SetFileDescription(e.OldPath, string.Empty);
			SetFileDescription(e.NewPath, description);
		}

		private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
		{
			if (e.FileInfo == null)
			{
				return;
			}

			// An empty description removes the stored entry for the deleted file.
			SetFileDescription(e.FileInfo.Path, string.Empty);
		}

		#endregion
	}
}
