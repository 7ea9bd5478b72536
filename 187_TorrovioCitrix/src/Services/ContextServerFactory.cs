/*
 * Builds a remoting server for one context, with its own DI container. It creates a fresh child
 * container, registers the core services, then adds a chosen subset of this container's existing
 * singletons and, on request, the redirection service. The server is created on the Citrix server
 * channel. Citrix settings are then loaded into the same container, and the server is returned
 * unopened; ContextServerManager opens it afterwards.
 */
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Shared.Remoting.Server;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Citrix.Services;

[Service(typeof(IContextServerFactory), ServiceType.SingletonOwned, SupportedContainers.Owned)]
public class ContextServerFactory : IContextServerFactory
{
    private readonly IRemotingServerFactory mRemotingServerFactory;
    private readonly IDIContainerFactory mContainerFactory;
    private readonly IServerObjectDictionary mServerObjectDictionary;
    private readonly IReceiveThreadInvoker mReceiveThreadInvoker;
    private readonly IFallbackMemberResolver mFallbackMemberResolver;
    private readonly ICitrixSettingsLoader mCitrixSettingsLoader;
    private readonly IDIProvider mDIProvider;
    private readonly ICitrixConnectionManagerService mCitrixConnectionManagerService;
    private readonly IRuntimeOptionsService mRuntimeOptionsService;
    private readonly IMemoryMarshallService mMemoryMarshallService;
    private readonly ILogger mLogger;

    public ContextServerFactory(IRemotingServerFactory remotingServerFactory, IDIContainerFactory containerFactory,
        IServerObjectDictionary serverObjectDictionary, IReceiveThreadInvoker receiveThreadInvoker,
        IFallbackMemberResolver fallbackMemberResolver, ICitrixSettingsLoader citrixSettingsLoader,
        IDIProvider diProvider, ICitrixConnectionManagerService citrixConnectionManagerService,
        IRuntimeOptionsService runtimeOptionsService,
        IMemoryMarshallService memoryMarshallService, ILogger logger)
    {
        mRemotingServerFactory = remotingServerFactory;
        mContainerFactory = containerFactory;
        mServerObjectDictionary = serverObjectDictionary;
        mReceiveThreadInvoker = receiveThreadInvoker;
        mFallbackMemberResolver = fallbackMemberResolver;
        mCitrixSettingsLoader = citrixSettingsLoader;
        mDIProvider = diProvider;
        mCitrixConnectionManagerService = citrixConnectionManagerService;
        mRuntimeOptionsService = runtimeOptionsService;
        mMemoryMarshallService = memoryMarshallService;
        mLogger = logger;
    }

    public IRemotingServer CreateServer(string serverName, bool addRedirectionService)
    {
        if (string.IsNullOrWhiteSpace(serverName))
        {
            throw new ArgumentNullException(serverName);
        }

        // A new ServiceContainer keeps the server's registrations apart from the caller's
        // container; only what is added below is shared.
        var remotingContainer = mContainerFactory.CreateContainer(new ServiceContainer());

        remotingContainer.RegisterCoreServices();

        // Each lambda returns the instance this factory already holds. Every server built here
        // therefore shares one object dictionary, receive-thread invoker and fallback resolver
        // rather than getting new ones.
        remotingContainer.AddSingleton(() => mServerObjectDictionary);
        remotingContainer.AddSingleton(() => mReceiveThreadInvoker);
        remotingContainer.AddSingleton(() => mFallbackMemberResolver);

        if (addRedirectionService)
        {
            // Resolved once when the server is built and captured by the lambda, so the server
            // always receives this same instance.
            var redirectionService = mDIProvider.GetInstance<IRedirectionService>();

            remotingContainer.AddSingleton(() => redirectionService);
        }

        //Attach external services for internal injection (subset)
        remotingContainer.AddSingleton(() => mLogger);
        // Only these services from the outer container are exposed to the server; anything not
        // added here cannot be injected into its components.
        remotingContainer.AddSingleton(() => mMemoryMarshallService);
        remotingContainer.AddSingleton(() => mRuntimeOptionsService);
        remotingContainer.AddSingleton(() => mCitrixConnectionManagerService);

        // The server is created with the container before settings are loaded. Settings loaded
        // next still land in that container, because the container object is shared rather than
        // copied.
        var remotingServer = mRemotingServerFactory.CreateServer<Channel.CitrixServerChannel>(serverName, remotingContainer);

        // Runs after server creation on every call, so each new server's container gets its own
        // settings load.
        mCitrixSettingsLoader.LoadSettings(remotingContainer);
        
        return remotingServer;
    }
}
