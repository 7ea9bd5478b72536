/*
 * Builds a ready-to-use remoting server inside a container supplied by the caller. It registers
 * the chosen channel type, lets the channel registration service add channel-specific services,
 * and fills in a default implementation for each server service not yet registered. It then
 * resolves dependencies and finally resolves and initializes the IRemotingServer. This ordering
 * lets channel-specific registrations take precedence over the defaults.
 */
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Channels.CrossProcess;
using Torrovio.Shared.Remoting.Services;
using System;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Creates remoting server instances.
    /// </summary>
    public class RemotingServerFactory : IRemotingServerFactory
    {
        private readonly IChannelRegistrationService mChannelRegistrationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemotingServerFactory"/> class.
        /// </summary>
        /// <param name="channelRegistrationService">The channel registration service.</param>
        public RemotingServerFactory(IChannelRegistrationService channelRegistrationService)
        {
            mChannelRegistrationService = channelRegistrationService;
        }

        /// <summary>
        /// Creates a server using the specified server channel generic.
        /// </summary>
        /// <typeparam name="TChannel">The type of the channel.</typeparam>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="container">The container managing the server instance; not null.</param>
        /// <returns>
        /// The instance of <see cref="IRemotingServer"/>.
        /// </returns>
        /// <remarks>
        /// Do not call <see cref="RemotingServer" /> constructor directly. It is not
        /// guaranteed to be part of an API going forward.  Instead, use this method to obtain an instance of a server.
        /// The lifecycle of the instance returned from this method should be managed by calling the Dispose() method when
        /// the server is no longer needed.  If you are managing your left-over resources or abandoning your server instance
        /// for garbage collection without properly releasing resources, there is no guarantee of predictable behavior.
        /// </remarks>
        /// <exception cref="ArgumentNullException">serverName is null or empty.
        /// or
        /// container is null.</exception>
        public IRemotingServer CreateServer<TChannel>(string serverName, IDIContainer container) where TChannel : IServerChannel
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException("serverName");
            }
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            // set the channel type
            container.AddSingleton(typeof(IServerChannel), typeof(TChannel));

            // register all the services required by the channel
            mChannelRegistrationService.RegisterServices(container, typeof(TChannel));

            // this is done for supporting legacy client configurations that profile registration
            // that isn't specific to the channel anunymore
            AddSingleton<IRemotingServer, RemotingServer>(container);
            AddSingleton<IDistributor, Distributor>(container);
            AddSingleton<IEventManager, EventManager>(container);
            AddSingleton<IReturnInfoFactory, ReturnInfoFactory>(container);
            AddSingleton<IMemberResolver, MemberResolver>(container);
            AddSingleton<ITypeHelperService, TypeHelperService>(container);
            AddSingleton<ITypeResolver, TypeResolver>(container);
            AddSingleton<IConversionHelper, ConversionHelper>(container);
            AddSingleton<IObjectInfoHelper, ObjectInfoHelper>(container);
            AddSingleton<IObjectInfoServerHelper, ObjectInfoServerHelper>(container);
            AddSingleton<IMessageSerializer, MessageSerializer>(container);
            AddSingleton<IMessageDeserializer, MessageDeserializer>(container);
            AddSingleton<IServerObjectDictionary, ServerObjectDictionary>(container);
            AddSingleton<IObjectInfoFactory, ObjectInfoFactory>(container);
            AddSingleton<IObjectDictionaryEntryFactory, ObjectDictionaryEntryFactory>(container);
            AddSingleton<IInvoker, Invoker>(container);
            AddSingleton<IEventSinkFactory, EventSinkFactory>(container);
            AddSingleton<IServerObjectDictionary, ServerObjectDictionary>(container);
            AddSingleton<IServiceHostFactory, ServiceHostFactory>(container);
            AddSingleton<IRemotingConfigurationService, RemotingConfigurationService>(container);
            // Transient services get a new instance on each resolution; ObjectDictionaryEntry has
            // to be transient because each dictionary entry holds one object's own ID and
            // reference list.
            AddTransient<IRemotingCompressionService, RemotingCompressionService>(container);
            AddTransient<IObjectDictionaryEntry, ObjectDictionaryEntry>(container);
            AddTransient<IEventSink, EventSink>(container);
            

            // resolve dependencies of the services
            container.ResolveDependencies();

            // get the instance and initialize it
            var server = container.GetInstance<IRemotingServer>();
            ((IRemotingServerInitialize)server).Initialize(serverName);
            // The returned server has its name set and its channel registered but is not yet
            // listening; callers still call Open, and later Dispose.
            return server;
        }

        // add a single instance service if it's not already registed
        private void AddSingleton<TInterface, TImplementation>(IDIContainer container)
        {
            // if the instance already exists it's coming from the channel registration service; do not overwrite it
            if (container.TryGetInstance(typeof(TInterface)) == null)
            {
                // A null from TryGetInstance is taken to mean not yet registered; any existing
                // registration, from the channel service or from the caller, is left in place.
                container.AddSingleton(typeof(TInterface), typeof(TImplementation));
            }
        }

        // add a transient service if it's not already registed
        private void AddTransient<TInterface, TImplementation>(IDIContainer container)
        {
            // if the instance already exists it's coming from the channel registration service; do not overwrite it
            if (container.TryGetInstance(typeof(TInterface)) == null)
            {
                // Same guard as AddSingleton, but the registration creates a new instance each
                // time the service is resolved.
                container.AddTransient(typeof(TInterface), typeof(TImplementation));
            }
        }
    }
}
