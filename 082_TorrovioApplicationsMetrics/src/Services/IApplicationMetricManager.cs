/*
 * Application-level coordinator of metric managers. It registers IMetricManager instances,
 * computes metrics for a component under given component and tech flags, and lists calculators. It
 * also classifies an IComponent into the ComponentType and TechType values that its other methods
 * take, and exposes start and end events for metric computation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Services
{
    public interface IApplicationMetricManager
    {
        int ComputeMetrics(ComponentIdentity componentId, ComponentType componentType, TechType techType);
        void RegisterManager(IMetricManager metricManager);

        IEnumerable<IMetricCalculator> GetPotentialCalculators(ComponentType componentType,
            TechType techTypes);

        IEnumerable<IMetricCalculator> GetCalculators();
        TechType GetTechType(IComponent component);
        ComponentType GetTypeOfComponent(IComponent component);
        bool CanComputeForControl(ComponentIdentity componentId);
        event EventHandler MetricComputationStarted;
        event EventHandler<ApplicationMetricsEventArgs> MetricComputationEnded;
    }
}
