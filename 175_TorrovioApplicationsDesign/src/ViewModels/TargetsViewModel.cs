using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Threading;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.ViewModels;

[Service(typeof(TargetsViewModel), ServiceType.Component, SupportedContainers.Team)]
public class TargetsViewModel : DesignComponentChildViewModel
{
  #region private constants

  private const string HEADER = "Targets";
  private const string SHOW_UNMATCHED = "Show unmatched";
  private const string ADD_RULE = "Add rule";
  private const string MATCH_RULES = "Match rules";
  private const string NO_TARGETS_DETECTED = "No targets detected";
  private const string SELECTED_TARGET = "Selected target";
  private const string HIGHLIGHT = "Highlight";
  private const string TEST_TARGET_METHODS = "Test target methods";
  private const string REFRESH_MATCHING = "Refresh matching";
  private const string CATEGORY = "Category";

  #endregion private constants

  #region protected members

  protected internal bool ProcessingTargets { get; set; } = true;

  protected internal RangeObservableCollection<TargetModel> TargetModels { get; } = new();

  protected internal RangeObservableCollection<MatchRuleModel> MatchRuleModels { get; } = new();

  protected internal RangeObservableCollection<IMatchRuleTypeEntry> MatchRuleTypeEntries { get; } = new();

  private List<DynamicItem> DynamicColumns { get; } = new();

  private class DynamicItem
  {
    public PropertyInfo NameProperty { get; set; }

    public PropertyInfo VisibilityProperty { get; set; }
  }
  #endregion protected members

  #region design-time constructors

  [ExcludeFromCodeCoverage]
  public TargetsViewModel()
  {
    // Always need a column view even at design-time to supply design-time data
    mTargets = new DisposableCollectionView(TargetModels);
    TargetModels.AddRange(new TargetModel[]
    {
      new()
      {
        AttachedTo = "control",
        Matched = true
      }
    }, false);
    mMatchRules = new DisposableCollectionView(MatchRuleModels);
    MatchRuleModels.AddRange(new MatchRuleModel[]
    {
      new() { Name="rule1", Matched = true, CanDelete=true },
      new() { Name="rule2", Matched = true }
    }, false);
    // Ensure design-time can see controls and set the value if losing context
    UpdatingVisibility = Visibility.Visible;
    RematchingVisibility = Visibility.Visible;
    IsDisableXrayVisible = true;
    RevertToLegacyMatchRulesText = "Revert to legacy";
  }
  #endregion design-time constructors

  #region constructors

  public TargetsViewModel(
    IEventAggregator eventAggregator,
    IMatchRulesModelLoaderService matchRulesModelLoaderService,
    ITargetModelLoaderService targetModelLoaderService,
    IMatchRuleTypeEntryLoaderService matchRuleTypeEntryLoaderService,
    ITargetDescriptionAttributeService targetDescriptionAttributeService,
    ICommandFactory commandFactory,
    IUIThreadInvoker uiThreadInvoker,
    ITargetDesignerVerbService targetDesignerVerbService,
    ITaskRunner taskRunner,
    IComponentInfoService componentInfoService,
    IManualResetEventSlimService manualResetEventSlimService,
    ILogger logger)
    : base(eventAggregator)
  {
    MatchRulesModelLoaderService = matchRulesModelLoaderService;
    TargetModelLoaderService = targetModelLoaderService;
    MatchRuleTypeEntryLoaderService = matchRuleTypeEntryLoaderService;
    TargetDescriptionAttributeService = targetDescriptionAttributeService;
    mUIThreadInvoker = uiThreadInvoker;
    mTargetDesignerVerbService = targetDesignerVerbService;
    mTaskRunner = taskRunner;
    mComponentInfoService = componentInfoService;
    mProcessTargetsEvent = manualResetEventSlimService;
    mLogger = logger;

    ViewTargetPropertiesCommand = commandFactory.CreateCommand(ViewTargetPropertiesExecute, ViewTargetPropertiesCanExecute);
    ViewMatchRulePropertiesCommand = commandFactory.CreateCommand(ViewMatchRulePropertiesExecute);
    DeleteMatchRuleCommand = commandFactory.CreateCommand(DeleteMatchRuleExecute);
    RefreshMatchingCommand = commandFactory.CreateCommand(RefreshMatchingExecute);
    DisableXrayCommand = commandFactory.CreateCommand(DisableXrayExecute);
    AddMatchRuleCommand = commandFactory.CreateCommand(AddMatchRuleExecute);
    AddMatchRulesDropdownOpeningCommand = commandFactory.CreateCommand(AddMatchRulesDropdownOpeningExecute);
    VerbCommand = commandFactory.CreateCommand(VerbExecute, VerbCanExecute);
    RematchButtonEnabled = true;
  }

  #endregion constructors

