/*
 * Produces one adapter-level number: the mean count of eliminated attributes per interrogated
 * ghost, rounded to an integer. ComputeMetric checks its arguments and requires the manager to be
 * an IXrayMetricManager. It fetches the Web and DotNet ghost lists and hands them to
 * ComputeMetricInternal only when the component is an adapter. ComputeMetricInternal asks the
 * ghost helper for each list's interrogated ghosts, sums their eliminated-attribute counts and
 * divides by the number of ghosts. A null or empty identity or a null manager throws. A wrong
 * manager type or a non-adapter component only logs and returns null.
 */
using Torrovio.Shared;
using RaltaRix;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
using System;
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    ///     Calculates the average number of eliminated attributes for the controls of an adapter.
    /// </summary>
    [Service(typeof(IAverageEliminatedAttributesCalculator), ServiceType.Transient, SupportedContainers.Global)]
    public class AverageEliminatedAttributesCalculator : BaseXrayCalculator, IAverageEliminatedAttributesCalculator
    {
        IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Supplies the interrogated ghosts for each ghost list. Every count that
        /// ComputeMetricInternal sums comes through this service.
        /// </summary>
        private readonly IGhostHelperService mGhostHelperService;

        /// <summary>
        ///     The dependency injected constructor.
        /// </summary>
        /// <param name="componentInfoService">Holds machine-specific information about the application.</param>
        /// <param name="calculatorManager">The calculator manager that will hold this calculator.</param>
        /// <param name="componentDictionaryService">The component dictionary service.</param>
        /// <param name="ghostHelperService">Used to look up the interrogated ghosts.</param>
        /// <param name="logger">The logger.</param>
        public AverageEliminatedAttributesCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService, IGhostHelperService ghostHelperService, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mGhostHelperService = ghostHelperService;
        }
        #region Properties

        /// <summary>
        ///     The name of what this calculator computes.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // mTechForDescription is set by BaseXrayCalculator.Update. It is empty until
                // Update is called with true. After that it is " for webpages", because
                // TechnologySupported is Web.
                return "Average count of eliminated attributes" + mTechForDescription;
            }
        }

        /// <summary>
        ///     Longer description of what this calculator computes.
        /// </summary>
        public override string DetailedDescription
        {
            get
            {
                // The two literals are joined with two leading spaces before the second sentence.
                return "The average number of eliminated attributes for a control in this application." +
                    "  This metric only tracks webpage attributes.";
            }
        }

        /// <summary>
        ///     Specifies the sorting order.
        /// </summary>
        public override int SortIndex { get { return 3; } }

        /// <summary>
        ///     Type of element that this metric is valid for.
        /// </summary>
        public override ComponentType ComponentType
        {
            get
            {
                // Adapter-only. This matches the IsDesignComponentKind check in ComputeMetric,
                // which returns null for any other kind.
                return ComponentType.Adapter;
            }
        }

        /// <summary>
        ///     Technology type that this metric is valid for.
        /// </summary>
        public override TechType TechnologySupported { get { return TechType.Web; } }

        /// <summary>
        ///     Specifies the value type the calculator uses to perform the calculation.
        /// </summary>
        public override MetricDisplayValueType DisplayType
        {
            get { return MetricDisplayValueType.ShortValue; }
        }
        #endregion Properties

        /// <summary>
        ///     Computes a metric given the component identity and the metric manager.
        /// </summary>
        /// <param name="componentId">Component identity for which to compute the metric.</param>
        /// <returns>Metric that is computed.</returns>
        public override Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager)
        {
            // Null or empty identities throw. The manager-type and component-kind mismatches
            // further down only log and return null.
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }
            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            // The as-cast yields null for any other manager type, so such a manager reaches the
            // logged-error branch instead of raising InvalidCastException.
            var xrayMetricManager = metricManager as IXrayMetricManager;
            if (xrayMetricManager != null)
            {
                // Ghost lists are requested for both the Web and DotNet flags. The lookup runs
                // before the kind check, so a call for a control still performs it before being
                // rejected.
                ICollection<GhostListModel> ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.Web | TechType.DotNet);
                // Only adapters are averaged. A control gets a warning and null, not a zero-valued
                // metric.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                { 
                    return ComputeMetricInternal(componentId, ghostListModels);
                }
                else
                {
                    // The caller receives null here, so any consumer of ComputeMetric must handle
                    // a missing metric.
                    mLogger.LogWarning<AverageEliminatedAttributesCalculator>(StudioLoggerConsts.XRAY, "Can only be calculated at the Adapter level, not on an individual Control");
                    return null;
                }
            }
            else
            {
                // Reached only when the cast above produced null.
                mLogger.LogError<AverageEliminatedAttributesCalculator>(StudioLoggerConsts.XRAY, "metricManager argument must be an IXrayMetricManager");
                return null;
            }
        }

        /// <summary>
        ///     Computes the rounded average of eliminated attributes over the interrogated ghosts.
        /// </summary>
        /// <param name="componentIdentity">The adapter component.</param>
        /// <param name="ghostListModels">The ghost lists to examine.</param>
        /// <returns>The computed metric.</returns>
        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = new Metric();

            // Stays 0 when no ghosts are found, so an adapter with no interrogated controls
            // reports 0 instead of failing.
            int averageEliminatedAttributes = 0;
            int interrogatedControls = 0;
            int totalEliminatedAttributes = 0;
            // Each GhostListModel is filtered separately by the ghost helper, using the adapter's
            // identity.
            foreach (GhostListModel ghostListModel in ghostListModels)
            {
                // Get only the ghosts needed to compute the metrics
                IList<Torrovio.Xray.Ghost> ghosts = mGhostHelperService.GetInterrogatedGhosts(componentIdentity, ghostListModel);
                // A null result for one list is skipped without affecting the totals from the
                // other lists.
                if (ghosts != null)
                {
                    foreach (Torrovio.Xray.Ghost ghost in ghosts)
                    {
                        // Every ghost adds one to the divisor, even if it has no eliminated
                        // attributes. Counts 3, 0 and 4 give a total of 7 over 3 controls.
                        interrogatedControls++;
                        totalEliminatedAttributes += ghost.EliminatedAttributes.Count;
                    }
                }
            }

            // Checking the count first keeps decimal.Divide from throwing DivideByZeroException
            // when no ghosts were found.
            if (interrogatedControls > 0)
            {
                // Only run the average if we have something to divide by, darn divide-by-zero!
                decimal average = decimal.Divide(totalEliminatedAttributes, interrogatedControls);
                // Math.Round on a decimal rounds half to even, then the result is truncated to
                // int. For example, 7/3 ≈ 2.33 gives 2, 5/2 = 2.5 gives 2, and 7/2 = 3.5 gives 4.
                averageEliminatedAttributes = (int)System.Math.Round(average);
            }

            // The same rounded value goes into Value and ValueIncludingChildren, because the
            // figure is already aggregated over every interrogated ghost of the adapter.
            metric.DisplayType = this.DisplayType;
            metric.Value = averageEliminatedAttributes;
            metric.ValueIncludingChildren = averageEliminatedAttributes;
            return metric;
        }
    }
}
