/*
 * Shared base for autopilot capabilities and workflows. It resolves the controller, configuration
 * and workflow factory lazily from the DI provider on first use. It runs at most one nested
 * capability and one nested workflow at a time. Each Execute helper stores the running item in a
 * field so that Cancel can forward cancellation to it, and clears that field in a finally block
 * when the item returns or throws. Workflows are created against ExecutionCapability, which
 * subclasses supply, so each workflow is bound to the capability that owns it.
 */
using RaltaRix.Design;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Base class for all capability operations.
    /// </summary>
    public abstract class BaseAutopilotAction : ICancelableAction
    {
        /// <summary>
        /// Held for the object's lifetime; every lazily resolved service below comes from this
        /// provider.
        /// </summary>
        private readonly IDIProvider mDIProvider;
        private IAutopilotConfigurationService mAutopilotConfigurationService;
        private IAutopilotController mAutopilotController;
        private IWorkFlowFactory mWorkflowFactory;
        private IWorkflow mCurrentWorkflow;
        private ICapability mCurrentCapability;

        #region Constructors

        protected BaseAutopilotAction(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }
        #endregion

        #region Properties

        protected IDIProvider DIProvider => mDIProvider;

        /// <summary>
        /// Resolved on first access and cached, so later reads reuse the same instance without
        /// another DI lookup.
        /// </summary>
        protected IAutopilotController AutopilotController => mAutopilotController ?? (mAutopilotController = DIProvider.GetInstance<IAutopilotController>());

        protected IAutopilotConfigurationService AutopilotConfigurationService => mAutopilotConfigurationService ?? (mAutopilotConfigurationService = DIProvider.GetInstance<IAutopilotConfigurationService>());

        protected IWorkFlowFactory WorkflowFactory => mWorkflowFactory ?? (mWorkflowFactory = DIProvider.GetInstance<IWorkFlowFactory>());

        protected abstract ICapability ExecutionCapability { get; }

        public abstract bool IsCanceled { get; }

        #endregion

        #region Methods

        public virtual void Cancel()
        {
            // Each field is non-null only while its Execute helper is running, so this forwards
            // cancellation to whatever nested item is currently in progress and skips it
            // otherwise.
            mCurrentCapability?.Cancel();
            mCurrentWorkflow?.Cancel();
        }

        /// <summary>
        /// Resolves a new T from the DI provider and lets the caller set its inputs before it runs.
        /// It then runs the capability synchronously through the non-generic overload and returns
        /// it, so results can be read afterward. The guard rejects the call before an instance is
        /// created.
        /// </summary>
        protected T ExecuteCapability<T>(Action<T> initializationAction = null) where T : ICapability
        {
            if (mCurrentCapability != null)
            {
                throw new ApplicationException("Capability is already being executed.");
            }

            var capability = DIProvider.GetInstance<T>();
            if (initializationAction != null)
            {
                initializationAction.Invoke(capability);
            }
            ExecuteCapability(capability);

            return capability;

        }

        protected ICapability ExecuteCapability(ICapability capability)
        {
            if (mCurrentCapability != null)
            {
                throw new ApplicationException("Capability is already being executed.");
            }

            // Set before Execute so that a Cancel arriving during the run reaches this capability;
            // the finally clears it even on an exception, which allows the next call.
            mCurrentCapability = capability;
            try
            {
                mCurrentCapability.Execute();
                return mCurrentCapability;
            }
            finally
            {
                mCurrentCapability = null;
            }
        }

        protected T ExecuteWorkflow<T>(params object[] inputs) where T : IWorkflow
        {
            if (mCurrentWorkflow != null)
            {
                throw new ApplicationException("Workflow already in progress.");
            }

            // The factory binds the new workflow to ExecutionCapability, and the workflow's
            // IsCanceled reads from that capability.
            mCurrentWorkflow = WorkflowFactory.Create<T>(ExecutionCapability);
            try
            {
                mCurrentWorkflow.Execute(inputs);
                return (T)mCurrentWorkflow;
            }
            finally
            {
                mCurrentWorkflow = null;
            }
        }

        protected bool VerbosityAtLeast(ConfirmationVerbosity minimumVerbosity)
        {
            // Compares by the enum's underlying order; a configured value equal to the bound
            // passes both this check and VerbosityAtMost.
            return AutopilotConfigurationService.ConfirmationVerbosity >= minimumVerbosity;
        }

        protected bool VerbosityAtMost(ConfirmationVerbosity maximumVerbosity)
        {
            return AutopilotConfigurationService.ConfirmationVerbosity <= maximumVerbosity;
        }

        #endregion
    }
}
