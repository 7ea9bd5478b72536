/*
 * WCF service contract with one operation that takes a message string and returns a string reply.
 */
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    /// <summary>
    /// Represents an endpoint server used for inter-process communication (IPC).
    /// </summary>
    [ServiceContract]
    public interface ICrossProcessChannel
    {
        [OperationContract]
        string OnReceive(string messageData);
    }
}
