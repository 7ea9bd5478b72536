/*
 * Reports when a ghost last learned something. For a control this is the ghost's own parsed
 * timestamp. For an adapter it is the latest timestamp among the interrogated ghosts in all its
 * ghost lists. ComputeMetric checks its arguments, creates a fresh result with SetupMetric, then
 * branches on manager type, whether any ghost lists exist, and component kind. Every path except
 * the wrong-manager one fills the shared mReturnMetric field through FinalizeMetric and returns
 * it. Value is therefore either a DateTime or a message string such as "<error>" or the not-found
 * text.
 */
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
using System;
using System.Collections.Generic;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// Calculator that returns the time X-ray Vision last learned about a control or adapter.
    /// </summary>
    [Service(typeof(ILatestLearningCalculator), ServiceType.Transient, SupportedContainers.Global)]
    public class LatestLearningCalculator : BaseXrayCalculator, ILatestLearningCalculator
    {
        /// <summary>
        /// Built fresh by SetupMetric on each ComputeMetric call, then filled by FinalizeMetric. A
        /// metric returned by an earlier call is not changed by later ones.
        /// </summary>
        private Metric mReturnMetric;
        IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Provides both the per-list interrogated ghosts for adapters and the single-ghost lookup
        /// for controls.
        /// </summary>
        private readonly IGhostHelperService mGhostHelperService;

        /// <summary>
        /// Initializes an instance of the LatestLearningCalculator class using the supplied services.
        /// </summary>
        /// <param name="componentInfoService">Holds information about the application including technology.</param>
        /// <param name="componentDictionaryService">For matching component names.</param>
        /// <param name="calculatorManager">ICalculatorManager to associate this calculator with.</param>
        /// <param name="ghostHelperService">Used to look up the ghosts.</param>
        /// <param name="logger">The logger.</param>
        public LatestLearningCalculator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionaryService, ICalculatorManager calculatorManager, IGhostHelperService ghostHelperService, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mGhostHelperService = ghostHelperService;
        }

        /// <summary>
        /// Property that will be returned in summaries and reports for customers to understand what
        /// the calculator does and what it displays.
        /// </summary>
        public override string DisplayName { get { return "Time of latest learning"; } }

        /// <summary>
        /// Property that will be returned in summaries and reports for customers to understand what
        /// the calculator does and what it displays.
        /// </summary>
        public override string DetailedDescription
        {
            get
            {
                return "The moment that X-ray Vision last learned new information about this control.";
            }
        }

        /// <summary>
        /// Property that identifies sorting level.
        /// </summary>
        public override int SortIndex { get { return 1; } }

        /// <summary>
        /// Valid for both adapters and controls. ComputeMetric picks the aggregate or the
        /// single-ghost path at run time.
        /// </summary>
        public override ComponentType ComponentType { get { return ComponentType.Adapter | ComponentType.Control; } }

        /// <summary>
        /// A combined flag value matches neither branch of BaseXrayCalculator.Update, so the suffix
        /// it keeps is not set from here.
        /// </summary>
        public override TechType TechnologySupported { get { return TechType.DotNet | TechType.Web; } }

        public override MetricDisplayValueType DisplayType { get { return MetricDisplayValueType.ShortValue; } }

        /// <summary>
        /// Interface method to compute the metric
        /// </summary>
        /// <param name="componentId">Design component for which to compute the metric.</param>
        /// <returns>Metric that is computed.</returns>
        public override Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            // Must run before any FinalizeMetric call. It runs after the argument checks, so a
            // throwing call leaves the field untouched.
            SetupMetric();
     
            var xrayMetricManager = metricManager as IXrayMetricManager;

            if (xrayMetricManager != null)
            {
                ICollection<GhostListModel>  ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.Web | TechType.DotNet);
                // An empty collection yields "<error>" for adapters and controls alike, before the
                // component kind is examined.
                if (ghostListModels.Count == 0)
                {
                    mLogger.LogWarning<LatestLearningCalculator>(StudioLoggerConsts.XRAY, "ghostListModels is empty.");
                    FinalizeMetric("<error>", "<error>");
                    return this.mReturnMetric;
                }
                // Adapters take the maximum-timestamp path. Anything else is treated as a single
                // control.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    return ComputeMetricInternalAdapter(ghostListModels, componentId);
                }

                return ComputeMetricInternal(componentId, ghostListModels);
            }
            else
            {
                mLogger.LogError<LatestLearningCalculator>(StudioLoggerConsts.XRAY, "metricManager argument must be an IXrayMetricManager");
                // SetupMetric has already replaced mReturnMetric, but this path returns null
                // instead of it.
                return null;
            }           
        }

        private Metric ComputeMetricInternalAdapter(ICollection<GhostListModel> ghostListModels, ComponentIdentity componentId)
        {
            // MinValue acts as the "nothing found" marker. Any parsed timestamp later than it
            // replaces it.
            System.DateTime bestDateTime = DateTime.MinValue;
            foreach (GhostListModel ghostListModel in ghostListModels)
            {
                // Get only the ghosts needed to compute the metrics
                IList<Torrovio.Xray.Ghost> ghosts = mGhostHelperService.GetInterrogatedGhosts(componentId, ghostListModel);
                if (ghosts != null)
                {
                    foreach (Torrovio.Xray.Ghost ghost in ghosts)
                    {
                        // Ghosts without a timestamp are skipped.
                        if (ghost.LatestLearningTimestamp != null)
                        {
                            System.DateTime timestamp;
                            // The TryParse result is not checked. On failure timestamp is
                            // DateTime.MinValue, which never exceeds bestDateTime, so an
                            // unparsable string is skipped as well. Parsing follows the current
                            // culture.
                            DateTime.TryParse(ghost.LatestLearningTimestamp, out timestamp);
                            // Keeps the running maximum. If the ghosts parse to times A and then a
                            // later time B, bestDateTime ends at B whatever their order.
                            if (timestamp > bestDateTime)
                            {
                                bestDateTime = timestamp;
                            }
                        }
                    }
                }
            }

            // Still MinValue means no ghost contributed a usable timestamp, so the not-found
            // message is stored instead of a date.
            if (DateTime.Equals(bestDateTime, DateTime.MinValue))
            {                
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
            }
            else
            {
                // Value holds a DateTime object here, not formatted text.
                FinalizeMetric(bestDateTime, bestDateTime);
            }            
            return this.mReturnMetric;
        }

        /// <summary>
        /// Computes the time of latest learning for the ghost of the current component and stores it
        /// in the return metric.
        /// </summary>
        /// <param name="componentIdentity">The component for which a metric is to be retrieved.</param>
        /// <param name="ghostListModels">The ghost lists in which to look up the component's ghost.</param>
        /// <returns>returns a Metric object with the calculated metric for the current component.</returns>
        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            // The dictionary service is only checked for null here. If it is missing, the result
            // is "<error>" before any ghost lookup.
            if (mComponentDictionaryService == null)
            {
                this.mLogger.LogWarning<LatestLearningCalculator>(StudioLoggerConsts.XRAY, "mComponentDictionaryService is null.");
                FinalizeMetric("<error>", "<error>");
                return this.mReturnMetric;
            }

            // Get our Ghost.
            Torrovio.Xray.Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentIdentity, ghostListModels);

            // A missing ghost gets the not-found message, not "<error>", along with a logged
            // error.
            if (ghost == null)
            {
                this.mLogger.LogError<LatestLearningCalculator>(StudioLoggerConsts.XRAY, "Ghost is null.");
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
                return this.mReturnMetric;
            }

            // A ghost that exists but has no timestamp yields "<error>" without any log entry.
            if (ghost.LatestLearningTimestamp == null)
            {
                FinalizeMetric("<error>", "<error>");
                return this.mReturnMetric;
            }            

            System.DateTime latestLearning;
            // Unlike the adapter path, a parse failure here is reported as "<error>" and logged
            // with the raw string.
            if (!DateTime.TryParse(ghost.LatestLearningTimestamp, out latestLearning))
            {
                this.mLogger.LogError<LatestLearningCalculator>(StudioLoggerConsts.XRAY, "Date string: " + ghost.LatestLearningTimestamp + " cannot be parsed into a DateTime");
                FinalizeMetric("<error>", "<error>");
                return this.mReturnMetric;
            }
            FinalizeMetric(latestLearning, latestLearning);
            return this.mReturnMetric;
        }

        /// <summary>
        /// Initializes the return metric incase it is needed.
        /// </summary>
        private void SetupMetric()
        {
            // A new Metric each call, with DisplayType set up front so that every FinalizeMetric
            // outcome carries ShortValue.
            this.mReturnMetric = new Metric();
            this.mReturnMetric.DisplayType = this.DisplayType;
        }

        /// <summary>
        /// Writes both values into the current mReturnMetric. It relies on SetupMetric having run
        /// earlier in the same ComputeMetric call.
        /// </summary>
        private void FinalizeMetric(object value, object valueIncludingChildren)
        {
            this.mReturnMetric.Value = value;
            this.mReturnMetric.ValueIncludingChildren = valueIncludingChildren;
        }
    }
}