  #region base overrides
  public override void Dispose()
  {
    if (SelectedComponent != null)
    {
      if (SelectedComponent is IMatchControl matchControlProvider)
      {
        matchControlProvider.Created -= OnControlCreatedOrDestroyed;
        matchControlProvider.Destroyed -= OnControlCreatedOrDestroyed;
      }
      SelectedComponent = null;
    }
    mPropertyViewerUIService = null;
    if (SelectionService != null)
    {
      SelectionService.SelectionChanged -= OnSelectionChanged;
      SelectionService = null;
    }
    if (Adapter != null)
    {
      Adapter.Started -= AdapterStartedOrStopped;
      Adapter.Stopped -= AdapterStartedOrStopped;
      Adapter = null;
    }
    DesignerHost = null;
    if (ComponentChangeService != null)
    {
      ComponentChangeService.ComponentChanged -= ComponentChangeService_ComponentChanged;
      ComponentChangeService = null;
    }
    TargetModels?.Clear();
    MatchRuleModels?.Clear();
    ProcessingTargets = false;
    mCurrentTargetControlId = null;
    if (mProcessTargetsEvent != null)
    {
      mProcessTargetsEvent.Set();
      mProcessTargetsEvent.Dispose();
      mProcessTargetsEvent = null;
    }
    if (mTargets != null)
    {
      mTargets.Dispose();
      mTargets = null;
    }
    if (mMatchRules != null)
    {
      mMatchRules.Dispose();
      mMatchRules = null;
    }
    if (mMatchRuleTypeEntries != null)
    {
      mMatchRuleTypeEntries.Dispose();
      mMatchRuleTypeEntries = null;
    }
    if (TargetDesignerContainer != null)
    {
      TargetDesignerContainer.TargetCreated -= HandleTargetCreatedEvent;
      TargetDesignerContainer.TargetDestroyed -= HandleTargetDestroyedEvent;
    }
    if (MatchRulesDebuggerService != null)
    {
      MatchRulesDebuggerService.SelectedTargetChanged -= OnSelectedTargetChanged;
      MatchRulesDebuggerService = null;
    }
    base.Dispose();
  }
  #endregion base overrides

  #region public properties

  public string RevertToLegacyMatchRulesText
  {
    get => mRevertToLegacyMatchRulesText;
    set
    {
      mRevertToLegacyMatchRulesText = value;
      RaisePropertyChanged(nameof(RevertToLegacyMatchRulesText));
    }
  }

  public string HeaderText => HEADER;

  public string ShowUnmatchedText => SHOW_UNMATCHED;

  public string TargetsDetectedAndMatchedText
  {
    get
    {
      if (TargetModels.Count == 0)
      {
        return NO_TARGETS_DETECTED;
      }
      string s = TargetModels.Count == 1 ? "" : "s";
      return $"{TargetModels.Count} target{s} detected ({mTargetsMatched} matched)";
    }
  }

  public bool ShowUnmatched
  {
    get => mShowUnmatched;
    set
    {
      mShowUnmatched = value;
      RaisePropertyChanged(nameof(ShowUnmatched));
      mTargets?.Refresh();
    }
  }

  public string AddRuleText => ADD_RULE;

  public string MatchRulesText => MATCH_RULES;

  public string SelectedTargetAndRulesAppliedText
  {
    get => mSelectedTargetAndRulesApplied;
    set
    {
      mSelectedTargetAndRulesApplied = value;
      RaisePropertyChanged(nameof(SelectedTargetAndRulesAppliedText));
    }
  }

  public string HighlightText => HIGHLIGHT;

  public string TestTargetMethodsText => TEST_TARGET_METHODS;

  public string RefreshMatchingText => REFRESH_MATCHING;

  public ICollectionView Targets
  {
    get
    {
      return mTargets;
    }
  }

  public ICollectionView MatchRules
  {
    get
    {
      return mMatchRules;
    }
  }

  public ICollectionView MatchRuleTypeEntriesView
  {
    get
    {
      return mMatchRuleTypeEntries;
    }
  }

  public IComponent SelectedComponent
  {
    get => mSelectedComponent;
    set
    {
      if (mSelectedComponent == value ||
          value is IMatchRule ||
          value is ITarget)
      {
        return;
      }
      if (mSelectedComponent is IMatchControl oldSelectedControl)
      {
        oldSelectedControl.Created -= OnControlCreatedOrDestroyed;
        oldSelectedControl.Destroyed -= OnControlCreatedOrDestroyed;
      }
      mSelectedComponent = value;
      RaisePropertyChanged(nameof(SelectedComponent));
      mCurrentTargetControlId = SelectedComponent is null ?
        null : mComponentInfoService.GetUniqueId(SelectedComponent);
      if (mSelectedComponent is IMatchControl matchControlProvider)
      {
        matchControlProvider.Created += OnControlCreatedOrDestroyed;
        matchControlProvider.Destroyed += OnControlCreatedOrDestroyed;
      }
      UpdateUIAfterSelectedComponentChange();
    }
  }

  public TargetModel SelectedTarget
  {
    get => mSelectedTarget;
    set
    {
      if (mSelectedTarget == value)
      {
        return;
      }
      mSelectedTarget = value;
      RaisePropertyChanged(nameof(SelectedTarget));
    }
  }
  #endregion public properties

  #region protected properties

  protected internal IInterrogationService InterrogationService { get; set; }

  protected internal ISelectionService SelectionService { get; set; }

  protected internal IAdapter Adapter { get; set; }

  protected internal IDesignerHost DesignerHost { get; set; }

  protected internal IComponentChangeService ComponentChangeService { get; set; }

  protected internal IMatchRulesModelLoaderService MatchRulesModelLoaderService { get; set; }

  protected internal ITargetModelLoaderService TargetModelLoaderService { get; set; }

  protected internal IMatchRuleTypeEntryLoaderService MatchRuleTypeEntryLoaderService { get; set; }

  protected internal IMatchingService MatchingService { get; set; }

  protected internal ITargetDescriptionAttributeService TargetDescriptionAttributeService { get; set; }

  protected internal ITargetDesignerContainer TargetDesignerContainer
  { get; set; }

  protected internal IMatchRuleDebuggerService MatchRulesDebuggerService { get; set; }

  protected internal TargetDescriptionAttribute[] AttributeDescriptions { get; set; }

  public bool IsDisableXrayVisible
  {
    get => mIsDisableXrayVisible;
    set
    {
      mIsDisableXrayVisible = value;
      RaisePropertyChanged(nameof(IsDisableXrayVisible));
    }
  }

