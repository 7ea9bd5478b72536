using System;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Robot manager web socket service: listens for automation requests the robot manager sends over its messaging service.
    /// </summary>
    public interface IRobotManagerWebSocketService
    {
        /// <summary>
        /// Flag indicating if robot manager web socket service is started.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Starts the service for the given runtime container.
        /// </summary>
        void Start(IServiceProvider runtimeContainer);

        /// <summary>
        /// Stops the service.
        /// </summary>
        void Stop();
    }
}
