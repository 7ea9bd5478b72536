namespace Torrovio.Studio.ViewModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Shared;
    using Torrovio.Studio.Services;
    using Torrovio.Studio.Workspace;
    using Torrovio.Studio.Workspace.Models;

    /// <summary>
    /// Provide access to the workspace properties.
    /// </summary>
    public class WorkspacePropertiesViewModel : BindableBase, IWorkspaceEvents, IWorkspaceSelectionEvents
    {
        /// <summary>
        /// Test constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public WorkspacePropertiesViewModel()
        {
            // Design-time state that matches the no-selection case: project properties shown, file
            // properties hidden.
            this.ProjectPropertiesVisibility = Visibility.Visible;
            this.FilePropertiesVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspacePropertiesViewModel"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="serviceProvider"/> is <c>null</c>.</exception>
        /// <param name="serviceProvider">The DIProvider service instance.</param>
        /// <param name="workspaceService">The WorkspaceService instance.</param>
        /// <param name="subscription">The WorkspaceSelection subscription instance.</param>
        public WorkspacePropertiesViewModel(IDIProvider serviceProvider, IWorkspaceService workspaceService, ISubscriberService<IWorkspaceSelectionEvents> subscription) :
            base(serviceProvider)
        {
            this.mWorkspaceService = workspaceService;
            this.mSubscription = subscription;
            // Selection events decide which of the two panels is shown. Workspace events are only
            // used to release both subscriptions on close.
            this.mWorkspaceService.Subscription.SubscribeEvents(this);
            this.mSubscription.SubscribeEvents(this);
        }

        private readonly IWorkspaceService mWorkspaceService;

        private readonly ISubscriberService<IWorkspaceSelectionEvents> mSubscription;

        private Visibility mProjectPropertiesVisibility;

        /// <summary>
        /// Only the file panel gets an explicit default. mProjectPropertiesVisibility starts at the
        /// enum default, which for Visibility is Visible, so before any selection the project panel
        /// shows.
        /// </summary>
        private Visibility mFilePropertiesVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets Workspace Properties fields visibility.
        /// </summary>
        public Visibility ProjectPropertiesVisibility
        {
            get
            {
                return this.mProjectPropertiesVisibility;
            }

            set
            {
                this.mProjectPropertiesVisibility = value;
                this.RaisePropertyChanged("ProjectPropertiesVisibility");
            }
        }

        /// <summary>
        /// Gets or sets File Properties fields visibility.
        /// </summary>
        public Visibility FilePropertiesVisibility
        {
            get
            {
                return this.mFilePropertiesVisibility;
            }

            set
            {
                this.mFilePropertiesVisibility = value;
                this.RaisePropertyChanged("FilePropertiesVisibility");
            }
        }

        /// <summary>
        /// Called when a workspace is opening.
        /// </summary>
        /// <param name="workspace">the workspace.</param>
        public void NotifyWorkspaceOpening(string workspace)
        {
        }

        /// <summary>
        /// Called when a workspace is opened.
        /// </summary>
        /// <param name="workspace">the workspace.</param>
        public void NotifyWorkspaceOpened(string workspace)
        {
        }

        /// <summary>
        /// Called when a workspace is closing.
        /// </summary>
        /// <param name="workspace">the workspace.</param>
        /// <returns>Returns whether the workspace is allowed to close.</returns>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            // This panel never blocks a workspace from closing.
            return true;
        }

        /// <summary>
        /// Called when a workspace closing was cancelled.
        /// </summary>
        /// <param name="workspace">the workspace.</param>
        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        /// <summary>
        /// Called when a workspace is closed.
        /// </summary>
        /// <param name="workspace">the workspace.</param>
        public void NotifyWorkspaceClosed(string workspace)
        {
            // Releases both subscriptions taken in the constructor. After the workspace closes,
            // this instance stops switching panels.
            this.mWorkspaceService.Subscription.UnsubscribeEvents(this);
            this.mSubscription.UnsubscribeEvents(this);
        }

        /// <summary>
        /// Called when a workspace is renamed.
        /// </summary>
        /// <param name="oldWorkspace">the old workspace path.</param>
        /// <param name="newWorkspace">the new workspace path.</param>
        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
        }

        /// <summary>
        /// Called when a workspace item (file or directory) is added.
        /// </summary>
        /// <param name="path">the item path.</param>
        /// <param name="type">the item type.</param>
        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
        }

        /// <summary>
        /// Called when a workspace item (file or directory) is renamed.
        /// </summary>
        /// <param name="oldPath">the old item path.</param>
        /// <param name="newPath">the new item path.</param>
        /// <param name="type">the item type.</param>
        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        /// <summary>
        /// Called when a workspace item (file or directory) is deleted.
        /// </summary>
        /// <param name="path">the item path.</param>
        /// <param name="type">the item type.</param>
        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        /// <summary>
        /// Called when the selected explorer changes; these properties follow the item selection only.
        /// </summary>
        public void NotifyWorkspaceExplorerChanged(Torrovio.Studio.Shared.ExplorerInfo explorerInfo)
        {
        }

        /// <summary>
        /// Called when a workspace item (file or directory) selection changed.
        /// </summary>
        /// <param name="item">the selected item.</param>
        public void NotifyWorkspaceSelectionChanged(IWorkspaceItem item)
        {
            // No selection or the workspace root shows the project properties, and any other item
            // shows the file properties. Both values are always set together, so exactly one panel
            // is visible.
            if (item == null || item is WorkspaceModel)
            {
                this.ProjectPropertiesVisibility = Visibility.Visible;
                this.FilePropertiesVisibility = Visibility.Collapsed;
            }
            else
            {
                this.ProjectPropertiesVisibility = Visibility.Collapsed;
                this.FilePropertiesVisibility = Visibility.Visible;
            }
        }
    }
}
