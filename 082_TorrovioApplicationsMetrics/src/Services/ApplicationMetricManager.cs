/*
 * Aggregates the registered metric managers and runs metric computations for a component in the
 * background. Managers add themselves through RegisterManager. ComputeMetrics stamps each request
 * with an increasing run id and hands the work to the task runner, which asks every manager that
 * supports the component for its metric containers. Listeners get MetricComputationStarted before
 * any manager runs, and MetricComputationEnded with the gathered result and run id afterwards,
 * even when a manager throws. Helper methods classify a component as adapter or control and derive
 * its tech type from its Xray files.
 */
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Services
{
    [Service(typeof(IApplicationMetricManager), Type = ServiceType.Service, Containers = SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class ApplicationMetricManager : IApplicationMetricManager
    {
        public event EventHandler MetricComputationStarted;
        public event EventHandler<ApplicationMetricsEventArgs> MetricComputationEnded;
        /// <summary>
        /// Filled only through RegisterManager. It is read by the calculator queries and by the
        /// background computation, and mComputingLock does not guard it.
        /// </summary>
        protected internal List<IMetricManager> MetricManagers { get; set; } = new List<IMetricManager>();

        private readonly ITaskRunner mTaskRunner;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IXrayFileResolverService mXrayFileResolverService;
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Incremented under mComputingLock on each ComputeMetrics call, so the first run gets id
        /// 1.
        /// </summary>
        private int mRunId;
        private readonly object mComputingLock = new object();

        public ApplicationMetricManager(ITaskRunner taskRunner, IComponentDictionaryService componentDictionaryService, IXrayFileResolverService xrayFileResolverService, IComponentInfoService componentInfoService)
        {
            mTaskRunner = taskRunner;
            mComponentDictionaryService = componentDictionaryService;
            mXrayFileResolverService = xrayFileResolverService;
            mComponentInfoService = componentInfoService;
        }

        public int ComputeMetrics(ComponentIdentity componentId, ComponentType componentType, TechType techType)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId));
            lock (mComputingLock)
            {
                // Incrementing and copying inside the lock gives each call its own id. The lambda
                // captures the local copy, so a later call that bumps mRunId before this task runs
                // does not change the id reported in MetricComputationEnded.
                mRunId++;
                var runId = mRunId;
                mTaskRunner.Run(() => InternalComputeMetrics(componentId, runId, componentType, techType));
                return mRunId;
            }
        }

        /// <summary>
        /// Concatenates each manager's matching calculators in registration order and does not
        /// remove duplicates.
        /// </summary>
        public IEnumerable<IMetricCalculator> GetPotentialCalculators(ComponentType componentType, TechType techTypes)
        {
            var calculators = new List<IMetricCalculator>();
            foreach (var metricManager in MetricManagers)
            {
                calculators.AddRange(metricManager.GetCalculators(componentType, techTypes));
            }
            return calculators;
        }

        /// <summary>
        /// Same aggregation over every calculator each manager knows, with no filtering by
        /// component or technology.
        /// </summary>
        public IEnumerable<IMetricCalculator> GetCalculators()
        {
            var calculators = new List<IMetricCalculator>();
            foreach (var metricManager in MetricManagers)
            {
                calculators.AddRange(metricManager.GetCalculators());
            }
            return calculators;
        }
        public bool CanComputeForControl(ComponentIdentity componentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId), "ComponentId cannot be null.");
            var component = mComponentDictionaryService.Get(componentId);
            // Anything that is not an IMatchControl, including a null lookup result, counts as
            // computable. Controls qualify only when they are matched by Torrovio ID.
            if (component is IMatchControl matchControl)
            {
                return matchControl.IsMatchedWithTorrovioID;
            }
            return true;
        }
        public void RegisterManager(IMetricManager metricManager)
        {
            if (metricManager == null)
            {
                throw new ArgumentNullException(nameof(metricManager));
            }

            MetricManagers.Add(metricManager);
        }

        public ComponentType GetTypeOfComponent(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            ComponentType componentType;
            // Adapter is tested first, so a component implementing both interfaces counts as an
            // adapter.
            if (component is IAdapter)
                componentType = ComponentType.Adapter;
            else if (component is IMatchControl)
                componentType = ComponentType.Control;
            else
                throw new ApplicationException("Component is not an IMatchControl or IAdapter.  No component type found.");
            return componentType;
        }

        public TechType GetTechType(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            var techType = TechType.None;
            // For an adapter the flags come from its master Xray files, the names ending in .xray.
            // Any non-web file adds DotNet and any web file adds Web, so a mix yields DotNet |
            // Web, and no master files leaves TechType.None.
            if (component is IAdapter adapter)
            {
                var uniqueId = mComponentInfoService.GetUniqueId(adapter);
                var xrayMasterFiles = mXrayFileResolverService.GetXrayFiles(uniqueId, false).Where(filename => filename.EndsWith(".xray"));
                if (mXrayFileResolverService.HasNonWebXrayFiles(xrayMasterFiles))
                {
                    techType |= TechType.DotNet;
                }
                if (mXrayFileResolverService.HasWebXrayFiles(xrayMasterFiles))
                {
                    techType |= TechType.Web;
                }
            }
            else if (component is IMatchControl)
            {
                // A control always has a single technology: Web when it is an Xray control,
                // otherwise DotNet.
                techType = component is global::RaltaRix.Adapters.Xray.IXrayControl ? TechType.Web : TechType.DotNet;
            }
            else
            {
                throw new ApplicationException("Component is not an IMatchControl or IAdapter.  No tech type found.");
            }
            return techType;
        }

        private void InternalComputeMetrics(ComponentIdentity componentId, int runId, ComponentType componentType, TechType techType)
        {
            // Runs on the task runner, so both events are raised on the task runner's thread, not
            // on the thread that called ComputeMetrics.
            if (MetricComputationStarted != null)
                MetricComputationStarted(this, EventArgs.Empty);
            // StartTime is local time, and RunDuration is later taken as the difference from
            // another DateTime.Now reading.
            var metricComputationResult = new MetricComputationResult {StartTime = DateTime.Now};
            var metricContainers = new List<MetricContainer>();
            try
            {
                foreach (var metricManager in MetricManagers)
                {
                    //don't compute for a leaf that is not interrogated with torrovio id
                    if (metricManager.AreMetricsSupported(componentId))
                    {
                        metricContainers.AddRange(metricManager.ComputeMetrics(componentId, componentType, techType));
                    }
                }
            }
            finally
            {
                // The finally block reports whatever containers were collected before any
                // exception; the exception then continues on to the task runner.
                metricComputationResult.Metrics = metricContainers;
                metricComputationResult.RunDuration = DateTime.Now - metricComputationResult.StartTime;
                if (MetricComputationEnded != null)
                    MetricComputationEnded(this, new ApplicationMetricsEventArgs(metricComputationResult, runId));
            }
        }
    }

    /// <summary>
    /// Carries a computation result together with the run id of the ComputeMetrics call that
    /// started it; a null result is rejected.
    /// </summary>
    public class ApplicationMetricsEventArgs : EventArgs
    {
        public MetricComputationResult MetricComputationResult { get; }
        public int RunId { get; }

        public ApplicationMetricsEventArgs(MetricComputationResult metricComputationResult, int runId)
        {
            MetricComputationResult = metricComputationResult ?? throw new ArgumentNullException(nameof(metricComputationResult));
            RunId = runId;
        }
    }
}
