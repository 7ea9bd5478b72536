/*
 * Starts and stops the single remoting server used for Citrix contexts, in one of two modes. When
 * the runtime has a ContextId, it acts as the client side: it builds connection data from runtime
 * options, opens a server named after that context, connects, and finishes delayed initialization
 * once connected. Otherwise it initializes delayed services and opens the default-context server
 * on a task-runner thread. It then connects to each design context in turn, downloading an ICA
 * file through an adapter automation when needed and deleting it afterwards. mSyncObject
 * serializes start and stop, mServer holds the one server, and ServersStopping lets a stop cut a
 * running start loop short.
 */
using System.IO;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services;

[Service(typeof(IContextServerManager), ServiceType.Singleton, SupportedContainers.Owned)]
public class ContextServerManager : IContextServerManager
{
    private const int SERVER_STARTED_TIMEOUT = 30000;

    /// <summary>
    /// Null means no server is open. StartServer returns early whenever this is set, and StopServer
    /// closes it and resets it to null.
    /// </summary>
    private IRemotingServer? mServer;
    private readonly object mSyncObject = new();

    private readonly IContextHelperService mContextService;
    private readonly IContextServerFactory mServerFactory;
    private readonly IDIProvider mDIProvider;
    private readonly IRuntimeConfigService mRuntimeConfigService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IRuntimeOptionsService mRuntimeOptionsService;
    private readonly ICitrixConnectionManagerService mCitrixConnectionManagerService;
    private readonly IContextDataCopyService mDataCopyService;
    private readonly IScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly ICitrixCredentialManager mCredentialManager;
    private readonly ITaskRunner mTaskRunner;
    private readonly IDelayedInitializationService mDelayedInitializationService;
    private readonly ILogger mLogger;
    private readonly IServerReferenceService mServerReferenceService;

    /// <summary>
    /// StopServer sets this before taking the lock. A StartServer that holds the lock sees it
    /// inside its loop and stops connecting further contexts. The flag goes back to false once the
    /// stop finishes.
    /// </summary>
    internal bool ServersStopping { get; set; }

    public ContextServerManager(IContextHelperService contextService, IContextServerFactory serverFactory,
        IDIProvider diProvider, IRuntimeConfigService runtimeConfigService,
        IComponentDictionaryService componentDictionaryService,
        IRuntimeOptionsService runtimeOptionsService,
        ICitrixConnectionManagerService citrixConnectionManagerService,
        IContextDataCopyService dataCopyService, IScopedAutomationHelper scopedAutomationHelper,
        IComponentInfoService componentInfoService, ICitrixCredentialManager credentialManager,
        ITaskRunner taskRunner,
        IDelayedInitializationService delayedInitializationService,
        ILogger logger, ISyncEventFactory syncEventFactory, IWaitService waitService,
        IServerReferenceService serverReferenceService)
    {
        mContextService = contextService;
        mServerFactory = serverFactory;
        mDIProvider = diProvider;
        mRuntimeConfigService = runtimeConfigService;
        mComponentDictionaryService = componentDictionaryService;
        mRuntimeOptionsService = runtimeOptionsService;
        mCitrixConnectionManagerService = citrixConnectionManagerService;
        mDataCopyService = dataCopyService;
        mScopedAutomationHelper = scopedAutomationHelper;
        mComponentInfoService = componentInfoService;
        mCredentialManager = credentialManager;
        mTaskRunner = taskRunner;
        mDelayedInitializationService = delayedInitializationService;
        mLogger = logger;
        mServerReferenceService = serverReferenceService;
    }

