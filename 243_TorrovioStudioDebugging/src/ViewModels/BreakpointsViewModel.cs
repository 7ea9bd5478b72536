/*
 * Keeps a filterable, sorted list of debugger breakpoints in step with a breakpoint service, for a
 * breakpoints panel to bind to. The constructor loads the service's breakpoints into
 * BreakpointsModel, wraps it in a collection view, and subscribes to breakpoint, component-change
 * and workspace-file events. Service events add, remove, toggle or reload items in that model.
 * Component renames and file renames update the names shown on matching items. UI commands act
 * through the service, and the selection list drives the visibility properties of the toolbar
 * buttons and separators. Dispose releases every subscription and the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Debugging;
using global::RaltaRix.Automation.Design.Services;
using global::RaltaRix.Design;
using global::RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Debugging.Models;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Debugging.ViewModels
{
  /// <summary>
  /// Registered as a single shared instance. BreakpointsModel is the one list that the event
  /// handlers change, and mBreakpoints is the sorted and filtered view over it that the UI reads.
  /// </summary>
  [Service(typeof(BreakpointsViewModel), ServiceType.Singleton, SupportedContainers.All)]
  public class BreakpointsViewModel : BindableBase, IDisposable
  {
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly IGlobalComponentChangeService mComponentChangeService;
    private readonly ILogger mLogger;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    /// <summary>
    /// Set in the constructors and cleared by Dispose.
    /// </summary>
    private DisposableCollectionView mBreakpoints;
    private Visibility mViewVisibility = Visibility.Collapsed;
    private string mSearchText;

    /// <summary>
    /// Refilled by SelectionChangedExecute in the order the view passes the selected items. Its
    /// last entry is LastSelectedBreakpoint.
    /// </summary>
    public List<Breakpoint> SelectedBreakpoints { get; } = new List<Breakpoint>();

    /// <summary>
    /// Fills the view with two fixed sample breakpoints and shows the panel. No services, commands
    /// or subscriptions are wired, and BreakpointsModel stays null, so any member that touches them
    /// fails on an instance built this way.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public BreakpointsViewModel()
    {
      mBreakpoints = new DisposableCollectionView(new ObservableCollection<Breakpoint>(new Breakpoint[2]
      {
        new Breakpoint("Test1", new BreakpointInfo()
        {
          Enabled = true,
          FromBlockName = "block1",
          ToBlockName = "block2",
          FromComponentName = "comp1",
          ToComponentName = "comp2"
        }),
        new Breakpoint("Test2", new BreakpointInfo()
        {
          Enabled = false,
          FromBlockName = "block3",
          ToBlockName = "block4",
          FromComponentName = "comp3",
          ToComponentName = "comp4"
        })
      }));
      ViewVisibility = Visibility.Visible;
    }

    public BreakpointsViewModel(
      IBreakpointService breakpointService,
      ICommandFactory commandFactory,
      IComponentDictionaryService componentDictionaryService,
      IComponentInfoService componentInfoService,
      IDesignerIndexService designerIndexService,
      IUIThreadInvoker uIThreadInvoker,
      IGlobalComponentChangeService componentChangeService,
      ILogger logger,
      IWorkspaceIndexService workspaceIndexService)
    {
      BreakpointService = breakpointService;
      mComponentDictionaryService = componentDictionaryService;
      mComponentInfoService = componentInfoService;
      mDesignerIndexService = designerIndexService;
      mUIThreadInvoker = uIThreadInvoker;
      mComponentChangeService = componentChangeService;
      mLogger = logger;
      mWorkspaceIndexService = workspaceIndexService;
      // Each command forwards to the matching Execute method. Only SelectLink has a can-execute
      // check.
      BreakpointCommand = commandFactory.CreateCommand(new Action<object>(BreakpointExecute));
      UnloadedCommand = commandFactory.CreateCommand(new Action<object>(UnloadedExecute));
      CloseCommand = commandFactory.CreateCommand(new Action<object>(CloseExecute));
      SelectLinkCommand = commandFactory.CreateCommand(new Action<object>(SelectLinkExecute), new Func<object, bool>(SelectLinkCanExecute));
      EnableAllCommand = commandFactory.CreateCommand(new Action<object>(EnableAllExecute));
      DisableAllCommand = commandFactory.CreateCommand(new Action<object>(DisableAllExecute));
      DeleteCommand = commandFactory.CreateCommand(new Action<object>(DeleteExecute));
      DeleteAllCommand = commandFactory.CreateCommand(new Action<object>(DeleteAllExecute));
      SelectionChangedCommand = commandFactory.CreateCommand(new Action<object>(SelectionChangedExecute));
      // The model is loaded before any event subscription. This way, orphaned breakpoints that
      // GetBreakpoints deletes while loading never reach the handlers before BreakpointsModel is
      // assigned.
      BreakpointsModel = GetBreakpoints();
      mBreakpoints = new DisposableCollectionView(BreakpointsModel);
      // Items are sorted by automation name, for example "Alpha" before "beta" before "Gamma".
      mBreakpoints.SortDescriptions.Add(new SortDescription("AutomationName", ListSortDirection.Ascending));
      // SearchText is set to empty before the filter is attached. OnBreakpointsFilter passes
      // SearchText to String.IndexOf, which throws on a null argument.
      SearchText = string.Empty;
      mBreakpoints.Filter = new Predicate<object>(OnBreakpointsFilter);
      BreakpointService.BreakpointEnabled += new BreakpointEventHandler(BreakpointEnabled);
      BreakpointService.BreakpointDisabled += new BreakpointEventHandler(BreakpointDisabled);
      BreakpointService.BreakpointAdded += new BreakpointEventHandler(BreakpointAdded);
      BreakpointService.BreakpointRemoved += new BreakpointEventHandler(BreakpointRemoved);
      BreakpointService.BreakpointsAdded += new EventHandler(BreakpointsAdded);
      BreakpointService.BreakpointsRemoved += new EventHandler(BreakpointsRemoved);
      mComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
      mComponentChangeService.ComponentRename += new ComponentRenameEventHandler(OnComponentRename);
      mWorkspaceIndexService.FileRenamed += new FileRenamedEventHandler(OnFileRenamed);
      mWorkspaceIndexService.FileRemoved += new FileInformationEventHandler(OnFileRemoved);
    }

    protected internal IBreakpointService BreakpointService { get; private set; }

    protected internal ObservableCollection<Breakpoint> BreakpointsModel { get; private set; }

    public ICollectionView Breakpoints
    {
      get
      {
        return mBreakpoints;
      }
    }

    public Visibility ViewVisibility
    {
      get
      {
        return mViewVisibility;
      }

      set
      {
        mViewVisibility = value;
        RaisePropertyChanged(nameof (ViewVisibility));
      }
    }

    /// <summary>
    /// The Select Link button shows only when exactly one breakpoint is selected. Its command, by
    /// contrast, only needs some selection.
    /// </summary>
    public Visibility SelectLinkVisibility
    {
      get
      {
        if (SelectedBreakpoints.Count == 1)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Visibility DeleteVisibility
    {
      get
      {
        if (LastSelectedBreakpoint != null)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Visibility AllBreakpointsVisibility
    {
      get
      {
        if (BreakpointsModel.Count > 0)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Example: one of three breakpoints is selected, so both sides are Visible and the separator
    /// shows. With two selected, SelectLinkVisibility is Collapsed, so this separator is hidden.
    /// </summary>
    public Visibility Separator1Visibility
    {
      get
      {
        if (SelectLinkVisibility == Visibility.Visible && AllBreakpointsVisibility == Visibility.Visible)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Shows when either neighbour shows. With an empty list and no selection, both neighbours are
    /// collapsed, so this one is too.
    /// </summary>
    public Visibility Separator2Visibility
    {
      get
      {
        if (DeleteVisibility == Visibility.Visible || AllBreakpointsVisibility == Visibility.Visible)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Breakpoint LastSelectedBreakpoint
    {
      get
      {
        // Null when nothing is selected. Several visibility properties and SelectLinkExecute
        // depend on this.
        if (SelectedBreakpoints.Count > 0)
          return SelectedBreakpoints.Last<Breakpoint>();
        return null;
      }
    }

    public string SearchText
    {
      get
      {
        return mSearchText;
      }

      set
      {
        mSearchText = value;
        RaisePropertyChanged(nameof (SearchText));
        // The refresh re-runs OnBreakpointsFilter over every item in the model, then tells
        // bindings that the view changed.
        Breakpoints.Refresh();
        RaisePropertyChanged("Breakpoints");
      }
    }

    public ICommand BreakpointCommand { get; }

    public ICommand UnloadedCommand { get; }

    public ICommand CloseCommand { get; }

    public ICommand SelectLinkCommand { get; }

    public ICommand EnableAllCommand { get; }

    public ICommand DisableAllCommand { get; }

    public ICommand DeleteCommand { get; }

    public ICommand DeleteAllCommand { get; }

    public ICommand SelectionChangedCommand { get; }

    /// <summary>
    /// ReleaseSubscriptions nulls BreakpointService, so a second Dispose call finds both it and
    /// mBreakpoints null and does nothing.
    /// </summary>
    public void Dispose()
    {
      if (BreakpointService != null)
        ReleaseSubscriptions();
      if (mBreakpoints == null)
        return;
      mBreakpoints.Dispose();
      mBreakpoints = null;
    }

    /// <summary>
    /// Sends the item's current Enabled value to the service, keyed by automation id and link part
    /// id: true enables the breakpoint, false disables it. Any parameter that is not a Breakpoint
    /// is logged as a warning and ignored.
    /// </summary>
    protected internal void BreakpointExecute(object parameter)
    {
      if (!(parameter is Breakpoint breakpoint))
      {
        mLogger.LogWarning<BreakpointsViewModel>(StudioLoggerConsts.DEBUGGING, "BreakpointExecute: Error - CommandParameter was not a Breakpoint");
      }
      else
      {
        if (breakpoint.Enabled)
          BreakpointService.EnableBreakpoint(breakpoint.Info.AutomationId, breakpoint.Info.LinkPartId);
        else
          BreakpointService.DisableBreakpoint(breakpoint.Info.AutomationId, breakpoint.Info.LinkPartId);
      }
    }

    protected internal void UnloadedExecute(object parameter)
    {
    }

    /// <summary>
    /// Removing a newly built delegate works because C# delegates compare equal by target and
    /// method. Setting BreakpointService to null marks the subscriptions as released for Dispose.
    /// </summary>
    private void ReleaseSubscriptions()
    {
      if (BreakpointService != null)
      {
        BreakpointService.BreakpointEnabled -= new BreakpointEventHandler(BreakpointEnabled);
        BreakpointService.BreakpointDisabled -= new BreakpointEventHandler(BreakpointDisabled);
        BreakpointService.BreakpointAdded -= new BreakpointEventHandler(BreakpointAdded);
        BreakpointService.BreakpointRemoved -= new BreakpointEventHandler(BreakpointRemoved);
        BreakpointService.BreakpointsAdded -= new EventHandler(BreakpointsAdded);
        BreakpointService.BreakpointsRemoved -= new EventHandler(BreakpointsRemoved);
        BreakpointService = null;
      }

      mComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
      mComponentChangeService.ComponentRename -= new ComponentRenameEventHandler(OnComponentRename);
      mWorkspaceIndexService.FileRenamed -= new FileRenamedEventHandler(OnFileRenamed);
      mWorkspaceIndexService.FileRemoved -= new FileInformationEventHandler(OnFileRemoved);
    }

    protected internal void BreakpointEnabled(object sender, BreakpointEventArgs e)
    {
      // Finds the item whose Info equals the breakpoint in the event. An unknown breakpoint is
      // logged as an error, and the model is left unchanged.
      Breakpoint breakpoint = BreakpointsModel.Where<Breakpoint>(b => b.Info == e.Breakpoint).FirstOrDefault<Breakpoint>();
      if (breakpoint == null)
        mLogger.LogError<BreakpointsViewModel>(StudioLoggerConsts.DEBUGGING, $"{"BreakpointEnabled"}: Error enabling breakpoint - breakpoint not found for link '{e.Breakpoint.LinkPartId}'");
      else
        breakpoint.Enabled = true;
    }

    protected internal void BreakpointDisabled(object sender, BreakpointEventArgs e)
    {
      // Same lookup as BreakpointEnabled. A missing item is logged, and a found one is switched
      // off.
      Breakpoint breakpoint = BreakpointsModel.Where<Breakpoint>(b => b.Info == e.Breakpoint).FirstOrDefault<Breakpoint>();
      if (breakpoint == null)
        mLogger.LogError<BreakpointsViewModel>(StudioLoggerConsts.DEBUGGING, $"{"BreakpointDisabled"}: Error disabling breakpoint - breakpoint not found for link '{e.Breakpoint.LinkPartId}'");
      else
        breakpoint.Enabled = false;
    }

    /// <summary>
    /// The automation name is looked up through the component dictionary and then the info service.
    /// Both Try results are ignored, so the item is added even when no component or name is found.
    /// Adding an item changes the count, which the two notified visibility properties depend on.
    /// </summary>
    protected internal void BreakpointAdded(object sender, BreakpointEventArgs e)
    {
      IComponent component;
      mComponentDictionaryService.TryGet(e.Breakpoint.AutomationId, out component);
      string name;
      mComponentInfoService.TryGetName(component, out name);
      BreakpointsModel.Add(new Breakpoint(name, e.Breakpoint));
      RaisePropertyChanged("AllBreakpointsVisibility");
      RaisePropertyChanged("Separator2Visibility");
    }

    protected internal void BreakpointRemoved(object sender, BreakpointEventArgs e)
    {
      // The item is looked up by Info and then removed from the model. The count-based
      // visibilities are raised only when something was actually removed.
      Breakpoint breakpoint = BreakpointsModel.Where<Breakpoint>(b => b.Info == e.Breakpoint).FirstOrDefault<Breakpoint>();
      if (breakpoint == null)
      {
        mLogger.LogError<BreakpointsViewModel>(StudioLoggerConsts.DEBUGGING, $"{"BreakpointRemoved"}: Error removing breakpoint - breakpoint not found for link '{e.Breakpoint.LinkPartId}'");
      }
      else
      {
        BreakpointsModel.Remove(breakpoint);
        RaisePropertyChanged("AllBreakpointsVisibility");
        RaisePropertyChanged("Separator2Visibility");
      }
    }

    /// <summary>
    /// Rebuilds the whole model from the service. GetBreakpoints runs again here, so any breakpoint
    /// whose automation is missing is deleted again during this reload.
    /// </summary>
    protected internal void BreakpointsAdded(object sender, EventArgs e)
    {
      BreakpointsModel.Clear();
      GetBreakpoints().ForEach<Breakpoint>(b => BreakpointsModel.Add(b), false);
    }

    protected internal void BreakpointsRemoved(object sender, EventArgs e)
    {
      BreakpointsModel.Clear();
    }

    protected internal void CloseExecute(object parameter)
    {
      ViewVisibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Opens the designer for the selected breakpoint's automation and gets its design component.
    /// If the active designer's Id still differs from the component's Id, it opens the designer a
    /// second time. The scroll is queued on the UI thread, and the lambda reads
    /// LastSelectedBreakpoint when it runs, not when it is queued. It assumes a selection exists,
    /// which SelectLinkCanExecute checks.
    /// </summary>
    protected internal void SelectLinkExecute(object parameter)
    {
      ComponentIdentity automationId = LastSelectedBreakpoint.Info.AutomationId;
      mDesignerIndexService.OpenDesigner(automationId.ToString(), true);
      IDesignComponent adapter = mComponentDictionaryService.GetDesignComponent(automationId, true);
      if (!mDesignerIndexService.GetActiveDesigner().Id.Equals(adapter.Id.ToString()))
      {
        ComponentIdentity id = LastSelectedBreakpoint.Info.AutomationId;
        mDesignerIndexService.OpenDesigner(id.ToString(), true);
      }
      mUIThreadInvoker.Invoke(() => ScrollToVisible(adapter as Automator, LastSelectedBreakpoint));
    }

    protected internal bool SelectLinkCanExecute(object parameter)
    {
      return LastSelectedBreakpoint != null;
    }

    protected internal void EnableAllExecute(object parameter)
    {
      BreakpointService.EnableAllBreakpoints();
    }

    protected internal void DisableAllExecute(object parameter)
    {
      BreakpointService.DisableAllBreakpoints();
    }

    protected internal void DeleteExecute(object parameter)
    {
      // The selection is copied first, so the loop works on a fixed list even if the selection
      // changes while breakpoints are being removed.
      SelectedBreakpoints.ToList<Breakpoint>().ForEach(s => BreakpointService.RemoveBreakpoint(s.Info.AutomationId, s.Info.LinkPartId));
    }

    protected internal void DeleteAllExecute(object parameter)
    {
      BreakpointService.RemoveAllBreakpoints();
    }

    /// <summary>
    /// Throws ArgumentException for a null parameter or one that is not an IEnumerable. Otherwise
    /// it replaces SelectedBreakpoints with the given items and raises every property that depends
    /// on the selection.
    /// </summary>
    protected internal void SelectionChangedExecute(object parameter)
    {
      if (parameter == null || !(parameter is IEnumerable))
        throw new ArgumentException($"Error: {nameof (parameter)} must be of type {typeof (IEnumerable)}.");
      SelectedBreakpoints.Clear();
      ((IEnumerable) parameter).ForEach<Breakpoint>(b => SelectedBreakpoints.Add(b), false);
      RaisePropertyChanged("SelectLinkVisibility");
      RaisePropertyChanged("DeleteVisibility");
      RaisePropertyChanged("AllBreakpointsVisibility");
      RaisePropertyChanged("Separator1Visibility");
      RaisePropertyChanged("Separator2Visibility");
    }

    /// <summary>
    /// Reaches the automation designer through the component's Site and scrolls it to the
    /// breakpoint's link part. The cast means the automator must be a
    /// System.ComponentModel.Component.
    /// </summary>
    protected internal void ScrollToVisible(Automator automator, Breakpoint breakpoint)
    {
      ((System.ComponentModel.Component) automator).Site.GetService<IAutomationDesigner>(true).ScrollToVisible(breakpoint.Info.LinkPartId, true);
    }

    /// <summary>
    /// Throws ApplicationException for any item that is not a Breakpoint. An item matches when its
    /// automation name, from-block name or to-block name contains SearchText, ignoring case.
    /// Example: "blk" matches a FromBlockName of "MyBLK1". Component names are not searched.
    /// </summary>
    protected internal bool OnBreakpointsFilter(object argument)
    {
      if (!(argument is Breakpoint breakpoint))
        throw new ApplicationException($"Item of {typeof (Breakpoint)} type is expected.");
      return breakpoint.AutomationName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || breakpoint.FromBlockName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || breakpoint.ToBlockName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Builds a new collection from the service's breakpoints. Each one whose automation id
    /// resolves to a component gets that component's name. The rest are collected and deleted from
    /// the service only after the loop, so the service's list is not changed while it is being
    /// enumerated.
    /// </summary>
    private ObservableCollection<Breakpoint> GetBreakpoints()
    {
      ObservableCollection<Breakpoint> observableCollection = new ObservableCollection<Breakpoint>();
      List<BreakpointInfo> breakpointInfoList = new List<BreakpointInfo>();
      foreach (BreakpointInfo breakpoint in BreakpointService.GetAllBreakpoints())
      {
        IComponent component;
        if (mComponentDictionaryService.TryGet(breakpoint.AutomationId, out component))
        {
          string name = mComponentInfoService.GetName(component);
          observableCollection.Add(new Breakpoint(name, breakpoint));
        }
        else
          breakpointInfoList.Add(breakpoint);
      }
      foreach (BreakpointInfo breakpointInfo in breakpointInfoList)
      {
        mLogger.LogDebug<BreakpointsViewModel>(StudioLoggerConsts.BREAKPOINTS, $"Unable to find link for Id: {breakpointInfo.AutomationId} LinkId: {breakpointInfo.LinkPartId}. Deleting breakpoint");
        BreakpointService.RemoveBreakpoint(breakpointInfo.AutomationId, breakpointInfo.LinkPartId);
      }
      return observableCollection;
    }

    /// <summary>
    /// Returns early when the component has no unique id. A DebuggerShowComponentNameAttribute with
    /// ShowComponentName false on the component's type blanks the shown name. A single component
    /// can be both ends of a link, so both the from side and the to side are checked. The service
    /// is saved only when at least one name changed.
    /// </summary>
    private void UpdateBreakpointComponentName(IComponent component, string newName)
    {
      ComponentIdentity uniqueId = mComponentInfoService.GetUniqueId(component);
      if (ComponentIdentity.IsNullOrEmpty(uniqueId))
        return;
      DebuggerShowComponentNameAttribute customAttribute = component.GetType().GetCustomAttribute<DebuggerShowComponentNameAttribute>();
      if (customAttribute != null && !customAttribute.ShowComponentName)
        newName = string.Empty;
      bool changed = false;
      foreach (Breakpoint breakpoint in mBreakpoints)
      {
        if (uniqueId == breakpoint.Info.FromComponentId)
        {
          breakpoint.FromComponentName = newName;
          changed = true;
        }
        if (uniqueId == breakpoint.Info.ToComponentId)
        {
          breakpoint.ToComponentName = newName;
          changed = true;
        }
      }
      if (!changed)
        return;
      BreakpointService.Save();
    }

    /// <summary>
    /// Does the same as UpdateBreakpointComponentName, but for block display names matched by block
    /// id, and without the attribute check.
    /// </summary>
    private void UpdateBreakpointDisplayName(IComponent component, string newName)
    {
      ComponentIdentity uniqueId = mComponentInfoService.GetUniqueId(component);
      if (ComponentIdentity.IsNullOrEmpty(uniqueId))
        return;
      bool changed = false;
      foreach (Breakpoint breakpoint in mBreakpoints)
      {
        if (uniqueId == breakpoint.Info.FromBlockId)
        {
          breakpoint.FromBlockName = newName;
          changed = true;
        }
        if (uniqueId == breakpoint.Info.ToBlockId)
        {
          breakpoint.ToBlockName = newName;
          changed = true;
        }
      }
      if (!changed)
        return;
      BreakpointService.Save();
    }

    /// <summary>
    /// Ignores renames whose Component is not an IComponent.
    /// </summary>
    private void OnComponentRename(object sender, ComponentRenameEventArgs e)
    {
      if (!(e.Component is IComponent component))
        return;
      UpdateBreakpointComponentName(component, e.NewName);
    }

    private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
    {
      // Ignores changes without a member or an IComponent. LabelName and Name both set the
      // component names, DisplayName sets the block names, and any other member is ignored.
      if (!(e.Component is IComponent component) || e.Member == null)
        return;
      switch (e.Member.Name)
      {
        case "LabelName":
        case "Name":
          UpdateBreakpointComponentName(component, e.NewValue.ToString());
          break;
        case "DisplayName":
          UpdateBreakpointDisplayName(component, e.NewValue.ToString());
          break;
      }
    }

    private void OnFileRenamed(object sender, FileRenamedEventArgs e)
    {
      // Handles only automation files that have an id and whose file name actually changed,
      // ignoring case. A move to another folder under the same name, or a change of letter case
      // only, is skipped. Items with that automation id get the name the info service now reports.
      if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Automation || string.IsNullOrWhiteSpace(e.FileInfo.Id) || Path.GetFileName(e.OldPath).Equals(Path.GetFileName(e.NewPath), StringComparison.OrdinalIgnoreCase))
        return;
      ComponentIdentity componentIdentity = new ComponentIdentity(e.FileInfo.Id);
      string name = mComponentInfoService.GetName(componentIdentity);
      foreach (Breakpoint breakpoint in mBreakpoints)
      {
        if (componentIdentity == breakpoint.Info.AutomationId)
          breakpoint.AutomationName = name;
      }
    }

    /// <summary>
    /// When an automation file with an id is removed, all its breakpoints are deleted through the
    /// service. That update then reaches the model through the service's events.
    /// </summary>
    private void OnFileRemoved(object sender, FileInformationEventArgs e)
    {
      if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Automation || string.IsNullOrWhiteSpace(e.FileInfo.Id))
        return;
      BreakpointService.RemoveBreakpoints(new ComponentIdentity(e.FileInfo.Id));
    }
  }
}
