/*
 * Stores and returns the RuntimeOptions object that governs starting and stopping the runtime,
 * through paired get and set calls.
 */
namespace Torrovio.Runtime.Core.Services
{
    public interface IRuntimeOptionsService
    {
        /// <summary>
        /// Gets the RuntimeOptions object that contains all necessary information to start and stop the runtime.
        /// </summary>
        RuntimeOptions GetOptions();

        /// <summary>
        /// Sets the RuntimeOptions object that contains all necessary information to start and stop the runtime.
        /// </summary>
        void SetOptions(RuntimeOptions options);
    }
}
