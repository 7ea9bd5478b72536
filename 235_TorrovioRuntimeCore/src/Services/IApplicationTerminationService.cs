/*
 * Contract for ending the current application: either a requested shutdown that throws on failure,
 * or a kill.
 */
namespace Torrovio.Runtime.Core.Services
{
    public interface IApplicationTerminationService
    {
        /// <summary>
        /// Prompt the current application to terminate.  If unable to do so for whatever reason, will throw.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Kills the current application by its pid.
        /// </summary>
        void Kill();
    }
}
