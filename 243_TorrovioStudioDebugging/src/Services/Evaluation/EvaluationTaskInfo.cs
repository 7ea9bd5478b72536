/*
 * Carries one automation's ID and fittings to the fitting evaluator, together with a cancellation
 * token source. AutomationEvaluator creates it, may call Cancel, and disposes it in cleanup.
 * FittingEvaluator calls ThrowIfCancellationRequested before each fitting.
 */
using RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Used to provide evaluation information to the task runner service.
    /// </summary>
    public class EvaluationTaskInfo : IEvaluationTaskInfo
    {
        #region Member Variables

        /// <summary>
        /// There is one source per instance and it is never reset, so once cancelled an instance
        /// stays cancelled.
        /// </summary>
        private readonly CancellationTokenSource mCancelTokenSource = new CancellationTokenSource();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a EvaluationTaskInfo instance.
        /// </summary>
        /// <param name="automationId">Automation Id</param>
        /// <param name="fittings">Evaluation fittings</param>
        /// <exception cref="System.ArgumentNullException">
        ///  Thrown when automationId or fittings are null.
        /// </exception>
        public EvaluationTaskInfo(ComponentIdentity automationId, IEnumerable<IEvaluationFitting> fittings)
        {
            // An empty identity is rejected like a null one.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            AutomationId = automationId;
            // The sequence is stored as given, not copied, and each consumer enumerates it again.
            Fittings = fittings ?? throw new ArgumentNullException(nameof(fittings));
        }
        #endregion

        #region IEvaluationTaskInfo Implementation

        /// <summary>
        /// Gets the evaluation automation identifier.
        /// </summary>
        public ComponentIdentity AutomationId { get; }

        /// <summary>
        /// Gets the evaluation fittings.
        /// </summary>
        public IEnumerable<IEvaluationFitting> Fittings { get; }

        /// <summary>
        /// Cancels the evaluation
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Cancel()
        {
            // This must come before Dispose, because a disposed CancellationTokenSource throws
            // ObjectDisposedException here.
            mCancelTokenSource.Cancel();
        }

        /// <summary>
        /// Throws if cancellation has been requested by the user.
        /// This allows for cancelation in the middle of a task and supports
        /// asynchronous cancel to more complex evaluation flows if necessary.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void ThrowIfCancellationRequested()
        {
            // Throws OperationCanceledException once Cancel has been called. Reading Token after
            // Dispose throws ObjectDisposedException instead.
            mCancelTokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional never matters here, because the field is readonly and always
            // initialised.
            mCancelTokenSource?.Dispose();
        }

        #endregion
    }
}
