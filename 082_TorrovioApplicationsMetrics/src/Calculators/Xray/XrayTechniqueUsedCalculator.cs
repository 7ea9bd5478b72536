/*
 * Reports, as a short value, the name of the X-ray technique used to match one control.
 * ComputeMetric checks its arguments, needs an IXrayMetricManager for ghost list models, and
 * rejects adapters. It then builds its own GhostHelperService from the component dictionary and
 * logger to find the control's ghost. ComputeMetricInternal turns the ghost's technique into its
 * enum name, or returns a retry hint when no ghost was found. Rejections are reported through
 * Diagnostic traces prefixed with CLASS_NAME and the method name.
 */
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;
using System;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// Registered as the IXrayTechniqueUsedCalculator service for the design-time container.
    /// </summary>
    [Service(typeof(IXrayTechniqueUsedCalculator), SupportedContainers = SupportedContainers.DesignTime)]
    public class XrayTechniqueUsedCalculator : BaseXrayCalculator, IXrayTechniqueUsedCalculator
    {
        /// <summary>
        /// Used with the method name as the prefix of trace messages.
        /// </summary>
        private const string CLASS_NAME = "XrayTechniqueUsedCalculator";

        /// <summary>
        /// The display name adds mTechForDescription to the fixed text.
        /// </summary>
        public override string DisplayName => "X-ray technique used" + mTechForDescription;
        public override string DetailedDescription => "The X-ray Vision technique that is used to match this control.";
        public override int SortIndex => 6;
        public override ComponentType ComponentType => ComponentType.Control;
        public override TechType TechnologySupported => TechType.DotNet;
        /// <summary>
        /// Value is a single string rather than a list.
        /// </summary>
        public override MetricDisplayValueType DisplayType => MetricDisplayValueType.ShortValue;
        /// <summary>
        /// Passed to a new GhostHelperService on every ComputeMetric call.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionaryService;

        public XrayTechniqueUsedCalculator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary, ICalculatorManager calculatorManager, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionary;
        }
        /// <inheritdoc />
        public override Metric ComputeMetric(ComponentIdentity componentId,
            IMetricManager metricManager)
        {
            // For example the traces read "XrayTechniqueUsedCalculator.ComputeMetric: …".
            string loc = "ComputeMetric";
            // validate arguments
            if (ComponentIdentity.IsNullOrEmpty(componentId))
                throw new ArgumentNullException(nameof(componentId));

            if (metricManager == null)
                throw new ArgumentNullException(nameof(metricManager));

            if (metricManager is IXrayMetricManager xrayMetricManager)
            {
                var ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);
                // Adapters are refused with a trace warning and a null metric; only controls have
                // a single technique.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    Diagnostic.TraceWarning($"{CLASS_NAME}.{loc}: can only be calculated at the Control level, not on an Adapter");
                    return null;
                }

                // A fresh helper is built on each call rather than supplied by the constructor.
                GhostHelperService ghostHelperService = new GhostHelperService(mComponentDictionaryService, mLogger);
                Ghost ghost = ghostHelperService.GetGhostByComponentId(componentId, ghostListModels);

                return ComputeMetricInternal(ghost);
            }
            else
            {
                // A manager of the wrong type is traced as an error and gives a null metric.
                Diagnostic.TraceError($"{CLASS_NAME}.{loc}: MetricManager argument must be an XrayMetricManager");
                return null;
            }
        }

        private Metric ComputeMetricInternal(Ghost ghost)
        {
            Metric metric = new Metric();
            metric.DisplayType = this.DisplayType;
            string value = "CalculatorConsts.XRAY_EMPTY_VALUE_STRING";

            if (ghost != null)
            {
                // The enum's member name is shown as is, for example XrayTechniqueEnum.ControlId
                // becomes "ControlId".
                value = ghost.XrayTechniqueUsed.ToString();
            }
            else
            {
                // With no ghost, both values hold the retry hint text and the method returns at
                // once.
                mLogger.LogError<IXrayTechniqueUsedCalculator>(StudioLoggerConsts.XRAY, "Ghost is null.");
                metric.Value = "Results not found. Try saving application and hit Refresh.";
                metric.ValueIncludingChildren = "Results not found. Try saving application and hit Refresh.";
                return metric;
            }

            metric.Value = value;

            // A control has no children, so the included value equals the value.
            metric.ValueIncludingChildren = value;

            return metric;
        }
    }
}
