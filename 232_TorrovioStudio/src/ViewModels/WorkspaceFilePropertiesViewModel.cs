namespace Torrovio.Studio.ViewModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;

    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Services;
    using Torrovio.Studio.Shared;
    using Torrovio.Studio.Workspace;
    using Torrovio.Studio.Workspace.Models;

    /// <summary>
    /// Provide access to the workspace file properties.
    /// </summary>
    public class WorkspaceFilePropertiesViewModel : BindableBase, IWorkspaceEvents, IWorkspaceSelectionEvents, IDisposable
    {
        /// <summary>
        /// Test constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public WorkspaceFilePropertiesViewModel()
        {
            // Sample values for the designer or tests only. No services are assigned on this path.
            this.Name = "test file";
            this.Type = "Automation";
            this.Description = "File description";
            this.AssetVersion = "1.2";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceFilePropertiesViewModel"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="serviceProvider"/> is <c>null</c>.</exception>
        /// <param name="serviceProvider">The DIProvider service instance.</param>
        /// <param name="workspaceService">The WorkspaceService instance.</param>
        /// <param name="subscription">The WorkspaceSelection subscription instance.</param>
        /// <param name="capabilitiesService">The CapabilitiesService instance.</param>
        /// <param name="workspaceCommandService">The workspaceCommandService instance.</param>
        /// <param name="fileInformationService">The FileInformationService instance.</param>
        /// <param name="filePropertiesService">The FilePropertiesService instance.</param>
        /// <param name="deploymentService">The deployment service instance.</param>
        /// <param name="workspaceAssetCapabilitiesService">The workspace asset capabilities service instance.</param>
        /// <param name="commandContextService">The command context service instance.</param>
        public WorkspaceFilePropertiesViewModel(
            IDIProvider serviceProvider,
            IWorkspaceService workspaceService,
            ISubscriberService<IWorkspaceSelectionEvents> subscription,
            ICapabilitiesService capabilitiesService,
            IWorkspaceCommandService workspaceCommandService,
            IFileInformationService fileInformationService,
            IFilePropertiesService filePropertiesService,
            IDeploymentService deploymentService,
            IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService,
            ICommandContextService commandContextService)
        : base(serviceProvider)
        {
            this.mWorkspaceService = workspaceService;
            this.mSubscription = subscription;
            this.mCapabilitiesService = capabilitiesService;
            this.mWorkspaceCommandService = workspaceCommandService;
            this.mFileInformationService = fileInformationService;
            this.mFilePropertiesService = filePropertiesService;
            this.mDeploymentService = deploymentService;
            this.mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;
            this.mCommandContextService = commandContextService;
            // Subscribes to both workspace and selection events, and NotifyWorkspaceClosed
            // releases both. The deployment and description handlers below are released in Dispose
            // instead.
            this.mWorkspaceService.Subscription.SubscribeEvents(this);
            this.mSubscription.SubscribeEvents(this);
            this.mDeploymentService.AssetDeployed += this.DeploymentService_AssetDeployed;
            this.mFileInformationService.FileDescriptionChanged += this.FileInformationService_FileDescriptionChanged;
        }

        private const string ASSET_VERSION = "Asset version";

        private const string NEXT_ASSET_VERSION = "Next asset version";

        private readonly IWorkspaceService mWorkspaceService;

        private readonly ISubscriberService<IWorkspaceSelectionEvents> mSubscription;

        private readonly ICapabilitiesService mCapabilitiesService;

        private readonly IWorkspaceCommandService mWorkspaceCommandService;

        private IFileInformationService mFileInformationService;

        private readonly IFilePropertiesService mFilePropertiesService;

        private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;

        private readonly ICommandContextService mCommandContextService;

        private IDeploymentService mDeploymentService;

        private string mName;

        private string mType;

        private string mDescription;

        private IWorkspaceItem mItem;

        private bool mReadOnly;

        private string mAssetVersion;

        private string mRobotStudioVersion;

        private string mAssetVersionHeader;

        private bool mUpdateAvailable;

        private Visibility mVersionHistoryVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.mName;
            }

            set
            {
                this.mName = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type
        {
            get
            {
                return this.mType;
            }

            set
            {
                this.mType = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.mDescription;
            }

            set
            {
                // Only a real change is stored and persisted, so assigning the same text again
                // does not call SetFileDescription. After Dispose the service is null, and edits
                // stay in this instance.
                if (this.mDescription != value)
                {
                    this.mDescription = value;
                    this.RaisePropertyChanged("Description");
                    if (this.mFileInformationService != null)
                    {
                        this.mFileInformationService.SetFileDescription(this.mItem.Path, this.Description);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Description fields visibility.
        /// </summary>
        public Visibility DescriptionVisibility
        {
            get
            {
                // Without a command service the description always shows. Otherwise it shows only
                // for a selected file that is not the project descriptor.
                if (this.mWorkspaceCommandService == null || (this.mItem != null && this.mItem.IsFile && this.mItem.FileType != WorkspaceConsts.WORKSPACE_FILE_TYPE))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the Deploy Asset fields visibility.
        /// </summary>
        public Visibility DeployAssetVisibility
        {
            get
            {
                // Recomputed on every read from the current command context. A null context hides
                // the deploy fields.
                return this.mCommandContextService.Context != null
                       && this.mCommandContextService.Context.IsCommandSupported(CommandType.DeployAsset)
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the version history.
        /// </summary>
        public Visibility VersionHistoryVisibility
        {
            get
            {
                return this.mVersionHistoryVisibility;
            }

            set
            {
                this.mVersionHistoryVisibility = value;
                this.RaisePropertyChanged(nameof(this.VersionHistoryVisibility));
            }
        }

        /// <summary>
        /// Gets the visibility of the Assets separator.
        /// </summary>
        public Visibility AssetsSeparatorVisibility
        {
            get
            {
                // The separator shows whenever either the version history or the deploy section is
                // visible.
                if (this.VersionHistoryVisibility == Visibility.Visible || this.DeployAssetVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or set whether the file is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.mReadOnly;
            }

            set
            {
                this.mReadOnly = value;
                this.RaisePropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Gets or sets the asset version.
        /// </summary>
        public string AssetVersion
        {
            get
            {
                return this.mAssetVersion;
            }

            set
            {
                this.mAssetVersion = value;
                this.RaisePropertyChanged("AssetVersion");
            }
        }

        /// <summary>
        /// Gets or sets the robot studio version.
        /// </summary>
        public string RobotStudioVersion
        {
            get
            {
                return this.mRobotStudioVersion;
            }

            set
            {
                this.mRobotStudioVersion = value;
                this.RaisePropertyChanged("RobotStudioVersion");
            }
        }

        /// <summary>
        /// Gets or sets the asset version header text.
        /// </summary>
        public string AssetVersionHeader
        {
            get
            {
                return this.mAssetVersionHeader;
            }

            set
            {
                this.mAssetVersionHeader = value;
                this.RaisePropertyChanged("AssetVersionHeader");
            }
        }

        /// <summary>
        /// Gets the Asset version fields visibility.
        /// </summary>
        public Visibility AssetVersionVisibility
        {
            get
            {
                // The setter of AssetVersion does not raise this property, so code that changes
                // the version must raise it too.
                return !string.IsNullOrEmpty(this.mAssetVersion) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the RobotStudio version fields visibility.
        /// </summary>
        public Visibility RobotStudioVersionVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(this.mRobotStudioVersion) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an update is available.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                return this.mUpdateAvailable;
            }

            set
            {
                this.mUpdateAvailable = value;
                this.RaisePropertyChanged("UpdateAvailable");
            }
        }

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        public IWorkspaceItem WorkspaceItem
        {
            get
            {
                return this.mItem;
            }

            private set
            {
                this.mItem = value;
                this.RaisePropertyChanged("WorkspaceItem");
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
            // Releases the subscriptions taken in the constructor. Afterwards this instance no
            // longer follows selection or renames, while Dispose still releases the other two
            // handlers.
            this.mSubscription.UnsubscribeEvents(this);
            this.mWorkspaceService.Subscription.UnsubscribeEvents(this);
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
            // Only a rename of the item currently shown updates the panel. The model's entry for
            // the new path is compared by reference with mItem.
            var item = this.mWorkspaceService.Model.GetItem(newPath);

            if (item == null || item != this.mItem)
            {
                return;
            }

            this.UpdateProperties(item.Name, item.ItemType, newPath);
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
            // Version fields and the update flag are cleared before any early return. That way,
            // selecting nothing or the workspace root never shows values left over from the
            // previous item.
            this.AssetVersion = null;
            this.RobotStudioVersion = null;
            this.UpdateAvailable = false;

            // The workspace root is not shown in this panel. Returning here leaves WorkspaceItem
            // pointing at the previously selected item.
            if (item == null || item is WorkspaceModel)
            {
                return;
            }

            // For a host container, the update flag is read from the container itself. The
            // properties shown are then those of the item returned by GetHostedItem.
            if (item.IsHostContainer)
            {
                if (item is WorkspaceItemModel hosted)
                {
                    this.UpdateAvailable = hosted.UpdateAvailable;
                }

                item = item.GetHostedItem();
            }

            this.WorkspaceItem = item;

            // With no hosted item there is nothing to describe. DescriptionVisibility is raised so
            // the description field collapses, because it returns Collapsed when mItem is null and
            // a command service is set.
            if (this.mItem == null)
            {
                this.RaisePropertyChanged("DescriptionVisibility");
                return;
            }

            this.UpdateProperties(this.mItem.Name, this.mItem.ItemType, this.mItem.Path);
            // Versions are looked up by ImmutablePath, while type, description and read-only state
            // are looked up by Path.
            this.AssetVersion = this.mFilePropertiesService.GetFileVersion(this.mItem.ImmutablePath);

            // An empty version clears the header. Otherwise project assets and asset roots are
            // labelled ASSET_VERSION, and every other item is labelled NEXT_ASSET_VERSION.
            if (string.IsNullOrEmpty(this.AssetVersion))
            {
                this.AssetVersionHeader = string.Empty;
            }
            else if (this.mWorkspaceAssetCapabilitiesService.IsProjectAsset(this.mItem.ImmutablePath))
            {
                this.AssetVersionHeader = ASSET_VERSION;
                // Here item is already the hosted item. When it is a WorkspaceItemModel, its own
                // flag replaces the one read from the host container above.
                if (item is WorkspaceItemModel projectAsset)
                {
                    this.UpdateAvailable = projectAsset.UpdateAvailable;
                }
            }
            else
            {
                this.AssetVersionHeader = this.mWorkspaceAssetCapabilitiesService.IsAssetRoot(this.mItem.ImmutablePath)
                                              ? ASSET_VERSION
                                              : NEXT_ASSET_VERSION;
            }

            this.RobotStudioVersion = this.mFilePropertiesService.GetRobotStudioVersion(this.mItem.ImmutablePath);
            // The AssetVersion and RobotStudioVersion setters raise only their own names, so the
            // visibility properties derived from them are raised here.
            this.RaisePropertyChanged("AssetVersionVisibility");
            this.RaisePropertyChanged("RobotStudioVersionVisibility");
        }

        /// <summary>
        /// Unsubscribes from the service events and releases the references.
        /// </summary>
        public void Dispose()
        {
            // Each service is set to null after its handler is removed, so a second Dispose call
            // does nothing. The workspace and selection subscriptions are released too.
            this.mSubscription?.UnsubscribeEvents(this);
            this.mWorkspaceService?.Subscription?.UnsubscribeEvents(this);
            if (this.mDeploymentService != null)
            {
                this.mDeploymentService.AssetDeployed -= this.DeploymentService_AssetDeployed;
                this.mDeploymentService = null;
            }

            if (this.mFileInformationService != null)
            {
                this.mFileInformationService.FileDescriptionChanged -= this.FileInformationService_FileDescriptionChanged;
                this.mFileInformationService = null;
            }

            this.mItem = null;
        }

        /// <summary>
        /// Update all properties.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="itemType">The item type.</param>
        /// <param name="path">The file path.</param>
        protected internal void UpdateProperties(string name, ItemType itemType, string path)
        {
            // Both type lookups run for every item, but only the one matching itemType is used. A
            // directory with no type name shows as "Folder".
            this.mCapabilitiesService.GetFileTypeInfo(path, out _, out var fileTypeName);
            this.mCapabilitiesService.GetDirectoryTypeInfo(path, out _, out var directoryTypeName);

            this.Name = name;
            this.Type = itemType == ItemType.Directory
                            ? string.IsNullOrEmpty(directoryTypeName) ? "Folder" : directoryTypeName
                            : fileTypeName;
            // Assigned to the field, not the property, so a loaded description is not written back
            // through SetFileDescription. Description is raised below instead. Visibility is read
            // from mItem, not from itemType.
            this.mDescription = this.DescriptionVisibility == Visibility.Visible ? this.mFileInformationService.GetFileDescription(path) : null;
            this.IsReadOnly = !this.mCapabilitiesService.SupportsModification(path);
            this.VersionHistoryVisibility = this.mWorkspaceAssetCapabilitiesService.IsAssetRoot(path) ||
                                            this.mWorkspaceAssetCapabilitiesService.IsProjectAsset(path)
                                                ? Visibility.Visible
                                                : Visibility.Collapsed;
            // These properties are computed from mItem and the services and have no notifying
            // setters. Each must be raised after mItem or the services' answers change.
            this.RaisePropertyChanged("DescriptionVisibility");
            this.RaisePropertyChanged("DeployAssetVisibility");
            this.RaisePropertyChanged("AssetsSeparatorVisibility");
            this.RaisePropertyChanged("Description");
            this.RaisePropertyChanged("AssetVersionVisibility");
            this.RaisePropertyChanged("RobotStudioVersionVisibility");
            this.RaisePropertyChanged("UpdateAvailable");
        }

        /// <summary>
        /// An asset has been deployed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected internal void DeploymentService_AssetDeployed(object sender, EventArgs e)
        {
            // A refresh happens only while a version is already shown. An item with no version
            // keeps its version fields hidden after a deployment.
            if (this.mItem == null || this.AssetVersionVisibility != Visibility.Visible)
            {
                return;
            }

            this.AssetVersion = this.mFilePropertiesService.GetFileVersion(this.mItem.ImmutablePath);
        }

        /// <summary>
        /// File description changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        protected internal void FileInformationService_FileDescriptionChanged(object sender, FileDescriptionChangedEventHandlerArgs args)
        {
            // Events for other paths are ignored, and so are events carrying the text already
            // held. The field is written instead of the property so the description is not
            // persisted again.
            if (args.Path != this.mItem?.Path || args.Description == this.mDescription)
            {
                return;
            }

            this.mDescription = args.Description;
            this.RaisePropertyChanged(nameof(this.Description));
        }
    }
}
