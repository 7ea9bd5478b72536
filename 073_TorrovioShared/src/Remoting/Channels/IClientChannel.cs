/*
 * Contract for connecting to a named server under a client id, sending strings that return a
 * string reply, and disconnecting.
 */
namespace Torrovio.Shared.Remoting.Channels
{
    /// <summary>
    /// Represents a client channel endpoint.
    /// </summary>
    public interface IClientChannel
    {
        bool IsConnected { get; }
        bool Connect(string serverName, string clientId);
        void Disconnect();
        /// <summary>
        /// logMessage is optional and defaults to null.
        /// </summary>
        string Send(string messageData, string logMessage = null);
    }
}