    public void StartServer()
    {
        lock (mSyncObject)
        {
            // A second start while a server exists does nothing, including the delayed
            // initialization and connections.
            if (mServer != null)
            {
                return;
            }

            try
            {
                //Just because citrix is enabled doesn't mean the context should use it
                var runtime = mDIProvider.GetInstance<IRuntime>();

                var options = mRuntimeOptionsService.GetOptions();

                // A non-empty ContextId selects the client path, which returns without running the
                // delayed initialization below. That initialization happens there only after a
                // connection is made.
                if (!string.IsNullOrEmpty(runtime.ContextId))
                {
                    //In run local mode outside citrix environment we need to signal the manage services
                    //that startup is complete
                    if (options.RunLocal)
                    {
                        using var runLocalEvent = new EventWaitHandle(false, EventResetMode.ManualReset,
                            RuntimeConsts.RUNTIME_CITRIX_SIMULATED_SERVER_EVENT_NAME);
                        runLocalEvent.Set();
                    }

                    StartConnectionToClient(options, runtime.ContextId);

                    return;
                }

                //Initialize services now that we're all but sure citrix is going to be the
                //target platform
                mDelayedInitializationService.InitializeServices();

                var contextIds = mContextService.GetContextIds();

                // With no contexts, no server is created and mServer stays null, so a later
                // StartServer goes through all of this again.
                if (!contextIds.Any())
                {
                    return;
                }

                // The default-context server gets the redirection service and is built on the task
                // runner. This thread waits for it before connecting the contexts.
                CreateServer(CitrixConsts.DEFAULT_CONTEXT_NAME, true, true);
                
                mLogger.LogInformation<ContextServerManager>(RuntimeLoggerConsts.CITRIX,
                    "Started server for default context.");

                foreach (var context in contextIds)
                {
                    // Contexts already connected stay connected; StopServer, waiting on the lock,
                    // then tears them down.
                    if (ServersStopping)
                    {
                        break;
                    }

                    StartConnectionToServer(context, options);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown. If it came from a context connection,
                // mServer is already set, so a later StartServer returns early without retrying.
                mLogger.LogError<ContextServerManager>(RuntimeLoggerConsts.CITRIX, e, "Failed to start server.");
                throw;
            }
        }
    }

    public void StopServer()
    {
        // Set outside the lock on purpose: taking the lock first would wait for the whole start
        // loop instead of ending it early.
        ServersStopping = true;

        lock (mSyncObject)
        {
            // Listeners and Citrix connections are stopped before the server is closed.
            mCitrixConnectionManagerService.StopRemoteListeners();
            mCitrixConnectionManagerService.StopAllCitrixConnections();

            if (mServer != null)
            {
                mServer.Close();
                mServer = null;

                mLogger.LogInformation<ContextServerManager>(RuntimeLoggerConsts.CITRIX,
                    "Stopped server for default context.");
            }

            ServersStopping = false;
        }
    }

    /// <summary>
    /// Outside run-local mode, a component not in design always gives false. Otherwise the
    /// component's CitrixRunLocal property decides. For example, with options.RunLocal false and
    /// InDesign true the property is read; with RunLocal true it is read whatever the InDesign
    /// state.
    /// </summary>
    private bool GetRunLocal(RuntimeOptions options, CitrixContext contextDesignComponent)
    {
        //Citrix Run Local setting in design means nothing when the automation is run in 
        //the runtime
        if (!options.RunLocal && contextDesignComponent is { InDesign: false })
        {
            return false;
        }

        //Check citrix settings
        var runLocal = mComponentInfoService.GetPropertyValue<bool>(contextDesignComponent.Id, "CitrixRunLocal");

        return runLocal;
    }

    private void StartConnectionToClient(RuntimeOptions options, string contextId)
    {
        bool isConnected;

        // RunOffline is honoured only in run-local mode; otherwise it is forced to false.
        var contextData = new CitrixContextData
        {
            ContextUniqueId = options.ContextId!,
            Name = options.ContextName!,
            CitrixRunLocal = options.RunLocal,
            CitrixRunOffline = options.RunLocal ? options.RunOffline : false
        };
        // UniqueId is the second '-' separated segment; for example "ctx-abc-1" gives "abc". An id
        // with no '-' makes the index throw.
        contextData.UniqueId = contextData.ContextUniqueId.Split('-')[1];
        contextData.ContextSuffix = options.ContextSuffix;

        // Only the ping interval and response timeout are filled here; options with 0 fall back to
        // runtime config.
        GetRuntimeConfigOptions(contextData, options);

        // Built on the calling thread without the redirection service, and named after the
        // runtime's context id.
        CreateServer(contextId, false, false);

        mCitrixConnectionManagerService.StartConnectionToClient(contextData);

        // The wait is keyed by the default context name, whereas the server path waits on each
        // context's UniqueId.
        isConnected = mCitrixConnectionManagerService.WaitForConnected(CitrixConsts.DEFAULT_CONTEXT_NAME);

        // If the connection does not come up, delayed initialization is skipped and the method
        // returns without error.
        if (isConnected)
        {
            //At this point it's safe to finish initializing services
            mDelayedInitializationService.InitializeServices();
        }
    }

    private void StartConnectionToServer(string contextId, RuntimeOptions options)
    {
        CitrixContextData? data = null;

        try
        {
            // The `as` cast gives null for a component that is not a CitrixContext; the calls
            // below then receive that null.
            var contextComponent =
                mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(contextId), true)
                as CitrixContext;

            data = mDataCopyService.CopyContextValues(contextComponent)!;
            // Same derivation as the client path: the second '-' segment of ContextUniqueId.
            data.UniqueId = data.ContextUniqueId.Split('-')[1];

            var runtimeConfig = mRuntimeConfigService.GetRuntimeConfigModel();
            // Unlike the client path, these always come from runtime config, with no per-option
            // override.
            data.VcStartupTimeout = runtimeConfig.Citrix.VirtualChannelStartupTimeout;
            data.VcPingInterval = runtimeConfig.Citrix.VirtualChannelPingInterval;
            data.CitrixMessageResponseWaitTimeout = runtimeConfig.Citrix.CitrixMessageResponseWaitTimeout;

            data.CitrixRunLocal = GetRunLocal(options, contextComponent!);

            // Only remote connections need an ICA file and credentials; run-local connections take
            // the offline flag instead.
            if (!data.CitrixRunLocal)
            {
                data.IcaFileLocation = GetPathToIcaFile(data, contextComponent!);

                mCredentialManager.CheckCitrixCredentials(contextComponent!.Name, data);
            }
            else
            {
                data.CitrixRunOffline = options.RunOffline;
            }

            mCitrixConnectionManagerService.StartConnectionToServer(data);

            // The wait is keyed by this context's UniqueId and blocks until that connection
            // reports in.
            mCitrixConnectionManagerService.WaitForConnected(data.UniqueId);
        }
        catch (Exception e)
        {
            mLogger.LogError(RuntimeLoggerConsts.CITRIX, e,
                "Failed to start connection to the citrix server");

            throw;
        }
        finally
        {
            // The downloaded ICA file is deleted whether the connection succeeded or threw. An
            // empty path, as returned for connection types other than ICA file, skips the delete.
            if (data != null && !string.IsNullOrWhiteSpace(data.IcaFileLocation))
            {
                File.Delete(data.IcaFileLocation);
            }
        }
    }

