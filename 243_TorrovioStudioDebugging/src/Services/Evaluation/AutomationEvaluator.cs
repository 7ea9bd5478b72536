/*
 * Runs at most one background evaluation per automation. It uses a dictionary keyed by automation
 * ID, which also serves as the lock for all shared state. StartEvaluation registers an
 * EvaluationTaskInfo, raises AutomationEvaluationStarted and hands the fitting evaluator's
 * EvaluateFittings to the task runner. A continuation then calls CleanupEvaluation, which removes
 * the entry only if it is still the same instance, disposes it and raises
 * AutomationEvaluationEnded. CancelAllEvaluations signals and forgets every entry, so a new
 * evaluation for the same automation can start before the cancelled one has cleaned up.
 */
using RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// IAutomationEvaluator implementation.
    /// </summary>
    [Service(typeof(IAutomationEvaluator))]
    public class AutomationEvaluator : IAutomationEvaluator
    {
        #region Member Variables

        private readonly IAutomationDebuggerService mDebugger;
        private readonly ITaskRunner mTaskRunner;
        private readonly ILogger mLogger;

        /// <summary>
        /// Holds one entry per automation with an evaluation in flight. It is also the lock object,
        /// because the cleanup continuation touches it from another thread.
        /// </summary>
        private readonly Dictionary<ComponentIdentity, IEvaluationTaskInfo> mTaskDictionary = new Dictionary<ComponentIdentity, IEvaluationTaskInfo>();

        #endregion

        #region Constructors

        public AutomationEvaluator(IAutomationDebuggerService debugger, ITaskRunner taskRunner, ILogger logger)
        {
            mDebugger = debugger;
            mTaskRunner = taskRunner;
            mLogger = logger;
        }

        #endregion

        #region Events

        public event AutomationEvaluationEventHandler AutomationEvaluationStarted;

        public event AutomationEvaluationEventHandler AutomationEvaluationEnded;

        #endregion

        #region IAutomationEvaluator Implementation

        /// <summary>
        /// Gets the number automations currently being evaluated.
        /// </summary>
        public int ActiveEvaluationCount
        {
            get
            {
                // The lock is taken here too, so the count is never read in the middle of an Add,
                // Remove or Clear.
                lock (mTaskDictionary)
                {
                    return mTaskDictionary.Count;
                }
            }
        }

        /// <summary>
        /// Starts evaluating the specified fittings.
        /// </summary>
        /// <param name="automationId">Automation ID</param>
        /// <param name="fittings">Evaluation fittings</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when automationId or fittings are null.
        /// </exception>
        public void StartEvaluation(ComponentIdentity automationId, IEnumerable<IEvaluationFitting> fittings)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }
            if (fittings == null)
            {
                throw new ArgumentNullException(nameof(fittings));
            }

            lock (mTaskDictionary)
            {
                // A second request for an automation already being evaluated is dropped after a
                // debug log entry. It is not queued, and the caller gets no signal that nothing
                // started.
                if (mTaskDictionary.ContainsKey(automationId))
                {
                    mLogger.LogDebug<AutomationEvaluator>(StudioLoggerConsts.DEBUGGING,
                        $"{nameof(AutomationEvaluator)}.{nameof(StartEvaluation)} - Task not added.  " +
                        $"Evaluation already in progress for Automation.  Id: {automationId}");
                    return;
                }

                var taskInfo = new EvaluationTaskInfo(automationId, fittings);
                mTaskDictionary.Add(automationId, taskInfo);

                // A fitting evaluator is requested from the debugger service on every call rather
                // than cached.
                var evaluator = mDebugger.GetFittingEvaluator();

                // The started event is raised inside the lock, before the task is queued. Handlers
                // run while other callers are blocked and receive a new list built from the
                // fittings.
                AutomationEvaluationStarted?.Invoke(automationId, fittings.ToList());

                // Cleanup is chained onto the returned task, so the dictionary entry is released
                // and the ended event raised once EvaluateFittings stops.
                mTaskRunner.Run(() => evaluator.EvaluateFittings(taskInfo))
                           .ContinueWith(evalFunc => CleanupEvaluation(taskInfo));
            }
        }

        /// <summary>
        /// Cancels all pending evaluations.
        /// </summary>
        public void CancelAllEvaluations()
        {
            lock (mTaskDictionary)
            {
                // Each entry is signalled and then the map is emptied straight away. When those
                // tasks finish, their CleanupEvaluation finds no entry, or a newer one, and only
                // disposes.
                foreach (var taskInfo in mTaskDictionary.Values)
                {
                    taskInfo.Cancel();
                }

                mTaskDictionary.Clear();
            }
        }
        #endregion

        #region Protected and Internal Methods

        /// <summary>
        /// Removes task info from the map and raises the AutomationEvaluationEnded event.
        /// </summary>
        /// <param name="evalTaskInfo">Evaluation task info instance</param>
        [ExcludeFromCodeCoverage]
        protected internal void CleanupEvaluation(IEvaluationTaskInfo evalTaskInfo)
        {
            lock (mTaskDictionary)
            {
                // The identity check guards against removing a newer entry. For example: A starts
                // task 1, CancelAllEvaluations clears the map, then A starts task 2. When task 1's
                // cleanup arrives, it must leave task 2's entry in place.
                if (mTaskDictionary.TryGetValue(evalTaskInfo.AutomationId, out var currentTaskInfo) &&
                    ReferenceEquals(currentTaskInfo, evalTaskInfo))
                {
                    mTaskDictionary.Remove(evalTaskInfo.AutomationId);
                }
                // The task info is always disposed, whether or not it was still in the map.
                evalTaskInfo.Dispose();
            }

            // The ended event is raised outside the lock and after disposal. AutomationId and
            // Fittings do not depend on the disposed token source, so they are still readable.
            AutomationEvaluationEnded?.Invoke(evalTaskInfo.AutomationId, evalTaskInfo.Fittings.ToList());
        }

        #endregion
    }
}
