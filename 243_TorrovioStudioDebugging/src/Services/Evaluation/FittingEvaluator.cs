/*
 * Evaluates the fittings of a paused automation against the runtime, and reads or writes single
 * fitting and entry-point values while paused. Every public method resolves a runtime context from
 * the automation's ID, gets that context's execution tracker (plus the component dictionary where
 * needed), and fetches execution args for the debugger's paused args hash code. EvaluateFittings
 * walks the fittings on the caller's thread and finds each host through GetWorkingHost. It starts
 * one task per ready host running EvaluateFitting and waits for them all. EvaluateFitting turns
 * the host's value or exception into an EvaluationResult shown by the fitting, bracketed by the
 * started and ended events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Runtime;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// IFittingEvaluator implementation.
    /// </summary>
    [Service(typeof(IFittingEvaluator))]
    public class FittingEvaluator : IFittingEvaluator
    {
        #region Member Variables
        
        /// <summary>
        /// Stored as the ValueDescription when the host reports the key was not executed.
        /// </summary>
        protected internal const string NOT_EXECUTED_MSG = "Not Executed";
        /// <summary>
        /// Uses the same text EvaluationInfoService shows for the ControlNotCreated state.
        /// </summary>
        protected internal const string NOT_MATCHED_MSG = "[Not Matched]";

        private readonly IRuntimeService mRuntimeService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IAutomationDebugger mDebugger;
        private readonly IEvaluationInfoService mEvalInfoService;
        private readonly IContextHelperService mContextHelper;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly ILogger mLogger;
        private readonly IDIProvider mProvider;
        /// <summary>
        /// Resolved on the first EvaluateFitting call rather than injected, so it is not readonly.
        /// </summary>
        private IAutomationEvaluator mAutomationEvaluator;

        #endregion

        #region Constructors

        public FittingEvaluator(IRuntimeService runtimeService, ITaskRunner taskRunner, IAutomationDebugger debugger,
            IEvaluationInfoService evalInfoService, IContextHelperService contextHelper, 
            IUIThreadInvoker uiThreadInvoker, ILogger logger, IDIProvider provider)
        {
            mRuntimeService = runtimeService;
            mTaskRunner = taskRunner;
            mDebugger = debugger;
            mEvalInfoService = evalInfoService;
            mContextHelper = contextHelper;
            mUIThreadInvoker = uiThreadInvoker;
            mLogger = logger;
            mProvider = provider;
        }

        #endregion   


        #region Events

        /// <summary>
        /// Fires when a fitting starts being evaluated.
        /// </summary>
        public event FittingEvaluationEventHandler FittingEvaluationStarted;

        /// <summary>
        /// Fires when a fitting finishes being evaluated.
        /// </summary>
        public event FittingEvaluationEventHandler FittingEvaluationEnded;
        #endregion

        #region IEvaluationService Implementation

        /// <summary>
        /// Evaluates the specified fittings.
        /// </summary>
        /// <param name="taskInfo">The evaluation task info holding the automation and its fittings.</param>
        public void EvaluateFittings(IEvaluationTaskInfo taskInfo)
        {
            // A null task info is rejected before any runtime lookup.
            if (taskInfo == null)
            {
                throw new ArgumentNullException(nameof(taskInfo));
            }

            // Track the runtime context info so we get the right bits
            var contextId = mContextHelper.GetContextId(taskInfo.AutomationId.ToString());
            // Both services come from the context matched to this automation, so hosts and args
            // belong to the paused run.
            var executionTracker = mRuntimeService.GetRuntimeService<IExecutionTracker>(contextId);
            var compDictionary = mRuntimeService.GetRuntimeService<IComponentDictionaryService>(contextId);

            // Get the execution args for evaluation
            var executionArgs = executionTracker.GetExecutionArgs(mDebugger.PausedArgsHashCode);

            // Evaluate each fitting to update it's state            
            var evalTasks = new List<ITask>();
            // The fittings are enumerated here a second time, after AutomationEvaluator already
            // listed them for its started event.
            foreach (var fitting in taskInfo.Fittings)
            {
                // This is checked before each fitting. If it throws, the method exits before
                // WaitAll, and per-fitting tasks already started keep running without being waited
                // on.
                taskInfo.ThrowIfCancellationRequested();

                // Fittings that cannot evaluate are skipped silently, with no appearance refresh.
                if (!fitting.CanEvaluate)
                {
                    continue;
                }

                // Get the connectable host which the evaluation
                // types will call methods on when executing.
                var connectableHost = GetWorkingHost(compDictionary, fitting, executionTracker, executionArgs);                
                // A null host means the connectable is neither on the call stack nor in the
                // component dictionary, so the fitting is left as it was.
                if (connectableHost == null)
                {
                    continue;
                }

                // Setup the expression info to be evaluated
                if (connectableHost.Initialized && 
                    connectableHost.FixupStatus == FixupStatus.Complete &&
                    connectableHost.RuntimeLinksConnected)
                {
                    // Each fitting is evaluated in its own task.
                    // This way any thrown exceptions are caught and displayed as an error and
                    // does not affect the rest of the fittings for the automation.
                    var evalTask = mTaskRunner.Run(() => EvaluateFitting(connectableHost, fitting, executionArgs));
                    // Only tasks for ready hosts are collected, so WaitAll waits on evaluations
                    // alone.
                    evalTasks.Add(evalTask);
                }
                // Host is not initialized, or fixup is required or the runtime is not fully linked.  Skip evaluation.
                else
                {
                    // The refresh task is fire-and-forget. It is not added to evalTasks, so it may
                    // finish after this method returns.
                    mTaskRunner.Run(() => fitting.RefreshEvaluationAppearance());
                }            
        }

            // Now that all the evaluations have been started, wait for them
            // to complete before exiting the task runner (and we wait for all pending evaluations 
            // on the automation this way).            
            mTaskRunner.WaitAll(evalTasks);
        }


        /// <summary>
        /// Gets the value from the specified fitting without adding it to the executed graph
        /// nor will it take offline tracking mode into account. 
        /// Since can only be called during execution, offline mode doesn't need to be evaluated.
        /// </summary>
        /// <param name="fitting">Fitting to get value for.</param>
        /// <returns>The fitting value.</returns>
        public object GetFittingDataValue(IEvaluationFitting fitting)
        {
            // Unlike EvaluateFittings, this path does not check CanEvaluate.
            if (fitting == null)
            {
                throw new ArgumentNullException(nameof(fitting));
            }

            // Track the runtime context info so we get the right bits
            var contextId = mContextHelper.GetContextId(fitting.Automator.UniqueId.ToString());
            // The context comes from fitting.Automator here rather than from a task info.
            var compDictionary = mRuntimeService.GetRuntimeService<IComponentDictionaryService>(contextId);
            var executionTracker = mRuntimeService.GetRuntimeService<IExecutionTracker>(contextId);

            var executionArgs = executionTracker.GetExecutionArgs(mDebugger.PausedArgsHashCode);
            var connectableHost = GetWorkingHost(compDictionary, fitting, executionTracker, executionArgs);
            // Falls back to the fitting's own ConnectableHost when no working host is found or it
            // is not initialized. The fixup and link checks used in EvaluateFittings are not
            // applied here.
            if (connectableHost == null || !connectableHost.Initialized)
            {
                connectableHost = fitting.ConnectableHost;
            }
            // The host returns failures such as KeyNotExecutedException as values. Here any
            // returned exception is thrown to the caller instead of being mapped to a state.
            var value = connectableHost.GetDataValue(fitting.DefaultMemberName, executionArgs, true);
            if (value is Exception e)
            {
                throw e;
            }
            return value;
        }

        /// <summary>
        /// Gets the value from the specified entry point without adding it to the executed graph
        /// nor will it take offline tracking mode into account. 
        /// Since can only be called during execution, offline mode doesn't need to be evaluated.
        /// </summary>
        /// <param name="entryPoint">Entry point to get the value from.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>The parameter value.</returns>
        public object GetInputParamDataValue(IEntryPoint entryPoint, string parameterName)
        {
            // A null entry point is rejected before the parameter name is checked.
            if (entryPoint == null)
            {
                throw new ArgumentNullException(nameof(entryPoint));
            }
            // A blank or whitespace parameter name is reported as ArgumentNullException, the same
            // as null.
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentNullException(nameof(parameterName));
            }
            // Track the runtime context info so we get the right bits
            var contextId = mContextHelper.GetContextId(entryPoint.Automator.UniqueId.ToString());
            var executionTracker = mRuntimeService.GetRuntimeService<IExecutionTracker>(contextId);

            var executionArgs = executionTracker.GetExecutionArgs(mDebugger.PausedArgsHashCode);
            // Entry points are read directly, with no working-host lookup.
            return entryPoint.GetDataValue(parameterName, executionArgs);
        }

        /// <summary>
        /// Sets the value on the specified fitting without adding it to the executed graph
        /// nor will it take offline tracking mode into account. 
        /// Since can only be called during execution, offline mode doesn't need to be evaluated.
        /// </summary>
        /// <param name="fitting">Fitting to get value for.</param>
        /// <param name="value">Value to set</param>
        public void SetFittingDataValue(IEvaluationFitting fitting, object value)
        {
            // A null fitting is rejected before any context lookup.
            if (fitting == null)
            {
                throw new ArgumentNullException(nameof(fitting));
            }

            // Track the runtime context info so we get the right bits
            var contextId = mContextHelper.GetContextId(fitting.Automator.UniqueId.ToString());
            var compDictionary = mRuntimeService.GetRuntimeService<IComponentDictionaryService>(contextId);
            var executionTracker = mRuntimeService.GetRuntimeService<IExecutionTracker>(contextId);

            var executionArgs = executionTracker.GetExecutionArgs(mDebugger.PausedArgsHashCode);
            var host = GetWorkingHost(compDictionary, fitting, executionTracker, executionArgs);
            // Same fallback as GetFittingDataValue: an uninitialized or missing working host is
            // replaced by the fitting's own host.
            if (host == null || !host.Initialized)
            {
                host = fitting.ConnectableHost;
            }

            // During evaluation we will Invoke to the main thread so our ambient transaction works
            // and changes made to the automation will get cached. Any code that relies on the main thread (and the ambiant transaction)
            // will work when executing on the main thread.
            mUIThreadInvoker.Invoke(() =>
            {
                try
                {
                    // Runs on the UI thread, so the write happens under that thread's ambient
                    // transaction.
                    host.SetDataValue(fitting.DefaultMemberName, value, executionArgs);
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The caller gets no exception and cannot tell the
                    // write failed.
                    mLogger.LogError<FittingEvaluator>(StudioLoggerConsts.DEBUGGING, ex, ex.Message);                    
                }
            });
        }

        /// <summary>
        /// Sets the value on the specified entry point without adding it to the executed graph
        /// nor will it take offline tracking mode into account. 
        /// Since can only be called during execution, offline mode doesn't need to be evaluated.
        /// </summary>
        /// <param name="entryPoint">Entry point to set the value on.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">Value to set</param>
        public void SetInputParamDataValue(IEntryPoint entryPoint, string parameterName, object value)
        {            
            if (entryPoint == null)
            {
                throw new ArgumentNullException(nameof(entryPoint));
            }
            // A blank or whitespace parameter name is reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentNullException(nameof(parameterName));
            }

            // Track the runtime context info so we get the right bits
            var contextId = mContextHelper.GetContextId(entryPoint.Automator.UniqueId.ToString());
            var executionTracker = mRuntimeService.GetRuntimeService<IExecutionTracker>(contextId);

            var executionArgs = executionTracker.GetExecutionArgs(mDebugger.PausedArgsHashCode);

            // During evaluation we will Invoke to the main thread so our ambient transaction works
            // and changes made to the automation will get cached. Any code that relies on the main thread (and the ambiant transaction)
            // will work when executing on the main thread.
            mUIThreadInvoker.Invoke(() =>
            {
                try
                {
                    // The entry point itself receives the value; no host lookup is involved.
                    entryPoint.SetDataValue(parameterName, value, executionArgs);
                }
                catch (Exception ex)
                {
                    // As with fittings, a failed write is logged and swallowed.
                    mLogger.LogError<FittingEvaluator>(StudioLoggerConsts.DEBUGGING, ex, ex.Message);                    
                }
            });
        }
        #endregion

        #region Protected and Internal Methods

        /// <summary>
        /// Evaluates an IEvaluationFitting.
        /// </summary>
        /// <param name="connectableHost">The host of the fitting.</param>
        /// <param name="fitting">The fitting to evaluate.</param>
        /// <param name="executionArgs">ExecutionEventArgs for evaluate the value of any fittings.</param>
        /// <returns>The evaluation result for the fitting.</returns>
        protected internal EvaluationResult EvaluateFitting(IConnectableHost connectableHost, IEvaluationFitting fitting,
            ExecutionEventArgs executionArgs)
        {
            // Create the evaluation result with common data for success and failure
            var result = new EvaluationResult
            {
                DataType = fitting.EvaluationDataType,
                Fitting = fitting,
                PausedLink = mDebugger.PausedLink
            };

            // Lazy load evaluator since it is tied to debugger running and allows this to be added as a startup component
            if (mAutomationEvaluator == null)
            {
                // Resolved through the provider at first use. Concurrent fitting tasks may each
                // resolve it before the field is set.
                mAutomationEvaluator = mProvider.GetInstance<IAutomationEvaluator>();
            }

            // Anything thrown inside this block becomes an Error result, including exceptions from
            // FittingEvaluationStarted handlers or BeginEvaluation. DisplayEvaluation and the
            // ended event then run in every case.
            try
            {
                // Fire evaluation started event
                FittingEvaluationStarted?.Invoke(fitting);

                // Tell the fitting we are starting to evaluate
                fitting.BeginEvaluation();

                // Get the fitting's value
                var value = connectableHost.GetDataValue(fitting.DefaultMemberName, executionArgs, true);
                // The host signals these outcomes by returning exception instances rather than
                // throwing them. For example, a KeyNotExecutedException gives state NotExecuted,
                // text "Not Executed" and no details, and GetEvaluationInfo is skipped.
                if (value is KeyNotExecutedException)
                {
                    result.State = EvaluationState.NotExecuted;
                    result.ValueDescription = NOT_EXECUTED_MSG;
                }
                else if (value is ControlNotCreatedException)
                {
                    // An unmatched control gives ControlNotCreated with the "[Not Matched]" text
                    // and no Details.
                    result.State = EvaluationState.ControlNotCreated;
                    result.ValueDescription = NOT_MATCHED_MSG;
                }
                else
                {
                    // Evaluation is good to go!  
                    result.Value = value;
                    // Any other returned value, including null or an exception type not listed
                    // above, counts as Evaluated.
                    result.State = EvaluationState.Evaluated;

                    // Get the evaluation info for the fitting, value, and state
                    mEvalInfoService.GetEvaluationInfo(result.State, value, fitting, out string valueText, out string details);

                    // Set the evaluation info for the fittings result
                    result.ValueDescription = valueText;
                    // Details come from EvaluationInfoService, for example the fitting type
                    // description, the member name and "Value: 5".
                    result.Details = details;

                }
            }
            catch (Exception ex)
            {
                // Evaluation failed, set the error state to show the error
                result.State = EvaluationState.Error;
                // Value stays unset on failure. The exception message becomes the Details, and the
                // exception itself is kept for display.
                result.ValueDescription = "ERROR";
                result.Details = ex.Message;
                result.Exception = ex;
            }
            finally
            {
                // Have the fitting display the evaluation result
                fitting.DisplayEvaluation(result);

                // Fire evaluation ended event
                FittingEvaluationEnded?.Invoke(fitting);
            }

            // Return the result
            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the working host for the evaluation so that values are tracked.
        /// </summary>
        /// <param name="compDictionary">Current component dictionary</param>
        /// <param name="fitting">Evaluation fitting</param>
        /// <param name="executionTracker">Current execution tracker</param>
        /// <param name="executionArgs">Current execution args</param>
        /// <returns>Host for making fitting type calls</returns>
        private IConnectableHost GetWorkingHost(IComponentDictionaryService compDictionary, IEvaluationFitting fitting,
            IExecutionTracker executionTracker, ExecutionEventArgs executionArgs)
        {
            // The block's connectable ID is used for both lookups below.
            var id = fitting.EvaluationBlock.ConnectableUniqueId;
            // The host on the paused call stack is tried first, so values come from the frame
            // actually being executed.
            var host = executionTracker.GetHostFromCallStack(executionArgs, id);
            if (host != null)
            {
                return host;
            }

            // Connectable host will be null if there are no runtime links to the connectable yet.
            if (!compDictionary.TryGet(id, out IComponent comp))
            {
                // Returns null when the connectable has no runtime component yet. Callers either
                // skip the fitting or fall back to its own ConnectableHost.
                return null;
            }
            // A component that is not an IConnectableHost also yields null, which callers treat
            // the same as a missing component.
            return comp as IConnectableHost;
        }
        #endregion
    }
}
