/*
 * Registry of IMetricCalculator instances, with a lookup that filters calculators by ComponentType
 * and TechType flags.
 */
using System.Collections.Generic;
using Torrovio.Applications.Metrics.Calculators;

namespace Torrovio.Applications.Metrics.Services
{
    using Models;

    public interface ICalculatorManager
    {
        void RegisterCalculator(IMetricCalculator metricCalculator);

        IEnumerable<IMetricCalculator> GetCalculatorsForTypes(ComponentType componentType,
            TechType xrayType);

        IEnumerable<IMetricCalculator> GetCalculators();
    }
}
