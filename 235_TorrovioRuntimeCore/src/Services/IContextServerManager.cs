namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Defines Context Server Manager
    /// </summary>
    public interface IContextServerManager
    {
        /// <summary>
        /// Starts the server
        /// </summary>
        void StartServer();

        /// <summary>
        /// Stops the server
        /// </summary>
        void StopServer();
    }
}
