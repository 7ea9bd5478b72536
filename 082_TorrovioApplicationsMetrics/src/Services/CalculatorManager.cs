/*
 * Keeps the registry of metric calculators and filters it by component type and technology.
 * Calculators are appended on registration, and both queries read the same live list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Metrics.Services
{
    [Service(typeof(ICalculatorManager), Type = ServiceType.Service, Containers = SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    internal class CalculatorManager : ICalculatorManager
    {
        private List<IMetricCalculator> mCalculators = new List<IMetricCalculator>();

        public void RegisterCalculator(IMetricCalculator calculator)
        {
            // Null throws NullReferenceException, and the same calculator can be registered more
            // than once.
            if (calculator != null)
            {
                mCalculators.Add(calculator);
            }
            else
            {
                throw new NullReferenceException("Calculator argument was null, cannot register a null calculator.");
            }
        }

        /// <summary>
        /// A calculator matches when its ComponentType flags include the requested one and the tech
        /// flags are contained either way. A DotNet | Web request matches a DotNet calculator, and
        /// a Web request matches a DotNet | Web calculator, but a Web request does not match a
        /// DotNet-only one. The Where result is lazy, so it reflects registrations made before it
        /// is enumerated.
        /// </summary>
        public IEnumerable<IMetricCalculator> GetCalculatorsForTypes(ComponentType componentType, TechType techType)
        {
            //DR590843 - Changed from == to HasFlag. This is to support calculators that support multiple TechTypes.
            return mCalculators.Where((c) => c.ComponentType.HasFlag(componentType) && (techType.HasFlag(c.TechnologySupported) || (c.TechnologySupported.HasFlag(techType))));
        }

        public IEnumerable<IMetricCalculator> GetCalculators()
        {
            // Returns the internal list itself, so callers see later registrations.
            return mCalculators;
        }
    }
}
