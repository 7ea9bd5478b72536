/*
 * Creates workflows of a requested type for a given capability.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface IWorkFlowFactory
    {
        /// <summary>
        /// T must be an IWorkflow; the capability passed in is the one requesting the workflow.
        /// </summary>
        T Create<T>(ICapability capability) where T : IWorkflow;
    }
}