  public Visibility TargetProperty1Visibility
  {
    get => mTargetProperty1Visibility;
    set
    {
      mTargetProperty1Visibility = value;
      RaisePropertyChanged(nameof(TargetProperty1Visibility));
    }
  }

  public Visibility TargetProperty2Visibility
  {
    get => mTargetProperty2Visibility;
    set
    {
      mTargetProperty2Visibility = value;
      RaisePropertyChanged(nameof(TargetProperty2Visibility));
    }
  }

  public Visibility TargetProperty3Visibility
  {
    get => mTargetProperty3Visibility;
    set
    {
      mTargetProperty3Visibility = value;
      RaisePropertyChanged(nameof(TargetProperty3Visibility));
    }
  }

  public Visibility TargetProperty4Visibility
  {
    get => mTargetProperty4Visibility;
    set
    {
      mTargetProperty4Visibility = value;
      RaisePropertyChanged(nameof(TargetProperty4Visibility));
    }
  }

  public Visibility TargetProperty5Visibility
  {
    get => mTargetProperty5Visibility;
    set
    {
      mTargetProperty5Visibility = value;
      RaisePropertyChanged(nameof(TargetProperty5Visibility));
    }
  }

  public string TargetProperty1Name
  {
    get => mTargetProperty1Name;
    set
    {
      mTargetProperty1Name = value;
      RaisePropertyChanged(nameof(TargetProperty1Name));
    }
  }

  public string TargetProperty2Name
  {
    get => mTargetProperty2Name;
    set
    {
      mTargetProperty2Name = value;
      RaisePropertyChanged(nameof(TargetProperty2Name));
    }
  }

  public string TargetProperty3Name
  {
    get => mTargetProperty3Name;
    set
    {
      mTargetProperty3Name = value;
      RaisePropertyChanged(nameof(TargetProperty3Name));
    }
  }

  public string TargetProperty4Name
  {
    get => mTargetProperty4Name;
    set
    {
      mTargetProperty4Name = value;
      RaisePropertyChanged(nameof(TargetProperty4Name));
    }
  }

  public string TargetProperty5Name
  {
    get => mTargetProperty5Name;
    set
    {
      mTargetProperty5Name = value;
      RaisePropertyChanged(nameof(TargetProperty5Name));
    }
  }

  public bool DisableXrayEnabled
  {
    get => mDisableXrayEnabled;
    set
    {
      mDisableXrayEnabled = value;
      RaisePropertyChanged(nameof(DisableXrayEnabled));
    }
  }

  public bool AddRuleEnabled
  {
    get => mAddRuleEnabled;
    set
    {
      mAddRuleEnabled = value;
      RaisePropertyChanged(nameof(AddRuleEnabled));
    }
  }

  public bool RematchButtonEnabled
  {
    get => mRematchButtonEnabled;
    set
    {
      mRematchButtonEnabled = value;
      RaisePropertyChanged(nameof(RematchButtonEnabled));
    }
  }

  public Visibility UpdatingVisibility
  {
    get => mUpdatingVisibility;
    set
    {
      mUpdatingVisibility = value;
      RaisePropertyChanged(nameof(UpdatingVisibility));
    }
  }

  public Visibility RematchingVisibility
  {
    get => mRematchingVisibility;
    set
    {
      mRematchingVisibility = value;
      RaisePropertyChanged(nameof(RematchingVisibility));
    }
  }

  public ObservableCollection<DynamicDesignerVerb> Verbs { get; } = new ObservableCollection<DynamicDesignerVerb>();
  #endregion protected properties

  #region public commands

  public ICommand ViewTargetPropertiesCommand { get; set; }

  public ICommand ViewMatchRulePropertiesCommand{ get; set; }

  public ICommand DeleteMatchRuleCommand { get; set; }

  public ICommand RefreshMatchingCommand { get; set; }

  public ICommand DisableXrayCommand { get; set; }

  public ICommand AddMatchRuleCommand { get; set; }

  public ICommand AddMatchRulesDropdownOpeningCommand { get; set; }

  public ICommand VerbCommand { get; }
  #endregion public commands

  #region protected overrides

