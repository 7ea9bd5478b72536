/*
 * Contract for one metric: display text, sort order, the component and technology flags it applies
 * to, and a ComputeMetric call against a metric manager.
 */
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Calculators
{
    public interface IMetricCalculator
    {
        string DisplayName { get; }
        string DetailedDescription { get; }
        int SortIndex { get; }
        ComponentType ComponentType { get; }
        TechType TechnologySupported { get; }
        MetricDisplayValueType DisplayType { get; }


        void Update(bool includeTechDescription);
        /// <summary>
        /// Implementations may return null, as XrayUsagePerTechniqueCalculator does for a wrong
        /// manager type or a non-adapter component.
        /// </summary>
        Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager);
    }
}
