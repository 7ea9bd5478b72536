/*
 * Drives the designer's Insights tab by showing metrics computed for the selected component.
 * Initialize connects to the site's selection and tab services and builds list and single-value
 * metric models from the metric manager's calculators. A change of selection, or a switch to the
 * tab, runs UpdateMetrics. UpdateMetrics clears old values, shows only the calculators that apply,
 * and starts a computation. The results come back later through the MetricComputationEnded event,
 * which is matched on RunId and handed to the UI thread for ProcessMetrics. Each refresh rebuilds
 * the bound collection views and raises change notices for them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.RaltaRix;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Design;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof(InsightsViewModel), ServiceType.Transient, SupportedContainers.Winforms)]
    public class InsightsViewModel : DesignComponentChildViewModel
    {
	    private string mDateModified;
	    private CollectionViewSource mListMetrics;
        private CollectionViewSource mIndividualMetrics;
        private IAdapter mAdapter;
        private IComponent mSelectedComponent;
        
        /// <summary>
        /// Built once in InitializeModels and reused. Refreshes change these models in place and
        /// wrap them in new collections.
        /// </summary>
        protected internal List<ListMetricModel> ListMetricModels { get; } = [];

        protected internal List<MetricModel> IndividualMetricModels { get; } = [];

        /// <summary>
        /// Holds the metrics of the last accepted computation run.
        /// </summary>
        protected internal IEnumerable<MetricContainer> CurrentMetrics { get; set; } = [];


        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IProcessService mProcessService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ILogger mLogger;
        private readonly IXrayFileResolverService mXrayFileResolverService;
        /// <summary>
        /// Placeholder entry that is always added last to the single-value list. It is shown with
        /// "N/A" text when metrics cannot be computed.
        /// </summary>
        private readonly MetricModel mNotApplicableMetric = new MetricModel();

        private const string NOT_APPLICABLE = "N/A"; 
        private const string FILES_LOCATION_TITLE = "All files can be found at:";

	    /// <summary>
	    /// Fills both views with sample data for the designer. Services stay null, so no runtime
	    /// logic works on this instance.
	    /// </summary>
	    [ExcludeFromCodeCoverage] // only used in designer
        public InsightsViewModel()
        {
			List<MetricModel> values = new()
	        {
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" },
		        new MetricModel { Value = "metric" }
	        };

			var cvs = new CollectionViewSource { Source = new ObservableCollection<MetricModel>(values) };

	        ListMetricModel vals1 = new()
	        {
		        Title = "Xray Files", InnerListTitle = "Path:", XrayVisionFilesPath = "C:\\files", MetricsSource = cvs
	        };

	        ListMetricModel vals2 = new()
	        {
		        Description = "Description", Title = "Title", InnerListTitle = "InnerTitle", MetricsSource = cvs
	        };

	        List<ListMetricModel> metricValues = [vals1, vals2, vals2, vals2];
			this.ListMetricsSource = new ObservableCollection<ListMetricModel>(metricValues);
	        this.mListMetrics = new CollectionViewSource { Source = ListMetricsSource };


	        List<MetricModel> individualMetricValues = [
		        new MetricModel { Name = "metric1", Value = "value1" },
		        new MetricModel { Name = "metric2", Value = "value2"}];
	        this.IndividualMetricsSource = new ObservableCollection<MetricModel>(individualMetricValues);
	        this.mIndividualMetrics = new CollectionViewSource { Source = IndividualMetricsSource };
        }

	    public InsightsViewModel(IEventAggregator eventAggregator, ICommandFactory commandFactory, 
		    IComponentInfoService componentInfoService, IApplicationMetricManager applicationMetricManager,
		    ILogger logger, IUIThreadInvoker uiThreadInvoker, IProcessingIndicator processingIndicator,
		    IProcessService processService, IXrayFileResolverService xrayFileResolverService) : base(eventAggregator)
	    {
		    mComponentInfoService = componentInfoService;
		    mLogger = logger;
		    mUiThreadInvoker = uiThreadInvoker;
		    mProcessingIndicator = processingIndicator;
            mProcessService = processService;
            mXrayFileResolverService = xrayFileResolverService;
            ApplicationMetricManager = applicationMetricManager;
            // These subscriptions are removed in Dispose. Without that, a disposed view model
            // would keep reacting to computations.
            ApplicationMetricManager.MetricComputationStarted += OnMetricComputationStarted;
            ApplicationMetricManager.MetricComputationEnded += OnMetricComputationEnded;

            OpenFileCommand = commandFactory.CreateCommand(OpenFileExecute);
            RefreshCommand = commandFactory.CreateCommand(RefreshExecute, RefreshCanExecute);
	    }

        public ICommand OpenFileCommand { get; }

		public ICommand RefreshCommand { get; }

		public string DateModified
	    {
		    get => mDateModified;
		    set
		    {
				mDateModified = value;
				RaisePropertyChanged(nameof(DateModified));
		    }
	    }

		public IAdapter Adapter
        {
            get => mAdapter;
            set
            {
                mAdapter = value;
                RaisePropertyChanged(nameof(Adapter));
            }
        }

        /// <summary>
        /// A new CollectionViewSource is made on every refresh, so the bound view is only replaced
        /// after UpdateVisibility raises this property.
        /// </summary>
        public ICollectionView ListMetrics => mListMetrics?.View;

        public ICollectionView IndividualMetrics => mIndividualMetrics?.View;

        /// <summary>
        /// Null values and the same instance are ignored, so clearing the selection keeps the last
        /// component's metrics. Metrics are only computed while the Insights tab is active.
        /// Otherwise they are computed by OnActiveTabChanged when the tab is opened.
        /// </summary>
        public IComponent SelectedComponent
        {
            get => mSelectedComponent;
            set
            {
                if (ReferenceEquals(mSelectedComponent, value))
                {
                    return;
                }
                if (value == null)
                {
                    return;
                }
                mSelectedComponent = value;
                RaisePropertyChanged(nameof(SelectedComponent)); 
                if (!AdapterDesignerTabManager.IsTabActive(TabConsts.INSIGHTS_TAB) || mSelectedComponent == null)
                {
	                return;
                }
                UpdateMetrics();
            }
        }

        /// <summary>
        /// Asks the metric manager again on each read, using the component's tech type and
        /// component type.
        /// </summary>
        protected internal IEnumerable<IMetricCalculator> SelectedComponentCalculators
        {
            get => GetComponentCalculators(SelectedComponent);
        }

        protected internal ObservableCollection<ListMetricModel> ListMetricsSource { get; set; }

        protected internal ObservableCollection<MetricModel> IndividualMetricsSource { get; set; }

        protected internal IAdapterDesignerTabManager AdapterDesignerTabManager { get; set; }

        protected internal IApplicationMetricManager ApplicationMetricManager { get; set; }

        protected internal ISelectionService SelectionService { get; set; }

        /// <summary>
        /// Id returned by the last ComputeMetrics call. Results from any other run are discarded.
        /// </summary>
        protected internal int RunId { get; set; }

        #region Initialization

        /// <summary>
        /// The order matters here. The tab manager and the models must exist before
        /// SelectedComponent is set, because its setter can call IsTabActive and UpdateMetrics. The
        /// adapter itself is used when nothing is selected.
        /// </summary>
        protected override void Initialize()
        {
	        if (DesignComponent == null)
	        {
		        throw new ArgumentNullException(nameof(DesignComponent));
	        }
						
			Adapter = DesignComponent as IAdapter;
			if (Adapter == null)
			{
				throw new ApplicationException($"Failed to convert {nameof(DesignComponent)} to {typeof(IAdapter)}.");
			}
			AdapterDesignerTabManager = DesignComponent.Site.GetService<IAdapterDesignerTabManager>();
			AdapterDesignerTabManager.ActiveTabChanged += OnActiveTabChanged;
			SelectionService = DesignComponent.Site.GetService<ISelectionService>();
			SelectionService.SelectionChanged += OnSelectionChanged;
			InitializeModels();

			SelectedComponent = SelectionService.PrimarySelection as IComponent ?? Adapter;

			base.Initialize();
        }

        public override void Dispose()
        {
            if (SelectionService != null)
            {
                SelectionService.SelectionChanged -= OnSelectionChanged;
                SelectionService = null;
            }

            if (ApplicationMetricManager != null)
            {
                ApplicationMetricManager.MetricComputationStarted -= OnMetricComputationStarted;
                ApplicationMetricManager.MetricComputationEnded -= OnMetricComputationEnded;
                ApplicationMetricManager = null;
            }

            if (AdapterDesignerTabManager != null)
            {
                AdapterDesignerTabManager.ActiveTabChanged -= OnActiveTabChanged;
                AdapterDesignerTabManager = null;
            }
            
            base.Dispose();
        }

        /// <summary>
        /// Sorts calculators by display type into list or single-value models. Calculators of any
        /// other display type get no model. Each list is ordered by the calculator's SortIndex.
        /// </summary>
        protected internal void InitializeModels()
        {
	        var calculators = ApplicationMetricManager.GetCalculators();
	        foreach (var metric in calculators)
	        {
		        switch (metric.DisplayType)
		        {
			        case MetricDisplayValueType.ShortValue:
				        var individualMetric = new MetricModel
				        {
					        Name = metric.DisplayName, Description = metric.DetailedDescription, Calculator = metric,
					        IsVisible = true
				        };
				        IndividualMetricModels.Add(individualMetric);
				        break;
			        case MetricDisplayValueType.List:
			        case MetricDisplayValueType.NumberedList:
				        var listMetric = new ListMetricModel
				        {
					        Title = metric.DisplayName,
					        Description = metric.DetailedDescription,
					        IsNumberedList = metric.DisplayType == MetricDisplayValueType.NumberedList,
					        IsXrayVisionFiles = metric.DisplayName == "X-ray Vision files",
					        Calculator = metric,
					        IsVisible = true
				        };
				        ListMetricModels.Add(listMetric);
				        break;
		        }
	        }

	        ListMetricModels.Sort((x, y) => x.Calculator.SortIndex.CompareTo(y.Calculator.SortIndex));
	        IndividualMetricModels.Sort((x, y) => x.Calculator.SortIndex.CompareTo(y.Calculator.SortIndex));
	        // Added after the sort, so the N/A entry always stays at the end.
	        IndividualMetricModels.Add(mNotApplicableMetric);

	        ListMetricsSource = new ObservableCollection<ListMetricModel>(ListMetricModels);
	        mListMetrics = new CollectionViewSource { Source = ListMetricsSource };


	        IndividualMetricsSource = new ObservableCollection<MetricModel>(IndividualMetricModels);
	        mIndividualMetrics = new CollectionViewSource { Source = IndividualMetricsSource };

			UpdateVisibility();
		}


        #endregion

        #region MethodsMockable

        /// <summary>
        /// Used when no metric applies. Every model is hidden and only the N/A placeholder is
        /// shown.
        /// </summary>
        protected internal void HideAllMetrics()
        {
            foreach (var listMetricModel in ListMetricModels)
            {
                listMetricModel.IsVisible = false;
            }

            foreach (var individualMetricModel in IndividualMetricModels)
            {
                individualMetricModel.IsVisible = false;
            }

            mNotApplicableMetric.Name = NOT_APPLICABLE;
            mNotApplicableMetric.Value = NOT_APPLICABLE;
            mNotApplicableMetric.IsVisible = true;
        }

        /// <summary>
        /// A model is shown only if its own calculator instance is among the selected component's
        /// potential calculators. The N/A entry is matched the same way, through its Calculator.
        /// </summary>
        protected internal void DetermineValidCalculators()
        {
            // first check list metrics
            foreach (var listMetricModel in ListMetricModels)
            {
                // The property calls the metric manager on each read, so it is queried again for
                // every model.
                listMetricModel.IsVisible = SelectedComponentCalculators.Any(c => ReferenceEquals(c, listMetricModel.Calculator));
            }

            foreach (var metricModel in IndividualMetricModels)
            {
                metricModel.IsVisible = SelectedComponentCalculators.Any(c => ReferenceEquals(c, metricModel.Calculator));
            }
        }

        /// <summary>
        /// Runs on the UI thread. Calculators are matched by runtime type, not by instance, to the
        /// returned containers. Models with no matching container keep the "---" values from
        /// ClearMetricValues.
        /// </summary>
        protected internal void ProcessMetrics(IEnumerable<MetricContainer> metricContainers)
        {
            mLogger.LogInformation<InsightsViewModel>(StudioLoggerConsts.XRAY, "Processing metrics returned from ApplicationMetricManager.");
            try
            {
                foreach (var listMetricModel in ListMetricModels)
                {
                    var metricContainer = metricContainers.FirstOrDefault(m =>
                        listMetricModel.Calculator != null && listMetricModel.Calculator.GetType() == m.MetricCalculator.GetType());
                    if (metricContainer == null)
                    {
                        mLogger.LogWarning<InsightsViewModel>(StudioLoggerConsts.XRAY, "A null metricContainer was returned from ApplicationMetricManager.");
                        continue;
                    }

                    // A null value leaves the model's items as they were, although its title has
                    // already been updated.
                    object value = metricContainer.CurrentValue?.Value;
                    listMetricModel.Title = metricContainer.MetricCalculator.DisplayName;
                    if (value == null)
                    {
                        mLogger.LogWarning<InsightsViewModel>(StudioLoggerConsts.XRAY, "'" + metricContainer.MetricCalculator.DisplayName + "' returned an invalid list metric.");
                        mLogger.LogWarning<InsightsViewModel>(StudioLoggerConsts.XRAY, $"List metric value: '{value}'");
                        continue;
                    }

                    if (listMetricModel.IsXrayVisionFiles)
                    {
                        listMetricModel.InnerListTitle = FILES_LOCATION_TITLE;
                        // Removes the leading "All files can be found at:" (23 characters) to get
                        // the path. For example, "All files can be found at:C:\x" gives "C:\x". A
                        // shorter title makes Substring throw, and the exception is caught and
                        // logged below.
                        listMetricModel.XrayVisionFilesPath = metricContainer.CurrentValue.InnerListTitle.Substring(FILES_LOCATION_TITLE.Length);
                    }
                    else
                    {
                        listMetricModel.InnerListTitle = metricContainer.CurrentValue.InnerListTitle;
                    }

                    listMetricModel.IsNumberedList = metricContainer.CurrentValue.DisplayType == MetricDisplayValueType.NumberedList;

                    // Only a sequence of strings becomes list items. Any other value type is shown
                    // as a single "<error>" entry.
                    IEnumerable<MetricModel> metrics = value is IEnumerable<string> strings
                        ? strings.Select(m => new MetricModel { Value = m })
                        : new List<MetricModel> { new MetricModel { Value = "<error>" } };
                    listMetricModel.MetricsSource = new CollectionViewSource { Source = new ObservableCollection<MetricModel>(metrics) };
                }

                foreach (var metricModel in IndividualMetricModels)
                {
                    // Skips models with no name, such as the N/A placeholder before HideAllMetrics
                    // has named it.
                    if (metricModel.Name == null)
                    {
                        continue;
                    }

                    var metricContainer = metricContainers.FirstOrDefault(m => metricModel.Calculator?.GetType() == m.MetricCalculator.GetType());
                    if (metricContainer == null)
                    {
                        mLogger.LogWarning<InsightsViewModel>(StudioLoggerConsts.XRAY, "A null metricContainer was returned from ApplicationMetricManager.");
                        continue;
                    }

                    metricModel.Value = metricContainer.CurrentValue?.Value;
                    metricModel.Name = metricContainer.MetricCalculator.DisplayName;
                }

                // The wrappers are rebuilt so that the bound views pick up the changed models once
                // UpdateVisibility fires.
                ListMetricsSource = new ObservableCollection<ListMetricModel>(ListMetricModels);
                mListMetrics = new CollectionViewSource { Source = ListMetricsSource };

                IndividualMetricsSource = new ObservableCollection<MetricModel>(IndividualMetricModels);
                mIndividualMetrics = new CollectionViewSource { Source = IndividualMetricsSource };

                UpdateVisibility();
                mLogger.LogInformation<InsightsViewModel>(StudioLoggerConsts.XRAY, "Processing metrics has concluded.");
            }
            catch (Exception ex)
            {
                mLogger.LogError<InsightsViewModel>(StudioLoggerConsts.XRAY, ex, "Error while processing Metrics.");
            }
            finally
            {
                // Always clears the indicator shown by OnMetricComputationStarted, even after a
                // failure.
                mProcessingIndicator.Clear();
            }
        }

        /// <summary>
        /// Resets the shown values to "---" so that results from the previous component are not
        /// shown while a new computation runs. It does not raise change notices itself.
        /// </summary>
        protected internal void ClearMetricValues()
        {
            foreach (var listMetricModel in ListMetricModels)
            {
                listMetricModel.InnerListTitle = "---";
                listMetricModel.XrayVisionFilesPath = null;
                listMetricModel.MetricsSource = null;
            }

            foreach (var individualMetricModel in IndividualMetricModels)
            {
                individualMetricModel.Value = "---";
            }

            ListMetricsSource = new ObservableCollection<ListMetricModel>(ListMetricModels);
            mListMetrics = new CollectionViewSource { Source = ListMetricsSource };

            IndividualMetricsSource = new ObservableCollection<MetricModel>(IndividualMetricModels);
            mIndividualMetrics = new CollectionViewSource { Source = IndividualMetricsSource };
        }

        [ExcludeFromCodeCoverage]
        protected internal void UpdateVisibility()
        {
            RaisePropertyChanged(nameof(ListMetrics));
            RaisePropertyChanged(nameof(IndividualMetrics));
        }

        /// <summary>
        /// Only starts the computation and stores its RunId. Values arrive later through
        /// OnMetricComputationEnded. A TechType of None hides every metric right away.
        /// </summary>
        protected internal void ComputeMetrics()
        {
            var techType = ApplicationMetricManager.GetTechType(SelectedComponent);
            var componentType = ApplicationMetricManager.GetTypeOfComponent(SelectedComponent);
            var componentId = mComponentInfoService.GetUniqueId(SelectedComponent);
            DateModified = "Data updated on: " + mXrayFileResolverService.GetXrayDbModifiedDate(componentId);
            RunId = ApplicationMetricManager.ComputeMetrics(componentId, componentType, techType);
            if (techType == TechType.None)
            {
                HideAllMetrics();
            }
        }

        protected IEnumerable<IMetricCalculator> GetComponentCalculators(IComponent component)
        {
            var techType = ApplicationMetricManager.GetTechType(component);
            var componentType = ApplicationMetricManager.GetTypeOfComponent(component);
            return ApplicationMetricManager.GetPotentialCalculators(componentType, techType);
        }

        /// <summary>
        /// Shared by selection changes, tab activation and Refresh. The manager decides by
        /// component id whether metrics can be computed. If not, every metric is hidden and the
        /// date shows "N/A".
        /// </summary>
        protected internal void UpdateMetrics()
        {
            ClearMetricValues();
            var componentId = mComponentInfoService.GetUniqueId(SelectedComponent);
            if (ApplicationMetricManager.CanComputeForControl(componentId))
            {
                DetermineValidCalculators();
                ComputeMetrics();
            }
            else
            {
                HideAllMetrics();
                DateModified = NOT_APPLICABLE;
            }

            UpdateVisibility();
        }

        #endregion

        #region Event Handlers

        private void OnMetricComputationStarted(object sender, EventArgs e)
        {
            mProcessingIndicator.Show("Computing metrics...", false);
        }

        /// <summary>
        /// The check against RunId drops results from older runs that finish after a newer
        /// selection. Processing goes through the UI-thread invoker because it rebuilds bound
        /// collections.
        /// </summary>
        private void OnMetricComputationEnded(object sender, ApplicationMetricsEventArgs e)
        {
            if (RunId != e.RunId)
            {
                return;
            }

            CurrentMetrics = e.MetricComputationResult.Metrics;
            mUiThreadInvoker.Invoke(new Action(() => ProcessMetrics(CurrentMetrics)));
        }

        protected internal void OnSelectionChanged(object sender, EventArgs s)
        {
            // A selection that is not an IComponent becomes null, and the setter ignores null.
            SelectedComponent = (SelectionService.PrimarySelection as IComponent);
        }

        /// <summary>
        /// Opening the Insights tab recomputes metrics for the current component. Events for other
        /// tabs are ignored.
        /// </summary>
        protected internal void OnActiveTabChanged(object sender, ActiveTabChangedArgs e)
        {
            if (e.TabName != TabConsts.INSIGHTS_TAB || SelectedComponent == null)
            {
                return;
            }

            UpdateMetrics();
        }

        protected internal bool RefreshCanExecute(object obj)
        {
            return SelectedComponent != null;
        }

        protected internal void RefreshExecute(object obj)
        {
            UpdateMetrics();
        }

        /// <summary>
        /// Only acts on the X-ray files list model, and only after ProcessMetrics has set its path.
        /// Any other parameter does nothing.
        /// </summary>
        protected internal void OpenFileExecute(object obj)
        {
	        if (!(obj is ListMetricModel model))
	        {
		        return;
	        }

	        if (!model.IsXrayVisionFiles || model.XrayVisionFilesPath == null)
	        {
		        return;
	        }

	        mProcessService.OpenInFileExplorer(model.XrayVisionFilesPath);
        }
        #endregion
    }
}
