/*
 * Hands out one connected remoting client per server name and caches it. On the first request for
 * a name it builds a private DI container and registers this service's own dependencies in it as
 * singletons. It then creates a client on the Citrix client channel, points the channel's listener
 * at the server, loads the Citrix remoting settings into the container, and connects. Only
 * connected clients are cached, so a failed name is retried in full on the next call.
 * ContextProxyDictionary uses these clients to create proxies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.Citrix.Channel;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Citrix.Services
{
    /// <summary>
    /// A singleton, so all callers in the application and studio containers share one client cache.
    /// </summary>
    [Service(typeof(IContextClientDictionary), ServiceType.Singleton, SupportedContainers.Application | SupportedContainers.Studio)]
    public class ContextClientDictionary : IContextClientDictionary
    {
        private readonly IRemotingClientFactory mRemotingClientFactory;
        private readonly IDIContainerFactory mContainerFactory;
        private readonly IReceiveThreadInvoker mThreadInvoker;
        private readonly ICitrixSettingsLoader mCitrixSettingsLoader;
        private readonly ICitrixConnectionManagerService mCitrixConnectionManagerService;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly ISyncEventFactory mSyncEventFactoryService;
        private readonly IMemoryMarshallService mMemoryMarshallService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Keyed by server name with default, case-sensitive string comparison. Guarded by locking
        /// on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, IRemotingClient> mClients = new Dictionary<string, IRemotingClient>();

        public ContextClientDictionary(IRemotingClientFactory remotingClientFactory,
                                       IDIContainerFactory containerFactory,
                                       IReceiveThreadInvoker threadInvoker,
                                       ICitrixSettingsLoader citrixSettingsLoader,
                                       ICitrixConnectionManagerService citrixConnectionManagerService,
                                       IRuntimeOptionsService runtimeOptionsService,
                                       IRuntimeConfigService runtimeConfigService,
                                       ISyncEventFactory syncEventFactoryService,
                                       IMemoryMarshallService memoryMarshallService,
                                       ILogger logger)
        {
            this.mRemotingClientFactory = remotingClientFactory;
            this.mContainerFactory = containerFactory;
            this.mThreadInvoker = threadInvoker;
            this.mCitrixSettingsLoader = citrixSettingsLoader;
            this.mCitrixConnectionManagerService = citrixConnectionManagerService;
            this.mRuntimeOptionsService = runtimeOptionsService;
            this.mRuntimeConfigService = runtimeConfigService;
            this.mSyncEventFactoryService = syncEventFactoryService;
            this.mMemoryMarshallService = memoryMarshallService;
            this.mLogger = logger;
        }

        /// <summary>
        /// The lock covers lookup, creation and Connect, so two threads asking for the same new
        /// name never build two clients. The cost is that every call is serialized, including waits
        /// on slow connections. Returns null when Connect fails.
        /// </summary>
        public IRemotingClient GetClient(string serverName)
        {
            if (String.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            lock (mClients)
            {
                IRemotingClient client;
                if (mClients.TryGetValue(serverName, out client))
                {
                    return client;
                }

                // Each server gets its own container. The registrations below make the client and
                // its channel resolve the same instances this dictionary was given.
                var services = this.mContainerFactory.CreateContainer(new ServiceContainer());
                services.RegisterCoreServices();
                services.AddSingleton(() => this.mThreadInvoker);
                services.AddSingleton(() => this.mRuntimeConfigService);
                services.AddSingleton(() => this.mLogger);
                services.AddSingleton(() => this.mSyncEventFactoryService);
                services.AddSingleton(() => this.mMemoryMarshallService);
                services.AddSingleton(() => this.mRuntimeOptionsService);
                services.AddSingleton(() => this.mCitrixConnectionManagerService);

                client = this.mRemotingClientFactory.CreateClient<CitrixClientChannel>(services);
                var channel = client.Channel as ICitrixClientChannel;
                // Only an ICitrixClientChannel receives the server name for its listener. With any
                // other channel type this step is skipped.
                channel?.SetupListener(serverName);

                // Settings go into the per-client container after the channel is set up and before
                // Connect.
                this.mCitrixSettingsLoader.LoadSettings(services);

                // A failed connection is logged and the client is not stored, so the next
                // GetClient for this name starts over.
                if (!client.Connect(serverName))
                {
                    this.mLogger.LogError<ContextClientDictionary>(RuntimeLoggerConsts.CITRIX, $"Client connection to server: '{serverName}' failed.");
                    return null;
                }

                this.mLogger.LogDebug<ContextClientDictionary>(RuntimeLoggerConsts.CITRIX, $"Created client connection to server: '{serverName}'.");
                mClients.Add(serverName, client);
                return client;
            }
        }
    }
}
