using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.ViewModels.Tabs;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.ViewModels
{
  /// <summary>
  /// The TabsViewModel is the shell's tabs implementation.
  /// </summary>
  public class TabsViewModel : TabViewModelBase, IWorkspaceEvents, IDesignerEvents, IDebuggerEvents, IDesignerTabsService
  {
    private readonly IWorkspaceService mWorkspaceService;
    private readonly IDesignerService mDesignerService;
    private readonly IDebuggerViewService mDebuggerViewService;
    private readonly IWorkspaceContainerService mWorkspaceContainerService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly ICapabilitiesService mCapabilitiesService;
    private readonly IFileService mFileService;
    private readonly ObservableCollection<BaseTab> mTabs = new ObservableCollection<BaseTab>();
    /// <summary>
    /// -1 means no tab is selected; index 0 is the workspace tab whenever one is open.
    /// </summary>
    private int mSelectedTabIndex = -1;
    private ContentControl mDebuggerViewControl;
    private Visibility mDebuggerViewVisibility = Visibility.Collapsed;
    private string mTestExplorerExtension;

    /// <summary>
    /// Initializes a new instance of the <see cref="TabsViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public TabsViewModel()
      : base()
    {
      mTabs.AddRange(new BaseTab[]
      {
        new WorkspaceTab("project"),
        new DesignerTab("designer 1", false) { IsModified = true },
        new ScopedDesignerTab("designer 2", true, "designer 2.file")
      });
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TabsViewModel"/> class.
    /// </summary>
    /// <param name="serviceContainer">Service container.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="workspaceService">Workspace service.</param>
    /// <param name="designerService">Designer service.</param>
    /// <param name="debuggerViewerService">Debugger viewer service.</param>
    /// <param name="workspaceContainerService">Workspace container service.</param>
    /// <param name="workspaceIndexService">Workspace index service.</param>
    /// <param name="capabilitiesService">Capabilities service.</param>
    /// <param name="fileService">File service.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="serviceContainer"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="commandFactory"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="workspaceService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="designerService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="debuggerViewerService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="workspaceContainerService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="workspaceIndexService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="capabilitiesService"/> is <see langword="null" />.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="fileService"/> is <see langword="null" />.</exception>
    public TabsViewModel(IDIContainer serviceContainer, ICommandFactory commandFactory, IWorkspaceService workspaceService, IDesignerService designerService, IDebuggerViewService debuggerViewerService, IWorkspaceContainerService workspaceContainerService, IWorkspaceIndexService workspaceIndexService, ICapabilitiesService capabilitiesService, IFileService fileService)
        : base(serviceContainer)
    {
      mWorkspaceService = workspaceService;
      mDesignerService = designerService;
      mDebuggerViewService = debuggerViewerService;
      mWorkspaceContainerService = workspaceContainerService;
      mWorkspaceIndexService = workspaceIndexService;
      mCapabilitiesService = capabilitiesService;
      mFileService = fileService;

      TabChangedCommand = commandFactory.CreateCommand(TabChangedExecute);
      CloseTabCommand = commandFactory.CreateCommand(CloseTabExecute, CloseTabCanExecute);
      CloseAllTabsButThisCommand = commandFactory.CreateCommand(CloseAllTabsButThisExecute);
      NextTabCommand = commandFactory.CreateCommand(NextTabExecute);
      PreviousTabCommand = commandFactory.CreateCommand(PreviousTabExecute);

      // This instance is registered as the singleton IDesignerTabsService so other services can
      // ask it about dirty state and captions.
      serviceContainer.AddSingleton<IDesignerTabsService>(() => this);

      mWorkspaceService.Subscription.SubscribeEvents(this);
      mDesignerService.Subscription.SubscribeEvents(this);
      mDebuggerViewService.Subscription.SubscribeEvents(this);
    }

    /// <summary>
    /// Gets the command used to change tab.
    /// </summary>
    /// <value>Change tab command.</value>
    public ICommand TabChangedCommand { get; }

    /// <summary>
    /// Gets the command used to close tab.
    /// </summary>
    /// <value>Close tab command.</value>
    public ICommand CloseTabCommand { get; }

    /// <summary>
    /// Gets the command used to close all tabs but this one.
    /// </summary>
    /// <value>Close all tabs but this command.</value>
    public ICommand CloseAllTabsButThisCommand { get; }

    /// <summary>Gets the command used to select the next tab.</summary>
    /// <value>Next tab command.</value>
    public ICommand NextTabCommand { get; }

    /// <summary>Gets the command used to select the previous tab.</summary>
    /// <value>Previous tab command.</value>
    public ICommand PreviousTabCommand { get; }

    /// <summary>
    /// Gets or sets the tabs collection.
    /// </summary>
    /// <value>Tabs collection.</value>
    public Collection<BaseTab> Tabs
    {
      get => mTabs;
      set
      {
        mTabs.Clear();

        // Assigning a collection fills the existing ObservableCollection rather than swapping it,
        // so bindings to the same instance stay valid.
        value?.ForEach((t) =>
        {
          mTabs.Add(t);
        }, false);

        this.RaisePropertyChanged(nameof(Tabs));

        if (mTabs.Count > 0)
        {
          SelectedTabIndex = 0;
        }
      }
    }

    public bool IsDesignerActive
    {
      // Index 0 is the workspace tab, so any higher index means a designer or other tab is active.
      get => SelectedTabIndex > 0;
    }

    /// <summary>
    /// Gets or sets the selected tab index.
    /// </summary>
    /// <value>Selected tab index.</value>
    public int SelectedTabIndex
    {
      get => mSelectedTabIndex;
      set
      {
        if (mSelectedTabIndex != value)
        {
          mSelectedTabIndex = value;
          this.RaisePropertyChanged(nameof(SelectedTabIndex));
        }
      }
    }

    public ContentControl DebuggerViewControl
    {
      get => mDebuggerViewControl;
      set
      {
        mDebuggerViewControl = value;
        this.RaisePropertyChanged(nameof(DebuggerViewControl));
      }
    }

    public Visibility DebuggerViewVisibility
    {
      get => mDebuggerViewVisibility;
      set
      {
        mDebuggerViewVisibility = value;
        this.RaisePropertyChanged(nameof(DebuggerViewVisibility));
      }
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceOpening(string workspace)
    {
      // The workspace tab is always the first tab, which later code relies on when it inserts at
      // index 1 and falls back to 0.
      Tabs.Add(new WorkspaceTab(workspace));
      SelectedTabIndex = 0;

      DebuggerViewControl = mDebuggerViewService.GetDebuggerToolsView();
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceOpened(string workspace)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public bool NotifyWorkspaceClosing(string workspace)
    {
      return true;
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceClosingCancelled(string workspace)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceClosed(string workspace)
    {
      // All tabs go when the workspace closes, and the selection is reset to "none".
      Tabs.Clear();
      SelectedTabIndex = -1;
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
    {
      if (string.IsNullOrWhiteSpace(newWorkspace))
      {
        // workspace rename operation failed
        return;
      }

      var tab = mTabs.FirstOrDefault(t => t is WorkspaceTab);
      tab?.Update(newWorkspace);
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceItemAdded(string path, ItemType type)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
    {
      switch (type)
      {
        case ItemType.File:
        case ItemType.FileContainer:
          // Tabs are matched by full path, ignoring case, to agree with GetTab.
          var tab = mTabs.FirstOrDefault(t => t.FileName.Equals(oldPath, StringComparison.OrdinalIgnoreCase));
          tab?.Update(newPath);

          if (type == ItemType.FileContainer)
          {
            // also update any scoped designers that might be open from this container
            var scopedDesignerTabs = mTabs.Where(t => t is ScopedDesignerTab &&
                                                      string.Equals(mWorkspaceContainerService.GetContainerFileByPath(t.FileName)?.Path, newPath, StringComparison.OrdinalIgnoreCase));

            foreach (var scopedDesignerTab in scopedDesignerTabs)
            {
              var headerName = GetScopedHeaderName(scopedDesignerTab.FileName, newPath);
              scopedDesignerTab.UpdateHeader(headerName);
            }
          }
          else
          {
            // A renamed file inside a container may need a new "Container.File" header.
            if ((tab != null) && IsScopedDesigner(newPath, out var headerName))
            {
              // also update the header name of the scoped designer, if changed
              tab.UpdateHeader(headerName);
            }
          }

          break;
      }
    }

    /// <inheritdoc/>
    public void NotifyWorkspaceItemDeleted(string path, ItemType type)
    {
      // not used by this viewmodel
    }

    public void NotifyActiveDesignerChanged(string oldFileName, string newFileName)
    {
      // Here the match is exact and case-sensitive, unlike GetTab.
      var tab = Tabs.Where(t => t.FileName == newFileName).FirstOrDefault();
      if (tab != null)
      {
        // new file was found - check its index
        var index = Tabs.IndexOf(tab);
        if (index >= 0)
        {
          SelectedTabIndex = index;
        }
      }
      else
      {
        // The selection is left unchanged when a new name is given but has no tab.
        if (string.IsNullOrEmpty(newFileName))
        {
          // active designer was closed - activate the main project tab, if exists
          if (Tabs.Count > 0)
          {
            SelectedTabIndex = 0;
          }
          else
          {
            SelectedTabIndex = -1;
          }
        }
      }
    }

    /// <inheritdoc/>
    public void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate)
    {
      // Opening an existing tab adds nothing and does not activate it.
      if (GetTab(fileName) == null)
      {
        if (IsScopedDesigner(fileName, out var headerName))
        {
          Tabs.Add(new ScopedDesignerTab(fileName, isReadOnly, headerName));
        }
        else
        {
          if (IsTestExplorer(fileName))
          {
            // add as second tab
            Tabs.Insert(1, new TestExplorerTab(fileName));

            if (activate)
            {
              SelectedTabIndex = 1;
            }

            return;
          }

          Tabs.Add(new DesignerTab(fileName, isReadOnly));
        }

        if (activate)
        {
          SelectedTabIndex = Tabs.Count - 1;
        }
      }
    }

    /// <inheritdoc/>
    public void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public bool NotifyDesignerCanClose(string fileName)
    {
      var tab = GetTab(fileName);
      // Only designer tabs with unsaved changes block closing; other tab kinds always allow it.
      if ((tab is DesignerTab) && tab.IsModified)
      {
        return false;
      }

      return true;
    }

    /// <inheritdoc/>
    public void NotifyDesignerClosing(string fileName)
    {
      // not used by this viewmodel
    }

    /// <inheritdoc/>
    public void NotifyDesignerClosed(string fileName)
    {
      var tab = GetTab(fileName);
      if (tab != null)
      {
        // The active tab is read before removal, because removal shifts the indexes of later tabs.
        var activeTab = SelectedTabIndex >= 0 ? Tabs[SelectedTabIndex] : null;
        var closedTabIndex = Tabs.IndexOf(tab);

        Tabs.Remove(tab);

        if (tab == activeTab)
        {
          // closed designer was active - select next file in that slot
          // if that slot is empty, we select the slot on the right (or last slot if that doesn't exist)
          if (closedTabIndex > Tabs.Count - 1)
          {
            closedTabIndex = Tabs.Count - 1;
          }

          SelectedTabIndex = closedTabIndex;
        }
        else
        {
          // designer may be automatically closed if the user selects another container/script file in the solution explorer - we need to compensate
          SelectedTabIndex = Tabs.IndexOf(activeTab);
        }
      }
    }

    /// <inheritdoc/>
    public void NotifyDesignerChanged(string fileName)
    {
      SetDesignerModified(fileName, true);
    }

    /// <inheritdoc/>
    public void NotifyDesignerSaved(string fileName)
    {
      SetDesignerModified(fileName, false);
    }

    /// <inheritdoc/>
    public void NotifyDebuggerVisibilityChanging(Visibility oldVisibility, Visibility newVisibility)
    {
      DebuggerViewVisibility = newVisibility;
    }

    /// <inheritdoc/>
    public bool IsDesignerDirty(string path)
    {
      // An empty path is rejected with ArgumentNullException as well as a null one.
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      var tab = GetTab(path);
      if ((tab != null) && (tab is DesignerTab) && tab.IsModified)
      {
        return true;
      }

      return false;
    }

    /// <inheritdoc/>
    public void ClearDesignerDirty(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      SetDesignerModified(path, false);
    }

    /// <inheritdoc/>
    public string GetDesignerCaption(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      var tab = GetTab(path);
      // Only designer tabs have captions here; other tabs yield an empty string.
      if ((tab == null) || !(tab is DesignerTab))
      {
        return string.Empty;
      }

      return tab.Header;
    }

    /// <inheritdoc/>
    public void UpdateDesignerCaption(string path, string caption)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (string.IsNullOrEmpty(caption))
      {
        throw new ArgumentNullException(nameof(caption));
      }

      var tab = GetTab(path);
      if ((tab == null) || !(tab is DesignerTab))
      {
        return;
      }

      tab.UpdateHeader(caption);
    }

    /// <summary>
    /// Checks is provided file name is scoped designer.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="headerName">Header name.</param>
    /// <returns>Is can be scoped designer.</returns>
    private bool IsScopedDesigner(string fileName, out string headerName)
    {
      headerName = null;

      var container = mWorkspaceContainerService.GetContainerFileByPath(fileName);

      if (container == null)
      {
        return false;
      }

      var selectedFile = mWorkspaceIndexService.GetFile(fileName);

      // A file that is itself the container is not scoped; a file with no index entry is not
      // treated as scoped either.
      if ((selectedFile == null) ||
          (container.Id == selectedFile.Id))
      {
        return false;
      }

      headerName = GetScopedHeaderName(fileName, container.Path);
      return true;
    }

    /// <summary>
    /// Gets a header name for scoped designer.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="containerFileName">Container file name.</param>
    /// <returns>Scoped header name.</returns>
    private string GetScopedHeaderName(string fileName, string containerFileName)
    {
      // For "Flow.cont" and "Step1.xaml" this gives "Flow.Step1".
      return Path.GetFileNameWithoutExtension(containerFileName) + "." + Path.GetFileNameWithoutExtension(fileName);
    }

    /// <summary>
    /// Gets if provided file is the Test Explorer.
    /// </summary>
    /// <param name="fileName">File name to check.</param>
    /// <returns>True if provided file id the Test Explorer.</returns>
    private bool IsTestExplorer(string fileName)
    {
      // The extension is fetched on first use and cached; an empty result is fetched again on
      // every call.
      if (string.IsNullOrEmpty(mTestExplorerExtension))
      {
        mTestExplorerExtension = mCapabilitiesService.GetTestExplorerExtension();
      }

      return mTestExplorerExtension.Equals(mFileService.GetFileExtension(fileName), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets a tab by file name.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <returns>The tab.</returns>
    private BaseTab GetTab(string fileName)
    {
      return Tabs.FirstOrDefault(t => t.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Executes the tab changed command.
    /// </summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void TabChangedExecute(object parameter)
    {
      if (SelectedTabIndex >= 0)
      {
        // Non-designer tabs activate null, so the service sees that no designer is active.
        if (Tabs[SelectedTabIndex] is DesignerTab)
        {
          // activate designer before notifying the service that it changed, so that any services can view activated designer information
          mDesignerService.NotifyActivated(Tabs.ToList()[SelectedTabIndex].FileName);
        }
        else
        {
          mDesignerService.NotifyActivated(null);
        }
      }
    }

    /// <summary>
    /// Executes the close tab command.
    /// </summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void CloseTabExecute(object parameter)
    {
      // parameter is always a string as defined in the datatemplate in TabsView.xaml
      if (!(parameter is string fileName) || string.IsNullOrEmpty(fileName))
      {
        return;
      }

      // The tab is not removed here; that happens when the service sends the closed notice back.
      mDesignerService.Close(fileName, true);
    }

    /// <summary>
    /// Sets the designer's modified flag.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <param name="isModified">Designer's modified state.</param>
    private void SetDesignerModified(string fileName, bool isModified)
    {
      var tab = GetTab(fileName);
      if (tab is DesignerTab)
      {
        tab.IsModified = isModified;
      }
    }

    /// <summary>
    /// Close tab command can execute.
    /// </summary>
    /// <param name="parameter">Command parameter.</param>
    /// <returns>Can be close tab.</returns>
    protected internal bool CloseTabCanExecute(object parameter)
    {
      // parameter is always a string as defined in the datatemplate in TabsView.xaml
      if (!(parameter is string fileName) || string.IsNullOrEmpty(fileName))
      {
        return false;
      }

      var tab = GetTab(fileName);
      if (tab == null)
      {
        return false;
      }

      return tab.CanClose;
    }

    /// <summary>
    /// Executes the close all tabs but this command.
    /// </summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void CloseAllTabsButThisExecute(object parameter)
    {
      if (!(parameter is string fileName) || string.IsNullOrEmpty(fileName))
      {
        return;
      }

      // iterate all but "fileName" and close each
      var filesToClose = mDesignerService.GetFiles().Where(file => !file.Equals(fileName));
      foreach (var file in filesToClose)
      {
        // Stopping at the first refused close leaves the remaining files open, so a cancelled save
        // prompt halts the whole batch.
        if (!mDesignerService.Close(file, true))
        {
          return;
        }
      }
    }

    /// <summary>Executes the next tab command.</summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void NextTabExecute(object parameter)
    {
      // Next and previous wrap around. With no tabs, both end at index 0 or -1.
      if (SelectedTabIndex < mTabs.Count - 1)
      {
        SelectedTabIndex++;
      }
      else
      {
        SelectedTabIndex = 0;
      }
    }

    /// <summary>Executes the previous tab command.</summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void PreviousTabExecute(object parameter)
    {
      if (SelectedTabIndex > 0)
      {
        SelectedTabIndex--;
      }
      else
      {
        SelectedTabIndex = mTabs.Count - 1;
      }
    }
  }
}
