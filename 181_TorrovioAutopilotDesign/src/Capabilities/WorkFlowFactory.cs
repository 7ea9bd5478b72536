/*
 * Creates workflows from the DI provider and binds each one to the capability that owns it before
 * returning, so callers receive a workflow that is ready for Execute.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// <c>IWorkFlowFactory</c> implementation.
    /// </summary>
    [Service(typeof(IWorkFlowFactory), ServiceType.Autonomous)]
    public class WorkFlowFactory : IWorkFlowFactory
    {
        private readonly IDIProvider mDIProvider;

        #region Constructors

        public WorkFlowFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }
        #endregion

        #region Methods

        public T Create<T>(ICapability capability) where T : IWorkflow
        {
            if (capability is null)
            {
                throw new ArgumentNullException(nameof(capability));
            }

            // A null capability is rejected before this lookup. Each resolved T must implement
            // IWorkflowInitialize, as BaseWorkflow does; otherwise the cast below throws
            // InvalidCastException.
            var workflow = mDIProvider.GetInstance<T>();
            ((IWorkflowInitialize)workflow).Initialize(capability);

            return workflow;
        }
        #endregion
    }
}
