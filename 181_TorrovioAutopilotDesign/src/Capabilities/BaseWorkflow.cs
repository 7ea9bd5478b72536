/*
 * Base for workflows run by a capability: Initialize must bind the owning capability before
 * Execute, and both ExecutionCapability and IsCanceled derive from it, so nested workflows share
 * the capability's cancellation state.
 */
using Torrovio.Design.Services;

using Torrovio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Base class for all workflows that are executed by a capability.
    /// </summary>
    public abstract class BaseWorkflow : BaseAutopilotAction, IWorkflow, IWorkflowInitialize
    {
        #region Constructors

        protected BaseWorkflow(IDIProvider diProvider)
            : base(diProvider)
        {
        }
        #endregion

        #region Properties

        public ICapability Capability { get; private set; }

        protected override ICapability ExecutionCapability => Capability;

        /// <summary>
        /// False before Initialize, because Capability is null; afterward it mirrors the
        /// capability's flag.
        /// </summary>
        public override bool IsCanceled => Capability?.IsCanceled == true;

        #endregion

        #region Methods

        #region IWorkflowInitialize

        public void Initialize(ICapability capability)
        {
            // Rejects null so later reads of Capability need no check; the private setter means
            // only Initialize assigns it.
            Capability = capability ?? throw new ArgumentNullException(nameof(capability));
        }

        #endregion

        public override void Cancel()
        {
            base.Cancel();
        }
        #endregion

        public abstract void Execute(params object[] inputs);
    }
}