    private string GetPathToIcaFile(CitrixContextData data, CitrixContext context)
    {
        // Returning "" leaves nothing for the caller's finally block to delete.
        if (!data.CitrixConnectionType.Equals(RaltaRix.Citrix.CitrixConnectionType.ICA_File))
        {
            return "";
        }

        IDesignComponent? icaAdapter = null;

        try
        {
            icaAdapter =
                mComponentDictionaryService.GetDesignComponent<IDesignComponent>(context.IcaAdapter.AdapterId,
                    true);

            if (icaAdapter == null)
            {
                throw new ApplicationException(
                    "No ICA downloader adapter found. An ICA Download adapter must be added to form a Citrix connection");
            }

            // The adapter is started before its automations are looked up and invoked; the finally
            // block stops it again.
            icaAdapter.Start();

            // Names are compared ignoring case. SingleOrDefault throws if more than one automation
            // matches; no match gives a default identity, which is checked next.
            var icaDownloadId = mScopedAutomationHelper.GetScopedAutomationIds(icaAdapter, false)
                .Select(id => new ComponentIdentity(id))
                .SingleOrDefault(id =>
                    mComponentInfoService.GetName(id)
                        .Equals(CitrixConsts.ICA_DOWNLOAD_AUTOMATION_NAME, StringComparison.OrdinalIgnoreCase));

            if (ComponentIdentity.IsNullOrEmpty(icaDownloadId))
            {
                throw new ApplicationException("No '" + CitrixConsts.ICA_DOWNLOAD_AUTOMATION_NAME +
                                               "' found. An ICA Download adapter method must be added to form a Citrix connection");
            }

            var downloader = mComponentDictionaryService.GetDesignComponent<IAutomator>(icaDownloadId, true);

            downloader.Start();

            // The entry point must return the file path as a string. A non-string result becomes
            // null and throws like a blank one.
            var result = downloader.InvokeEntryPoint() as string;
            if (string.IsNullOrWhiteSpace(result))
            {
                throw new ApplicationException("ICA file download automation method failed to get an ICA file");
            }

            return result;
        }
        finally
        {
            // The adapter is stopped even when the download throws, but only if it is still
            // running.
            if (icaAdapter is { IsRunning: true })
            {
                icaAdapter.Stop();
            }
        }
    }

    private void GetRuntimeConfigOptions(CitrixContextData data, RuntimeOptions options)
    {
        var runtimeConfig = mRuntimeConfigService.GetRuntimeConfigModel();

        // A value of 0 means unset. For example, PingInterval 0 takes the config value, while 5000
        // keeps 5000; the response timeout works the same way.
        data.VcPingInterval = options.PingInterval == 0
            ? runtimeConfig.Citrix.VirtualChannelPingInterval
            : options.PingInterval;

        data.CitrixMessageResponseWaitTimeout = options.MessageResponseWaitTimeout == 0
            ? runtimeConfig.Citrix.CitrixMessageResponseWaitTimeout
            : options.MessageResponseWaitTimeout;
    }

    /// <summary>
    /// With runSeparateThread, create, open and store run on the task runner while this thread
    /// blocks on Wait. Either way, mServer is assigned before Open, so a failed Open leaves it
    /// non-null.
    /// </summary>
    private void CreateServer(string contextId, bool redirectService, bool runSeparateThread)
    {
        if (runSeparateThread)
        {
            var task = mTaskRunner.Run(() =>
            {
                mServer = mServerFactory.CreateServer(contextId, redirectService);
                mServer.Open();
                // The server is stored only after Open succeeds.
                mServerReferenceService.StoreServer(mServer);
            });

            task.Wait();
        }
        else
        {
            mServer = mServerFactory.CreateServer(contextId, redirectService);
            mServer.Open();
            mServerReferenceService.StoreServer(mServer);
        }
    }
}
