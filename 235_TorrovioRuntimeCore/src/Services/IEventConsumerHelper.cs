namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Creates the event consumers the runtime configuration names, and stops them.
    /// </summary>
    public interface IEventConsumerHelper
    {
        /// <summary>
        /// Resolves the configured event consumer instances so that they subscribe to the events.
        /// </summary>
        void LoadConsumers();

        /// <summary>
        /// Stops the loaded event consumers.
        /// </summary>
        void StopConsumers();
    }
}
