/*
 * A view model behind a workspace tree. It wraps the workspace model's top-level items in a
 * filterable collection view, filters that tree by search text, expands and collapses it, opens
 * items and moves them by drag and drop. It also shows the active environment and offers find
 * usages. The DI constructor builds every command and subscribes to environment and index-service
 * events, and Dispose removes those subscriptions. Files stays null until LoadedCommand runs, so
 * search and expand-all act only after loading. The inherited SelectedFile drives the visibility
 * properties, which are re-raised through UpdateVisibility whenever the index service reports a
 * file selection.
 */
#nullable disable
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Commands;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
  public class ProjectExplorerViewModel : AddCommandsViewModelBase, IExplorerSelectionProvider, IDragDropSource, IDragDropTarget, IDisposable
  {
    /// <summary>
    /// Minimum search length before ShowItems expands containers: with "ab" (length 2) shown
    /// containers stay collapsed, with "abc" (length 3) they open.
    /// </summary>
    private const int EXPAND_DIRECTORY_SEARCH_LENGTH = 3;
    private string mActiveEnvironmentName;
    private string mSearchText;
    private readonly IProcessingIndicator mProcessingIndicator;
    /// <summary>
    /// Not readonly because Dispose clears it after unsubscribing, which makes a second Dispose
    /// skip the unsubscribe.
    /// </summary>
    private IEnvironmentSelectionService mEnvironmentSelectionService;
    private readonly ILogger mLogger;
    private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IDesignerService mDesignerService;
    private readonly IProjectItemFindUsagesService mProjectItemFindUsagesService;
    /// <summary>
    /// Cached by UpdateFindUsagesAvailability and read by both FindUsagesVisibility and
    /// FindUsagesCanExecute, so it only changes when UpdateVisibility runs.
    /// </summary>
    private bool mCanFindUsages;
    private ICollectionView mFiles;
    /// <summary>
    /// Set by Dispose so the Closed handler can ignore events that arrive after the services were
    /// released.
    /// </summary>
    private bool mDisposed;

    [ExcludeFromCodeCoverage]
    public ProjectExplorerViewModel()
    {
      // Constructor without services: it builds a fixed three-item workspace and assigns no
      // filter, and every command property stays null.
      WorkspaceModel workspaceModel = new WorkspaceModel();
      workspaceModel.Path = "test";
      workspaceModel.Items.Add(new WorkspaceItemModel { Name = "test", Path = "path", ItemType = ItemType.File, FileType = 1000 });
      workspaceModel.Items.Add(new WorkspaceItemModel { Name = "test2", Path = "path", ItemType = ItemType.File, FileType = 1000 });
      workspaceModel.Items.Add(new WorkspaceItemModel { Name = "test3", Path = "path", ItemType = ItemType.Directory,ItemTypeDisplayName = "Project asset", ItemTypeName = "Project_Asset" });
      Files = new DisposableCollectionView(workspaceModel.Items);
    }

    public ProjectExplorerViewModel(IDIContainer diContainer,
        ICommandFactory commandFactory, IWorkspaceService workspaceService,
        IProcessingIndicator processingIndicator,
        IWorkspaceCommandService workspaceCommandService,
        IEnvironmentSelectionService environmentSelectionService,
        IWorkspaceItemCreator workspaceItemCreator, ICapabilitiesService capabilitiesService,
        IWorkspaceContainerService workspaceContainerService, IWorkspaceIndexService workspaceIndexService,
        IStateChangeService stateChangeService, IDeploymentService deploymentService,
        ITemplateService templateService, ILogger logger,
        IWorkspaceSpecialPathService workspaceSpecialPathService,
        IDesignerIndexService designerIndexService,
        IDesignerService designerService,
        IProjectItemFindUsagesService projectItemFindUsagesService,
        ISubscriberService<IWorkspaceSelectionEvents> subscription,
        IWorkspaceItemService workspaceItemService, ICommandManagerService commandManagerService)
        : base(diContainer, commandFactory, workspaceItemCreator, capabilitiesService,
            workspaceService, workspaceContainerService, workspaceIndexService, 
            stateChangeService, workspaceCommandService, deploymentService,templateService, subscription, workspaceItemService, commandManagerService)
    {
      mProcessingIndicator = processingIndicator;
      mEnvironmentSelectionService = environmentSelectionService;
      mLogger = logger;
      mWorkspaceSpecialPathService = workspaceSpecialPathService;
      mDesignerIndexService = designerIndexService;
      mDesignerService = designerService;
      mProjectItemFindUsagesService = projectItemFindUsagesService;
      // Stores the state change service in the inherited field as well as passing it to the base
      // constructor.
      mStateChangeService = stateChangeService;
      LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
      SelectedItemChangedCommand = commandFactory.CreateCommand(SelectedItemChangedExecute);
      // Commands paired with a CanExecute method are enabled or disabled by that method; the
      // others are always executable.
      OpenItemCommand = commandFactory.CreateCommand(OpenItemExecute, OpenItemCanExecute);
      SelectEnvironmentCommand = commandFactory.CreateCommand(SelectEnvironmentExecute);
      ExpandAllCommand = commandFactory.CreateCommand(ExpandAllExecute);
      CollapseAllCommand = commandFactory.CreateCommand(CollapseAllExecute);
      ExpandThisCommand = commandFactory.CreateCommand(ExpandThisExecute, ExpandThisCanExecute);
      CollapseThisCommand = commandFactory.CreateCommand(CollapseThisExecute, CollapseThisCanExecute);
      WorkspaceSelectedCommand = commandFactory.CreateCommand(WorkspaceSelectedExecute);
      UpdateAvailableCommand = commandFactory.CreateCommand(UpdateAvailableExecute, UpdateAvailableCanExecute);
      FindUsagesCommand = commandFactory.CreateCommand(FindUsagesExecute, FindUsagesCanExecute);
      // Each of these four subscriptions is removed in Dispose; until then the services hold a
      // reference to this instance through the handlers.
      mEnvironmentSelectionService.ActiveEnvironmentChanged += EnvironmentSelectionService_ActiveEnvironmentChanged;
      mWorkspaceIndexService.FileSelected += WorkspaceIndexService_FileSelected;
      mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
      mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
	}

		/// <summary>
		/// Both blocks are guarded by null checks and clear their field, so repeated calls are
		/// harmless.
		/// </summary>
		public void Dispose()
    {
      if (mEnvironmentSelectionService != null)
      {
        mEnvironmentSelectionService.ActiveEnvironmentChanged -= EnvironmentSelectionService_ActiveEnvironmentChanged;
        mEnvironmentSelectionService = null;
      }
      if (mWorkspaceIndexService != null)
      {
        mWorkspaceIndexService.FileSelected -= WorkspaceIndexService_FileSelected;
        mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
        mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
        mWorkspaceIndexService = null;
      }
      mDisposed = true;
    }

    #region Commands

    public ICommand LoadedCommand { get; }
    public ICommand WorkspaceSelectedCommand { get; }
    public ICommand SelectedItemChangedCommand { get; private set; }
    public ICommand OpenItemCommand { get; private set; }
    public ICommand SelectEnvironmentCommand { get; }
    public ICommand ExpandAllCommand { get; }
    public ICommand CollapseAllCommand { get; }
    public ICommand ExpandThisCommand { get; }
    public ICommand CollapseThisCommand { get; }
    public ICommand UpdateAvailableCommand { get; }
    public ICommand FindUsagesCommand { get; }

    #endregion

    #region Properties

    /// <summary>
    /// Replaced as a whole by LoadedExecute; the setter raises a change so the bound tree rebinds
    /// to the new view.
    /// </summary>
    public ICollectionView Files
    {
      get
      {
        return mFiles;
      }
      private set
      {
        mFiles = value;
        RaisePropertyChanged(nameof(Files));
      }
    }

    public string ActiveEnvironmentName
    {
      get
      {
        return mActiveEnvironmentName;
      }
      set
      {
        mActiveEnvironmentName = value;
        RaisePropertyChanged(nameof(ActiveEnvironmentName));
      }
    }

    /// <summary>
    /// Each change refreshes Files, which re-runs OnFilter on every top-level item and updates
    /// visibility and expansion across the tree.
    /// </summary>
    public string SearchText
    {
      get
      {
        return mSearchText;
      }
      set
      {
        mSearchText = value;
        RaisePropertyChanged(nameof(SearchText));
        RefreshView();
      }
    }

    /// <summary>
    /// Also serves as the CanExecute test for expand-this and collapse-this. A Directory needs at
    /// least one child, but a DirectoryContainerHost needs more than one, so a host with a single
    /// child stays hidden.
    /// </summary>
    public Visibility ExpandCollapseThisVisibility
    {
      get
      {
        if (SelectedFile == null || !SelectedFile.IsContainer)
        {
          return Visibility.Hidden;
        }
        if (SelectedFile.ImmutableItemType == ItemType.Directory && SelectedFile.Items.Count > 0)
        {
          return Visibility.Visible;
        }
        if (SelectedFile.ImmutableItemType == ItemType.DirectoryContainerHost && SelectedFile.Items.Count > 1)
        {
          return Visibility.Visible;
        }

        return Visibility.Hidden;
      }
    }

    public Visibility OpenVisibility
    {
      get
      {
        if (SelectedFile != null && SelectedFile.IsFile)
        {
          return Visibility.Visible;
        }
        return Visibility.Hidden;
      }
    }

    public WorkspaceItemModel FileToSelect { get; set; }

    /// <summary>
    /// Shown only while nothing is selected; otherwise it defers to the command's own visibility.
    /// </summary>
    public Visibility UpdateLegacyUnitTestsVisibility
    {
      get
      {
        if (SelectedFile != null)
        {
          return Visibility.Hidden;
        }
        return TorrovioCommands.UpdateLegacyUnitTests.CommandVisibility;
      }
    }

    public Visibility FindUsagesVisibility
    {
      get
      {
        if (!mCanFindUsages)
        {
          return Visibility.Hidden;
        }
        return Visibility.Visible;
      }
    }

    #endregion Properties

    #region Events

    public event EventHandler SelectionChanged;

    #endregion Events

    #region Methods

    #region IExplorerSelectionProvider

    public bool IsSelected()
    {
      return SelectedFile != null;
    }

    #endregion

    #region IDragDropSource

    /// <summary>
    /// FileToSelect is set from outside through its public setter; dragging is allowed only once it
    /// holds an item.
    /// </summary>
    public bool CanDragData()
    {
      if (FileToSelect == null)
        return false;
      else
        return true;
    }

    public void GetData(out string format, out object data)
    {
      // The "PROJECT_EXPLORER" format is the key that CanDropData and DropData read back from the
      // DataObject.
      format = "PROJECT_EXPLORER";
      data = FileToSelect;
    }

    #endregion IDragDropSource

    #region IDragDropTarget

    /// <summary>
    /// Runs a chain of rejections: first on the dragged item (drag support, drop-only, special
    /// path), then on the target item or the workspace root.
    /// </summary>
    public bool CanDropData(object dataContext, object data)
    {
      if (!(data is DataObject dragData) || dataContext == null)
      {
        return false;
      }

      var draggedItem = dragData.GetData("PROJECT_EXPLORER") as WorkspaceItemModel;
      if (draggedItem == null)
      {
        return false;
      }

      if (!mCapabilitiesService.SupportsDragAndDrop(draggedItem.Path))
      {
        return false;
      }

      if (mCapabilitiesService.SupportsDropOnly(draggedItem.Path))
      {
        return false;
      }

      if (mWorkspaceSpecialPathService.IsUnderSpecialPath(draggedItem.Path))
      {
        return false;
      }

      var draggedItemParent = draggedItem.Parent;

      // When the target is the dragged item itself it is not redirected, so the equality check
      // below rejects it.
      if (dataContext != draggedItem)
      {
        // Allow dropping on the same parent by dropping on the file of its parent .
        if (dataContext is WorkspaceItemModel dataContextItem && dataContextItem.ImmutableItemType == ItemType.File)
        {
          // Example: dragging file "a" onto sibling file "b", both inside folder F, redirects the
          // target to F; F equals the dragged item's parent, so the drop is refused further down.
          dataContext = dataContextItem.Parent;
        }
      }

      if (dataContext is WorkspaceItemModel dataContextItem2)
      {
        if (draggedItem == dataContextItem2)
        {
          return false;
        }
        if (!mCapabilitiesService.SupportsDragAndDrop(dataContextItem2.Path))
        {
          return false;
        }
        if (mWorkspaceSpecialPathService.IsUnderSpecialPath(dataContextItem2.Path))
        {
          return false;
        }

        // Capabilities can restrict dropping files to File Container.
        if (draggedItem.IsFile && dataContextItem2.ItemType == ItemType.FileContainer && !mCapabilitiesService.SupportsContainerChild(dataContextItem2.Path, draggedItem.Path))
        {
          return false;
        }

        if (draggedItemParent == dataContextItem2)
        {
          // No need to drop The submitted item on his parent.
          return false;
        }

        // Searches every descendant of the dragged item, so dropping a folder anywhere inside its
        // own subtree is refused.
        if (draggedItem.Items.Flatten(i => i.Items).Contains(dataContextItem2))
        {
          // Avoid dropping parent item in one of its child.
          return false;
        }

        // The name comparison ignores case: "Data.xml" blocks a drop of "data.XML" into the same
        // target.
        if (dataContextItem2.Items.Any(i => string.Equals(i.Name, draggedItem.Name, StringComparison.OrdinalIgnoreCase)))
        {
          // Avoid overwriting existing item.
          return false;
        }

        return true;
      }
      else if (dataContext is ProjectExplorerViewModel ||
        dataContext is WorkspaceModel)
      {
        // A root drop is refused when the item is already top-level or when a top-level item has
        // the same name, compared without regard to case.
        if (draggedItemParent == mWorkspaceService.Model)
        {
          return false;
        }

        if (mWorkspaceService.Model.Items.Any(i => string.Equals(i.Name, draggedItem.Name, StringComparison.OrdinalIgnoreCase)))
        {
          return false;
        }

        return true;
      }
      else
      {
        // Any other context is logged and refused.
        mLogger.LogWarning<ProjectExplorerViewModel>(ShellLoggerConsts.SHELL, $"Unknown drag and drop data context: {dataContext}");
        return false;
      }
    }

    /// <summary>
    /// Repeats the extraction done by CanDropData. It then closes an open designer, computes the
    /// destination, checks every affected item and only then moves.
    /// </summary>
    public void DropData(object dataContext, object data)
    {
      if (!(data is DataObject dragData) || dataContext == null)
      {
        return;
      }

      var draggedItem = dragData.GetData("PROJECT_EXPLORER") as WorkspaceItemModel;
      if (draggedItem == null)
      {
        return;
      }
      // If this item is open in a Designer, close it.
      // There is no way currently to prevent a drop on a Designer. This
      // prevents a crash when the Designer attempts to save its item on
      // close to its former location. We give the option to abort the move
      // if the Designer is dirty and cannot be close.
      if (draggedItem.ImmutableItemType == ItemType.File && mDesignerIndexService.IsDesignerOpen(draggedItem.Info.Id))
      {
        // If Close returns false, the drop ends before anything has moved.
        if (!mDesignerService.Close(draggedItem.Info.Path, true))
        {
          return;
        }
      }

      // Examples for a dragged "a.x": dropped on a file in folder C:\W\F gives C:\W\F\a.x. Dropped
      // on a file whose parent is the file C:\W\F\P.y, it also gives C:\W\F\a.x. Dropped on the
      // container C:\W\F\Box, it gives C:\W\F\a.x. Dropped on the directory D, it gives D\a.x.
      string destPath;
      if (dataContext is WorkspaceItemModel dropItem)
      {
        switch (dropItem.ImmutableItemType)
        {
          case ItemType.File:
            if (dropItem.Parent.IsFile)
            {
              // If moving over a file, move to parent, which is another file.
              destPath = Path.Combine(Path.GetDirectoryName(dropItem.Parent.Path), draggedItem.ImmutableFileName);
            }
            else
            {
              // Otherwise, move as a sibling of its parents.
              destPath = Path.Combine(dropItem.Parent.Path, draggedItem.ImmutableFileName);
            }
            break;
          case ItemType.FileContainer:
            // When moving over a container, move it onto its parent.
            destPath = Path.Combine(Path.GetDirectoryName(dropItem.ImmutablePath), draggedItem.ImmutableFileName);
            break;
          default:
            // Otherwise move it as a child of its target.
            destPath = Path.Combine(dropItem.ImmutablePath, draggedItem.ImmutableFileName);
            break;
        }
      }
      else if (dataContext is ProjectExplorerViewModel)
      {
        dropItem = null;
        // A root drop places the item beside the workspace file, in that file's directory.
        destPath = Path.Combine(Path.GetDirectoryName(mWorkspaceService.WorkspaceFile), draggedItem.ImmutableFileName);
      }
      else
      {
        return;
      }

      // This is the target passed to CanMove: the drop item's own Path, or the workspace file's
      // directory for a root drop.
      string destDirectoryPath = dropItem == null ? Path.GetDirectoryName(mWorkspaceService.WorkspaceFile) : dropItem.Path;

      // Check if the dragged item and its descendant can be moved on drop item.
      List<WorkspaceItemModel> draggedItems = draggedItem.Items.Flatten(i => i.Items).ToList();
      // Makes sure the dragged item itself is in the list and is checked first, ahead of its
      // descendants.
      if (!draggedItems.Contains(draggedItem))
      {
        draggedItems.Insert(0, draggedItem);
      }
      foreach (var item in draggedItems)
      {
        // One refusal aborts the whole drop, so MoveItem runs only when every item passes.
        if (!mWorkspaceService.CanMove(item.Path, destDirectoryPath))
        {
          // Not all items can be moved.
          return;
        }
      }

      // Read before MoveItem because draggedItem.Parent is read again after the move; a container
      // on either side triggers a change notice.
      bool wasPartOfContainer = draggedItem.Parent.IsContainer;
      // If all the test pass, we can move the item.
      mWorkspaceService.MoveItem(draggedItem, destPath);

      // Select the dropped item.
      draggedItem.IsSelected = true;
      if (draggedItem.Info != null)
      {
        // A change notice is sent when the item left a container, landed in one or was dropped on
        // one; moves between plain folders send none.
        if (wasPartOfContainer || draggedItem.Parent.IsContainer || (dropItem != null && dropItem.IsContainer))
        {
          mWorkspaceIndexService.NotifyFileChanged(draggedItem.Info.Path);
        }
     
      }
    }

    #endregion IDragDropTarget

    #region Command execution methods

    /// <summary>
    /// Builds a fresh view over the workspace items with OnFilter attached; before this runs,
    /// RefreshView has nothing to refresh.
    /// </summary>
    protected internal void LoadedExecute(object parameter)
    {
      DisposableCollectionView files = new(mWorkspaceService.Model.Items);
      files.Filter = OnFilter;
      Files = files;
    }

    /// <summary>
    /// A null parameter throws. A workspace item is left alone, and anything else clears the index
    /// service's selection.
    /// </summary>
    protected internal void WorkspaceSelectedExecute(object parameter)
    {
      if (parameter == null)
      {
        throw new ArgumentNullException(nameof(parameter));
      }

      WorkspaceItemModel workspaceItemModel = parameter as WorkspaceItemModel;
      if (workspaceItemModel != null)
      {
        // Workspace item in the project explorer gets selected.
        return;
      }

      // Selecting anything other than a workspaceItemModel is setting the selection to null
      mWorkspaceIndexService.NotifyFileSelected(null);
    }

    /// <summary>
    /// Parameters that are not workspace items are ignored, so this command never clears
    /// SelectedFile.
    /// </summary>
    protected internal void SelectedItemChangedExecute(object parameter)
    {
      WorkspaceItemModel item = parameter as WorkspaceItemModel;
      if (item != null)
      {
        SelectedFile = item;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    protected internal void OpenItemExecute(object parameter)
    {
      var item = parameter as WorkspaceItemModel;
      // Opening runs inside the processing indicator, and the item is selected only when Open
      // reports success.
      mProcessingIndicator.ShowAndClear($"Opening {item.Name}...",()=> 
      {
        if (mWorkspaceCommandService.Open(item))
        {
          item.IsSelected = true;
        }

      });

    }

    protected internal bool OpenItemCanExecute(object parameter)
    {
      var item = parameter as WorkspaceItemModel;
      return mWorkspaceCommandService.CanOpen(item);
    }

    /// <summary>
    /// The parameter is a callback that supplies the anchor rectangle. Its right and bottom edges
    /// are truncated to int (for example 120.7 and 40.2 give 120 and 40), and the dialog's result
    /// becomes the active environment name.
    /// </summary>
    protected internal void SelectEnvironmentExecute(object parameters)
    {
      if (!(parameters is Func<Rect>))
      {
        throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameters));
      }

      Func<Rect> func = parameters as Func<Rect>;
      var screenLocation = func.Invoke();
      ActiveEnvironmentName = mEnvironmentSelectionService.ShowEnvironmentSelectionDialog((int)screenLocation.Right, (int)screenLocation.Bottom);
    }

    protected internal void ExpandAllExecute(object parameter)
    {
      ExpandCollapseAllItems(true);
    }

    protected internal void CollapseAllExecute(object parameter)
    {
      ExpandCollapseAllItems(false);
    }

    /// <summary>
    /// Follows ExpandCollapseThisVisibility, so the command is enabled exactly when its menu entry
    /// is shown.
    /// </summary>
    protected internal bool ExpandThisCanExecute(object arg)
    {
      return ExpandCollapseThisVisibility == Visibility.Visible;
    }

    protected internal void ExpandThisExecute(object parameter)
    {
      ExpandItemRecursively(SelectedFile);
    }

    protected internal bool CollapseThisCanExecute(object arg)
    {
      return ExpandCollapseThisVisibility == Visibility.Visible;
    }

    protected internal void CollapseThisExecute(object parameter)
    {
      CollapseItemRecursively(SelectedFile);
    }

    protected internal bool UpdateAvailableCanExecute(object parameters)
    {
      return parameters is WorkspaceItemModel;
    }

    /// <summary>
    /// Expands the item passed as the parameter; UpdateAvailableCanExecute guarantees the cast
    /// succeeds.
    /// </summary>
    protected internal void UpdateAvailableExecute(object parameters)
    {
      WorkspaceItemModel workspaceItemModel = (WorkspaceItemModel)parameters;
      workspaceItemModel.IsExpanded = true;
    }

    protected internal void FindUsagesExecute(object parameter)
    {
      if (SelectedFile == null)
      {
        return;
      }

      mProjectItemFindUsagesService.FindUsages(SelectedFile.Path);
    }

    protected internal bool FindUsagesCanExecute(object parameter)
    {
      return mCanFindUsages;
    }
    #region Search

    protected internal void ExpandCollapseAllItems(bool isExpand)
    {
      // Enumerating the collection view yields only top-level items accepted by OnFilter, so
      // filtered-out roots are left as they are.
      foreach (WorkspaceItemModel file in Files)
      {
        if (isExpand)
        {
          ExpandItemRecursively(file);
        }
        else
        {
          CollapseItemRecursively(file);
        }
      }
    }

    /// <summary>
    /// Items without children are never marked expanded; each parent is expanded before its
    /// children.
    /// </summary>
    protected internal void ExpandItemRecursively(WorkspaceItemModel item)
    {
      if (item == null || item.Items.Count == 0)
      {
        return;
      }
      item.IsExpanded = true;
      item.Items.ForEach(eachItem => ExpandItemRecursively(eachItem));
    }

    /// <summary>
    /// Collapses the children first and then the item, so the whole subtree ends up collapsed.
    /// </summary>
    protected internal void CollapseItemRecursively(WorkspaceItemModel item)
    {
      if (item == null || item.Items.Count == 0)
      {
        return;
      }
      item.Items.ForEach(eachItem => CollapseItemRecursively(eachItem));
      item.IsExpanded = false;
    }

    /// <summary>
    /// Called by the collection view for each top-level item. With blank search text the whole
    /// subtree is made visible, and since ShouldExpandDirectories is then false every container
    /// collapses.
    /// </summary>
    protected internal bool OnFilter(object argument)
    {
      var item = argument as WorkspaceItemModel;
      if (item == null)
      {
        throw new ArgumentException($"Item must be of { typeof(WorkspaceItemModel) } type.");
      }

      if (string.IsNullOrWhiteSpace(SearchText))
      {
        ShowItems(item);
        return true;
      }

      return FilterItems(item);
    }

    /// <summary>
    /// Example: searching "cfg" with folder "src" containing "app.cfg". The name "src" does not
    /// match, but the child does and ShowItems reveals it, so "src" is expanded and kept visible.
    /// </summary>
    protected internal bool FilterItems(WorkspaceItemModel item)
    {
      bool? isFilterMatch = item.Name != null && item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
      if (isFilterMatch == true)
      {
        ShowItems(item);
        return true;
      }

      bool subMatch = false;
      // FilterItems is called before the OR, so every child is visited and gets its visibility set
      // even after an earlier sibling matched.
      item.Items.ForEach(i => subMatch = FilterItems(i) || subMatch);
      isFilterMatch = subMatch;
      if (isFilterMatch == true)
      {
        item.IsExpanded = true;
      }
      item.IsVisible = isFilterMatch.Value;
      return isFilterMatch.Value;
    }

    /// <summary>
    /// Marks the whole subtree visible; containers expand only when the search text is at least
    /// EXPAND_DIRECTORY_SEARCH_LENGTH long.
    /// </summary>
    protected internal void ShowItems(WorkspaceItemModel item)
    {
      item.IsVisible = true;
      item.IsExpanded = item.IsContainer && ShouldExpandDirectories;
      item.Items.ForEach(ShowItems);
    }

    protected internal bool ShouldExpandDirectories
    {
      get
      {
        return !(string.IsNullOrWhiteSpace(SearchText) || SearchText.Length < EXPAND_DIRECTORY_SEARCH_LENGTH);
      }
    }
    #endregion

    #endregion

    #region UI update methods

    /// <summary>
    /// mCanFindUsages is recomputed before FindUsagesVisibility is raised, so bindings read the
    /// fresh value.
    /// </summary>
    protected override void UpdateVisibility(bool updateCommands)
    {
      UpdateFindUsagesAvailability();
      RaisePropertyChanged(nameof(FindUsagesVisibility));
      RaisePropertyChanged(nameof(UpdateLegacyUnitTestsVisibility));
      RaisePropertyChanged(nameof(ExpandCollapseThisVisibility));
      RaisePropertyChanged(nameof(OpenVisibility));
      base.UpdateVisibility(updateCommands);
    }

    private void UpdateFindUsagesAvailability()
    {
      // Requires a selected file that is not under Miscellaneous and that the find-usages service
      // accepts; anything else disables the command.
      mCanFindUsages = SelectedFile is not null
        && SelectedFile.IsFile
        && !SelectedFile.IsUnderMiscellaneous
        && mProjectItemFindUsagesService.CanFindUsages(SelectedFile.Path);
    }

    #endregion

    #region Event listeners

    /// <summary>
    /// Reads the name from the service rather than the event args, which carry none.
    /// </summary>
    private void EnvironmentSelectionService_ActiveEnvironmentChanged(object sender, EventArgs e)
    {
      ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
    }

    [ExcludeFromCodeCoverage]
    private void RefreshView()
    {
      // Does nothing until LoadedExecute has assigned Files.
      Files?.Refresh();
    }

    #endregion

    #region Workspace Index Service Events

    private void WorkspaceIndexService_Closed(object sender, EventArgs e)
    {
      // After Dispose, mEnvironmentSelectionService is null, so the reset below cannot run.
      if (mDisposed)
      {
        // Can occur in unit tests
        return;
      }
      mEnvironmentSelectionService.ResetActiveEnvironment();

      // NOTE - not undoing IsSelected property when selecteditem is 
      // collapsed on workspace close is to prevent copy item, copy workspace
      // from failing.
      SelectedFile = null;
    }

    private void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
    {
      ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
    }

    /// <summary>
    /// Clears the selection only when the reported file name is blank, but always re-evaluates
    /// visibility and find-usages availability.
    /// </summary>
    private void WorkspaceIndexService_FileSelected(object sender, FileSelectedEventArgs e)
    {
      // Cleaning up the SelectedFile property if no designer is currently selected.
      if (SelectedFile != null && string.IsNullOrWhiteSpace(e.FileName))
      {
        this.SelectedFile.IsSelected = false;
        SelectedFile = null;
      }
      UpdateVisibility(false);
    }


    #endregion Workspace Index Service Events

    #endregion
  }
}
