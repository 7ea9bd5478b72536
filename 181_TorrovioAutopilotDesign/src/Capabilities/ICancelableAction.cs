/*
 * Shared contract for actions the user can cancel, such as capabilities and workflows.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface ICancelableAction
    {
        bool IsCanceled { get; }
        /// <summary>
        /// Handles any cleanup needed if the user cancels
        /// </summary>
        void Cancel();
    }
}
