/*
 * Backs a tree panel of folders, automations and test cases. The view model binds a filtered
 * CollectionViewSource to the test explorer service's model and exposes commands to add, delete,
 * rename, save, cancel, run, debug and stop test cases, and to expand or collapse nodes.
 * Visibility and can-execute results are computed from the selected item's type and the shell
 * state, and UpdateVisibility re-raises them after each change. Events from the index, runtime,
 * designer and environment services update selection, execution state, modified flags and the
 * designer's dirty state; Dispose detaches those handlers. InitializeData must run before search
 * filtering works, because it attaches OnFilter to the live item collection.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.ViewModels;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DesignerType = Torrovio.Core.Shared.DesignerType;

namespace Torrovio.Testing.Design.ViewModels;

[RaltaRix.Service(typeof(TestExplorerViewModel), ServiceType.Explicit, SupportedContainers.Panel)]
public class TestExplorerViewModel : DesignComponentViewModel, IDisposable
{
  /// <summary>
  /// Starts empty, so CanFilterItems is false and OnFilter shows every item until text is typed.
  /// </summary>
  private string mSearchText = string.Empty;
  private CollectionViewSource mTestExplorerItemsSource;
  private ITestExplorerIndexService mTestExplorerIndexService;
  /// <summary>
  /// Scratch state for one filter pass. The SearchText setter resets it, FilterItems counts direct
  /// name matches and keeps the last one, and only a count of exactly one selects that item.
  /// </summary>
  private TestExplorerItemModel mFoundTypeItem;
  private int mFoundTypeItemsCount;
  private TestExplorerItemModel mSelectedItem;
  private IDesignerIndexService mDesignerIndexService;
  private IMessageService mMessageService;
  private ITestCaseManager mTestCaseManager;
  private ITestExplorerRuntimeService mTestExplorerRuntimeService;
  private ITestExplorerService mTestExplorerService;
  private IFileSupportService mFileSupportService;
  private readonly ITestExplorerItemCreator mTestExplorerItemCreator;
  private readonly INotificationMessageService mNotificationMessageService;
  /// <summary>
  /// Collapsed at start. The TestCaseAdded handler and ShowDetailsExecute make it visible.
  /// </summary>
  private Visibility mTestCaseDetailsVisibility = Visibility.Collapsed;
  private IEnvironmentSelectionService mEnvironmentSelectionService;
  private bool mIsRuntimeRunning;
  private string mActiveEnvironmentName;
  internal protected const string RUN_CANCELLED_ON_SAVE_FAILED = "The run was cancelled because the system found errors when it tried to save the test cases.";
  private const string DELETE_TEST_CASE = "Do you wish to delete the test case?";
  private const string CONFIRMATION_MESSAGE = "Do you wish to continue?";
  private const string CANCEL_CHANGES_AUTOMATION_WITH_NEW_ITEMS_CONFIRMATION_MESSAGE
    = "This action deletes all unsaved data for the automation and its test cases. The following test cases will be deleted:";
  private const string CANCEL_CHANGES_AUTOMATION_CONFIRMATION_MESSAGE
    = "This action deletes all unsaved data for the automation";
  private const string CANCEL_CHANGES_TEST_CASE_CONFIRMATION_MESSAGE
    = @"This test case has not been saved. This action will delete the test case." + "\n\nAre you sure you wish to delete this test case?";

  /// <summary>
  /// Builds a fixed in-memory sample tree with no services attached, so none of the commands are
  /// created. Automation1 is added both under Folder1 and directly under Project, so one model
  /// instance sits at two places in the tree.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public TestExplorerViewModel()
  {
    var testCase1 = new TestExplorerItemModel { Name = "Test case1", ItemType = TestExplorerItemType.TestCase };
    var automation1 = new TestExplorerItemModel { Name = "Automation1", ItemType = TestExplorerItemType.Automation };
    var automation2 = new TestExplorerItemModel { Name = "Automation2", ItemType = TestExplorerItemType.Automation };
    var folder1 = new TestExplorerItemModel { Name = "Folder1", ItemType = TestExplorerItemType.Folder };

    automation1.Items.Add(testCase1);
    folder1.Items.Add(automation1);
    folder1.Items.Add(automation2);

    var project1 = new TestExplorerItemModel { Name = "Project", ItemType = TestExplorerItemType.Folder };
    project1.Items.Add(folder1);
    project1.Items.Add(automation1);

    // No Filter handler is attached to this source, so the sample tree is never filtered.
    mTestExplorerItemsSource = new CollectionViewSource() { Source = new SortedObservableCollection<TestExplorerItemModel> { project1 } };
  }

  /// <summary>
  /// Stores the services, creates each command (with a can-execute predicate where one is given),
  /// then subscribes to service events. Every handler added here is removed in Dispose, and any new
  /// subscription needs a matching removal there, or the service will keep this view model alive.
  /// </summary>
  public TestExplorerViewModel(
    ITestExplorerService testExplorerService,
    IEventAggregator eventAggregator,
    IDIProvider diProvider,
    ICommandFactory commandFactory,
    IStateChangeService stateChangeService,
    IDebuggerService debuggerService,
    IDesignerIndexService designerIndexService,
    IWorkspaceSettingsManager workspaceSettingsManager,
    Torrovio.Shared.ILogger logger,
    INotificationMessageService notificationService,
    ITestExplorerItemCreator testExplorerItemCreator,
    IMessageService messageService,
    ITestCaseManager testCaseManager,
    ITestExplorerIndexService testExplorerIndexService,
    ITestExplorerRuntimeService testExplorerRuntimeService,
    IFileSupportService fileSupportService,
    IEnvironmentSelectionService environmentSelectionService,
    ICommandManagerService commandManagerService)
    : base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
  {
    this.mTestExplorerService = testExplorerService;
    this.mTestExplorerItemCreator = testExplorerItemCreator;
    this.mTestExplorerIndexService = testExplorerIndexService;
    this.mDesignerIndexService = designerIndexService;
    this.mMessageService = messageService;
    this.mTestCaseManager = testCaseManager;
    this.mTestExplorerRuntimeService = testExplorerRuntimeService;
    this.mNotificationMessageService = notificationService;
    this.mFileSupportService = fileSupportService;
    this.mEnvironmentSelectionService = environmentSelectionService;

    this.OpenAutomationCommand = commandFactory.CreateCommand(this.OpenAutomationExecute);
    this.AddTestCaseCommand = commandFactory.CreateCommand(this.AddTestCaseExecute);
    this.SelectedItemChangedCommand = commandFactory.CreateCommand(this.SelectedItemChangedExecute);
    this.DeleteTestCaseCommand = commandFactory.CreateCommand(this.DeleteTestCaseExecute, this.DeleteTestCaseCanExecute);
    this.ExpandAllCommand = commandFactory.CreateCommand(this.ExpandAllExecute);
    this.ExpandThisCommand = commandFactory.CreateCommand(this.ExpandThisExecute, this.ExpandCollapseThisCanExecute);
    this.CollapseAllCommand = commandFactory.CreateCommand(this.CollapseAllExecute);
    this.CollapseThisCommand = commandFactory.CreateCommand(this.CollapseThisExecute, this.ExpandCollapseThisCanExecute);
    this.RunTestCaseCommand = commandFactory.CreateCommand(this.RunTestCaseExecute, this.RunTestCaseCanExecute);
    this.DebugTestCaseCommand = commandFactory.CreateCommand(this.DebugTestCaseExecute, this.DebugTestCaseCanExecute);
    this.RunAllTestCasesCommand = commandFactory.CreateCommand(this.RunAllTestCasesExecute, this.RunAllTestCasesCanExecute);
    this.DebugAllTestCasesCommand = commandFactory.CreateCommand(this.DebugAllTestCasesExecute, this.DebugAllTestCasesCanExecute);
    this.StopCommand = commandFactory.CreateCommand(this.StopRunExecute, this.StopRunCanExecute);
    this.SaveItemCommand = commandFactory.CreateCommand(this.SaveModelExecute, this.SaveModelCanExecute);
    this.CancelChangesCommand = commandFactory.CreateCommand(this.CancelChangesExecute, this.CancelChangesCanExecute);

    this.ShowDetailsCommand = commandFactory.CreateCommand(this.ShowDetailsExecute);
    this.HideDetailsCommand = commandFactory.CreateCommand(this.HideDetailsExecute);
    this.SaveAllTestsCommand = commandFactory.CreateCommand(this.SaveAllTestsExecute, this.SaveAllTestsCanExecute);

    this.RenameCommand = commandFactory.CreateCommand(this.RenameExecute, this.RenameCanExecute);

    this.SelectEnvironmentCommand = commandFactory.CreateCommand(this.SelectEnvironmentExecute);

    mTestExplorerIndexService.TestCaseAdded += this.TestExplorerService_TestCaseAdded;
    mTestExplorerIndexService.TestCaseRemoved += this.TestExplorerService_TestCaseRemoved;
    mTestExplorerIndexService.SelectionChanged += this.TestExplorerIndexService_SelectionChanged;
    mTestExplorerIndexService.TestCaseResultsViewActivated += this.TestExplorerIndexService_TestCaseResultsViewActivated;
    mTestExplorerIndexService.TestExplorerItemsChanged += this.TestExplorerIndexService_TestExplorerItemsChanged;

    mTestExplorerRuntimeService.TestCaseRunStarted += this.TestExplorerRuntimeService_TestCaseRunStarted;
    mTestExplorerRuntimeService.TestCaseRunCompleted += this.TestExplorerRuntimeService_TestCaseRunCompleted;
    mTestExplorerRuntimeService.TestCaseRunSkipped += this.TestExplorerRuntimeService_TestCaseRunSkipped;
    mTestExplorerRuntimeService.AutomationTestRunStarted += this.TestExplorerRuntimeService_AutomationTestRunStarted;
    mTestExplorerRuntimeService.AutomationTestRunCompleted += this.TestExplorerRuntimeService_AutomationTestRunCompleted;
    mTestExplorerRuntimeService.RuntimeStarted += this.TestExplorerRuntimeService_RuntimeStarted;
    mTestExplorerRuntimeService.RuntimeStopped += this.TestExplorerRuntimeService_RuntimeStopped;

    mDesignerIndexService.DesignerSaving += this.DesignerIndexService_DesignerSaving;
    mEnvironmentSelectionService.ActiveEnvironmentChanged += this.OnActiveEnvironmentChanged;

    // SelectedItem is still null at this point, so bindings read Collapsed.
    this.RaisePropertyChanged(nameof(this.TestCaseViewVisibility));
  }

  /// <summary>
  /// These properties collapse when StateChangeService is null, because null never equals
  /// ShellState.Idle. For example, with an Automation selected and the shell Idle,
  /// AddTestCaseVisibility is Visible and DeleteTestCaseVisibility is Collapsed.
  /// </summary>
  public Visibility AddTestCaseVisibility => this.StateChangeService?.State != ShellState.Idle || this.SelectedItem?.ItemType != TestExplorerItemType.Automation ? Visibility.Collapsed : Visibility.Visible;

  public Visibility DeleteTestCaseVisibility => this.StateChangeService?.State != ShellState.Idle || this.SelectedItem?.ItemType != TestExplorerItemType.TestCase ? Visibility.Collapsed : Visibility.Visible;

  public Visibility TestCaseViewVisibility => this.SelectedItem?.ItemType != TestExplorerItemType.TestCase ? Visibility.Collapsed : Visibility.Visible;

  public Visibility RunTestCaseVisibility => this.SelectedItem?.ItemType == TestExplorerItemType.TestCase && this.StateChangeService?.State == ShellState.Idle
    ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// This is also Visible when nothing is selected, because a null ItemType is not TestCase. The
  /// run-all path then returns early in InternalRunAllTestCases.
  /// </summary>
  public Visibility RunAllTestCasesVisibility => this.SelectedItem?.ItemType != TestExplorerItemType.TestCase && this.StateChangeService?.State == ShellState.Idle
    ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// Requires a selected, non-test-case node with at least one child. ExpandCollapseThisCanExecute
  /// relies on this check.
  /// </summary>
  public Visibility ExpandCollapseThisVisibility => this.SelectedItem != null && this.SelectedItem.ItemType != TestExplorerItemType.TestCase && this.SelectedItem.Items.Count > 0
    ? Visibility.Visible : Visibility.Collapsed;

  public Visibility OpenAutomationVisibility
    => this.SelectedItem?.ItemType == TestExplorerItemType.Automation ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// Visible whenever the shell is not Idle, including when StateChangeService is null.
  /// </summary>
  public Visibility StopVisibility => this.StateChangeService?.State == ShellState.Idle ? Visibility.Collapsed : Visibility.Visible;

  public Visibility TestCaseDetailsVisibility
  {
    get => this.mTestCaseDetailsVisibility;
    set
    {
      this.mTestCaseDetailsVisibility = value;
      this.RaisePropertyChanged(nameof(this.TestCaseDetailsVisibility));
    }
  }

  /// <summary>
  /// These two use the runtime model class, not ItemType, so a node whose ItemType says TestCase
  /// but which is not a TestCaseItemModel shows no details button or save.
  /// </summary>
  public Visibility TestCaseDetailsButtonVisibility => this.SelectedItem is TestCaseItemModel ? Visibility.Visible : Visibility.Collapsed;

  public Visibility SaveVisibility => this.StateChangeService?.State != ShellState.Idle ? Visibility.Collapsed
    : (this.SelectedItem is TestCaseItemModel || this.SelectedItem is AutomationItemModel) ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// Set only by the RuntimeStarted and RuntimeStopped handlers.
  /// </summary>
  public bool IsRuntimeRunning
  {
    get => this.mIsRuntimeRunning;
    set
    {
      this.mIsRuntimeRunning = value;
      this.RaisePropertyChanged(nameof(this.IsRuntimeRunning));
    }
  }

  /// <summary>
  /// Replaces any earlier source with one over the service's live root Items and hooks OnFilter. It
  /// then raises the view property so bindings pick up the new view. An empty model gets no initial
  /// expansion or selection.
  /// </summary>
  protected override void InitializeData(object data)
  {
    base.InitializeData(data);

    mTestExplorerItemsSource = new CollectionViewSource { Source = mTestExplorerService.Model.Items };
    mTestExplorerItemsSource.Filter += this.OnFilter;

    this.RaisePropertyChanged(nameof(this.TestExplorerItemsCollectionView));

    if (mTestExplorerService.Model.Items.Any())
    {
      mTestExplorerService.Model.Items[0].IsExpanded = true;
      mTestExplorerService.Model.Items[0].IsSelected = true;
    }
    this.ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
  }

  /// <summary>
  /// The `as` cast yields null when the resolved control is not a ContentControl.
  /// </summary>
  protected override ContentControl InitializeDesignComponentView()
  {
    return this.Container.GetInstance<ITestExplorerControl>() as ContentControl;
  }

  protected override IComponent InitializeLegacyDesignComponentView()
  {
    return null;
  }

  /// <summary>
  /// Refresh runs OnFilter for each root item, and FilterItems recurses below it, so the match
  /// counter covers the whole tree. Example: with a single test case named "Login ok", typing
  /// "login" gives a count of 1, so that item's ancestors are expanded and it is selected. Two
  /// matches leave the selection alone. With no source, Refresh is skipped and the count stays 0.
  /// </summary>
  public string SearchText
  {
    get => this.mSearchText;
    set
    {
      this.mSearchText = value;
      this.RaisePropertyChanged(nameof(this.SearchText));
      this.mFoundTypeItemsCount = 0;
      this.mFoundTypeItem = null;
      this.mTestExplorerItemsSource?.View.Refresh();
      if (this.mFoundTypeItemsCount == 1)
      {
        this.ExpandParentNodes(this.mFoundTypeItem);
        this.mFoundTypeItem.IsSelected = true;
      }
    }
  }

  public string SuccessTestCaseCount { get; }

  public string FailureTestCaseCount { get; }

  public string NotRunTestCaseCount { get; }

  public string AllTestCaseCount { get; }

  /// <summary>
  /// False for null, empty or whitespace-only text. In that case OnFilter shows every item.
  /// </summary>
  public bool CanFilterItems
  {
    get
    {
      if (string.IsNullOrWhiteSpace(this.SearchText))
      {
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// After the backing field is set, raises SelectedItem and TestCaseViewVisibility itself and the
  /// other visibilities through UpdateVisibility.
  /// </summary>
  public TestExplorerItemModel SelectedItem
  {
    get => this.mSelectedItem;
    set
    {
      mSelectedItem = value;
      this.RaisePropertyChanged(nameof(this.SelectedItem));
      this.RaisePropertyChanged(nameof(this.TestCaseViewVisibility));
      this.UpdateVisibility();
    }
  }

  /// <summary>
  /// Null until a CollectionViewSource exists.
  /// </summary>
  public ICollectionView TestExplorerItemsCollectionView => this.mTestExplorerItemsSource?.View;

  public string ActiveEnvironmentName
  {
    get => this.mActiveEnvironmentName;
    set
    {
      mActiveEnvironmentName = value;
      RaisePropertyChanged(nameof(this.ActiveEnvironmentName));
    }
  }

  public ICommand OpenAutomationCommand { get; }

  public ICommand AddTestCaseCommand { get; }

  public ICommand DeleteTestCaseCommand { get; }

  public ICommand RunTestCaseCommand { get; }

  public ICommand DebugTestCaseCommand { get; }

  public ICommand RunAllTestCasesCommand { get; }

  public ICommand DebugAllTestCasesCommand { get; }

  public override ICommand StopCommand { get; }

  public ICommand SelectedItemChangedCommand { get; private set; }

  public ICommand ExpandAllCommand { get; }

  public ICommand ExpandThisCommand { get; }

  public ICommand CollapseAllCommand { get; }

  public ICommand CollapseThisCommand { get; }

  public ICommand SaveItemCommand { get; }

  public ICommand CancelChangesCommand { get; }

  public ICommand ShowDetailsCommand { get; }

  public ICommand HideDetailsCommand { get; }

  public ICommand SaveAllTestsCommand { get; }

  public ICommand RenameCommand { get; }

  public ICommand SelectEnvironmentCommand { get; set; }

  /// <summary>
  /// Drops service references and detaches each handler registered in the constructor. Each service
  /// is null-checked and then cleared, so a repeated call skips the parts already released.
  /// </summary>
  public override void Dispose()
  {
    base.Dispose();

    this.mTestExplorerItemsSource = null;
    this.mMessageService = null;
    this.mTestCaseManager = null;
    this.mTestExplorerService = null;

    if (mTestExplorerRuntimeService != null)
    {
      mTestExplorerRuntimeService.TestCaseRunStarted -= this.TestExplorerRuntimeService_TestCaseRunStarted;
      mTestExplorerRuntimeService.TestCaseRunCompleted -= this.TestExplorerRuntimeService_TestCaseRunCompleted;
      mTestExplorerRuntimeService.TestCaseRunSkipped -= this.TestExplorerRuntimeService_TestCaseRunSkipped;
      mTestExplorerRuntimeService.RuntimeStarted -= this.TestExplorerRuntimeService_RuntimeStarted;
      mTestExplorerRuntimeService.RuntimeStopped -= this.TestExplorerRuntimeService_RuntimeStopped;
      mTestExplorerRuntimeService.AutomationTestRunStarted -= this.TestExplorerRuntimeService_AutomationTestRunStarted;
      mTestExplorerRuntimeService.AutomationTestRunCompleted -= this.TestExplorerRuntimeService_AutomationTestRunCompleted;
      this.mTestExplorerRuntimeService = null;
    }

    if (mTestExplorerIndexService != null)
    {
      mTestExplorerIndexService.TestCaseAdded -= this.TestExplorerService_TestCaseAdded;
      mTestExplorerIndexService.TestCaseRemoved -= this.TestExplorerService_TestCaseRemoved;
      mTestExplorerIndexService.SelectionChanged -= this.TestExplorerIndexService_SelectionChanged;
      mTestExplorerIndexService.TestCaseResultsViewActivated -= this.TestExplorerIndexService_TestCaseResultsViewActivated;
      mTestExplorerIndexService.TestExplorerItemsChanged -= this.TestExplorerIndexService_TestExplorerItemsChanged;
      this.mTestExplorerIndexService = null;
    }

    if (this.mDesignerIndexService != null)
    {
      this.mDesignerIndexService.DesignerSaving -= this.DesignerIndexService_DesignerSaving;
      this.mDesignerIndexService = null;
    }
    if (this.mEnvironmentSelectionService != null)
    {
      this.mEnvironmentSelectionService.ActiveEnvironmentChanged -= this.OnActiveEnvironmentChanged;
      this.mEnvironmentSelectionService = null;
    }

    base.Dispose();
  }

  /// <summary>
  /// Expands every ancestor up to the root but leaves the item itself as it is. A null item or a
  /// root returns at once.
  /// </summary>
  internal protected void ExpandParentNodes(TestExplorerItemModel item)
  {
    do
    {
      if (item?.Parent == null)
      {
        return;
      }
      item.Parent.IsExpanded = true;
      item = item.Parent;
    }
    while (true);
  }

  /// <summary>
  /// CollectionView filter callback, which only sees root items. Roots are always accepted; hiding
  /// happens through the IsVisible flags that ShowItems and FilterItems set on the subtree. Without
  /// search text, the whole subtree is shown and collapsed. Any item of another type throws.
  /// </summary>
  internal protected void OnFilter(object sender, FilterEventArgs e)
  {
    if (e.Item is not TestExplorerItemModel item)
    {
      throw new ApplicationException($"Item is not of type '{nameof(TestExplorerItemModel)}'.");
    }

    e.Accepted = false;

    if (!this.CanFilterItems)
    {
      this.ShowItems(item, false);
      e.Accepted = true;
      return;
    }

    this.FilterItems(item);
    e.Accepted = true;
  }

  /// <summary>
  /// Null throws, and non-automation parameters are ignored. When the creator returns null, nothing
  /// changes. Otherwise the current SelectedItem (not the parameter) is expanded together with all
  /// its ancestors.
  /// </summary>
  internal protected void AddTestCaseExecute(object parameter)
  {
    if (parameter == null)
    {
      throw new ArgumentNullException(nameof(parameter));
    }
    if (parameter is AutomationItemModel automation)
    {
      var testCase = this.mTestExplorerItemCreator.CreateTestCase(automation.Id);

      if (testCase == null)
      {
        return;
      }
      this.Expand(this.SelectedItem, true);
    }
  }

  internal protected void OpenAutomationExecute(object parameter)
  {
    // Needs a non-null SelectedItem. The designer is opened by the string form of its Id.
    this.mDesignerIndexService.OpenDesigner(this.SelectedItem.Id.ToString(), true);
  }

  internal protected void ExpandThisExecute(object parameter)
  {
    this.ExpandOrCollapseItem(this.SelectedItem, true);
  }

  internal protected void CollapseThisExecute(object parameter)
  {
    this.ExpandOrCollapseItem(this.SelectedItem, false);
  }

  /// <summary>
  /// Expand all and collapse all act only on the first root. With no roots, ElementAtOrDefault
  /// gives null and ExpandOrCollapseItem returns.
  /// </summary>
  internal protected void ExpandAllExecute(object parameter)
  {
    this.ExpandOrCollapseItem(this.mTestExplorerService.Model.Items.ElementAtOrDefault(0), true);
  }

  internal protected void CollapseAllExecute(object parameter)
  {
    this.ExpandOrCollapseItem(this.mTestExplorerService.Model.Items.ElementAtOrDefault(0), false);
  }

  /// <summary>
  /// Sets the flag on every descendant that has children and then on the parent itself. Leaf nodes
  /// are left unchanged. A parent with no children returns early and is not toggled.
  /// </summary>
  private void ExpandOrCollapseItem(TestExplorerItemModel parent, bool isExpanded)
  {
    if (parent == null || parent.Items.Count == 0)
    {
      return;
    }
    parent.Items
      .Flatten(i => i.Items)
      .ForEach(item =>
      {
        if (!item.Items.Any())
        {
          return;
        }
        item.IsExpanded = isExpanded;
      });

    parent.IsExpanded = isExpanded;
  }

  internal protected bool ExpandCollapseThisCanExecute(object parameter)
  {
    return this.ExpandCollapseThisVisibility == Visibility.Visible;
  }

  /// <summary>
  /// Accepts null, which clears the selection and the old item's IsSelected flag; a model item; or
  /// a tree view's routed change args, whose NewValue becomes the selection, or null if it is not a
  /// model. Any other type throws.
  /// </summary>
  internal protected void SelectedItemChangedExecute(object parameter)
  {
    if (parameter == null)
    {
      if (this.SelectedItem != null)
      {
        this.SelectedItem.IsSelected = false;
      }
      this.SelectedItem = null;
      return;
    }

    if (parameter is TestExplorerItemModel item)
    {
      this.SelectedItem = item;
    }
    else if (parameter is RoutedPropertyChangedEventArgs<object> routedEventArgs)
    {
      this.SelectedItem = routedEventArgs.NewValue as TestExplorerItemModel;
    }
    else
    {
      throw new ArgumentException($"{nameof(parameter)} must be of {typeof(RoutedPropertyChangedEventArgs<object>)} type.");
    }
  }

  internal protected void DeleteTestCaseExecute(object parameter)
  {
    // Needs a selected item with a non-empty Id. Parent.Id is used next, so the item must also
    // have a parent.
    if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(this.SelectedItem.Id))
    {
      throw new ArgumentNullException(nameof(this.SelectedItem.Id));
    }

    // When the user declines, nothing is deleted and no state is updated.
    bool confirmed = this.mMessageService.ShowMessageConfirmation(DELETE_TEST_CASE);
    if (!confirmed)
    {
      return;
    }
    this.mTestExplorerService.DeleteTestCase(this.SelectedItem.Parent.Id, this.SelectedItem.Id);
    // After the delete, the item's own state, execution details across the tree and the designer's
    // dirty flag are all brought up to date.
    this.SelectedItem.UpdateState();
    this.RefreshProperties();
    this.UpdateDesignerModifiedState();
  }

  /// <summary>
  /// Accepts the model itself or a TestCase that is resolved to its model by TestCaseId. When
  /// neither yields a TestCaseItemModel, an ArgumentException is thrown. Debugging, by contrast,
  /// always uses SelectedItem.
  /// </summary>
  internal protected void RunTestCaseExecute(object parameter)
  {
    TestCaseItemModel testCaseModel = null;
    if (parameter is TestCaseItemModel itemModel)
    {
      testCaseModel = itemModel;
    }
    else if (parameter is TestCase testCase)
    {
      testCaseModel = this.mTestExplorerService.GetItem(testCase.TestCaseId) as TestCaseItemModel;
    }

    if (testCaseModel == null)
    {
      throw new ArgumentException($"{nameof(parameter)} must be of {typeof(TestCaseItemModel)} or {typeof(TestCase)} type.");
    }

    this.InternalRunTestCase(testCaseModel, attachDebugger: false);
  }


  internal protected void DebugTestCaseExecute(object parameter)
  {
    if (this.SelectedItem is not TestCaseItemModel testCaseModel)
    {
      return;
    }

    this.InternalRunTestCase(testCaseModel, attachDebugger: true);
  }

  internal protected void RunAllTestCasesExecute(object parameter)
  {
    this.InternalRunAllTestCases(false);
  }

  internal protected void DebugAllTestCasesExecute(object parameter)
  {
    this.InternalRunAllTestCases(true);
  }

  internal protected void StopRunExecute(object parameter)
  {
    // Asks the runtime service to stop the current run; `true` is passed through as the service
    // defines it.
    this.mTestExplorerRuntimeService.StopRun(true);
  }

  internal protected bool RunAllTestCasesCanExecute(object arg)
  {
    // A null runtime service makes `null == false` evaluate false, so run-all is disabled.
    // Debug-all checks visibility only.
    return this.mTestExplorerRuntimeService?.IsRunning == false && this.RunAllTestCasesVisibility == Visibility.Visible;
  }

  internal protected bool DebugAllTestCasesCanExecute(object arg)
  {
    return this.RunAllTestCasesVisibility == Visibility.Visible;
  }

  /// <summary>
  /// A test case is saved only when it is modified, under its parent's Id. An automation goes
  /// through SaveAutomationIfModified. Any other node saves each modified automation beneath it.
  /// The success notification is shown even when nothing needed saving. SaveModelCanExecute keeps
  /// SelectedItem non-null for this command.
  /// </summary>
  internal protected void SaveModelExecute(object parameter)
  {
    if (this.SelectedItem is TestCaseItemModel testCaseItemModel)
    {
      if (testCaseItemModel.IsModified)
      {
        this.mTestCaseManager.SaveTestCase(testCaseItemModel.Parent.Id, testCaseItemModel.TestCase);
        this.SelectedItem.IsModified = false;
        this.SelectedItem.UpdateState();
      }
    }
    else if (this.SelectedItem is AutomationItemModel automationItemModel)
    {
      this.SaveAutomationIfModified(automationItemModel);
    }
    else
    {
      this.SelectedItem.Items.Flatten(x => x.Items).OfType<AutomationItemModel>()
        .ForEach(this.SaveAutomationIfModified);
    }

    this.UpdateDesignerModifiedState();
    this.mNotificationMessageService.ShowNotification("Save successful.");
  }

  internal protected bool SaveModelCanExecute(object arg)
  {
    return this.SelectedItem != null;
  }

  internal protected bool RunTestCaseCanExecute(object parameter)
  {
    // Checks only the shell state. DebugTestCaseCanExecute also requires a test case to be
    // selected, through RunTestCaseVisibility.
    return this.StateChangeService?.State == ShellState.Idle;
  }

  internal protected bool DebugTestCaseCanExecute(object arg)
  {
    return this.RunTestCaseVisibility == Visibility.Visible;
  }

  internal protected bool SaveAllTestsCanExecute(object args)
  {
    return this.StateChangeService?.State == ShellState.Idle;
  }

  internal protected void ShowDetailsExecute(object parameter)
  {
    this.TestCaseDetailsVisibility = Visibility.Visible;
  }

  internal protected void HideDetailsExecute(object parameter)
  {
    this.TestCaseDetailsVisibility = Visibility.Collapsed;
  }

  internal protected bool DeleteTestCaseCanExecute(object arg)
  {
    return this.DeleteTestCaseVisibility == Visibility.Visible;
  }

  internal protected void CancelChangesExecute(object parameter)
  {
    // The selection is copied first, so every later step acts on the item that was selected when
    // the command ran. Folders and null selections are ignored, and a declined confirmation
    // returns before any flag changes.
    var selectedItem = this.SelectedItem;
    if (selectedItem is AutomationItemModel automationItemModel)
    {
      if (!CancelChangesForAutomation(automationItemModel))
      {
        return;
      }
    }
    else if (selectedItem is TestCaseItemModel testCaseItemModel)
    {
      if (!CancelChangesForTestCase(testCaseItemModel))
      {
        return;
      }
    }
    else
    {
      return;
    }

    // Raised with the Save action. This view model's own TestExplorerItemsChanged handler reacts
    // only to Rename.
    this.mTestExplorerIndexService.NotifyTestExplorerItemsChanged(NotifyItemsChangedAction.Save);
    // The flag is cleared even when the item was deleted from its parent in the previous step.
    selectedItem.IsModified = false;
    selectedItem.UpdateState();
    this.UpdateDesignerModifiedState();
    this.RaisePropertyChanged(nameof(this.SelectedItem));
  }

  internal protected bool CancelChangesCanExecute(object arg)
  {
    if (this.SelectedItem == null)
    {
      return false;
    }
    return this.SelectedItem.IsModified;
  }

  internal protected bool StopRunCanExecute(object arg)
  {
    return this.StopVisibility == Visibility.Visible;
  }

  /// <summary>
  /// Names are compared without regard to case. Example: a saved "Login" with id A blocks "login"
  /// with id B and shows an error. The same case renamed, still id A, passes because the match is
  /// itself.
  /// </summary>
  internal protected bool Validate(global::RaltaRix.Design.ComponentIdentity automationId, TestCase testCase)
  {
    if (IsTestCaseNameUnique(automationId, testCase))
    {
      return true;
    }
    var message = "Test case name '" + testCase.TestCaseName + "' already exists.";
    this.mMessageService.ShowError(message);
    return false;
  }

  internal protected void SaveAllTestsExecute(object parameter)
  {
    this.SaveAll();
    this.UpdateDesignerModifiedState();
    this.mNotificationMessageService.ShowNotification("Save successful.");
  }

  /// <summary>
  /// Walks every node under all roots and saves each modified automation.
  /// </summary>
  internal protected void SaveAll()
  {
    this.mTestExplorerService.Model.Items.Flatten(x => x.Items).OfType<AutomationItemModel>()
      .ForEach(this.SaveAutomationIfModified);
  }

  internal protected bool RenameCanExecute(object parameter)
  {
    return parameter is TestCaseItemModel;
  }

  internal protected void RenameExecute(object parameter)
  {
    // Any parameter that is not a test case throws. Unchanged names return without touching the
    // parent.
    if (parameter is not TestCaseItemModel testCaseModel)
    {
      throw new ArgumentException($"Expected argument of {typeof(TestCaseItemModel)} type.");
    }
    if (testCaseModel.TestCase.TestCaseName == testCaseModel.Name)
    {
      return;
    }

    testCaseModel.TestCase.TestCaseName = testCaseModel.Name;

    // The parent must be an AutomationItemModel or the cast throws. The renamed entry is then
    // passed to the parent's Items.Update.
    var parentModel = (AutomationItemModel)testCaseModel.Parent;
    parentModel.Items.Update(testCaseModel);
  }

  protected override void UpdateVisibility()
  {
    // DebuggerVisibility is defined in the base view model. TestCaseViewVisibility is raised by
    // the SelectedItem setter instead.
    this.RaisePropertyChanged(nameof(this.AddTestCaseVisibility));
    this.RaisePropertyChanged(nameof(this.OpenAutomationVisibility));
    this.RaisePropertyChanged(nameof(this.RunTestCaseVisibility));
    this.RaisePropertyChanged(nameof(this.RunAllTestCasesVisibility));
    this.RaisePropertyChanged(nameof(this.DeleteTestCaseVisibility));
    this.RaisePropertyChanged(nameof(this.SaveVisibility));
    this.RaisePropertyChanged(nameof(this.TestCaseDetailsButtonVisibility));
    this.RaisePropertyChanged(nameof(this.StopVisibility));
    this.RaisePropertyChanged(nameof(this.DebuggerVisibility));
  }

  internal protected void SelectEnvironmentExecute(object parameters)
  {
    // The parameter must be a Func<Rect> that supplies the dialog's anchor.
    if (parameters is not Func<Rect>)
    {
      throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameters));
    }

    var getPositionFunc = parameters as Func<Rect>;

    var rect = getPositionFunc();
    // The dialog is placed at the anchor's bottom-right corner, truncated to whole pixels. For
    // example, a Rect at (10.7, 20) sized 100 by 30 gives Right 110.7 and Bottom 50, so the dialog
    // opens at (110, 50). The returned name becomes ActiveEnvironmentName.
    this.ActiveEnvironmentName = this.mEnvironmentSelectionService.ShowEnvironmentSelectionDialog((int)rect.Right, (int)rect.Bottom);
  }

  private void InternalRunTestCase(TestCaseItemModel testCaseModel, bool attachDebugger)
  {
    // The parent must be an AutomationItemModel. Its whole TestCaseSet is passed alongside the
    // single TestCase.
    var parentModel = (AutomationItemModel)testCaseModel.Parent;
    // The status is reset before the run so the earlier result does not show while the new one is
    // pending.
    testCaseModel.ExecutionStatus = ExecutionStatus.NotStarted;

    this.mTestExplorerRuntimeService.RunTestCase(testCaseModel.TestCase, parentModel.TestCaseSet, attachDebugger);
  }

  /// <summary>
  /// Does nothing when nothing is selected. A selected automation contributes its own set. Any
  /// other node contributes the sets of all automations beneath it, which can be an empty list that
  /// is still passed to the runtime.
  /// </summary>
  private void InternalRunAllTestCases(bool attachDebugger)
  {
    if (this.SelectedItem == null)
    {
      return;
    }

    var testCaseSets = new List<AutomationTestCaseSet>();

    if (this.SelectedItem is AutomationItemModel automationItemModel)
    {
      testCaseSets.Add(automationItemModel.TestCaseSet);
    }
    else
    {
      //Get all the automation test case sets recursively
      testCaseSets.AddRange(this.SelectedItem.Items.Flatten(i => i.Items).OfType<AutomationItemModel>()
        .Select(a => a.TestCaseSet));
    }

    //Mark all the test cases as queued to run
    this.SelectedItem.Items.Flatten(i => i.Items).OfType<TestCaseItemModel>()
      .ForEach(
        testCase =>
        {
          // Every test case under the selection is queued and reset before the run starts.
          testCase.ExecutionState = ExecutionState.Queued;
          testCase.ExecutionStatus = ExecutionStatus.NotStarted;
        });

    this.SelectedItem.Items.Flatten(i => i.Items).OfType<AutomationItemModel>()
      .ForEach(
        automation =>
        {
          // Execution details are recomputed for automations below the selection and pushed up to
          // their ancestors.
          automation.UpdateExecutionDetails();
          this.UpdateParentExecutionState(automation);
        });

    this.mTestExplorerRuntimeService.RunTestCases(testCaseSets, attachDebugger);
  }

  private void ShowItems(TestExplorerItemModel item, bool expandItems)
  {
    if (item == null)
    {
      return;
    }

    item.IsVisible = true;
    // A node is expanded only when asked and when it has children, so leaves are never marked
    // expanded.
    item.IsExpanded = expandItems && item.Items.Any();

    item.Items.ForEach(i => this.ShowItems(i, expandItems));
  }

  /// <summary>
  /// Each node refreshes and then recomputes its ancestors, so an ancestor is recomputed once per
  /// descendant. The last pass, reached from the deepest nodes, gives the final values.
  /// </summary>
  private void RefreshProperties()
  {
    this.mTestExplorerService.Model.Items
      .Flatten(i => i.Items)
      .ForEach(t =>
      {
        t.RefreshProperties();
        this.UpdateParentExecutionState(t);
      });
  }

  /// <summary>
  /// Depth-first search with a case-insensitive substring match on Name. A matching node is
  /// counted, remembered and shown with its whole subtree expanded, and nothing below it is
  /// searched or counted. Example: Folder1 &gt; Automation1 &gt; "Test case1" with the text "case1"
  /// gives one match; Automation1 and Folder1 become visible and expanded, and a sibling
  /// Automation2 is hidden.
  /// </summary>
  private bool FilterItems(TestExplorerItemModel item)
  {
    var isMatch = item.Name != null && item.Name.Contains(this.SearchText, StringComparison.OrdinalIgnoreCase);
    if (isMatch)
    {
      this.mFoundTypeItemsCount++;
      this.mFoundTypeItem = item;
      this.ShowItems(item, true);
      return true;
    }

    var subMatch = false;
    // The non-short-circuit `|` makes every child get filtered, and so hidden or shown, even after
    // an earlier sibling has matched.
    item.Items.ForEach(i => subMatch = this.FilterItems(i) | subMatch);
    isMatch = subMatch;
    if (isMatch)
    {
      item.IsExpanded = true;
    }

    item.IsVisible = isMatch;
    return isMatch;
  }

  /// <summary>
  /// Throws when the automation is not found. Otherwise it expands the automation and its
  /// ancestors, opens the details panel, refreshes execution details, and marks the designer dirty.
  /// </summary>
  private void TestExplorerService_TestCaseAdded(object sender, TestCaseEventArgs e)
  {
    TestExplorerItemModel item = this.mTestExplorerService.GetItem(e.AutomationId);
    if (item == null)
    {
      throw new ApplicationException($"Failed to retrieve Automation model {e.AutomationId}.");
    }
    this.Expand(item, true);
    this.TestCaseDetailsVisibility = Visibility.Visible;
    this.RefreshProperties();
    item.UpdateState();
    this.UpdateDesignerModifiedState();
  }

  private void TestExplorerService_TestCaseRemoved(object sender, TestCaseEventArgs e)
  {
    // Looked up only to confirm that the automation still exists.
    TestExplorerItemModel item = this.mTestExplorerService.GetItem(e.AutomationId);
    if (item == null)
    {
      throw new ApplicationException($"Failed to retrieve Automation model {e.AutomationId}.");
    }
    this.RefreshProperties();
  }

  /// <summary>
  /// Recurses to the root first, so ancestors are expanded before the item itself. A null item ends
  /// the recursion.
  /// </summary>
  private void Expand(TestExplorerItemModel item, bool expandParent)
  {
    if (item == null)
    {
      return;
    }
    if (expandParent)
    {
      this.Expand(item.Parent, expandParent);
    }
    item.IsExpanded = true;
  }

  private void TestExplorerRuntimeService_TestCaseRunStarted(object sender, TestCaseEventArgs e)
  {
    // Unknown test case ids are ignored. For a known one, the model's current status is copied
    // onto its TestCase when the run starts.
    var testCaseModel = this.mTestExplorerService.GetItem(e.TestCase.TestCaseId) as TestCaseItemModel;
    if (testCaseModel == null)
    {
      return;
    }
    testCaseModel.ExecutionState = ExecutionState.Running;
    testCaseModel.TestCase.ExecutionStatus = testCaseModel.ExecutionStatus;
    this.UpdateVisibility();
  }

  private void TestExplorerRuntimeService_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
  {
    this.UpdateVisibility();
  }

  private void TestExplorerRuntimeService_TestCaseRunSkipped(object sender, TestCaseRunSkippedEventArgs e)
  {
    this.UpdateVisibility();
  }

  private void TestExplorerRuntimeService_AutomationTestRunStarted(object sender, AutomationTestEventArgs e)
  {
    // Only AutomationItemModel nodes are updated: Running on start and Undetermined on completion,
    // each pushed up to the ancestors.
    var item = this.mTestExplorerService.GetItem(e.AutomationId);
    if (item is not AutomationItemModel)
    {
      return;
    }
    item.ExecutionState = ExecutionState.Running;
    this.UpdateParentExecutionState(item);
  }

  private void TestExplorerRuntimeService_AutomationTestRunCompleted(object sender, AutomationTestRunEventArgs e)
  {
    var item = this.mTestExplorerService.GetItem(e.AutomationTestRun.AutomationId);
    if (item is not AutomationItemModel)
    {
      return;
    }
    item.ExecutionState = ExecutionState.Undetermined;
    this.UpdateParentExecutionState(item);
  }

  private void TestExplorerRuntimeService_RuntimeStarted(object sender, EventArgs e)
  {
    // Running state changes StopVisibility and related bindings, so the visibilities are raised
    // again.
    this.IsRuntimeRunning = true;
    this.UpdateVisibility();
  }

  private void TestExplorerRuntimeService_RuntimeStopped(object sender, EventArgs e)
  {
    this.IsRuntimeRunning = false;
    this.UpdateVisibility();
  }

  /// <summary>
  /// The selection is replaced even when the item is not a test case. Only a test case is brought
  /// into view and selected, and here its ResultsViewActivated is cleared, while the results-view
  /// handler below sets it.
  /// </summary>
  private void TestExplorerIndexService_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
  {
    this.SelectedItem = this.mTestExplorerService.GetItem(e.Id);

    if (this.SelectedItem is not TestCaseItemModel testCaseItem)
    {
      return;
    }

    this.Expand(testCaseItem, expandParent: true);
    testCaseItem.IsSelected = true;
    testCaseItem.ResultsViewActivated = false;
  }

  private void TestExplorerIndexService_TestCaseResultsViewActivated(object sender, ItemSelectionChangedEventArgs e)
  {
    this.SelectedItem = this.mTestExplorerService.GetItem(e.Id);

    if (this.SelectedItem is not TestCaseItemModel testCaseItem)
    {
      return;
    }

    this.Expand(testCaseItem, expandParent: true);
    testCaseItem.IsSelected = true;
    testCaseItem.ResultsViewActivated = true;
  }

  /// <summary>
  /// No saved set, or no name match, means the name is unique. The first case-insensitive match
  /// decides: it is unique only when it has the same id as the case being checked.
  /// </summary>
  private bool IsTestCaseNameUnique(global::RaltaRix.Design.ComponentIdentity automationId, TestCase testCase)
  {
    var testCaseSet = this.mTestExplorerService.GetTestCaseSet(automationId);
    if (testCaseSet == null)
    {
      return true;
    }

    var _case = testCaseSet?.TestCases?.FirstOrDefault(t => string.Equals(t.TestCaseName, testCase.TestCaseName, StringComparison.OrdinalIgnoreCase));
    if (_case == null)
    {
      return true;
    }
    return _case.TestCaseId == testCase.TestCaseId;
  }

  private void TestExplorerIndexService_TestExplorerItemsChanged(object sender, TestExplorerItemsChangedEventArgs e)
  {
    // Only renames trigger a refresh; other actions, such as the Save raised by
    // CancelChangesExecute, are ignored here.
    if (e.Action == NotifyItemsChangedAction.Rename)
    {
      this.RefreshProperties();
    }
  }

  /// <summary>
  /// Walks every ancestor up to the root, recomputing execution details bottom-up. For test case
  /// &gt; automation &gt; folder &gt; root, the automation, the folder and the root are updated in
  /// that order.
  /// </summary>
  private void UpdateParentExecutionState(TestExplorerItemModel item)
  {
    if (item.Parent == null || item.Parent.Items.Count == 0)
    {
      return;
    }

    var parent = item.Parent;
    while (parent != null)
    {
      parent.UpdateExecutionDetails();
      parent = parent.Parent;
    }
  }

  /// <summary>
  /// Unmodified automations are skipped. The whole TestCaseSet is saved under the automation's Id,
  /// and then the modified flags are cleared on its direct children and on the automation.
  /// </summary>
  private void SaveAutomationIfModified(AutomationItemModel automationModel)
  {
    if (!automationModel.IsModified)
    {
      return;
    }

    this.mTestCaseManager.SaveAutomation(automationModel.Id, automationModel.TestCaseSet);
    automationModel.Items.ForEach(x => x.IsModified = false);
    automationModel.IsModified = false;
  }

  private void DesignerIndexService_DesignerSaving(object sender, FileInformationEventArgs e)
  {
    // Only C# code designers whose file type is Automation continue, so saving such a file also
    // saves every modified automation's test cases.
    if (e.FileInfo.Type != DesignerType.CSharpCode)
    {
      return;
    }
    if (this.mFileSupportService.GetFileType(e.FileInfo.Path) != Core.KnownFileType.Automation)
    {
      return;
    }

    this.SaveAll();

  }

  private void UpdateDesignerModifiedState()
  {
    // Any modified node anywhere marks this panel's designer dirty. Otherwise SaveDesigner is
    // called for the same id.
    var haveModified = this.mTestExplorerService.Model.Items.Flatten(i => i.Items).Any(t => t.IsModified);
    if (haveModified)
    {
      this.mDesignerIndexService.SetDesignerDirty(this.Id);
    }
    else
    {
      this.mDesignerIndexService.SaveDesigner(this.Id);
    }
  }

  private bool CancelChangesForAutomation(AutomationItemModel automationItemModel)
  {
    // The template's {0} is later filled with test case names, one per line.
    var confirmationMessage = CANCEL_CHANGES_AUTOMATION_WITH_NEW_ITEMS_CONFIRMATION_MESSAGE
     + "\n\n"
     + "{0}"
     + "\n\n"
     + CONFIRMATION_MESSAGE;

    var savedTestCaseSet = this.mTestCaseManager.GetTestCaseSet(automationItemModel.Id);
    // With no saved set, every direct child is listed, and a confirmed cancel deletes the
    // automation's entire test case set.
    if (savedTestCaseSet == null)
    {
      confirmationMessage = string.Format(confirmationMessage, string.Join(Environment.NewLine, automationItemModel.Items.Select(t => t.Name)));
      var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
      if (!cancelDeletion)
      {
        return false;
      }

      this.mTestExplorerService.DeleteTestCaseSet(automationItemModel.Id);
      return true;
    }

    // A test case counts as new when it is modified and its id is missing from the saved set.
    // Example: saved {A, B} with children A (modified), B and C (modified) gives [C]; on
    // confirmation C is deleted, A is restored below and B is left alone.
    var newTestCases = automationItemModel.Items.OfType<TestCaseItemModel>().Where(t => t.IsModified && !savedTestCaseSet.TestCases.Any(s => t.TestCase.TestCaseId == s.TestCaseId)).ToList();
    if (newTestCases.Any())
    {
      confirmationMessage = string.Format(confirmationMessage, string.Join(Environment.NewLine, newTestCases.Select(t => t.Name)));
      var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
      if (!cancelDeletion)
      {
        return false;
      }

      newTestCases.ForEach(testCaseToRemove => this.mTestExplorerService.DeleteTestCase(automationItemModel.Id, testCaseToRemove.Id));
    }
    else
    {
      // Without new test cases, the plain message is shown with no list.
      confirmationMessage = CANCEL_CHANGES_AUTOMATION_CONFIRMATION_MESSAGE
       + "\n\n"
       + CONFIRMATION_MESSAGE;
      var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
      if (!cancelDeletion)
      {
        return false;
      }
    }

    // Reads SelectedItem, which is the automation passed in when reached from
    // CancelChangesExecute. New test cases are excluded because they were just deleted.
    var modifiedItems = this.SelectedItem.Items.OfType<TestCaseItemModel>()
      .Where(t => t.IsModified).Except(newTestCases);

    foreach (var validTestCaseItemModel in modifiedItems)
    {
      var savedTestCase = savedTestCaseSet.TestCases.FirstOrDefault(t => t.TestCaseId == validTestCaseItemModel.Id);
      // Each remaining modified test case gets its saved TestCase, name and a cleared flag. A
      // modified one with no saved match is left as it is.
      if (savedTestCase != null)
      {
        validTestCaseItemModel.TestCase = savedTestCase;
        validTestCaseItemModel.IsModified = false;
        validTestCaseItemModel.Name = savedTestCase.TestCaseName;
      }
    }

    // The automation then points back to the saved set, dropping the unsaved one.
    automationItemModel.TestCaseSet = savedTestCaseSet;
    return true;
  }

  private bool CancelChangesForTestCase(TestCaseItemModel testCaseItemModel)
  {
    // A test case without an automation parent that contains it returns false, which skips all the
    // post-cancel updates.
    if (testCaseItemModel.Parent is not AutomationItemModel parent || !parent.Items.Contains(testCaseItemModel))
    {
      return false;
    }

    var testCaseSet = this.mTestCaseManager.GetTestCaseSet(parent.Id);
    string confirmationMessage;

    // With no saved set for the automation, the test case was never saved, so a confirmed cancel
    // deletes it.
    if (testCaseSet == null)
    {
      confirmationMessage = CANCEL_CHANGES_TEST_CASE_CONFIRMATION_MESSAGE;
      var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
      if (!cancelDeletion)
      {
        return false;
      }
      this.mTestExplorerService.DeleteTestCase(parent.Id, testCaseItemModel.Id);
    }
    else
    {
      // True when the saved set already holds this id. The unsaved edits are then reset rather
      // than the test case being deleted.
      var isModified = testCaseSet.TestCases.Any(t => t.TestCaseId == testCaseItemModel.Id);
      if (isModified)
      {
        confirmationMessage = "This action deletes all unsaved data for the test case" + Environment.NewLine
          + Environment.NewLine +
          CONFIRMATION_MESSAGE;
        var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
        if (!cancelDeletion)
        {
          return false;
        }
        this.mTestExplorerService.ResetTestCase(parent.Id, testCaseItemModel.Id);
      }
      else
      {
        confirmationMessage = CANCEL_CHANGES_TEST_CASE_CONFIRMATION_MESSAGE;
        var cancelDeletion = this.mMessageService.ShowMessageConfirmation(confirmationMessage);
        if (!cancelDeletion)
        {
          return false;
        }

        this.mTestExplorerService.DeleteTestCase(parent.Id, testCaseItemModel.Id);
      }
    }

    return true;
  }

  private void OnActiveEnvironmentChanged(object sender, EventArgs e)
  {
    // The name is read again from the service, whatever the event args carry.
    ActiveEnvironmentName = this.mEnvironmentSelectionService.GetActiveEnvironmentName();
  }
}
