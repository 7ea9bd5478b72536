using Torrovio.Shared.Remoting.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Binding = System.ServiceModel.Channels.Binding;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    [ExcludeFromCodeCoverage]
    public class ServiceHostFactory : IServiceHostFactory
    {
        private readonly IRemotingConfigurationService mRemotingConfigurationService;

        public ServiceHostFactory(IRemotingConfigurationService remotingConfigurationService)
        {
            mRemotingConfigurationService = remotingConfigurationService;
        }

        public IServiceHost CreateServerServiceHost(string serverName, ICrossProcessServerChannel serverChannel)
        {
            if(string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            if(serverChannel == null)
            {
                throw new ArgumentNullException(nameof(serverChannel));
            }

            string addressString = "net.pipe://" + CrossProcessConstants.Port + "/" + serverName;

            var address     = new Uri(addressString);
            // The pipe wraps the server channel and is hosted as a single instance, so every
            // client call reaches this one channel object.
            var crossProcessPipe = new CrossProcessPipe(serverChannel);
            var serviceHost = new ServiceHost(crossProcessPipe, address);

            // The endpoint exposes the ICrossProcessPipe contract, which is the contract
            // CreateChannelToServer builds its proxy for.
            serviceHost.AddServiceEndpoint(typeof(ICrossProcessPipe), CreateBinding(), address);

            return new ServiceHostWrapper(serviceHost);
        }

        public IServiceHost CreateClientServiceHost(string clientId, ICrossProcessChannel clientChannel)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            if(clientChannel == null)
            {
                throw new ArgumentNullException(nameof(clientChannel));
            }

            string addressString = "net.pipe://" + CrossProcessConstants.Port + "/" + clientId;
            var    address       = new Uri(addressString);
            // The client channel object itself is hosted, so calls the server makes through
            // CreateChannelToClient land on it.
            var    serviceHost   = new ServiceHost(clientChannel, address);

            serviceHost.AddServiceEndpoint(typeof(ICrossProcessChannel), CreateBinding(), address);

            return new ServiceHostWrapper(serviceHost);
        }

        public ICrossProcessPipe CreateChannelToServer(string serverName)
        {
            if(string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            string               addressString  = "net.pipe://" + CrossProcessConstants.Port + "/" + serverName;
            EndpointAddress      endpointAddress = new EndpointAddress(addressString);
            // A new ChannelFactory is built on every call, and the returned proxy is not opened
            // here; WCF opens it on first use.
            ChannelFactory<ICrossProcessPipe> factory         = new ChannelFactory<ICrossProcessPipe>(CreateBinding(), endpointAddress);
            return factory.CreateChannel();
        }

        public ICrossProcessChannel CreateChannelToClient(string clientId)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            string                  addressString   = "net.pipe://" + CrossProcessConstants.Port + "/" + clientId;
            EndpointAddress         endpointAddress = new EndpointAddress(addressString);
            ChannelFactory<ICrossProcessChannel> factory         = new ChannelFactory<ICrossProcessChannel>(CreateBinding(), endpointAddress);

            return factory.CreateChannel();
        }

        private Binding CreateBinding()
        {
            // Security mode None applies no transport security on the pipe; with the default
            // buffered transfer, WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so
            // the two configured values must match.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                MaxBufferSize               = mRemotingConfigurationService.PipeMaxBufferSize,
                MaxReceivedMessageSize      = mRemotingConfigurationService.PipeMaxReceivedMessageSize,
                CloseTimeout                = mRemotingConfigurationService.PipeCloseTimeout,
                ReceiveTimeout              = mRemotingConfigurationService.PipeReceiveTimeout,
                SendTimeout                 = mRemotingConfigurationService.PipeSendTimeout
            };

            return binding;
        }
    }
}