  protected override void Initialize()
  {
    if (DesignComponent is null)
    {
      throw new ArgumentNullException(nameof(DesignComponent));
    }
    Adapter = DesignComponent as IAdapter;
    if (Adapter is null)
    {
      throw new ApplicationException($"Failed to convert {nameof(DesignComponent)} to {typeof(IAdapter)}.");
    }
    Adapter.Started += AdapterStartedOrStopped;
    Adapter.Stopped += AdapterStartedOrStopped;
    InterrogationService = DesignComponent.Site.GetService<IInterrogationService>(true);
    RevertToLegacyMatchRulesText = InterrogationService.RevertToLegacyMatchRulesPrompt;
    SelectionService = DesignComponent.Site.GetService<ISelectionService>(true);
    SelectionService.SelectionChanged += OnSelectionChanged;
    MatchingService = DesignComponent.Site.GetService<IMatchingService>(true);
    MatchRuleTypeEntryLoaderService.Initialize(Adapter);
    DesignerHost = DesignComponent.Site.GetService<IDesignerHost>(true);
    ComponentChangeService = DesignComponent.Site.GetService<IComponentChangeService>(true);
    ComponentChangeService.ComponentChanged += ComponentChangeService_ComponentChanged;
    TargetDesignerContainer = DesignComponent.Site.GetService<ITargetDesignerContainer>(true);
    TargetDesignerContainer.TargetCreated += HandleTargetCreatedEvent;
    TargetDesignerContainer.TargetDestroyed += HandleTargetDestroyedEvent;
    MatchRulesDebuggerService = DesignComponent.Site.GetService<IMatchRuleDebuggerService>(true);
    MatchRulesDebuggerService.SelectedTargetChanged += OnSelectedTargetChanged;
    mTargets = new DisposableCollectionView(TargetModels);
    mMatchRules = new DisposableCollectionView(MatchRuleModels);
    mMatchRuleTypeEntries = new DisposableCollectionView(MatchRuleTypeEntries);
    mTargets.Filter = OnTargetsFilter;
    // the view is bound before the tab's view model initializes: it takes the new lists now
    RaisePropertyChanged(nameof(Targets));
    RaisePropertyChanged(nameof(MatchRules));
    RaisePropertyChanged(nameof(MatchRuleTypeEntriesView));
    SetRulesAppliedText();
    // Dynamically resolve dynamic target description properties
    int count = GetType().GetProperties()
      .Count(property => Regex.IsMatch(property.Name, @"TargetProperty\d*Name"));
    for (int i = 0; i < count; ++i)
    {
      PropertyInfo visibilityProperty = typeof(TargetsViewModel).GetProperty(
        $"TargetProperty{i + 1}Visibility", BindingFlags.Instance | BindingFlags.Public);
      PropertyInfo nameProperty = typeof(TargetsViewModel).GetProperty(
        $"TargetProperty{i + 1}Name", BindingFlags.Instance | BindingFlags.Public);
      DynamicColumns.Add(new DynamicItem
      {
        NameProperty = nameProperty,
        VisibilityProperty = visibilityProperty
      });
    }
    mPropertyViewerUIService = Container.GetInstance<IPropertyViewerUIService>();

    mTargetDesignerVerbService.Initialize(TargetDesignerContainer, Adapter.UniqueId);

    base.Initialize();
    mTaskRunner.Run(ProcessTargets);
  }
  #endregion protected overrides

  #region private functions

  private void AdapterStartedOrStopped(object sender, EventArgs e)
  {
    UpdateDisableXray();
  }

