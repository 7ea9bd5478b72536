/*
 * Receives named-pipe calls and forwards them to the server channel: Send returns the channel's
 * OnReceive reply, RegisterClient passes the client id on, and Ping does nothing but answer.
 */
using System;
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    /// <summary>
    /// Single instance mode is needed because ServiceHostFactory passes an already built object to
    /// ServiceHost, and WCF accepts an instance only in this mode.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CrossProcessPipe : ICrossProcessPipe
    {
        private readonly ICrossProcessServerChannel mServerChannel;

        public CrossProcessPipe(ICrossProcessServerChannel serverChannel)
        {
            mServerChannel = serverChannel ?? throw new ArgumentNullException(nameof(serverChannel));
        }

        public void Ping()
        {
        }

        public string Send(string data)
        {
            if(string.IsNullOrWhiteSpace(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            return mServerChannel.OnReceive(data);
        }

        public void RegisterClient(string clientId)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            mServerChannel.RegisterClient(clientId);
        }
    }
}
