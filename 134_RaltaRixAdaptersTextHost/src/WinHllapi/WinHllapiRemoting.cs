/*
 * Runs WinHLLAPI calls out of process. Initialize launches the host executable chosen by the DLL's
 * bitness and waits for its ready event. It then connects a cross-process remoting client to an
 * object id built from the host's process id and wraps the resulting proxy in a dynamic remote
 * object. Wrapper methods reach that object through RemoteWinHllapi, which refuses access once the
 * host has exited, and turn nonzero return codes into NativeException; host events arrive through
 * ProxyEventFired and are forwarded to local subscribers. A named mutex, created before launch and
 * passed to the host, lives until Shutdown, which stops or kills the host, releases the mutex and
 * disposes the remoting objects once.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Text;
using RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Text.Host.WinHllapi.HllapiDataParsers;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Shared.Remoting;
using Torrovio.Shared.Remoting.Channels.CrossProcess;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// This class is responsible for interacting with the remote WinHLLAPIHost.exe to carry-out
    /// WinHLLAPI requests.
    /// </summary>
    public class WinHllapiRemoting
    {
        #region member fields/constants

        /// <summary>
        /// File name passed through PathEx.FixAssemblyName together with the bitness flag in
        /// StartHostProcess to pick the host executable that is launched.
        /// </summary>
        public const string ROOT_EXE_FILE_NAME = "RaltaRix.Adapters.WinHLLAPIHost.exe";
        public const string REMOTE_CHANNEL_NAME = "HllapiRemoting";
        private const string CLASS_NAME = "WinHllapiRemoting";
        /// <summary>
        /// Name the host registers its object under; TryCreateProxy in Initialize uses it to obtain
        /// mWinHllapiProxy.
        /// </summary>
        public const string REMOTE_OBJECT_REGISTRATION_NAME = "WinHllapiHostRemoteObject";
        /// <summary>
        /// Event name subscribed to in Initialize and matched in ProxyEventFired; its payload
        /// carries a "Handle" entry.
        /// </summary>
        private const string EVENT_ASYNC_NOTIFICATION_NAME = "WinHLLAPIAsyncNotification";

        /// <summary>
        /// Name of the presentation space update event raised by the host process.
        /// </summary>
        private const string EVENT_UPDATE_PRESENTATION_SPACE_NAME = "UpdatePresentationSpace";

        /// <summary>
        /// The WinHLLAPIHost process.
        /// </summary>
        private Process mHostProcess;

        /// <summary>
        /// The eHLLAPI object created in the host process, accessed through its proxy.
        /// The actual eHLLAPI calls are done in the host process.
        /// </summary>
        private dynamic mWinhllapiRemoteObject;

        /// <summary>
        /// Proxy to remote object.
        /// </summary>
        private IProxyObject mWinHllapiProxy;

        /// <summary>
        /// Lock object held by Shutdown while it cleans up remoting and clears mHostProcess.
        /// </summary>
        private object mSyncRoot;
        /// <summary>
        /// When false, the host is started with CreateNoWindow and a hidden window style.
        /// </summary>
        bool mStartHostVisible;
        /// <summary>
        /// The owning adapter, used as trace context; it is also cast to IComponent to reach site
        /// services and to Adapter for the runtime product location, so it must support both.
        /// </summary>
        ITextAdapter mAdapter;
        /// <summary>
        /// Named mutex created before the host starts; it is released on every startup failure path
        /// and again in Shutdown.
        /// </summary>
        MutexHelper mClientMutex;
        /// <summary>
        /// Set on the first CleanupRemoting call so that repeated calls return immediately.
        /// </summary>
        bool mRemotingCleanedUp;
        /// <summary>
        /// Full path of the started host executable, reported in the message when RemoteWinHllapi
        /// finds the process gone.
        /// </summary>
        string mExeFilePath;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startHostVisible"></param>
        /// <param name="adapter"></param>
        public WinHllapiRemoting(bool startHostVisible, ITextAdapter adapter)
        {
            // The constructor only records settings; no process or remoting is set up until
            // Initialize is called.
            this.mSyncRoot = new object();
            this.mStartHostVisible = startHostVisible;
            this.mAdapter = adapter;
        }
        #endregion

        #region Public Methods -- eHLLAPI Lifecycle methods

        /// <summary>
        /// Starts the host process, creates eHLLAPI object there and sets up events to receive from remote side.
        /// </summary>
        /// <param name="useExtendedFunctions"></param>
        /// <param name="doWinHllapiCleanupOnShutdown"></param>
        /// <param name="serializeWinhllapiAccess"></param>
        /// <param name="apiType"></param>
        /// <param name="nativeSearchPath"></param>
        /// <param name="dllName"></param>
        public void Initialize(bool useExtendedFunctions, bool doWinHllapiCleanupOnShutdown, bool serializeWinhllapiAccess, ApiType apiType, string nativeSearchPath, string dllName)
        {
            // dllName is checked first because its bitness decides which host executable is
            // launched.
            if (string.IsNullOrEmpty(dllName))
            {
                throw new ArgumentException("DllName is null or empty");
            }

            //Only start the process ,don't create eHLLAPI object until the process is started.
            StartHostProcess(nativeSearchPath, ScoutInterop.Is64BitModule(dllName));

            //Register remoting services and create client from remoting factory
            var diContainer = new DIContainer();
            // The container has to be populated and resolved before the registration service can
            // be fetched and the remoting services registered into it; only then is the client
            // factory resolved.
            diContainer.RegisterCoreServices();
            diContainer.ResolveDependencies();
            var regService = diContainer.GetInstance<IRemotingRegistrationService>();
            regService.RegisterServices(diContainer);
            var remotingFactory = diContainer.GetInstance<IRemotingClientFactory>();
            var remotingClient = remotingFactory.CreateClient<CrossProcessClientChannel>(diContainer);
            // The timeout and compression settings are applied after the client is created but
            // before Connect is called.
            var configurationService = diContainer.GetInstance<IRemotingConfigurationService>();
            configurationService.ClientDisconnectTimeout = 10;
            configurationService.CompressionEnabled = true;

            //WinHLLAPIHost sets up HostRemoteObjectId by using its Process Id.
            string remoteObjectId = $"WinHllapiRemotingObject_{mHostProcess.Id}";

            //Connect to remote object id.
            var connected = remotingClient.Connect(remoteObjectId);
            // A failed Connect is only traced here; execution continues to proxy creation, and a
            // failure there is what aborts Initialize.
            if (!connected)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, mAdapter, null, "Connect failed");
            }

            // Register WinHllapi Remote Object Id to get an instance of eHLLAPI object from the host process.
            bool created = remotingClient.TryCreateProxy(REMOTE_OBJECT_REGISTRATION_NAME, out mWinHllapiProxy);
            // On failure the host is killed and the mutex released before throwing, so no host
            // process is left running for an instance that never finished initializing.
            if (!created || mWinHllapiProxy == null)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, mAdapter, null, "Unable to create remote proxy");
                mHostProcess.Kill();
                ReleaseMutex();
                throw new Exception("Unable to create remote proxy for " + REMOTE_OBJECT_REGISTRATION_NAME + ".  Host process killed");
            }
            // Storing the RemoteObject wrapper as dynamic lets calls such as Initialize and
            // WinHLLAPI_S be written as ordinary method calls resolved at run time.
            mWinhllapiRemoteObject = new RemoteObject(mWinHllapiProxy);

            //Subscribe to events like before from remote domain
            mWinHllapiProxy.SubscribeToEvent(EVENT_ASYNC_NOTIFICATION_NAME);
            mWinHllapiProxy.SubscribeToEvent(EVENT_UPDATE_PRESENTATION_SPACE_NAME);
            
            mWinHllapiProxy.EventFired += ProxyEventFired;

            //Call create eHLLAPI object on Remote object
            mWinhllapiRemoteObject.Initialize(useExtendedFunctions, doWinHllapiCleanupOnShutdown, serializeWinhllapiAccess);
            // The API type is set only after the remote object has been initialized with the three
            // flags.
            mWinhllapiRemoteObject.SetAPIType(apiType);
        }

        /// <summary>
        /// Dispatches host events by name: the async notification forwards its handle, the
        /// presentation space update goes to its own handler, and any other name is traced and
        /// dropped.
        /// </summary>
        void ProxyEventFired(object sender, RemoteEventArgs eventArgs)
        {
            if (eventArgs.EventName == EVENT_ASYNC_NOTIFICATION_NAME)
            {
                // The direct (int) unboxing throws if the payload arrives as any other numeric
                // type.
                int handle = (int)eventArgs["Handle"];
                mIWinHllapi_WinHLLAPIAsyncNotification(handle);
            }
            else if (eventArgs.EventName == EVENT_UPDATE_PRESENTATION_SPACE_NAME)
            {
                mIWinHllapi_UpdatePresentationSpace();
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.TEXT, mAdapter, null, "Unknown event type " + eventArgs.EventName + " received. Ignoring it");
            }
        }

        /// <summary>
        /// Stops the host in stages: unhook events, ask the remote object to shut down, wait up to
        /// ten seconds and otherwise kill the process; the finally block always releases the mutex
        /// and cleans up remoting.
        /// </summary>
        public void Shutdown()
        {
            Diagnostic.TraceVerbose(TraceCategory.TEXT, mAdapter, null, "WinHllapiRemoting.Shutdown: Enter");
            try
            {
                // Unhooking first stops events from arriving while teardown is under way.
                if (mWinHllapiProxy != null)
                {
                    mWinHllapiProxy.EventFired -= ProxyEventFired;
                    mWinHllapiProxy.UnsubscribeFromEvent(EVENT_ASYNC_NOTIFICATION_NAME);
                    mWinHllapiProxy.UnsubscribeFromEvent(EVENT_UPDATE_PRESENTATION_SPACE_NAME);
                }
                if (mWinhllapiRemoteObject != null)
                {
                    // Asks the host to exit on its own; the wait below gives it ten seconds to do
                    // so.
                    mWinhllapiRemoteObject.Shutdown();
                    Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "WinHllapiRemoting.Shutdown: WinHLLAPIHost shutdown notification has been issued");
                }
                // WaitForExit(10000) returns false on timeout. The field is cleared before Kill,
                // so if Kill or Dispose throws, the catch block below does not try to kill the
                // same process again.
                if (mHostProcess != null && mHostProcess.WaitForExit(10000) == false)
                {
                    // The host process did not shut down normally; kill it.
                    Diagnostic.TraceWarning(TraceCategory.TEXT, mAdapter, null, "WinHllapiRemoting.Shutdown: WinHLLAPIHost did not shut down within 10 seconds.  Killing process");

                    var mCopyOfHostProcess = mHostProcess;
                    mHostProcess = null;
                    mCopyOfHostProcess.Kill();
                    mCopyOfHostProcess.Dispose();
                }
                else
                {
                    Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "WinHllapiRemoting.Shutdown: WinHLLAPIHost has shut down normally");
                }
            }
            catch
            {
                try
                {
                    // Best-effort kill of the host on any failure; errors here are swallowed so
                    // the original exception is the one rethrown.
                    if (mHostProcess != null)
                    {
                        mHostProcess.Kill();
                        mHostProcess.Dispose();
                    }
                }
                catch
                {
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the mutex is released and the remote
                // references dropped however Shutdown ends.
                ReleaseMutex();
                lock (mSyncRoot)
                {
                    CleanupRemoting();
                    mHostProcess = null;
                }
            }
        }

        #endregion
        
        #region eHLLAPI Remoting -- Receive End Events from remote domain/eHLLAPI object.
        /// <summary>
        /// Event from remote domain
        /// </summary>
        public event WinHLLAPIAsyncNotificationDelegate WinHLLAPIAsyncNotification;

        /// <summary>
        /// Converts the int handle from the host into an IntPtr for subscribers. A subscriber's
        /// exception is published rather than propagated back into ProxyEventFired.
        /// </summary>
        public void mIWinHllapi_WinHLLAPIAsyncNotification(int handle)
        {
            if (WinHLLAPIAsyncNotification != null)
            {
                try
                {
                    WinHLLAPIAsyncNotification(new IntPtr(handle));
                }
                catch (Exception ex)
                {
                    RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                }
            }
        }

        public void mIWinHllapi_UpdatePresentationSpace()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Checks the HostProcess object and if it has exited raises an exception.  Otherwise it returns the
        /// remote object
        /// 
        /// </summary>
        public dynamic RemoteWinHllapi
        {
            get
            {
                // HasExited is checked on every access, so each wrapper call fails with the
                // executable path in the message once the host has gone or Shutdown has cleared
                // the field.
                if (mHostProcess == null || mHostProcess.HasExited == true)
                {
                    throw new Exception(String.Format("{0} process has exited", mExeFilePath));
                }
                return mWinhllapiRemoteObject;
            }
        }

        #endregion


        #region WinHllapi Wrapper methods -- Calling eHLLAPI calls remotely.

        /// <summary>
        /// The parser is chosen by enhancedHllapi and given a space as its char argument. It builds
        /// the request arguments and later parses the reply, while WinHLLAPI_S returns the reply
        /// string and updates bufferLength, length and rc by reference. rc 0 continues, 1, 2 and 9
        /// get specific messages, and anything else is Unknown error.
        /// </summary>
        public QuerySessionInfo[] QuerySessions(bool enhancedHllapi)
        {
            // Build the parse/build objects based on the dll type being used
            IHllapiDataParser parser;
            char charsep = System.Convert.ToChar(" ");
            if (enhancedHllapi)
            {
                parser = new HllapiDataParserEnhanced(charsep);
            }
            else
            {
                parser = new HllapiDataParserStandard(charsep);
            }

            // The local maximum number of sessions in eHLLAPI is 10; so use that as the buffer length
            short bufferLength = 10;
            StringBuilder data;
            // length comes from the parser and is passed by reference, so the value left after the
            // remote call is what ParseQuerySessionInfo uses to read outdata.
            short length = parser.BuildArgsQuerySessions(out data);

            // Use the parser to setup makes the specifics of Standard/Enhanced eHLLAPI transparent
            short rc = 0;
            // RemoteWinHllapi throws before any request is sent if the host has exited.
            string outdata = RemoteWinHllapi.WinHLLAPI_S(ref bufferLength, data, ref length, ref rc);
            // Call WinHLLAPI and test for an error condition
            switch (rc)
            {
                case 0:
                    break;
                case 1:
                    throw new NativeException(rc, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case 2:
                    throw new NativeException(rc, "An invalid option (or string length) was specified.");
                case 9:
                    throw new NativeException(rc, "The function failed due to a system error.");
                default:
                    throw new NativeException(rc, "Unknown error.");
            }

            // Collapse into an array of session info structs (parse it)
            QuerySessionInfo[] sessions;
            parser.ParseQuerySessionInfo(outdata, length, out sessions);
            return sessions;
        }
        /// <summary>
        /// Here the session id is the parser's char argument. The parser fills a byte buffer that
        /// is passed by reference with function number 104, so the remote call can return updated
        /// bytes. GetHwndFromData then extracts the window handle from those bytes.
        /// </summary>
        public IntPtr GetApplicationHwnd(char sessionId,bool enhancedHllapi)
        {
            // Build the parse/build objects based on the dll type being used
            IHllapiDataParser parser;
            if (enhancedHllapi)
            {
                parser = new HllapiDataParserEnhanced(sessionId);
            }
            else
            {
                parser = new HllapiDataParserStandard(sessionId);
            }

            short fn_WindowStatusExt = 104;
            byte[] data;


            short length = parser.BuildArgsQueryWindowStatusExt(out data);
            short rc = 0;

            RemoteWinHllapi.WinHLLAPI(ref fn_WindowStatusExt, ref data, ref length, ref rc);

            // Same code mapping as QuerySessions, except that 2 reports invalid parameters and 12
            // reports a stopped session.
            switch (rc)
            {
                case 0:
                    //No Error, return valid value.
                    break;
                case 1:
                    throw new NativeException(rc, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case 2:
                    throw new NativeException(rc, "One or more parameters are invalid.");
                case 9:
                    throw new NativeException(rc, "The function failed due to a system error.");
                case 12:
                    throw new NativeException(rc, "The session stopped.");
                default:
                    throw new NativeException(rc, "Unknown error.");
            }

            return parser.GetHwndFromData(data);
        }

        /// <summary>
        /// Forwards the DLL name to the host and returns its result; like the other wrappers, it
        /// throws if the host has exited.
        /// </summary>
        public bool InitializeWinHllapi(string dllName)
        {
            return RemoteWinHllapi.InitializeWinHLLAPI(dllName);
        }

        public void Startup()
        {
            // BitConverter combines bytes 1 and 0 into a short using the machine's byte order; the
            // same pair is also passed as two separate bytes.
            var version = BitConverter.ToInt16(new byte[] { 1, 0 }, 0);
            int rc = RemoteWinHllapi.WinHLLAPIStartup(version, (byte)1, (byte)0);

            // Only 0 counts as success; three specific codes have their own messages and all
            // others report Unknown error.
            switch (rc)
            {
                case 0:
                    // Startup was successfull.
                    break;
                case 61444:
                    throw new NativeException(rc, "The version of Windows HLLAPI support requested is not provided by this Windows HLLAPI implementation.");
                case 61443:
                    throw new NativeException(rc, "The underlying network subsystem is not ready for network communication.");
                case 61441:
                    throw new NativeException(rc, "The Windows HLLAPI version specified by the application is not supported by this DLL.");
                default:
                    throw new NativeException(rc, "Unknown error.");
            }
        }

        #endregion


        #region Private methods
        /// <summary>
        /// A fresh GUID suffixes both the ready-event name and the mutex name, so separate
        /// instances do not share them. The host gets up to twenty one-second waits to signal
        /// ready. The method returns true on success; otherwise it kills the host, releases the
        /// mutex and throws.
        /// </summary>
        private bool StartHostProcess(string nativeSearchPath, bool is64BitModule)
        {
            // Cleared first, so if the start throws, the field does not still point at an earlier
            // process.
            mHostProcess = null;

            // Create a GUID to be used in setting up our events.  It just needs to be unique so no one
            // else inadvertantly uses our events.
            var guid = System.Guid.NewGuid();

            // Create a Win32Event that the host process will use to indicate its ready
            using (var hostReadyEvent = new Win32Event())
            {
                string hostEventNameIsReady = "RaltaRix_WinHLLAPIHost_IsReady_" + guid.ToString();
                string clientMutexName = "RaltaRix_WinHLLAPIClient_IsAlive_" + guid.ToString();

                // get the location for configuration if logging is enabled
                var configLocation = IsWinHllapiLoggingEnabled() ? GetUserConfigPath() : String.Empty;
                // Example: with event name E, mutex name M and search path lib dir, the arguments
                // are E M "lib dir". The search path is quoted so spaces survive, while the config
                // location appended below is not quoted.
                var startUpArguments = String.Format("{0} {1} \"{2}\"", hostEventNameIsReady, clientMutexName, nativeSearchPath);
                var exeFileName = RaltaRix.PathEx.FixAssemblyName(ROOT_EXE_FILE_NAME, is64BitModule);

                if (!String.IsNullOrEmpty(configLocation))
                    startUpArguments += " " + configLocation;
                // The adapter must be an Adapter here; the host executable is looked up under its
                // runtime product location.
                string studioRuntimeProductLocation = (this.mAdapter as Adapter).StudioRuntimeProductLocation;
                mExeFilePath = System.IO.Path.Combine(studioRuntimeProductLocation, exeFileName);

                // The event and the mutex are created before the process starts, so both already
                // exist when the host is launched with their names.
                hostReadyEvent.Create(hostEventNameIsReady, false);

                CreateMutex(clientMutexName);

                var info = new ProcessStartInfo(mExeFilePath, startUpArguments);
                // The process is started through the shell; CreateNoWindow and the hidden style
                // are applied only when the host should not be visible.
                info.UseShellExecute = true;
                if (mStartHostVisible == false)
                {
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                }
                Diagnostic.TraceInfo(TraceCategory.TEXT, String.Format("Starting {0}", exeFileName));
                mHostProcess = Process.Start(info);
                // Process.Start can return null when no new process was started; in that case the
                // mutex is released before throwing.
                if (mHostProcess == null)
                {
                    ReleaseMutex();
                    throw new Exception("Unable to locate or start " + exeFileName);
                }

                // wait for the host ready event to be set
                for (int i = 0; i < 20; i++)
                {
                    // Returns as soon as the host signals; twenty one-second waits allow about
                    // twenty seconds in total.
                    if (hostReadyEvent.Wait(1000) == true) return true;
                }

                // if this point reached, we didn't see that the host ready event was set within twenty seconds. Kill the host process and return

                mHostProcess.Kill();
                ReleaseMutex();

                throw new Exception(exeFileName + " did not start and set event within 20 seconds.  Host process killed");
            }
        }

        /// <summary>
        /// Reads the WinHllapiHost logging setting from the runtime configuration.
        /// </summary>
        /// <returns></returns>
        private bool IsWinHllapiLoggingEnabled()
        {
            //method name - for debugging purpose only
            var methodName = "IsWinHllapiLoggingEnabled";

            // A missing runtime config service is traced and treated as logging disabled.
            var mIRuntimeConfigService = ((IComponent)mAdapter).Site.GetService(typeof(IRuntimeConfigService)) as IRuntimeConfigService;
            if (mIRuntimeConfigService == null)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, "WinHllapiRemoting : " + methodName + " failed to get runtime configuration services through the adapter.");
                return false;
            }
            return mIRuntimeConfigService.GetRuntimeConfigModel().AppSettings.WinHllapiHostLoggingEnabled;
        }

        /// <summary>
        /// This function pulls the user config path from the runtime, which is passed to the host.
        /// </summary>
        /// <returns></returns>
        private string GetUserConfigPath()
        {
            //method name - for debugging purpose only
            var methodName = "GetUserConfigPath";

            var mConfigurationService = ((IComponent)mAdapter).Site.GetService(typeof(IConfigurationService)) as IConfigurationService;
            var mIConfigurationLocationService = ((IComponent)mAdapter).Site.GetService(typeof(IConfigurationLocationService)) as IConfigurationLocationService;

            if (mConfigurationService == null || mIConfigurationLocationService == null)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, "WinHllapiRemoting : " + methodName + " failed to get configuration services through the adapter.");
                return String.Empty;
            }
            // The user path takes precedence; the ApplicationData location is used only when
            // GetUserPath returns null, and an empty string is returned as is.
            return mConfigurationService.GetUserPath() ?? mIConfigurationLocationService.GetUserLocation(ConfigurationLocation.ApplicationData);
        }

        private void CreateMutex(string mutexName)
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, String.Format("Creating WinHllapiRemoting Mutex {0}", mutexName));
            // Replaces any helper previously held in mClientMutex.
            this.mClientMutex = new MutexHelper(mutexName, mAdapter);
        }

        private void ReleaseMutex()
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, "Releasing WinHllapiRemoting Mutex");
            try
            {
                // Exceptions are traced and published but not rethrown, so the release can run on
                // every failure path and again in Shutdown without aborting either.
                this.mClientMutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, String.Format("{0}: Not fatal exception releasing mutex as follows:", this.mClientMutex));
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Idempotent through mRemotingCleanedUp. It disposes the remote object and nulls both
        /// remote references whatever the outcome.
        /// </summary>
        public void CleanupRemoting()
        {
            // cleanup remote objects
            var traceName = CLASS_NAME + ".CleanupRemoting";
            if (mRemotingCleanedUp == true)
            {
                return;
            }
            mRemotingCleanedUp = true;
            try
            {
                Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "Cleaning up remoting objects");
                if (mWinhllapiRemoteObject != null)
                {
                    mWinhllapiRemoteObject.Dispose();
                }
            }
            catch (Exception ex) when (ex.GetType().Name == "RpcException")
            {
                // An RpcException, matched by type name, is taken to mean the host has already
                // exited and is only traced as a warning; other exceptions are published.
                Diagnostic.TraceWarning(TraceCategory.TEXT, $"{traceName}: {ex.GetType()} thrown disposing remote object - host process already shut down, skipping");
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
            finally
            {
                // Both fields are cleared even when Dispose throws, so no stale proxy is kept
                // after cleanup.
                mWinhllapiRemoteObject = null;
                mWinHllapiProxy = null;
            }
        }
        #endregion
    }
}
