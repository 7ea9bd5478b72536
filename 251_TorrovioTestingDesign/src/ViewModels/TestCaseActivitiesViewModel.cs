/*
 * Shows up to four recent runs of one test case for the test explorer designer. InitializeData
 * takes a TestCaseItemModel, stores it as Model and refills Results from the result manager.
 * Afterwards the view model listens to the explorer index service and puts each new run of the
 * same test case at the top of Results. A second constructor with no services fills Results with
 * sample runs. Dispose stops listening.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels;

///<inheritdoc />
[Service(typeof(TestCaseActivitiesViewModel), ServiceType.Transient, SupportedContainers.Design)]
public class TestCaseActivitiesViewModel : BaseTestViewModel
{
  /// <summary>
  /// Limit on the size of Results, kept both when loading stored runs and when live runs arrive.
  /// </summary>
  private const int MAX_DISPLAY_RESULTS = 4;

  private TestCaseItemModel mModel;
  private ITestCaseResultManager mTestCaseResultManager;
  private ITestExplorerIndexService mTestExplorerIndexService;

  /// <summary>
  ///  Creates an Instance of the Test Case Activities View Model
  /// </summary>
  [ExcludeFromCodeCoverage]
  public TestCaseActivitiesViewModel()
  {
    #region Data

    // Sample data only: this constructor has no services, so nothing else ever adds to or changes
    // Results.
    Results.Add(new TestCaseRun { TestResult = TestResult.Success, StartTime = DateTime.Now, ExecutionTime = TimeSpan.MinValue});
    Results.Add(new TestCaseRun { TestResult = TestResult.Failure, StartTime = DateTime.Now, ExecutionTime = TimeSpan.MinValue});
    Results.Add(new TestCaseRun { TestResult = TestResult.ExceptionThrown, StartTime = DateTime.Now, ExecutionTime = TimeSpan.MinValue});
    Results.Add(new TestCaseRun { TestResult = TestResult.Success, StartTime = DateTime.Now, ExecutionTime = TimeSpan.MinValue});

    RaisePropertyChanged(nameof(Results));
    RaisePropertyChanged(nameof(HasResults));

    #endregion
  }

  /// <summary>
  /// Creates an Instance of the Test Case Activities View Model
  /// </summary>
  public TestCaseActivitiesViewModel(ICommandFactory commandFactory, ITestCaseResultManager testCaseResultManager, ITestExplorerIndexService testExplorerIndexService, Studio.Shared.IDesignerIndexService designerIndexService)
    : base(commandFactory, designerIndexService, testExplorerIndexService)
  {
    mTestCaseResultManager = testCaseResultManager;

    mTestExplorerIndexService = testExplorerIndexService;
    // The service's event keeps a reference to this instance until Dispose removes the handler.
    mTestExplorerIndexService.TestCaseResultAdded += TestExplorerIndex_TestCaseResultAdded;
  }

  /// <summary>Gets the most recent results of the test case.</summary>
  public ObservableCollection<TestCaseRun> Results { get; } = new();

  /// <inheritdoc />
  public override void Dispose()
  {
    // The subscription is removed before the field is cleared, so no later event reaches a
    // disposed instance.
    mTestCaseResultManager = null;

    if (mTestExplorerIndexService != null)
    {
      mTestExplorerIndexService.TestCaseResultAdded -= TestExplorerIndex_TestCaseResultAdded;
      mTestExplorerIndexService = null;
    }
    base.Dispose();
  }

  /// <summary> Gets a value indicating whether this instance has results. </summary>
  public bool HasResults => Results.Count > 0;

  /// <summary>Gets or sets the model.</summary>
  public TestCaseItemModel Model
  {
    get { return mModel; }
    set
    {
      mModel = value;
      RaisePropertyChanged();
    }
  }

  private void TestExplorerIndex_TestCaseResultAdded(object sender, TestCaseRunEventArgs e)
  {
    // Invoke runs synchronously, so the thread raising the event waits until Results is updated on
    // the UI dispatcher.
    Application.Current.Dispatcher.Invoke(() =>
    {
      if (Model.TestCase.TestCaseId != e.TestCaseRun.TestCaseId)
      {
        return;
      }

      // Results is newest-first: with four shown, the oldest (last) entry is dropped, then the new
      // run goes in at index 0.
      if (Results.Count == MAX_DISPLAY_RESULTS)
      {
        Results.RemoveAt(Results.Count - 1);
      }
      Results.Insert(0, e.TestCaseRun);

      // HasResults is computed, so its change has to be announced by hand.
      RaisePropertyChanged(nameof(HasResults));
    });
  }

  private void LoadTestCaseResults()
  {
    // Cleared first so runs of an earlier model never mix with the new ones.
    Results.Clear();

    // A test case that has never run has no result set.
    TestCaseResultSet resultSet = mTestCaseResultManager.GetTestCaseResultSet(Model.TestCase.AutomationId, Model.TestCase.TestCaseId);
    // A missing set gives an empty loop; otherwise the first four runs are taken in the order the
    // set holds them.
    foreach (var result in resultSet?.TestCaseResults ?? Array.Empty<TestCaseRun>())
    {
      if (Results.Count == MAX_DISPLAY_RESULTS)
      {
        break;
      }
      Results.Add(result);
    }

    RaisePropertyChanged(nameof(HasResults));
  }

  /// <summary>Initializes the data.</summary>
  /// <param name="itemModel">The item model.</param>
  /// <returns></returns>
  protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel itemModel)
  {
    // Any other item type returns null and leaves Model and Results unchanged.
    if (itemModel is not TestCaseItemModel)
    {
      return null;
    }

    Model = (TestCaseItemModel) itemModel;
    // Model must be set first, because loading reads its TestCase identifiers.
    LoadTestCaseResults();

    return Model;
  }
}
