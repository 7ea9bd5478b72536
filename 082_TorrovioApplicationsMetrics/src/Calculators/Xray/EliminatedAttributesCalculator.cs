using RaltaRix;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    [Service(typeof(IEliminatedAttributesCalculator), ServiceType.Transient, SupportedContainers.Global)]
    public class EliminatedAttributesCalculator : BaseXrayCalculator, IEliminatedAttributesCalculator
    {
        readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;

        /// <summary>
        /// This name does not append mTechForDescription, so BaseXrayCalculator.Update has no
        /// effect on it.
        /// </summary>
        public override string DisplayName { get { return "Eliminated attributes"; } }

        public override string DetailedDescription
        {
            get
            {
                return "These attributes are not used for identification of the control.";
            }
        }

        /// <summary>
        /// Sorting Index.
        /// </summary>
        public override int SortIndex { get { return 2; } }

        /// <summary>
        /// Control-only. This is the inverse of the average calculators, and ComputeMetric enforces
        /// it by rejecting adapters.
        /// </summary>
        public override ComponentType ComponentType { get { return ComponentType.Control; } }

        public override TechType TechnologySupported { get { return TechType.Web; } }

        /// <summary>
        /// List display: on every non-null path Value holds a List&lt;string&gt;, not a number.
        /// </summary>
        public override MetricDisplayValueType DisplayType { get { return MetricDisplayValueType.List; } }

        public EliminatedAttributesCalculator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionaryService, ICalculatorManager calculatorManager, IGhostHelperService ghostHelperService, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mGhostHelperService = ghostHelperService;
        }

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

            // The as-cast turns any other manager type into null, which reaches the logged error
            // at the end of the method.
            var xrayMetricManager = metricManager as IXrayMetricManager;

            if (xrayMetricManager != null)
            {
                ICollection<GhostListModel> ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.Web | TechType.DotNet);
                // Adapters are rejected with a warning and null. Every other kind is treated as a
                // control.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    this.mLogger.LogWarning<EliminatedAttributesCalculator>(StudioLoggerConsts.XRAY, "Can only be calculated at the Control level, not on an Adapter");
                    return null;
                }
                else
                {
                    return ComputeComponentMetric(componentId, ghostListModels);
                }
            }
            // Reached only when the manager is not an IXrayMetricManager.
            this.mLogger.LogError<EliminatedAttributesCalculator>(StudioLoggerConsts.XRAY, "metricManager argument must be an IXrayMetricManager");
            return null;
        }

        private Metric ComputeComponentMetric(ComponentIdentity componentId, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = new Metric();

            metric.DisplayType = this.DisplayType;

            List<string> returnList;
            // Searches all the gathered ghost lists for the ghost that matches this component
            // identity.
            Torrovio.Xray.Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentId, ghostListModels);
            if (ghost != null)
            {
                returnList = new List<string>(ghost.EliminatedAttributes);
            }
            else
            {
                mLogger.LogError<EliminatedAttributesCalculator>(StudioLoggerConsts.XRAY, "Ghost for componentId was null.");
                returnList = new System.Collections.Generic.List<string>();
                // On this path the message list is returned without deduplication, and both Value
                // and ValueIncludingChildren point to the same list instance.
                returnList.Add("Results not found. Try saving application and hit Refresh.");
                metric.Value = returnList;
                metric.ValueIncludingChildren = returnList;
                return metric;
            }
            if (returnList.Count == 0)
            {
                returnList.Add("<none>");
            }

            // Distinct keeps first occurrences in order, so ["id", "name", "id"] becomes ["id",
            // "name"]. The two Distinct calls give Value and ValueIncludingChildren separate list
            // instances.
            metric.Value = returnList.Distinct().ToList();
            metric.ValueIncludingChildren = returnList.Distinct().ToList();
            return metric;
        }
    }
}
