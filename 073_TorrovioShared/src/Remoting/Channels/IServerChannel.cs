/*
 * Server side of a channel: opening under a server name, which returns a bool, and closing. It
 * also sends a string to one client by id and is told when clients connect and disconnect.
 */
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels
{
    /// <summary>
    /// Represents a server channel endpoint.
    /// </summary>
    public interface IServerChannel
    {
        [OperationContract]
        bool Open(string serverName);
        [OperationContract]
        void Close();
        [OperationContract]
        string Send(string clientId, string messageData);
        [OperationContract]
        void OnClientConnect(string clientId, string data);
        [OperationContract]
        void OnClientDisconnect(string clientId);
    }
}
