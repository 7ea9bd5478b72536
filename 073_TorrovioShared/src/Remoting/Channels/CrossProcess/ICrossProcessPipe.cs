/*
 * WCF service contract for a pipe, offering a ping, a string send with a string reply, and client
 * registration.
 */
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    [ServiceContract]
    public interface ICrossProcessPipe
    {
        [OperationContract]
        void Ping();
        [OperationContract]
        string Send(string data);
        [OperationContract]
        void RegisterClient(string clientId);
    }
}
