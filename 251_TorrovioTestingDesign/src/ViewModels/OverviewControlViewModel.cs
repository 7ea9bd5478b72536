using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Represents an overview of the automation test contents.
    /// </summary>
    [Service(typeof(OverviewControlViewModel), ServiceType.Transient)]
    public class OverviewControlViewModel : BaseTestViewModel
    {
        /// <summary>
        /// Not readonly because Dispose clears it to mark the handler as removed.
        /// </summary>
        private ITestExplorerRuntimeService mTestExplorerRuntimeService;
        private TestExplorerItemModel mModel;
        private int? mTotalTestCases;
        private double? mSuccessRate;
        private double? mFailureRate;
        private double? mNotRunTestRate;
        private int? mIgnoredTestCases;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewControlViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public OverviewControlViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewControlViewModel"/> class.
        /// </summary>
        /// <remarks>This constructor is for the IoC only.</remarks>
        /// <param name="commandFactory">Command factory for user's commands.</param>
        /// <param name="testExplorerRuntimeService">Test explorer runtime service.</param>
        /// <param name="testExplorerIndexService">Singleton service used to share information about Test Explorer instances across the app.</param>
        /// <param name="designerIndexService">Designer index service for the active designer.</param>
        public OverviewControlViewModel(ICommandFactory commandFactory, ITestExplorerRuntimeService testExplorerRuntimeService,
            ITestExplorerIndexService testExplorerIndexService, IDesignerIndexService designerIndexService)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mTestExplorerRuntimeService = testExplorerRuntimeService;
            RefreshResultsCommand = commandFactory.CreateCommand(RefreshResultsExecute);
            // Removed in Dispose. Until then the runtime service keeps this instance alive.
            mTestExplorerRuntimeService.TestCaseRunCompleted += TestExplorerRuntimeService_TestCaseRunCompleted;
        }

        /// <summary>
        /// Gets or sets the test explorer model.
        /// </summary>
        public TestExplorerItemModel Model
        {
            get
            {
                return mModel;
            }

            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Gets the test explorer items.
        /// </summary>
        public IEnumerable<TestExplorerItemModel> Items => Model?.Items.Flatten(i => i.Items);

        /// <summary>
        /// Gets or sets the total number of test cases in an automation.
        /// </summary>
        public int? TotalTestCases
        {
            get
            {
                return mTotalTestCases;
            }

            set
            {
                mTotalTestCases = value;
                RaisePropertyChanged(nameof(TotalTestCases));
            }
        }

        /// <summary>
        /// Gets or sets the success rate value.
        /// </summary>
        public double? SuccessRate
        {
            get
            {
                return mSuccessRate;
            }

            set
            {
                mSuccessRate = value;
                RaisePropertyChanged(nameof(SuccessRate));
            }
        }

        /// <summary>
        /// Gets or sets the failure rate value.
        /// </summary>
        public double? FailureRate
        {
            get
            {
                return mFailureRate;
            }

            set
            {
                mFailureRate = value;
                RaisePropertyChanged(nameof(FailureRate));
            }
        }

        /// <summary>
        /// Gets or sets the not run tests rate value.
        /// </summary>
        public double? NotRunTestRate
        {
            get
            {
                return mNotRunTestRate;
            }

            set
            {
                mNotRunTestRate = value;
                RaisePropertyChanged(nameof(NotRunTestRate));
            }
        }

        /// <summary>
        /// Gets or sets the number of ignored test cases.
        /// </summary>
        public int? IgnoredTestCases
        {
            get
            {
                return mIgnoredTestCases;
            }

            set
            {
                mIgnoredTestCases = value;
                RaisePropertyChanged(nameof(IgnoredTestCases));
            }
        }

        /// <summary>
        /// Refresh the results command.
        /// </summary>
        public ICommand RefreshResultsCommand { get; set; }

        /// <inheritdoc/>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            // Only Add, Remove and Reset recompute the summary. Any other action leaves it
            // unchanged.
            switch (action)
            {
                case NotifyItemsChangedAction.Add:
                case NotifyItemsChangedAction.Remove:
                case NotifyItemsChangedAction.Reset:
                    RefreshResults();
                    break;
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The runtime handler is removed first, then the base class drops the index
            // subscription. The null check makes a second Dispose harmless.
            if (mTestExplorerRuntimeService != null)
            {
                mTestExplorerRuntimeService.TestCaseRunCompleted -= TestExplorerRuntimeService_TestCaseRunCompleted;
                mTestExplorerRuntimeService = null;
            }

            base.Dispose();
        }

        /// <inheritdoc/>
        protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel itemModel)
        {
            // Model must be set before RefreshResults reads it. Items is raised separately because
            // the Model setter does not notify it.
            Model = itemModel;
            RefreshResults();
            RaisePropertyChanged(nameof(Items));
            return Model;
        }

        /// <summary>
        /// Refresh the test results.
        /// </summary>
        protected internal void RefreshResults()
        {
            // Before initialization there is nothing to summarise, and the previous values stay.
            if (Model == null)
            {
                return;
            }

            // With no test cases, every figure is null. This keeps "no test cases" distinct from
            // "all ignored", which gives zero rates below.
            if (!Model.Items.Flatten(i => i.Items).Any(t => t is TestCaseItemModel))
            {
                TotalTestCases = IgnoredTestCases = null;
                NotRunTestRate = FailureRate = SuccessRate = null;
                return;
            }

            // Only TestCaseItemModel entries from the whole flattened tree are counted; other item
            // kinds are skipped.
            var testCases = Model.Items.Flatten(i => i.Items)
                .Where(t => t is TestCaseItemModel)
                .Select(t => (TestCaseItemModel)t)
                .ToList();

            TotalTestCases = testCases.Count;
            // Ignored test cases still count towards TotalTestCases.
            IgnoredTestCases = testCases.Count(t => t.TestCase.IgnoreResults);
            // The rates use only non-ignored cases as the denominator. For example, 10 cases with
            // 2 ignored gives 8.
            int? notIgnoredTestsCount = testCases.Count - IgnoredTestCases;

            // When every case is ignored, the rates are set to 0. Dividing 0.0 by 0 here would
            // give NaN.
            if (notIgnoredTestsCount == 0)
            {
                NotRunTestRate = FailureRate = SuccessRate = 0;
                return;
            }

            // Example with 8 non-ignored cases, 6 passed, 1 failed and 1 not run: 75, 12.5 and
            // 12.5. Statuses other than Passed, Failed and None are not counted, so the three
            // rates can sum to less than 100.
            SuccessRate = GetSuccessRate(testCases, notIgnoredTestsCount);
            FailureRate = GetFailureRate(testCases, notIgnoredTestsCount);
            NotRunTestRate = GetNotRunRate(testCases, notIgnoredTestsCount);
        }

        /// <summary>
        /// RefreshResultsCommand execute.
        /// </summary>
        /// <param name="parameter">parameter.</param>
        protected internal void RefreshResultsExecute(object parameter)
        {
            RefreshResults();
        }

        /// <summary>
        /// Event handler executed when a test case run is completed.
        /// </summary>
        private void TestExplorerRuntimeService_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
        {
            // Every completed run recomputes the whole summary. Before Initialize this returns
            // early because Model is null.
            RefreshResults();
        }

        /// <summary>
        /// Gets a success rate.
        /// </summary>
        /// <param name="testCases">Test cases collection.</param>
        /// <param name="notIgnoredTestsCount">Number of test cases that ignore results is false.</param>
        /// <returns>The success rate.</returns>
        private double? GetSuccessRate(ICollection<TestCaseItemModel> testCases, int? notIgnoredTestsCount)
        {
            // Ignored cases are excluded from the count so it matches the non-ignored denominator.
            var passed = testCases.Count(t => t.ExecutionStatus == ExecutionStatus.Pass && !t.TestCase.IgnoreResults);
            // The double cast avoids integer division. The result is a percentage from 0 to 100.
            return ((double)passed / notIgnoredTestsCount) * 100;
        }

        /// <summary>
        /// Gets a failure rate.
        /// </summary>
        /// <param name="testCases">Test cases collection.</param>
        /// <param name="notIgnoredTestsCount">Number of test cases that ignore results is false.</param>
        /// <returns>The failure rate.</returns>
        private double? GetFailureRate(ICollection<TestCaseItemModel> testCases, int? notIgnoredTestsCount)
        {
            var failed = testCases.Count(t => t.ExecutionStatus == ExecutionStatus.Fail && !t.TestCase.IgnoreResults);
            return ((double)failed / notIgnoredTestsCount) * 100;
        }

        /// <summary>
        /// Gets a not run status rate.
        /// </summary>
        /// <param name="testCases">Test cases collection.</param>
        /// <param name="notIgnoredTestsCount">Number of test cases that ignore results is false.</param>
        /// <returns>The not run status rate.</returns>
        private double? GetNotRunRate(ICollection<TestCaseItemModel> testCases, int? notIgnoredTestsCount)
        {
            var notRun = testCases.Count(t => t.ExecutionStatus == ExecutionStatus.NotStarted && !t.TestCase.IgnoreResults);
            return ((double)notRun / notIgnoredTestsCount) * 100;
        }
    }
}
