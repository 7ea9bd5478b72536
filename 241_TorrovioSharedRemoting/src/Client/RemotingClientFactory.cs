/*
 * Builds a remoting client by filling a DI container with the chosen client channel, the channel's
 * own registrations and default implementations of every service the client graph needs. It then
 * resolves and returns IRemotingClient. Defaults are added only for interfaces the container
 * cannot already supply, so anything registered earlier, by the caller or by the channel
 * registration service, takes precedence. Most services are singletons, so the container holds one
 * client graph; compression services and proxy objects are transient, so each resolution gets a
 * new instance.
 */
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Channels.CrossProcess;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Client
{
    public class RemotingClientFactory : IRemotingClientFactory
    {
        private readonly IChannelRegistrationService mChannelRegistrationService;

        /// <summary>
        /// Constructor for the factory.
        /// </summary>
        /// <param name="channelRegistrationService"></param>
        public RemotingClientFactory(IChannelRegistrationService channelRegistrationService)
        {
            mChannelRegistrationService = channelRegistrationService;
        }

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <typeparam name="TChannel">The type of channel to create.</typeparam>
        /// <param name="container">The DI container.</param>
        public IRemotingClient CreateClient<TChannel>(IDIContainer container) where TChannel : IClientChannel
        {
            // Only the primary container may be used. A scoped one throws before anything is
            // registered.
            if (!container.Primary)
            {
                throw new global::System.ApplicationException("Scoped DIContainer cannot be used to create remoting client.  Use Primary container instead");
            }

            // The channel binding is added unconditionally. It comes before the channel's
            // registration service runs, so that service can register what this channel type needs
            // ahead of the defaults below.
            container.AddSingleton(typeof(IClientChannel), typeof(TChannel));
            mChannelRegistrationService.RegisterServices(container, typeof(TChannel));

            AddSingleton<ITypeHelperService, TypeHelperService>(container);
            AddSingleton<ITypeResolver, TypeResolver>(container);
            AddSingleton<IConversionHelper, ConversionHelper>(container);
            AddSingleton<IObjectInfoHelper, ObjectInfoHelper>(container);
            AddSingleton<IMessageSerializer, MessageSerializer>(container);
            AddSingleton<IMessageDeserializer, MessageDeserializer>(container);
            AddSingleton<IObjectInfoFactory, ObjectInfoFactory>(container);
            AddSingleton<IProxyDictionary, ProxyDictionary>(container);
            AddSingleton<IProxyObjectFactory, ProxyObjectFactory>(container);
            AddSingleton<IProxyIdGenerator, ProxyIdGenerator>(container);
            AddSingleton<IEventReceiver, EventReceiver>(container);
            AddSingleton<IDispatcher, Dispatcher>(container);
            AddSingleton<IRemotingClient, RemotingClient>(container);
            AddSingleton<IServiceHostFactory, ServiceHostFactory>(container);
            AddSingleton<IRemotingConfigurationService, RemotingConfigurationService>(container);

            AddTransient<IRemotingCompressionService, RemotingCompressionService>(container);
            AddTransient<IProxyObject, ProxyObject>(container);

            // All registrations must be in place before dependencies are resolved. After this, the
            // client and its dispatcher, channel and proxy store come from the container.
            container.ResolveDependencies();
            
            return container.GetInstance<IRemotingClient>();
        }

        /// <summary>
        /// The check runs once per interface, so a caller can replace single services while the
        /// rest fall back to these defaults.
        /// </summary>
        private void AddSingleton<TInterface, TImplementation>(IDIContainer container)
        {
            // Lets the caller bring their own implementation.
            if (container.TryGetInstance(typeof(TInterface)) == null)
            {
                /*
                 * It is expected that the relationship between client channel
                 * and RemotingClient will be 1-to-1.  If multiple client channels
                 * are to be supported there will need to be seperation between
                 * the main RemotingClient and the Dispatcher/IProxyDictionary/ProxyService
                 * object tree.
                 */

                container.AddSingleton(typeof(TInterface), typeof(TImplementation));
            }
        }

        /// <summary>
        /// Follows the same rule as AddSingleton, but each resolution creates a new instance.
        /// </summary>
        private void AddTransient<TInterface, TImplementation>(IDIContainer container)
        {
            // Lets the caller bring their own implementation.
            if (container.TryGetInstance(typeof(TInterface)) == null)
            {
                container.AddTransient(typeof(TInterface), typeof(TImplementation));
            }
        }
    }
}