  /// <summary>
  /// Re-match only if the UseKeysOrQuery property was altered.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void ComponentChangeService_ComponentChanged(
    object sender,
    ComponentChangedEventArgs e)
  {
    if (e.Component is MatchControl control && ReferenceEquals(SelectedComponent, control) &&
        e.Member != null && e.Member is not null &&
        e.NewValue is not null && e.OldValue is not null &&
        e.Member.Name.Equals(
          nameof(control.UseKeysOrQuery)))
    {
      if (e.NewValue.Equals(UseKeysOrQuery.UseQuery) ||
          e.OldValue.Equals(UseKeysOrQuery.UseQuery))
      {
        SetProcessTargetsEvent();
      }
    }
  }

  protected internal bool ViewTargetPropertiesCanExecute(object parameters)
  {
    if (parameters is null)
    {
      return false;
    }
    if (parameters is not TargetModel model)
    {
      throw new ApplicationException($"parameters is not of type 'TargetModel'.");
    }
    if (model.Target.IsDisposed)
    {
      return false;
    }
    return true;
  }
  protected internal void ViewTargetPropertiesExecute(object parameters)
  {
    SelectTarget(parameters as TargetModel);
  }
  protected internal void OnSelectedTargetChanged(object sender, EventArgs e)
  {
    ITarget selectedTarget = MatchRulesDebuggerService.SelectedTarget;
    if (selectedTarget is null)
    {
      return;
    }
    TargetModel targetModel = TargetModels.FirstOrDefault(t => t.Target == selectedTarget);
    if (targetModel is null)
    {
      return;
    }
    SelectTarget(targetModel);
    ShowUnmatched = true;
  }

  protected internal void ViewMatchRulePropertiesExecute(object parameters)
  {
    if (parameters is null)
    {
      return;
    }
    if (parameters is not MatchRuleModel model)
    {
      throw new ApplicationException($"parameters is not of type 'MatchRuleModel'.");
    }

    mPropertyViewerUIService.ShowComponent(model.MatchRule, model.Name, true, false, true);
  }

  protected internal void DeleteMatchRuleExecute(object parameters)
  {
    if (SelectedComponent is not IMatchControl control)
    {
      return;
    }
    MatchRuleModel matchRuleModel = parameters as MatchRuleModel;
    IMatchRule matchRule = matchRuleModel?.MatchRule;
    if (matchRule is null)
    {
      return;
    }
    bool deleted = false;
    mPropertyViewerUIService.SuspendSelectionChanges();
    DesignerTransaction transaction = null;
    try
    {
      transaction = DesignerHost.CreateTransaction(
        "Delete " + MatchRuleTypeEntry.GetDescription(matchRule));
      lock (control.MatchRules.SyncRoot)
      {
        PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(control)["MatchRules"];
        ComponentChangeService.OnComponentChanging(control, propertyDescriptor);
        control.MatchRules.Remove(matchRule);
        if (matchRule is global::RaltaRix.Adapters.Virtual.VirtualMatchRules.TorrovioIdMatchRule)
        {
          control.IsMatchedWithTorrovioID = false;
        }
        ComponentChangeService.OnComponentChanged(control, propertyDescriptor, null, null);
      }
      DesignerHost.DestroyComponent(matchRule);
      transaction?.Commit();
      deleted = true;
    }
    catch
    {
      transaction?.Cancel();
    }
    finally
    {
      mPropertyViewerUIService.ResumeSelectionChanges();
      UpdateAddableMatchRules();
      if (deleted)
      {
        MatchRuleModels.Remove(matchRuleModel);
      }
      if (control.MatchRules.Count == 0)
      {
        SelectionService.SetSelectedComponents(new IDesignComponent[] { DesignComponent });
        mPropertyViewerUIService.ShowDesignComponent();
      }
      else
      {
        MatchRuleModel firstMatchRuleModel = MatchRuleModels.First();
        firstMatchRuleModel.IsSelected = true;
      }
    }
  }

  protected internal void RefreshMatchingExecute(object parameters)
  {
    IComponent currentSelectedComponent = SelectedComponent;
    if (currentSelectedComponent is IMatchControl matchControl &&
        Adapter.IsRunning)
    {
      IComponent oldSelectedComponent = SelectedComponent;
      bool currentAddRuleEnabled = AddRuleEnabled;
      RematchingInProgress = true;
      ClearUIBeforeProcessingTargets();
      ITask task = mTaskRunner.Run(() =>
      {
        if (!matchControl.UseKeys && !matchControl.IsXrayClone)
        {
          (matchControl as ICloneableControl)?.DetachTargetsFromClones();
        }

        if (matchControl.IsCreated) // UseKeysOrQuery has no UseBoth here: a created control is always detached
        {
          matchControl.Detach();
        }
        ITargetProvider targetProvider = matchControl.Parent is null ?
          matchControl.Adapter :
          matchControl.Parent.Target as ITargetProvider;
        targetProvider ??= (matchControl.Target as ITargetProvider) ?? matchControl.Adapter;
        if (targetProvider is not null)
        {
          MatchingService.MatchControls(new IControl[] { matchControl }, targetProvider, false);
        }
      });
      _ = task.ContinueWith((t) =>
      {
        RematchingInProgress = false;
        AddRuleEnabled = currentAddRuleEnabled;
        if (!ReferenceEquals(SelectedComponent, oldSelectedComponent))
        {
          UpdateUIAfterSelectedComponentChange();
          return;
        }
        SetProcessTargetsEvent();
        UpdateDisableXray();
      }, TaskScheduler.FromCurrentSynchronizationContext());
    }
  }

  protected internal void DisableXrayExecute(object parameters)
  {
    MatchControl control = SelectedComponent as MatchControl;
    if (control is null)
    {
      return;
    }

    if (!InterrogationService.RevertToLegacyMatchRules(control))
    {
      return;
    }

    DisableXrayEnabled = false;
    IsDisableXrayVisible = false;
  }

  protected internal void AddMatchRuleExecute(object parameters)
  {
    if (parameters is not IMatchRuleTypeEntry matchRuleTypeEntry)
    {
      return;
    }
    CreateMatchRules(SelectedTarget?.Target, matchRuleTypeEntry.Type);
    mDirtyMatchRuleTypeEntries = true;
    UpdateVisibleMatchRules();
  }

  protected internal void AddMatchRulesDropdownOpeningExecute(object sender)
  {
    // Update the match rules when the list is opened.  This solves the case
    // when a match rule is added, or an xray control is cloned, or the
    // IsGeckoBrowserComponent property is changed so any match rules that are
    // now prohibited (for instance because it's a Gecko Browser component,
    // or because there are now exatly two keys and we added one) are removed
    // from the list.
    if (mDirtyMatchRuleTypeEntries)
    {
      UpdateAddableMatchRules();
    }
  }

  protected internal void InitializeVerbs()
  {
    Verbs.Clear();

    if (SelectedTarget is null)
    {
      return;
    }

    List<DesignerVerb> verbs = mTargetDesignerVerbService.GetVerbs(SelectedTarget.Target).ToList();
    Verbs.AddRange(GetVerbs(verbs, VerbCommand));
    RaisePropertyChanged("Verbs");
  }

  protected internal bool VerbCanExecute(object parameter)
  {
    if (parameter == null)
    {
      return false;
    }
    if (!int.TryParse(parameter.ToString(), out int index))
    {
      throw new ArgumentException($"Invalid verb parameter: {parameter}");
    }
    if (index < 0 || index >= Verbs.Count)
    {
      return false;
    }
    return Verbs[index].Visibility == Visibility.Visible;
  }

  protected internal void VerbExecute(object parameter)
  {
    if (!int.TryParse(parameter?.ToString(), out int index))
    {
      throw new ArgumentException($"Invalid verb parameter: {parameter}");
    }

    if (index < 0 || index >= Verbs.Count)
    {
      return;
    }
    Verbs[index].DesignerVerb.Invoke();
  }

  protected internal void ProcessTargets()
  {
    bool redo = false;
    while (ProcessingTargets)
    {
      if (!redo)
      {
        UpdatingVisibility = Visibility.Collapsed;
        mProcessTargetsEvent.Wait();
      }
      UpdatingVisibility = Visibility.Visible;
      try
      {
        ClearUIBeforeProcessingTargets();
        if (SelectedComponent is IMatchControl matchControl)
        {
          IEnumerable<TargetModel> targetModels = TargetModelLoaderService.GetTargetModels(
            matchControl, AttributeDescriptions, mCurrentTargetControlId, out redo);
          if (redo)
          {
            continue;
          }
          mUIThreadInvoker.Invoke(() => TargetModels.AddRange(targetModels, true));
          mTargetsMatched = TargetModels.Count(t => t.Matched);
          if (matchControl.UseKeys)
          {
            FindPrototype();
          }
        }
        else
        {
          redo = false;
        }
        RaisePropertyChanged(HEADER);
        RaisePropertyChanged(nameof(TargetsDetectedAndMatchedText));
        SelectFirstMatchedTarget();
        UpdateVisibleMatchRules();
      }
      catch (Exception ex)
      {
        mLogger.LogError<TargetsViewModel>(StudioLoggerConsts.DESIGNER, ex,
          $"Error while processing targets.");
      }
      finally
      {
        mProcessTargetsEvent?.Reset();
      }
    }
  }

  protected internal void FindPrototype()
  {
    // There can only legitimately be a single prototype, so find it and
    // mark it.
    ICloneableControl cloneable =
      TargetModels.FirstOrDefault()?.Target?.Control as ICloneableControl;
    ITarget prototype = (cloneable == null) ? null : cloneable.Prototype?.Target;
    if (prototype == null)
    {
      return;
    }
    TargetModel protoModel = TargetModels.FirstOrDefault(t => t.Target == prototype);
    if (protoModel == null)
    {
      return;
    }
    protoModel.IsPrototype = true;
  }

  protected internal bool OnTargetsFilter(object argument)
  {
    if (argument is not TargetModel item)
    {
      throw new ApplicationException($"Item of {typeof(TargetModel)} type is expected.");
    }

    if (ShowUnmatched)
    {
      return true;
    }

    if (item.IsSelected && !item.Matched)
    {
      item.IsSelected = false;
    }

    return item.Matched;
  }
  private void SelectFirstMatchedTarget()
  {
    // Only auto-select the first matched if there is only one control in
    // the designer.  Note: we don't know easily whether another xray clone
    // exists, but if both are different anchor offsets from identical
    // controls, then they both get counted and matched here if they both
    // exist in the same session.  If only one exists in the session (good
    // case), even if it's offset from the other by an anchor, it won't be
    // double-counted.
    if (TargetModels.Count > 0)
    {
      if (TargetModels.Any(t =>
            (t.Target == SelectedTarget?.Target) && t.Matched))
      {
        SelectedTarget = TargetModels.First(t => t.Target == SelectedTarget?.Target);
      }
      else
      {
        SelectedTarget = TargetModels.FirstOrDefault(t => t.Matched);
      }
      return;
    }
    SelectedTarget = null;
  }

  private void SetProcessTargetsEvent()
  {
    // Not in the middle of re-matching
    if (!RematchingInProgress)
    {
      mProcessTargetsEvent.Set();
    }
  }
  private void UpdateDisableXray()
  {
    if (SelectedComponent is not IMatchControl control)
    {
      DisableXrayEnabled = false;
      IsDisableXrayVisible = false;
      return;
    }
    DisableXrayEnabled = control.IsCreated &&
      !Adapter.IsStopping && control.Target is not null;
    IsDisableXrayVisible = control.TorrovioId != 0;
  }

  private void OnControlCreatedOrDestroyed(object sender, EventArgs e)
  {
    SetProcessTargetsEvent();
    UpdateDisableXray();
  }

  private void SetRulesAppliedText()
  {
    if (SelectedTarget is null || MatchRules is null)
    {
      SelectedTargetAndRulesAppliedText = SELECTED_TARGET;
      return;
    }
    bool allRulesApplied = true;
    int currentRulesApplied = 0;
    foreach (MatchRuleModel matchRuleModel in MatchRules)
    {
      if (matchRuleModel.Matched)
      {
        ++currentRulesApplied;
      }
      else
      {
        allRulesApplied = false;
      }
    }
    string s = currentRulesApplied == 1 ? "" : "s";
    SelectedTargetAndRulesAppliedText = allRulesApplied ?
      $"{SELECTED_TARGET} (all rules applied)" :
      $"{SELECTED_TARGET} ({currentRulesApplied} rule{s} applied)";

  }
  private void OnSelectionChanged(object sender, EventArgs s)
  {
    SelectedComponent = SelectionService.PrimarySelection as IComponent;
    if (SelectedComponent is not IMatchControl matchControl)
    {
      return;
    }

    if (!Adapter.IsRunning)
    {
      return;
    }
    mTaskRunner.Run(() => NotifyMatchingService(matchControl));
  }

  private void UpdateVisibleMatchRules()
  {
    if (SelectedComponent is IMatchControl matchControl)
    {
      IEnumerable<MatchRuleModel> matchRuleModels = MatchRulesModelLoaderService.GetMatchRuleModels(
        matchControl, SelectedTarget?.Target);
      mUIThreadInvoker.Invoke(() => MatchRuleModels.AddRange(matchRuleModels, true));
    }
    else
    {
      mUIThreadInvoker.Invoke(() => MatchRuleModels.Clear());
    }
    RaisePropertyChanged(nameof(MatchRules));
  }

  private void UpdateTargetColumns()
  {
    if (SelectedComponent is IMatchControl matchControl)
    {
      Type targetType = matchControl.TargetType;
      if (targetType is null)
      {
        targetType = typeof(ITarget);
      }
      // This is generally called from the UI thread
      AttributeDescriptions =
        TargetDescriptionAttributeService.GetTargetDescriptionAttributes(targetType)
        as TargetDescriptionAttribute[];
      // hide all columns
      foreach (DynamicItem item in DynamicColumns)
      {
        item.VisibilityProperty.SetValue(this, Visibility.Collapsed);
      }
      if (AttributeDescriptions is null)
      {
        return;
      }
      for (int i = 0; i < AttributeDescriptions.Length; ++i)
      {
        if (i <= DynamicColumns.Count - 1)
        {
          DynamicColumns[i].NameProperty.SetValue(this,
            AttributeDescriptions[i].PropertyDescription);
          DynamicColumns[i].VisibilityProperty.SetValue(this,
            Visibility.Visible);
        }
      }
    }
  }

  private void UpdateAddableMatchRules()
  {
    using (mMatchRuleTypeEntries?.DeferRefresh())
    {
      if (SelectedComponent is not IMatchControl matchControl)
      {
        MatchRuleTypeEntries.Clear();
        RaisePropertyChanged(nameof(MatchRuleTypeEntriesView));
        return;
      }
      Type targetType = matchControl.TargetType;
      if (targetType is null)
      {
        targetType = typeof(ITarget);
      }
      // This is generally called from the UI thread
      MatchRuleTypeEntries.AddRange(
        MatchRuleTypeEntryLoaderService.GetAllowableMatchRules(matchControl, targetType), true);
    }
    RaisePropertyChanged(nameof(MatchRuleTypeEntriesView));
    mDirtyMatchRuleTypeEntries = false;
  }

  private ICollection<IMatchRule> GetMatchRules(ITarget target, Type matchRuleType)
  {
    List<IMatchRule> matchRules = new List<IMatchRule>();
    if (TargetDesignerContainer.GetDesigner(target) is IExtendedTargetDesigner extendedDesigner &&
        extendedDesigner.HasMatchRuleDesigner(matchRuleType))
    {
      ICollection<object> moreObjects = extendedDesigner.ShowMatchRuleDesigner(matchRuleType);
      if (moreObjects is null)
      {
        return matchRules;
      }
      foreach (object obj in moreObjects)
      {
        IMatchRule mr = extendedDesigner.CreateExtendedMatchRule(matchRuleType, obj);
        if (mr is null)
        {
          throw new ApplicationException($"Could not create new MatchRule of matchRuleType {matchRuleType} for object {obj}.");
        }
        matchRules.Add(mr);
      }
    }
    else
    {
      if (Activator.CreateInstance(matchRuleType) is not IMatchRule mr)
      {
        throw new ApplicationException($"Could not create new MatchRule of matchRuleType {matchRuleType}.");
      }
      matchRules.Add(mr);
    }
    return matchRules;
  }
  private void CreateMatchRules(ITarget target, Type matchRuleType)
  {
    if (SelectedComponent is not IMatchControl control)
    {
      return;
    }
    if (target is null && SelectedComponent is IControl controlCrtl)
    {
      target = controlCrtl?.Target;
    }

    IMatchRule firstMatchRule = null;
    PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(control)["MatchRules"];
    DesignerTransaction transaction = null;

    try
    {
      transaction = DesignerHost.CreateTransaction("Add " + MatchRuleTypeEntry.GetDescription(matchRuleType));
      ICollection<IMatchRule> matchRules = GetMatchRules(target, matchRuleType);
      foreach (IMatchRule matchRule in matchRules)
      {
        if (!matchRule.AllowMatchRule(control, target))
        {
          throw new NotSupportedException(
            $"{MatchRuleTypeEntry.GetDescription(matchRule)} not supported for this control.");
        }
        if (firstMatchRule is null)
        {
          firstMatchRule = matchRule;
          ComponentChangeService.OnComponentChanging(control, propertyDescriptor);
        }
        if (target is not null)
        {
          matchRule.Initialize(control, target);
        }
        control.Adapter.Site.Container.Add(matchRule);
        lock (control.MatchRules.SyncRoot)
        {
          control.MatchRules.Add(matchRule);
        }
      }
      transaction?.Commit();
    }
    catch (NotSupportedException)
    {
      transaction?.Cancel();
      throw;
    }
    catch
    {
      transaction?.Cancel();
    }
    if (firstMatchRule is null)
    {
      return;
    }
    ComponentChangeService.OnComponentChanged(control, propertyDescriptor, null, null);
  }

  // Designer containers create targets, then call Initialize() on them.  If
  // we happen to be rematching after the target has been created but before
  // initialize has been called, we might miss the IsAttachedChanged event
  // (because that event is subscribed-to within initialize, but the control
  // might try to attach to an uninitialized target and therefore not properly
  // attach since it created the event internally after the aggregator
  // attached its event handler during the initialize call.  To fix that,
  // whenever we have a target that we haven't been notified about the
  // attached state for, notify the matching service about it on the
  // initialized event, if we see it.  Note: the matching service checks the
  // IsAttached property on the target, so it's thread-safe-ish as opposed to
  // working directly with the target property, or the IsAttached event, but
  // we do need to invoke the matching service on the designer thread, since
  // it calls into the control (arguably it shouldn't, but...).
  private void HandleTargetCreatedEvent(object sender, TargetEventArgs args)
  {
    if (args != null && args.Target != null)
    {
      args.Target.Initialized += HandleTargetInitializedEvent;
    }
  }

  private void HandleTargetInitializedEvent(object sender, EventArgs args)
  {
    if (sender is ITarget target)
    {
      RefreshTargets(target);
      target.Initialized -= HandleTargetInitializedEvent;
    }
  }

  private void HandleTargetDestroyedEvent(object sender, TargetEventArgs args)
  {
    if (args != null && args.Target != null)
    {
      ITarget target = args.Target;
      RefreshTargets(target);
    }
  }

  private void RefreshTargets(ITarget target)
  {
    IMatchControl control = SelectedComponent as IMatchControl;
    if (target == null || control == null)
    {
      return;
    }

    // We check the isAttached flag here since this sets if the target is
    // already initialized (or worse, already attached and detached, in
    // which case the event might not even fire), and if it isn't, then the
    // initialized event will go off.  This isn't thread safe since the
    // aggregated event might go off on another thread (or two instances in
    // multithread app with multiple controls -- although technically, it
    // shouldn't happen with the same control instance).  But in this case,
    // we don't care since the matching service will ignore the targets that
    // aren't associated to this control and we're just verifying that, after
    // creation, we did get at least one attached event, and if we didn't,
    // notify the matching service so it can properly match.
    if (!control.UseKeys && control.IsCreated &&
        !target.IsAttached && control.GetExpectedTargetType().IsInstanceOfType(target))
    {
      // IMPORTANT: TargetCreated event gets fired from within OnTargetAdapted,
      // which at least in the case of System.Windows.Forms depends on the
      // Adapter's (IAdapter) OnControlAdded() method which assumes it is
      // actually being called within an event (ControlAdded), and it (some
      // places) assumes a non-null EventArgs parameter. Therefore, it is not
      // safe to call the following method synchronously within this context,
      // otherwise a NullReferenceException will be thrown and the adapter
      // will stop working.
      mTaskRunner.Run(() =>
      {
        NotifyMatchingService(control);
        SetProcessTargetsEvent();
      });
    }
  }

  private void NotifyMatchingService(IMatchControl matchControl)
  {
    if (matchControl == null || !Adapter.IsRunning)
    {
      return;
    }
    lock (mMatchingServiceLock)
    {
      try
      {
        matchControl.NotifyMatchingService();
      }
      catch (Exception e)
      {
        mLogger.LogError<TargetsViewModel>(StudioLoggerConsts.DESIGNER, e,
         $"Error while notifying matching service.");
      }
    }
  }

  private bool RematchingInProgress
  {
    get => !RematchButtonEnabled;
    set
    {
      RematchButtonEnabled = !value;
      RematchingVisibility = value ? Visibility.Visible : Visibility.Collapsed;
      AddRuleEnabled = false;
      DisableXrayEnabled = false;
    }
  }

  private void UpdateUIAfterSelectedComponentChange()
  {
    if (!RematchingInProgress)
    {
      UpdateTargetColumns();
      SetProcessTargetsEvent();
      UpdateAddableMatchRules();
      AddRuleEnabled = MatchRuleTypeEntries.Count > 0;
      UpdateDisableXray();
    }
  }

  private void ClearUIBeforeProcessingTargets()
  {
    mUIThreadInvoker.Invoke(() => TargetModels.Clear());
    mUIThreadInvoker.Invoke(() => MatchRuleModels.Clear());
    mTargetsMatched = 0;
    RaisePropertyChanged(nameof(TargetsDetectedAndMatchedText));
  }

  private void SelectTarget(TargetModel model)
  {
    mPropertyViewerUIService.ShowComponent(
      model.Target, "Selected Target", false, true, false);
    SelectedTarget = model;
    UpdateVisibleMatchRules();
    SetRulesAppliedText();
    InitializeVerbs();
  }

  private IEnumerable<DynamicDesignerVerb> GetVerbs(List<DesignerVerb> verbs, ICommand command)
  {
    var viewModels = new List<DynamicDesignerVerb>();

    for (int i = 0; i < verbs.Count; i++)
    {
      DesignerVerb verb = verbs[i];
      string currentCategory = verb.Properties[CATEGORY] as string;
      bool isGroupStart = false;
      if (i > 0)
      {
        DesignerVerb previousVerb = verbs[(i - 1)];
        string previousCategory = previousVerb.Properties[CATEGORY] as string;
        if (currentCategory != null || previousCategory != null)
        {
          isGroupStart = currentCategory != previousCategory;
        }
      }

      viewModels.Add(new DynamicDesignerVerb
      {
        VerbIndex = i,
        Header = verbs[i].Text.Replace("&", string.Empty),
        Command = command,
        CommandParameter = i.ToString(),
        GroupStart = isGroupStart,
        DesignerVerb = verb
      });
    }
    return viewModels;
  }

  public class DynamicDesignerVerb : DesignerVerbModel
  {
    public DesignerVerb DesignerVerb { get; set; }
  }

  #endregion private functions

  #region private members

  private readonly object mMatchingServiceLock = new();
  private IManualResetEventSlimService mProcessTargetsEvent;
  private ComponentIdentity mCurrentTargetControlId;
  private IComponent mSelectedComponent;
  private DisposableCollectionView mTargets;
  private DisposableCollectionView mMatchRules;
  private DisposableCollectionView mMatchRuleTypeEntries;
  private int mTargetsMatched;
  private bool mShowUnmatched;
  private TargetModel mSelectedTarget;
  private string mSelectedTargetAndRulesApplied;
  private readonly IUIThreadInvoker mUIThreadInvoker;
  private readonly ITaskRunner mTaskRunner;
  private IPropertyViewerUIService mPropertyViewerUIService;
  private ILogger mLogger;
  private Visibility mTargetProperty1Visibility = Visibility.Collapsed;
  private Visibility mTargetProperty2Visibility = Visibility.Collapsed;
  private Visibility mTargetProperty3Visibility = Visibility.Collapsed;
  private Visibility mTargetProperty4Visibility = Visibility.Collapsed;
  private Visibility mTargetProperty5Visibility = Visibility.Collapsed;
  private string mTargetProperty1Name;
  private string mTargetProperty2Name;
  private string mTargetProperty3Name;
  private string mTargetProperty4Name;
  private string mTargetProperty5Name;
  private bool mDirtyMatchRuleTypeEntries;
  private bool mAddRuleEnabled;
  private readonly ITargetDesignerVerbService mTargetDesignerVerbService;
  private readonly IComponentInfoService mComponentInfoService;
  private bool mRematchButtonEnabled;
  private bool mIsDisableXrayVisible;
  private Visibility mUpdatingVisibility = Visibility.Collapsed;
  private bool mDisableXrayEnabled;
  private Visibility mRematchingVisibility = Visibility.Collapsed;
  private string mRevertToLegacyMatchRulesText;
  #endregion private members
}
