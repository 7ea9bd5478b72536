/*
 * Computes the latest time a control or adapter was matched, from X-ray ghost data supplied by an
 * IXrayMetricManager. ComputeMetric validates its arguments, fetches the ghost lists for DotNet
 * and Web, and then branches. An adapter takes the newest timestamp across every interrogated
 * ghost in every list, and a control reads the single ghost that the ghost helper finds for it.
 * Every path builds its result in the shared mReturnMetric field, so SetupMetric must run before
 * any FinalizeMetric call on each request. Failures become either "<error>" or a "Results not
 * found" hint, and a wrong manager type returns null.
 */
namespace Torrovio.Applications.Metrics.Calculators.Xray
{

    using Torrovio.Applications.Metrics.Models;
    using Torrovio.Applications.Metrics.Services;
    using Torrovio.Core.ComponentServices;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Xray;
    using System;
    using System.Collections.Generic;
    using global::RaltaRix.Design;

    using static Torrovio.Design.StudioLoggerConsts;

    using Moment = Torrovio.Core.ComponentServices.IComponentDictionaryService;

    /// <summary>
    /// This metric identifies the latest timestamp of when matches were found for a particular UIObject.
    /// </summary>
    [Service(typeof(ILatestMatchTimestampCalculator), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class LatestMatchTimestampCalculator : BaseXrayCalculator, ILatestMatchTimestampCalculator
    {
        /// <summary>
        /// Working result for the current call. SetupMetric replaces it on every ComputeMetric
        /// call, FinalizeMetric fills it, and the compute methods return this same instance.
        /// </summary>
        private Metric mReturnMetric;

        /// <summary>
        /// In this class this service is read only by the null check at the start of
        /// ComputeMetricInternal. A null value there turns every control result into
        /// "&lt;error&gt;".
        /// </summary>
        private readonly Moment mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;
        /// <summary>
        /// Default CTOR
        /// </summary>
        /// <param name="componentInfoService">Used to gather information about this component.</param>
        /// <param name="componentDictionaryService">Used to look up components.</param>
        /// <param name="calculatorManager"> Performs all the metric calculations on specific components </param>
        public LatestMatchTimestampCalculator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionaryService, ICalculatorManager calculatorManager, IGhostHelperService ghostHelperService, ILogger logger)
            : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mGhostHelperService = ghostHelperService;

        }

        /// <summary>
        /// Human-readable name for the calculated metric.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return "Time of latest match";
            }
        }

        /// <summary>
        /// Human-readable description for the calculated metric.
        /// </summary>
        public override string DetailedDescription
        {
            get
            {
                return "The moment that this control was last matched in Robot Studio.";
            }
        }

        /// <summary>
        /// Integer used to determine the display order of this Calculator
        /// </summary>
        public override int SortIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// The ComponentType determines the valid selection(s) in the Component Data drop down within Metrics Panel
        /// There are many possible values (i.e. Application, Adapter, Control) which can be OR'd together
        /// </summary>
        public override ComponentType ComponentType
        {
            // Both flags are set because ComputeMetric handles adapters and controls on separate
            // paths.
            get { return ComponentType.Control | ComponentType.Adapter; }
        }

        /// <summary>
        /// The TechType determines when this calculator is most relevant.
        /// Other TechTypes can be added as well; e.g. Flex, WinForms, Forms, Legacy
        /// </summary>
        public override TechType TechnologySupported
        {
            get { return TechType.DotNet | TechType.Web; }
        }

        /// <summary>
        /// The format in which to present the data.  Other options include NumberedList, ShortValue, LongValue...
        /// For example, NumberList displays values with a suggested viewing order first - e.g. 1, 2, 3...
        /// </summary>
        public override MetricDisplayValueType DisplayType
        {
            get { return MetricDisplayValueType.ShortValue; }
        }

        /// <summary>
        /// Core method of each calculator.
        /// We utilize the ghost helper service here to get the information we need for the componentID.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns> Metric </returns>
        public override Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager)
        {
            // The 'as' cast yields null instead of throwing. It is tested only after the argument
            // checks and SetupMetric, so a wrong manager type is logged and returns null rather
            // than raising an exception.
            var metricManagerTyped = metricManager as IXrayMetricManager;
            // An identity that fails IsNullOrEmpty is reported as ArgumentNullException, even when
            // the object exists but is empty.
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            // Build the Metric model
            SetupMetric();

            // By this point SetupMetric has already replaced mReturnMetric, but this path returns
            // null and never returns that metric.
            if (metricManagerTyped == null)
            {
                mLogger.LogError<LatestMatchTimestampCalculator>(XRAY, "metricManager parameter must be an IXrayMetricManager");
                return null;
            }

            // If xray has run.
            var ghostListModels = metricManagerTyped.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);
            // An empty list is reported as "<error>" and not as "Results not found", which
            // distinguishes missing X-ray data from a component that simply has no match.
            if (ghostListModels.Count == 0)
            {
                mLogger.LogWarning<LatestMatchTimestampCalculator>(XRAY, "ghostListModels is empty.");
                FinalizeMetric("<error>", "<error>");
                return mReturnMetric;
            }

            // Adapters aggregate over every ghost list, while controls resolve to one ghost.
            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
            {
                return ComputeMetricInternalAdapter(ghostListModels, componentId);
            }
            return ComputeMetricInternal(componentId, ghostListModels);
        }

        private Metric ComputeMetricInternalAdapter(ICollection<GhostListModel> ghostListModels, ComponentIdentity componentIdentity)
        {
            // DateTime.MinValue serves as the "nothing found yet" sentinel, and any real parsed
            // timestamp beats it.
            DateTime latestDate = DateTime.MinValue;
            foreach (var ghostListModel in ghostListModels)
            {
                var interrogatedGhosts = mGhostHelperService.GetInterrogatedGhosts(componentIdentity, ghostListModel);
                if (interrogatedGhosts != null)
                {
                    foreach (var ghost in interrogatedGhosts)
                    {
                        // Null timestamps are skipped. An unparsable one makes TryParse set
                        // outDateTime to DateTime.MinValue, which never exceeds latestDate, so bad
                        // strings are silently ignored. For example, the inputs "garbage", null
                        // and a valid 10:00 give 10:00.
                        if (ghost.LatestMatchTimestamp != null)
                        {
                            DateTime.TryParse(ghost.LatestMatchTimestamp, out DateTime outDateTime);
                            if (outDateTime > latestDate)
                            {
                                latestDate = outDateTime;
                            }
                        }
                    }
                }
            }


            // This is still MinValue when there were no interrogated ghosts, when every timestamp
            // was null or unparsable, or when the newest parsed value was MinValue itself.
            if (DateTime.Equals(latestDate, DateTime.MinValue)) //didn't find anything...
            {
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
            }
            else
            {
                // The DateTime is boxed into both Value and ValueIncludingChildren, so adapter and
                // control results carry a DateTime rather than a string.
                FinalizeMetric(latestDate, latestDate);
            }
            
            return mReturnMetric;

        }

        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            // Checked before the ghost lookup, so a missing dictionary service yields "<error>"
            // even when ghost data exists.
            if (mComponentDictionaryService == null)
            {
                mLogger.LogError<LatestMatchTimestampCalculator>(XRAY, "mComponentDictionaryService is null.");
                FinalizeMetric("<error>", "<error>");
                return mReturnMetric;
            }

            // The ghost helper picks the ghost for this control from the lists. A null result
            // means the control was not found in the X-ray data.
            Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentIdentity, ghostListModels);
            if (ghost == null)
            {
                mLogger.LogError<LatestMatchTimestampCalculator>(XRAY, "Ghost is null.");
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
                return mReturnMetric;
            }

            // A ghost that has no timestamp is reported as "<error>", unlike a missing ghost,
            // which gets the "Results not found" hint.
            if (ghost.LatestMatchTimestamp == null)
            {
                FinalizeMetric("<error>", "<error>");
                return mReturnMetric;
            }


            // Unlike the adapter path, an unparsable timestamp here is logged and reported as
            // "<error>" rather than ignored.
            if (!DateTime.TryParse(ghost.LatestMatchTimestamp, out DateTime result))
            {
                mLogger.LogError<LatestMatchTimestampCalculator>(XRAY, "Date string: " + ghost.LatestMatchTimestamp + " cannot be parsed into a DateTime");
                FinalizeMetric("<error>", "<error>");
                return mReturnMetric;
            }

            //didn't find anything...
            if (DateTime.Equals(result, DateTime.MinValue))
            {
                // A timestamp that parses to exactly DateTime.MinValue is treated the same as
                // having no match.
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
            }
            else
            {
                FinalizeMetric(result, result);
            }

            return mReturnMetric;
        }

        /// <summary>
        /// sets default values for the return metric we're building
        /// </summary>
        private void SetupMetric()
        {
            // DisplayType is copied so that the metric shows as ShortValue.
            mReturnMetric = new Metric();
            mReturnMetric.DisplayType = DisplayType;
        }

        /// <summary>
        /// finalize the result outcome, without children
        /// </summary>
        /// <param name="value">value to assign to the metric</param>
        /// <param name="valueIncludingChildren">value to assign to the metric</param>
        private void FinalizeMetric(object value, object valueIncludingChildren)
        {
            // Both values are set identically, because this metric does not separate a component's
            // own value from the value with its children.
            mReturnMetric.Value = value;
            mReturnMetric.ValueIncludingChildren = valueIncludingChildren;
        }
    }
}
