/*
 * Reports, for a single control, how many distinct attributes its ghost has eliminated.
 * ComputeMetric checks its arguments, requires an IXrayMetricManager and fetches the Web and
 * DotNet ghost lists. It refuses adapters with a warning and null. For controls,
 * ComputeComponentMetric uses the ghost helper to find the ghost by identity. It stores the
 * distinct count of that ghost's eliminated attributes, or a not-found message string when no
 * ghost matches.
 */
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
    [Service(typeof(IEliminatedAttributesCountCalculator), ServiceType.Transient, SupportedContainers.Global)]
    public class EliminatedAttributesCountCalculator : BaseXrayCalculator, IEliminatedAttributesCountCalculator
    {
        readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;

        public override string DisplayName { 
            get 
            {
                // The suffix comes from BaseXrayCalculator.Update. With TechnologySupported set to
                // Web, it is either empty or " for webpages".
                return "Eliminated attributes count" + mTechForDescription;
            } 
        }

        public override string DetailedDescription
        {
            get
            {
                return "The number of attributes that are eliminated for the control." +
                    " Eliminated attributes will not be used to identify this control.";
            }
        }

        /// <summary>
        /// Sorting Index.
        /// </summary>
        public override int SortIndex { get { return 4; } }

        /// <summary>
        /// Control-only, the same split as the eliminated-attributes list calculator.
        /// </summary>
        public override ComponentType ComponentType { get { return ComponentType.Control; } }

        public override TechType TechnologySupported { get { return TechType.Web; } }

        /// <summary>
        /// ShortValue display: on success Value is a single integer count.
        /// </summary>
        public override MetricDisplayValueType DisplayType { get { return MetricDisplayValueType.ShortValue; } }

        public EliminatedAttributesCountCalculator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary, ICalculatorManager calculatorManager, IGhostHelperService ghostHelperService, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionary;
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

            // Other manager types become null here and end in the logged error after the if block.
            var xrayMetricManager = metricManager as IXrayMetricManager;

            if (xrayMetricManager != null)
            {
                ICollection<GhostListModel> ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.Web | TechType.DotNet);
                // Adapter identities get a warning and null. Any other kind goes on to the
                // per-control lookup.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    this.mLogger.LogWarning<EliminatedAttributesCountCalculator>(StudioLoggerConsts.XRAY, "Can only be calculated at the Control level, not on an Adapter");
                    return null;
                }
                else
                {
                    return ComputeComponentMetric(componentId, ghostListModels);
                }
            }
            this.mLogger.LogError<EliminatedAttributesCountCalculator>(StudioLoggerConsts.XRAY, "metricManager argument must be an IXrayMetricManager");
            return null;
        }

        private Metric ComputeComponentMetric(ComponentIdentity componentId, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = new Metric();

            // This empty list is replaced by the ghost's list when a ghost is found. On the
            // not-found path it is never read.
            System.Collections.Generic.List<string> attributes = new System.Collections.Generic.List<string>();
            // Looks the ghost up across every gathered ghost list by the control's identity.
            Torrovio.Xray.Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentId, ghostListModels);
            if (ghost != null)
            {
                // The ghost's list is referenced rather than copied. This method only reads it.
                attributes = ghost.EliminatedAttributes;
            }
            else
            {
                mLogger.LogError<EliminatedAttributesCountCalculator>(StudioLoggerConsts.XRAY, "Ghost for componentId was null.");
                // Value becomes a string on this path, while the success path stores an int, so
                // consumers may see either type.
                metric.Value = "Results not found. Try saving application and hit Refresh.";
                metric.ValueIncludingChildren = "Results not found. Try saving application and hit Refresh.";
                return metric;
            }

            metric.DisplayType = this.DisplayType;
            metric.Value = attributes.Distinct().ToList().Count;
            metric.ValueIncludingChildren = attributes.Distinct().ToList().Count;
            return metric;
        }
    }
}
