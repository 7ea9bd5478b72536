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
    /// This metric identifies the most recently eliminated attribute for a particular UIObject.
    /// </summary>
    [Service(typeof(IMostRecentEliminationCalculator), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class MostRecentEliminationCalculator : BaseXrayCalculator, IMostRecentEliminationCalculator
    {
        private readonly Moment mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;

        /// <summary>
        /// Result holder reused across calls. ComputeMetricInternal replaces it through SetupMetric
        /// before writing to it, and returns this instance.
        /// </summary>
        private Metric mReturnMetric;
        /// <summary>
        /// Default CTOR
        /// </summary>
        /// <param name="componentInfoService">Used to gather information about this component.</param>
        /// <param name="calculatorManager"> Performs all the metric calculations on specific components </param>
        /// <param name="componentDictionaryService">Used to look up components.</param>
        public MostRecentEliminationCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService, IGhostHelperService ghostHelperService, ILogger logger)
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
                return "Latest eliminated attribute";
            }
        }

        /// <summary>
        /// Human-readable description for the calculated metric.
        /// </summary>
        public override string DetailedDescription
        {
            get
            {
                return "The most recently eliminated attribute. This attribute is not used to identify this control.";
            }
        }

        /// <summary>
        /// Integer used to determine the display order of this Calculator
        /// </summary>
        public override int SortIndex
        {
            get { return 5; }
        }

        /// <summary>
        /// The ComponentType determines the valid selection(s) in the Component Data drop down within Metrics Panel
        /// There are many possible values (i.e. Application, Adapter, Control) which can be OR'd together
        /// </summary>
        public override ComponentType ComponentType
        {
            get { return ComponentType.Control; }
        }

        /// <summary>
        /// The TechType determines when this calculator is most relevant.
        /// Other TechTypes can be added as well; e.g. Flex, WinForms, Forms, Legacy
        /// </summary>
        public override TechType TechnologySupported
        {
            get { return TechType.Web; }
        }

        /// <summary>
        /// The format in which to present the data.  Other options include NumberedList, ShortValue, LongValue...
        /// For example, NumberList displays values with a suggested viewing order first - e.g. 1, 2, 3...
        /// </summary>
        public override MetricDisplayValueType DisplayType
        {
            get
            {
                return MetricDisplayValueType.ShortValue;
            }
        }

        /// <summary>
        /// Core method of each calculator.
        /// We utilize the ghost helper service here to get the information we need for the componentID.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns> Metric </returns>
        public override Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager)
        {
            // A manager of the wrong type becomes null here and is logged and answered with null
            // after the argument checks.
            var metricManagerTyped = metricManager as IXrayMetricManager;
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            if (metricManagerTyped == null)
            {
                mLogger.LogError<MostRecentEliminationCalculator>(XRAY, "metricManager argument must be an IXrayMetricManager");
                return null;
            }

            var ghostListModels = metricManagerTyped.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);
            // Unlike the timestamp calculator, an empty list returns null rather than an "<error>"
            // metric.
            if (ghostListModels.Count == 0)
            {
                mLogger.LogWarning<MostRecentEliminationCalculator>(XRAY, "Ghost is empty.");
                return null;
            }

            // Adapters are refused, because the result is read from one control's ghost.
            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
            {
                mLogger.LogError<MostRecentEliminationCalculator>(XRAY, "Can only be calculated at the Control level, not on an Adapter");
                return null;
            }

            return ComputeMetricInternal(componentId, ghostListModels);
        }

        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            // SetupMetric must come first, because every exit below writes into mReturnMetric
            // through FinalizeMetric.
            SetupMetric();

            // get the most recently interrogated ghost 
            Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentIdentity, ghostListModels);
            // No ghost was found for this control in the X-ray data, so the user gets the
            // save-and-refresh hint.
            if (ghost == null)
            {
                mLogger.LogError<MostRecentEliminationCalculator>(XRAY, "Ghost is null.");
                FinalizeMetric("Results not found. Try saving application and hit Refresh.", "Results not found. Try saving application and hit Refresh.");
                return mReturnMetric;
            }

            // Get the most recent one that was opened. It's possible that more than the most
            // recent one was interrogated. There could be variations in the elimination
            // attribute for this control. 
            if (!DateTime.TryParse(ghost.LatestMatchTimestamp, out DateTime mostRecentXrayDate))
            {
                // The parent's timestamp is the starting point for the comparison. A null or
                // unparsable value fails TryParse and yields "<error>".
                mLogger.LogError<MostRecentEliminationCalculator>(XRAY, "Date string: " + ghost.LatestMatchTimestamp + " cannot be parsed into a DateTime");
                FinalizeMetric("<error>", "<error>");
                return mReturnMetric;
            }

            // search children for most recent elimintation.
            Ghost mostRecentGhost = ghost;
            // Only direct children are compared, not deeper descendants.
            foreach (Ghost childGhost in ghost.Children)
            {
                // A single child with a bad timestamp turns the whole result into "<error>", even
                // when other ghosts parsed.
                if (!DateTime.TryParse(childGhost.LatestMatchTimestamp, out DateTime theDate))
                {
                    mLogger.LogError<MostRecentEliminationCalculator>(XRAY, "Date string: " + childGhost.LatestMatchTimestamp + " cannot be parsed into a DateTime");
                    FinalizeMetric("<error>", "<error>");
                    return mReturnMetric;
                }
                // Only a strictly later child takes over, so ties keep the parent or the earlier
                // child. For example, parent 10:00 with children 11:00 and 11:00 selects the first
                // 11:00 child.
                if (theDate > mostRecentXrayDate)
                {
                    mostRecentXrayDate = theDate;
                    mostRecentGhost = childGhost;
                }
            }

            // The first entry of the chosen ghost's EliminatedAttributes list is reported.
            if (mostRecentGhost.EliminatedAttributes.Count > 0)
            {
                FinalizeMetric(mostRecentGhost.EliminatedAttributes[0], mostRecentGhost.EliminatedAttributes[0]);
            }
            else
            {
                FinalizeMetric("<none>", "<none>");
            }

            return mReturnMetric;
        }

        /// <summary>
        /// sets default values for the return metric we're building
        /// </summary>
        private void SetupMetric()
        {
            // The DisplayType is copied so that the value shows as ShortValue.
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
            // The same value goes into both fields, because this metric makes no distinction for
            // children.
            mReturnMetric.Value = value;
            mReturnMetric.ValueIncludingChildren = valueIncludingChildren;
        }
    }
}
