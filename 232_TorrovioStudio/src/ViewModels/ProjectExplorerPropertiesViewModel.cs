/*
 * Shows the name, type, description, read-only state and asset version details of the item
 * selected in the workspace. These are recomputed when the selection changes, when the shown item
 * is renamed, when an asset is deployed, or when a file description is changed elsewhere. The
 * constructor subscribes to workspace and selection events and to the two service events, and
 * NotifyWorkspaceClosed and Dispose undo those subscriptions. NotifyWorkspaceSelectionChanged
 * stores the item first, and UpdateProperties then reads it. The derived visibility properties are
 * getters with no backing fields, so they are refreshed only by explicit change notifications.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;

namespace Torrovio.Studio.ViewModels
{
  public class ProjectExplorerPropertiesViewModel
      : BindableBase, IWorkspaceEvents, IWorkspaceSelectionEvents, IDisposable
  {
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
    private Visibility mVersionHistoryVisibility = Visibility.Collapsed;
    private string mAssetVersionHeader;
    private bool mUpdateAvailable;

    [ExcludeFromCodeCoverage]
    public ProjectExplorerPropertiesViewModel()
    {
      // Builds the instance with fixed sample values and no services. The Description setter's
      // null-conditional call skips the service write, so the null item is never dereferenced.
      Name = "test file";
      Type = "Automation";
      Description = "File description";
      AssetVersion = "1.2";
    }

    public ProjectExplorerPropertiesViewModel(IDIProvider serviceProvider,
        IWorkspaceService workspaceService, ISubscriberService<IWorkspaceSelectionEvents> subscription,
        ICapabilitiesService capabilitiesService, IWorkspaceCommandService workspaceCommandService,
        IFileInformationService fileInformationService, IFilePropertiesService filePropertiesService,
        IDeploymentService deploymentService, IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService,
        ICommandContextService commandContextService)
      : base(serviceProvider)
    {
      mWorkspaceService = workspaceService;
      mSubscription = subscription;
      mCapabilitiesService = capabilitiesService;
      mWorkspaceCommandService = workspaceCommandService;
      mFileInformationService = fileInformationService;
      mFilePropertiesService = filePropertiesService;
      mDeploymentService = deploymentService;
      mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;
      mCommandContextService = commandContextService;
      mWorkspaceService.Subscription.SubscribeEvents(this);
      mSubscription.SubscribeEvents(this);
      mDeploymentService.AssetDeployed += new EventHandler(DeploymentService_AssetDeployed);
      mFileInformationService.FileDescriptionChanged += new
          FileDescriptionChangedEventHandler(FileInformationService_FileDescriptionChanged);
    }

    public string Name
    {
      get
      {
        return mName;
      }
      set
      {
        mName = value;
        RaisePropertyChanged(nameof (Name));
      }
    }

    public string Type
    {
      get
      {
        return mType;
      }
      set
      {
        mType = value;
        RaisePropertyChanged(nameof (Type));
      }
    }

    public string Description
    {
      get
      {
        return mDescription;
      }
      set
      {
        // Returning on an unchanged value stops a rebinding of the same text from writing the
        // description back to the file information service. The write uses the current item's
        // path, so an item must be selected before the view edits this.
        if (mDescription == value)
          return;
        mDescription = value;
        RaisePropertyChanged(nameof (Description));
        mFileInformationService?.SetFileDescription(mItem.Path, Description);
      }
    }

    public Visibility DescriptionVisibility
    {
      get
      {
        // Visible when there is no workspace command service, when the item is a file whose
        // FileType is not 1000, or when it is a directory that is a project asset. In every other
        // case it is collapsed, including a null item while the service is present.
        if (!(mWorkspaceCommandService == null || mItem != null && (mItem.IsFile && mItem.FileType != 1000 ||
            mItem.ItemType == ItemType.Directory && mWorkspaceAssetCapabilitiesService.IsProjectAsset(mItem.ImmutablePath))))
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    public bool CanUpdateDescription
    {
      get
      {
        if (DescriptionVisibility != Visibility.Visible)
          return false;
        if (mItem == null || mCapabilitiesService == null || mWorkspaceAssetCapabilitiesService == null)
          return false;
        // Editing is allowed only for non-automation files, and then only if the item is writable
        // or is an asset root or project asset. The extension comparison ignores case.
        bool isAutomation = Path.GetExtension(mItem.Path).Equals(mCapabilitiesService.GetAutomationExtension(), StringComparison.OrdinalIgnoreCase);
        return !isAutomation && (!IsReadOnly || mWorkspaceAssetCapabilitiesService.IsAssetRoot(mItem.ImmutablePath) || mWorkspaceAssetCapabilitiesService.IsProjectAsset(mItem.ImmutablePath));
      }
    }

    public Visibility AutomationDisclaimerVisibility
    {
      get
      {
        if (mItem == null || mCapabilitiesService == null)
          return Visibility.Collapsed;
        bool isAutomation = Path.GetExtension(mItem.Path).Equals(mCapabilitiesService.GetAutomationExtension(), StringComparison.OrdinalIgnoreCase);
        // The disclaimer is visible only when the description area is visible and the extension
        // matches the automation extension, which is exactly when CanUpdateDescription rejects the
        // item as automation.
        return !(DescriptionVisibility == Visibility.Visible & isAutomation) ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public Visibility DeployAssetVisibility
    {
      get
      {
        return mCommandContextService.Context == null || !mCommandContextService.Context.IsCommandSupported(CommandType.DeployAsset) ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public Visibility VersionHistoryVisibility
    {
      get
      {
        return mVersionHistoryVisibility;
      }
      set
      {
        mVersionHistoryVisibility = value;
        RaisePropertyChanged(nameof (VersionHistoryVisibility));
      }
    }

    public Visibility AssetsSeparatorVisibility
    {
      get
      {
        // The separator shows when at least one of the two sections it separates is visible.
        return VersionHistoryVisibility == Visibility.Visible || DeployAssetVisibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return mReadOnly;
      }
      set
      {
        mReadOnly = value;
        RaisePropertyChanged(nameof (IsReadOnly));
      }
    }

    public string AssetVersion
    {
      get
      {
        return mAssetVersion;
      }
      set
      {
        mAssetVersion = value;
        RaisePropertyChanged(nameof (AssetVersion));
      }
    }

    public string RobotStudioVersion
    {
      get
      {
        return mRobotStudioVersion;
      }
      set
      {
        mRobotStudioVersion = value;
        RaisePropertyChanged(nameof (RobotStudioVersion));
      }
    }

    public string AssetVersionHeader
    {
      get
      {
        return mAssetVersionHeader;
      }
      set
      {
        mAssetVersionHeader = value;
        RaisePropertyChanged(nameof (AssetVersionHeader));
      }
    }

    public Visibility AssetVersionVisibility
    {
      get
      {
        // Visibility follows the stored version string, so a null or empty version hides the row.
        // NotifyWorkspaceSelectionChanged raises this property itself after it sets AssetVersion.
        return !string.IsNullOrEmpty(
            mAssetVersion) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public Visibility RobotStudioVersionVisibility
    {
      get
      {
        return !string.IsNullOrEmpty(
            mRobotStudioVersion) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public bool UpdateAvailable
    {
      get
      {
        return mUpdateAvailable;
      }
      set
      {
        mUpdateAvailable = value;
        RaisePropertyChanged(nameof (UpdateAvailable));
      }
    }

    public IWorkspaceItem WorkspaceItem
    {
      get
      {
        return mItem;
      }
      private set
      {
        mItem = value;
        RaisePropertyChanged(nameof (WorkspaceItem));
      }
    }

    public void NotifyWorkspaceOpening(string workspace)
    {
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
      // Stops listening once the workspace closes. Dispose repeats the same unsubscription with
      // null checks.
      mSubscription.UnsubscribeEvents(this);
      mWorkspaceService.Subscription.UnsubscribeEvents(this);
    }

    public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
    {
    }

    public void NotifyWorkspaceItemAdded(string path, ItemType type)
    {
    }

    public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
    {
      // The item is looked up under its new path and compared by reference, so renames of any item
      // other than the shown one are ignored. The display is refreshed using the new path.
      WorkspaceItemModel currentItem = mWorkspaceService.Model.GetItem(newPath);
      if (currentItem == null || currentItem != mItem)
        return;
      UpdateProperties(currentItem.Name, currentItem.ItemType, newPath);
    }

    public void NotifyWorkspaceItemDeleted(string path, ItemType type)
    {
    }

    public void NotifyWorkspaceSelectionChanged(IWorkspaceItem item)
    {
      // Version fields are cleared before the early return, so values from the previous item do
      // not linger when nothing, or the workspace itself, is selected. Name, Type and Description
      // keep their previous values in that case.
      AssetVersion = null;
      RobotStudioVersion = null;
      UpdateAvailable = false;
      if (item == null || item is WorkspaceModel)
        return;
      // For a host container, UpdateAvailable is read from the container itself before the hosted
      // item replaces it as the shown item.
      if (item.IsHostContainer)
      {
        if (item is WorkspaceItemModel workspaceItemModel)
          UpdateAvailable = workspaceItemModel.UpdateAvailable;
        item = item.GetHostedItem();
      }
      // mItem must be set before UpdateProperties runs, because DescriptionVisibility and the
      // other derived getters read it.
      WorkspaceItem = item;
      if (mItem == null)
      {
        // When the container hosts no item, only the description-related properties are
        // re-evaluated.
        RaisePropertyChanged(nameof (DescriptionVisibility));
        RaisePropertyChanged(nameof (CanUpdateDescription));
        RaisePropertyChanged(nameof (AutomationDisclaimerVisibility));
      }
      else
      {
        UpdateProperties(mItem.Name, mItem.ItemType, mItem.Path);
        AssetVersion = mFilePropertiesService.GetFileVersion(mItem.ImmutablePath);
        // No version gives an empty header. A project asset shows Asset version and also takes
        // UpdateAvailable from the item. Otherwise an asset root shows Asset version and any other
        // item shows Next asset version.
        if (string.IsNullOrEmpty(AssetVersion))
          AssetVersionHeader = string.Empty;
        else if (mWorkspaceAssetCapabilitiesService.IsProjectAsset(mItem.ImmutablePath))
        {
          AssetVersionHeader = "Asset version";
          if (item is WorkspaceItemModel workspaceItemModel)
            UpdateAvailable = workspaceItemModel.UpdateAvailable;
        }
        else
          AssetVersionHeader = mWorkspaceAssetCapabilitiesService.IsAssetRoot(mItem.ImmutablePath) ? "Asset version" : "Next asset version";
        RobotStudioVersion = mFilePropertiesService.GetRobotStudioVersion(mItem.ImmutablePath);
        RaisePropertyChanged(nameof (AssetVersionVisibility));
        RaisePropertyChanged(nameof (RobotStudioVersionVisibility));
      }
    }

    public void NotifyWorkspaceExplorerChanged(ExplorerInfo explorerInfo)
    {
    }

    public void Dispose()
    {
      // The null-conditionals let Dispose run on an instance built by the parameterless
      // constructor, where no services were assigned.
      mSubscription?.UnsubscribeEvents(this);
      mWorkspaceService?.Subscription?.UnsubscribeEvents(this);
      if (mDeploymentService != null)
      {
        mDeploymentService.AssetDeployed -= new EventHandler(DeploymentService_AssetDeployed);
        // Clearing the file information service makes the Description setter skip its write after
        // disposal.
        mDeploymentService = null;
      }
      if (mFileInformationService != null)
      {
        mFileInformationService.FileDescriptionChanged -= new FileDescriptionChangedEventHandler(FileInformationService_FileDescriptionChanged);
        mFileInformationService = null;
      }
      mItem = null;
    }

    protected internal void UpdateProperties(string name, ItemType itemType, string path)
    {
      string fileTypeInfo;
      // Both type lookups run for every item. Directories use the directory text and fall back to
      // Folder when it is empty, while files use the file type text.
      mCapabilitiesService.GetFileTypeInfo(path, out string _, out fileTypeInfo);
      mCapabilitiesService.GetDirectoryTypeInfo(path, out string _, out string directoryTypeInfo);
      Name = name;
      Type = itemType == ItemType.Directory ? (string.IsNullOrEmpty(directoryTypeInfo) ? "Folder" : directoryTypeInfo) : fileTypeInfo;
      // The field is written directly so that loading a description does not go through the setter
      // and write it back to the service. When the description area is hidden, the field is set to
      // null.
      mDescription = DescriptionVisibility == Visibility.Visible ? mFileInformationService.GetFileDescription(path) : null;
      IsReadOnly = !mCapabilitiesService.SupportsModification(path);
      VersionHistoryVisibility = mWorkspaceAssetCapabilitiesService.IsAssetRoot(path) || mWorkspaceAssetCapabilitiesService.IsProjectAsset(path) ? Visibility.Visible : Visibility.Collapsed;
      // The derived getters track no changes of their own, so each one the view may bind to is
      // raised here after its inputs change.
      RaisePropertyChanged(nameof (DescriptionVisibility));
      RaisePropertyChanged(nameof (CanUpdateDescription));
      RaisePropertyChanged(nameof (AutomationDisclaimerVisibility));
      RaisePropertyChanged(nameof (DeployAssetVisibility));
      RaisePropertyChanged(nameof (AssetsSeparatorVisibility));
      RaisePropertyChanged(nameof (Description));
      RaisePropertyChanged(nameof (AssetVersionVisibility));
      RaisePropertyChanged(nameof (RobotStudioVersionVisibility));
      RaisePropertyChanged(nameof (UpdateAvailable));
    }

    protected internal void DeploymentService_AssetDeployed(object sender, EventArgs e)
    {
      // A deployment refreshes only a version that is already shown. An item with no version stays
      // hidden.
      if (mItem == null || AssetVersionVisibility != Visibility.Visible)
        return;
      AssetVersion = mFilePropertiesService.GetFileVersion(mItem.ImmutablePath);
    }

    protected internal void FileInformationService_FileDescriptionChanged(
      object sender,
      FileDescriptionChangedEventHandlerArgs args)
    {
      // Ignores changes for other paths and changes that match the stored text. If the service
      // reports a change that was made through the Description setter, the text already matches
      // and nothing is raised again.
      if (args.Path != mItem?.Path || args.Description == mDescription)
        return;
      mDescription = args.Description;
      RaisePropertyChanged(nameof (Description));
    }
  }
}
