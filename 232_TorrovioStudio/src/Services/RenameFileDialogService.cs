/*
 * Asks the user for a new name for a workspace item and hands it to the workspace service, which
 * performs the rename.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.Workspace;
using System;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// A dialog service dedicated to renaming a file in the workspace.
	/// </summary>
	[Registration(RegistrationType.Singleton)]
	public class RenameFileDialogService : IRenameFileDialogService
	{
		private readonly IWorkspaceService mWorkspaceService;
		private readonly IDialogService mDialogService;

		public RenameFileDialogService(IWorkspaceService workspaceService, IDialogService dialogService)
		{
			mWorkspaceService = workspaceService;
			mDialogService = dialogService;
		}

		public void Rename(string path)
		{
			// Blank or whitespace paths throw, while paths not found in the workspace model return
			// silently.
			if(string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			var item = mWorkspaceService.Model.GetItem (path);
			if(item == null)
			{
				return;
			}

			// The dialog gets the item's path, type and identifier, which is null when the item
			// has no Info.
			var newName = mDialogService.ShowDialog<RenameFileWindow, string>(new object[] { item.ImmutablePath, item.ImmutableItemType, item.Info?.Id });
			// A blank result, or one equal to the original path ignoring case, leaves the item
			// untouched.
			if(string.IsNullOrWhiteSpace(newName) || path.Equals(newName, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			mWorkspaceService.RenameItem(item, newName);
		}
	}
}
