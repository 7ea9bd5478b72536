/*
 * Workflows are cancellable sub-steps run for a capability; a separate interface lets them be
 * initialised with that capability.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface IWorkflow : ICancelableAction
    {
        /// <summary>
        /// Provides access back to the capability that triggered this workflow
        /// </summary>
        ICapability Capability { get; }

        /// <summary>
        /// Inputs are untyped and depend on the workflow, for example a prompt text and a file
        /// filter for browsing.
        /// </summary>
        void Execute(params object[] inputs);
    }

    public interface IWorkflowInitialize
    {
        void Initialize(ICapability capability);
    }
}
