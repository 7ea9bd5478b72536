/*
 * Contract for a user-facing autopilot action that can be cancelled: a check for whether it can
 * run, an optional starting prompt, and the action itself.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface ICapability: ICancelableAction
    {
        /// <summary>
        /// Can be used to pass an initial prompt into the capability
        /// </summary>
        string InitialPrompt { get; set; }

        /// <summary>
        /// Determines if the capability can be executed given the current context
        /// </summary>
        /// <returns>true if the capability can be executed</returns>
        bool CanExecute();

        /// <summary>
        /// Executes the capability action
        /// </summary>
        void Execute();
    }
}
