/*
 * Keeps a most-recently-used list of workspaces, newest first and capped at ten entries.
 * Initialize fills the list from saved configuration and skips entries whose location is empty or
 * whose file no longer exists. Because it subscribes to workspace events, opening a workspace
 * moves that workspace to the front and saves the list. A rename only updates the matching entry
 * in memory, so the change is persisted on the next save.
 */
using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton)]
    public class RecentWorkspaceService : IRecentWorkspaceService, IWorkspaceEvents
    {
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private readonly IFileService mFileService;
        /// <summary>
        /// The cap is enforced both when the saved list is loaded and when a workspace is added.
        /// </summary>
        private const int RECENT_PROJECTS_MAX_COUNT = 10;

        public RecentWorkspaceModel Model { get; private set; } = new RecentWorkspaceModel();

        public RecentWorkspaceService(
            IConfigurationService configurationService,
            ILogger logger,
            IWorkspaceService workspaceService,
            IFileService fileService)
        {
            mConfigurationService = configurationService;
            mLogger = logger;
            mFileService = fileService;
            workspaceService.Subscription.SubscribeEvents(this);
        }

        /// <summary>
        /// Loaded items are appended to the existing Model rather than replacing it, and the count
        /// check keeps the total at ten or fewer.
        /// </summary>
        public void Initialize()
        {
            if (!mConfigurationService.Load<RecentWorkspaceModel>(out RecentWorkspaceModel recent))
            {
                // On a load failure the model keeps whatever it already holds, and nothing is
                // thrown.
                mLogger.LogError<RecentWorkspaceService>(ShellLoggerConsts.SHELL, "Error loading recent projects configuration file.");
                return;
            }

            recent.Items.ForEach(item =>
            {
                // Saved order is kept, and entries past the cap are skipped. For example, with
                // twelve saved entries where the second file is missing, the first, third and the
                // next eight existing entries are kept.
                if (!string.IsNullOrEmpty(item.Location) && mFileService.FileExists(item.Location) && Model.Items.Count < RECENT_PROJECTS_MAX_COUNT)
                {
                    Model.Items.Add(item);
                }
            }, false);
        }

        public void SetMostRecent(string workspace)
        {
            if (string.IsNullOrEmpty(workspace))
            {
                throw new ArgumentNullException("workspace");
            }

            // Matching ignores case, so "C:\Work\A.proj" and "c:\work\a.proj" count as the same
            // entry and are never listed twice.
            RecentWorkspaceItemModel existing = Model.Items.FirstOrDefault(item =>
                item.Location != null && item.Location.Equals(workspace, StringComparison.OrdinalIgnoreCase));

            if (existing != null)
            {
                Model.Items.Remove(existing);
            }

            // ProjectName is the file name without extension; for example, "C:\Work\Robot.proj"
            // gives "Robot".
            RecentWorkspaceItemModel item = new RecentWorkspaceItemModel
            {
                Location = workspace,
                ProjectName = Path.GetFileNameWithoutExtension(workspace),
                LastOpenedTime = DateTime.Now
            };
            Model.Items.Insert(0, item);

            // Trimming removes entries from the end, which hold the oldest. With ten entries plus
            // a new one the count reaches eleven, and the last entry is dropped.
            if (Model.Items.Count > RECENT_PROJECTS_MAX_COUNT)
            {
                while (Model.Items.Count > RECENT_PROJECTS_MAX_COUNT)
                {
                    Model.Items.RemoveAt(Model.Items.Count - 1);
                }
            }

            item.IsSelected = true;
            // The list is saved on every call, including when the workspace was already at the
            // front.
            mConfigurationService.Save(Model);
        }

        public void NotifyWorkspaceOpening(string workspace)
        {
            // Because SetMostRecent runs on opening, a null or empty workspace name here throws
            // ArgumentNullException.
            SetMostRecent(workspace);
        }

        public void NotifyWorkspaceOpened(string workspace)
        {
        }

        public bool NotifyWorkspaceClosing(string workspace)
        {
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        public void NotifyWorkspaceClosed(string workspace)
        {
        }

        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
        }

        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            // The match ignores case; if the old workspace is not in the list, the rename is
            // ignored.
            RecentWorkspaceItemModel context = Model.Items.FirstOrDefault(item =>
                 item.Location != null && item.Location.Equals(oldWorkspace, StringComparison.OrdinalIgnoreCase));

            if (context == null)
            {
                return;
            }

            context.Location = newWorkspace;
            context.ProjectName = Path.GetFileNameWithoutExtension(newWorkspace);
            // A rename also counts as a fresh use and updates the timestamp, but the change is not
            // saved here.
            context.LastOpenedTime = DateTime.Now;
        }
    }
}
