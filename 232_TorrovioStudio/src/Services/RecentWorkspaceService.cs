/*
 * Maintains a most-recent-first list of workspace locations, capped at ten, and saves it through
 * the configuration service. Initialize fills the in-memory model from the saved configuration and
 * keeps only entries whose location is non-empty and exists on disk. The constructor subscribes
 * the service to workspace events. Because of that, opening a workspace moves it to the top of the
 * list, and renaming one updates its entry in place; both paths save the whole model afterwards.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Extensions;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Linq;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton)]
	public class RecentWorkspaceService : IRecentWorkspaceService, IWorkspaceEvents
	{
		private readonly IConfigurationService mConfigurationService;
		private readonly ILogger mLogger;
		private readonly IFileService mFileService;
		/// <summary>
		/// Upper bound on stored entries, enforced both when loading and when a workspace is
		/// opened.
		/// </summary>
		private const int RECENT_PROJECTS_MAX_COUNT = 10;

		public RecentWorkspaceModel Model { get; private set; } = new RecentWorkspaceModel();

		public RecentWorkspaceService(IConfigurationService configurationService,
			ILogger logger,
			IWorkspaceService workspaceService,
			IFileService fileService)
		{
			mConfigurationService = configurationService;
			mLogger = logger;
			mFileService = fileService;
			workspaceService.Subscription.SubscribeEvents(this);
		}

		public void Initialize()
		{
			// Load the most recent project list.
			if (mConfigurationService.Load (out RecentWorkspaceModel model))
			{
				// About the 'IsNullOrEmpty' check,
				// It will eliminate the issue where a configuration file has an empty location
				// while also leaving an entry on the list from a previous version of the application
				// which would probably be invalid, so it will remove the item and in turn modify the
				// entire list. The end result is a user friendly recent list.
				model.Items.ForEach (item =>
				{
					// Entries are copied in saved order, so once ten valid ones are kept, any
					// later entries are dropped even if their files exist.
					if (!string.IsNullOrEmpty (item.Location) && mFileService.FileExists (item.Location) && Model.Items.Count < RECENT_PROJECTS_MAX_COUNT)
					{
						Model.Items.Add (item);
					}
				}, false);
			} 
			else
			{
				mLogger.LogError<RecentWorkspaceService> (ShellLoggerConsts.SHELL, "Error loading recent projects configuration file.");
			}
		}

		public void SetMostRecent(string workspace)
		{
			// Both null and empty paths are rejected with ArgumentNullException.
			if(string.IsNullOrEmpty(workspace))
			{
				throw new ArgumentNullException(nameof(workspace));
			}

			// Matching ignores case, so reopening Proj.ws as proj.ws moves the old entry to the
			// top instead of adding a second one.
			var existing = Model.Items.FirstOrDefault(item => item.Location != null && item.Location.Equals(workspace, StringComparison.OrdinalIgnoreCase));
			if(existing != null)
			{
				Model.Items.Remove(existing);
			}

			var entry = new RecentWorkspaceItemModel()
			{
				Location = workspace,
				ProjectName = System.IO.Path.GetFileNameWithoutExtension(workspace),
				LastOpenedTime = DateTime.Now
			};
			Model.Items.Insert(0, entry);

			// Example: a full list of ten plus a new location becomes eleven after the insert, and
			// the loop drops the last, oldest entry; a reopened location was removed first, so the
			// count stays at ten.
			if(Model.Items.Count > RECENT_PROJECTS_MAX_COUNT)
			{
				while(Model.Items.Count > RECENT_PROJECTS_MAX_COUNT)
				{
					Model.Items.RemoveAt(Model.Items.Count -1);
				}
			}

			// Set after trimming; the new entry sits at index zero, so trimming never removes it.
			entry.IsSelected = true;
			mConfigurationService.Save(Model);
		}

		public void NotifyWorkspaceOpening (string workspace)
		{
			// The list is reordered and saved at the opening notification, not at the opened one.
			SetMostRecent(workspace);
		}

		public void NotifyWorkspaceOpened(string workspace)
		{
		}

		public bool NotifyWorkspaceClosing(string workspace)
		{
			// Never blocks a workspace from closing.
			return true;
		}

		public void NotifyWorkspaceClosingCancelled(string workspace)
		{
		}

		public void NotifyWorkspaceClosed(string workspace)
		{
		}

		public void NotifyWorkspaceItemAdded(string path, Workspace.Models.ItemType type)
		{
		}

		public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, Workspace.Models.ItemType type)
		{
		}

		public void NotifyWorkspaceItemDeleted(string path, Workspace.Models.ItemType type)
		{
		}

		public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
		{
			var existing = Model.Items.FirstOrDefault(item => item.Location != null && item.Location.Equals(oldWorkspace, StringComparison.OrdinalIgnoreCase));
			// Untracked workspaces are ignored and nothing is saved.
			if(existing == null)
			{
				return;
			}

			// The entry keeps its position in the list; only its location, name and time change.
			existing.Location = newWorkspace;
			existing.ProjectName = System.IO.Path.GetFileNameWithoutExtension(newWorkspace);
			existing.LastOpenedTime = DateTime.Now;

			mConfigurationService.Save(Model);
		}

	}
}
