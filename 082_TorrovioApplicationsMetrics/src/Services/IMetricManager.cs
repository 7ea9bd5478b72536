/*
 * Per-technology metric provider: computes MetricContainer collections for a component under
 * component and tech flags, and lists its calculators, all or filtered.
 */
using System.Collections.Generic;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Services
{
    public interface IMetricManager
    {
        ICollection<MetricContainer> ComputeMetrics(ComponentIdentity componentId, ComponentType componentType, TechType techType);

        bool AreMetricsSupported(ComponentIdentity componentId);

        ICollection<IMetricCalculator> GetCalculators(ComponentType componentType, TechType techType);

        IEnumerable<IMetricCalculator> GetCalculators();
    }
}
