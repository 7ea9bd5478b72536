/*
 * Drives one terminal-emulator session through the WinHLLAPI interface, sending every native call
 * through a WinHllapiRemoting object that Start creates and ShutDownWinHllapiRemoting tears down.
 * Start builds that object, attaches the callback handler and calls the base Start; Connect and
 * InternalConnect are the overrides that do the connecting. A fixed session ID is claimed in
 * WinHllapiSessionClaimRegistry and connected at once, while a blank ID starts a
 * WinHllapiSessionMonitor and connects later in HandleConnection. Connecting runs startup, session
 * parameters, presentation space, window services and host notification in that order, and
 * DisconnectSession undoes them in reverse. Asynchronous callbacks come back through one locked
 * handler that turns them into screen-change and keystroke events.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.Host.WinHllapi.Structures;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Adapters.Windows;
using Torrovio.Shared;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// WinHllapiSession
    /// </summary>
    public class WinHllapiSession : NativeSession
    {
        #region fields
        /// <summary>
        /// Message templates whose {0} receives an exception message; both tell the user that the
        /// adapter is shutting down.
        /// </summary>
        private const string THREAD_EXCEPTION = "An unhandled exception occurred within the Host Adapter. The Host Adapter will now shutdown.\n\nException Message:\n{0}";
        private const string APPLICATION_EXCEPTION = "An exception occured within the Host Adapter.  The Host Adapter will now shutdown.\n\nException Message:\n{0}";

        /// <summary>
        /// Gateway for every native WinHLLAPI call in the wrapper region below. It is null until
        /// Start creates it and null again after ShutDownWinHllapiRemoting, so those wrappers need
        /// a completed Start.
        /// </summary>
        protected WinHllapiRemoting mWinHllapiRemoting;
        /// <summary>
        /// Short-name ID of the session. A space means no ID was given, and HandleConnection
        /// overwrites it with the ID of the first free session that gets claimed.
        /// </summary>
        protected char mSessionID;
        /// <summary>
        /// Requested WinHLLAPI version bytes. Startup packs them into data.Version, and
        /// WinHLLAPIStartup passes them on through Major and Minor. mMinor keeps its default of 0.
        /// </summary>
        private byte mMajor = 1;
        private byte mMinor;
        /// <summary>
        /// Set only when a connect without extended functions had to fall back to Startup. It tells
        /// DisconnectSession that Cleanup is still needed even though UseExtendedFunctions is
        /// false.
        /// </summary>
        private bool mDoCleanup;
        private HostKeysConverter mKeysConverter;
        private bool mShowWinhllapiHostWindow;
        protected ApiType mApiType;
        /// <summary>
        /// These defaults are replaced in the constructor by the adapter's values, which are then
        /// handed to WinHllapiRemoting.Initialize.
        /// </summary>
        protected bool mSerializeWinhllapiAccess = true;
        protected bool mDoWinHllapiCleanupOnShutdown = true;
        /// <summary>
        /// Chooses the async or blocking argument form in StartHostNotificationAsync.
        /// InternalConnect flips it when the first form fails, and it stays flipped for later
        /// connects of this instance.
        /// </summary>
        protected bool mStartHostNotificationWithAsyncProtocol = true;

        /// <summary>
        /// Object IDs filled by CacheObjectIds and exposed through the properties below; they stay
        /// null until that method runs.
        /// </summary>
        private string mObjectId;           
        private string mParentObjectId;
        private string mProcessObjectId;
        private string mRootProcessObjectId;
        private string mRootWindowObjectId;
        /// <summary>
        /// Shared by all sessions and incremented on every CacheObjectIds call, so successive
        /// ObjectId values differ, e.g. WINHLLAPI:A:0 then WINHLLAPI:A:1.
        /// </summary>
        private static int mCounter = 0;    //required to generated unique ObjectId
        private bool mStartedForEventMonitoring = false;

        /// <summary>
        /// Task handles returned by the asynchronous start calls, with zero meaning not started.
        /// The notification handler compares incoming handles with these to pick an event, and each
        /// StartXxxAsync refuses to run while its own handle is non-zero.
        /// </summary>
        private IntPtr mKeystrokeInterceptHandle;
        private IntPtr mHostNotificationHandle;
        private IntPtr mCloseInterceptHandle;

        /// <summary>
        /// Builds the argument strings and parses the replies in either the enhanced or the
        /// standard layout. It is bound to mSessionID, so it is rebuilt whenever the ID changes.
        /// </summary>
        private HllapiDataParsers.IHllapiDataParser mHllapiDataParser;
        /// <summary>
        /// Exists only while a dynamic session is waiting for an emulator session to appear.
        /// </summary>
        private WinHllapiSessionMonitor mWinHllapiSessionMonitor;
        private bool mIsDynamicSession;
        /// <summary>
        /// Lock taken by the callback handler, so the screen-change and keystroke handlers it
        /// dispatches to never run at the same time.
        /// </summary>
        private object mNotificationLock = new object();

        /// <summary>
        /// Advanced-config key. When its value is non-empty, it replaces the built session
        /// parameter string entirely.
        /// </summary>
        private const string AC_WINHLLAPI_SESSION_PARAMS = "WinHllapiSessionParams";
        /// <summary>
        /// Fallback parameter string, tried once when the configured or built string is rejected as
        /// an invalid parameter.
        /// </summary>
        private const string DEFAULT_SESSION_PARAMS = "NWAIT";

        /// <summary>
        /// Return codes of WinHLLAPIStartup that Startup maps to messages. Any other non-zero value
        /// is reported as an unknown error.
        /// </summary>
        private const int STARTUP_VERSION_NOT_SUPPORTED = 0xF004;
        private const int STARTUP_SYSTEM_NOT_READY = 0xF003;
        private const int STARTUP_VERSION_NOT_CORRECT = 0xF001;
        private const int STARTUP_SUCCESS = 0;
        #endregion fields

        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="WinHllapiSession"/> class.
        /// </summary>
        /// <param name="sessionId">The sessionID.</param>
        /// <param name="adapter">The adapter.</param>
        public WinHllapiSession(char sessionId, WinHllapiAdapter adapter) : base(adapter.ScreenDefinition, adapter.UseExtendedFunctions)
        {
            // Order matters here: mAdapter and mSessionID must be assigned before
            // InitializeHllapiDataParser, which reads the adapter's EnhancedHllapi flag and binds
            // the parser to the session ID.
            mKeysConverter = new HostKeysConverter();
            mAdapter = adapter;
            mSessionID = sessionId;
            // A blank ID selects dynamic mode, in which Connect waits for any session instead of
            // claiming a fixed one.
            mIsDynamicSession = sessionId == ' ';
            mSerializeWinhllapiAccess = adapter.SerializeWinhllapiAccess;
            mApiType = adapter.ApiType;
            mDoCleanup = false;

            mDoWinHllapiCleanupOnShutdown = adapter.DoWinHllapiCleanupOnShutdown;

            //initialize the Hllapi data parser for this session
            InitializeHllapiDataParser();
        }
        #endregion ctors

        #region properties
        /// <summary>
        /// Cache for the Test Recorder objectIds.
        /// </summary>
        public string ObjectId { get { return mObjectId; } }
        /// <summary>
        /// These stay null until CacheObjectIds runs, which happens only when the adapter is
        /// monitoring events at connect time.
        /// </summary>
        public string ParentObjectId { get { return mParentObjectId; } }
        public string ProcessObjectId { get { return mProcessObjectId; } }
        public string RootProcessObjectId { get { return mRootProcessObjectId; } }
        public string RootWindowObjectId { get { return mRootWindowObjectId; } }

        /// <summary>
        /// Reports whether extended functions should be used when interfacing to the Native Emulator.
        /// </summary>
        public virtual bool UseExtendedFunctions
        {
            // Read from the adapter on every access, so a change there affects later connect and
            // disconnect decisions of this session.
            get { return ((WinHllapiAdapter)Adapter).UseExtendedFunctions; }
        }

        /// <summary>
        /// Gets the Session ID.
        /// </summary>
        public virtual char SessionID
        {
            get { return mSessionID; }
        }

        /// <summary>
        /// Gets the dll being used to communicate with the Native Emulator.
        /// </summary>
        public virtual string Dll
        {
            // Name of the native library, passed both to WinHllapiRemoting.Initialize and to
            // InitializeWinHLLAPI.
            get { return ((WinHllapiAdapter)Adapter).DllName; }
        }

        /// <summary>
        /// Gets the major.
        /// </summary>
        /// <value>The major.</value>
        public virtual byte Major
        {
            get { return mMajor; }
        }

        /// <summary>
        /// Gets the minor.
        /// </summary>
        /// <value>The minor.</value>
        public virtual byte Minor
        {
            get { return mMinor; }
        }

        /// <summary>
        /// Gets or sets whether to show the Winhllapi Host window.
        /// </summary>
        public bool ShowWinhllapiHostWindow
        {
            // Read only when Start constructs WinHllapiRemoting, so changing it while connected
            // has no effect until the next Start.
            get { return mShowWinhllapiHostWindow; }
            set { mShowWinhllapiHostWindow = value; }
        }

        /// <summary>
        /// Null when the adapter's CodePage is 0, which turns both text conversions below into
        /// pass-throughs. Otherwise the encoding is looked up by code page number on every access.
        /// </summary>
        public Encoding CodePageEncoding
        {
            get 
            {
                if ((mAdapter as WinHllapiAdapter).CodePage == 0)
                {
                    return null;
                }
                else
                {
                    return Encoding.GetEncoding((mAdapter as WinHllapiAdapter).CodePage);
                }
            }
        }

        /// <summary>
        /// Gets the hllapi data.
        /// </summary>
        /// <value>The hllapi data.</value>
        public HllapiDataParsers.IHllapiDataParser HllapiDataParser
        {
            get { return mHllapiDataParser; }
        }

        /// <summary>
        /// Gets whether the session was started for event monitoring.
        /// </summary>
        public bool StartedForEventMonitoring
        {
            get { return mStartedForEventMonitoring; }
        }

        /// <summary>
        /// Reports the base class's SessionStarted flag rather than Connected.
        /// </summary>
        public override bool Started
        {
            get { return base.SessionStarted; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Starts this instance.
        /// </summary>
        public override void Start()
        {
            // A plain start, not for event monitoring.
            this.Start(false);
        }

        /// <summary>
        /// Starts the specified for event monitoring.
        /// </summary>
        /// <param name="forEventMonitoring">if set to <c>true</c> [for event monitoring].</param>
        public void Start(bool forEventMonitoring)
        {
            // A second Start on a connected session is tolerated only while the adapter is
            // monitoring events; in every other case it throws.
            if (this.Connected)
            {
                if (WinHllapiSessionManager.IsMonitoringEvents((WinHllapiAdapter)Adapter))
                {
                    Diagnostic.TraceInfo(TraceCategory.TEXT, (System.ComponentModel.IComponent)mAdapter, "Session already started for event monitoring. Do not need to start again.  SessionID: " + SessionID);
                    return;
                }

                throw new ApplicationException("Session is already started.  SessionID: " + SessionID);
            }
            // Recorded before connecting, so StartedForEventMonitoring already reads true while
            // the connect is running.
            mStartedForEventMonitoring = forEventMonitoring;

            this.UpdateStartAttempts();

            // make instance of remoting class
            // initialize WinHLLAPI
            try
            {
                // The callback handler is attached before Initialize and base.Start, so
                // notifications raised while connecting reach this instance.
                mWinHllapiRemoting = new WinHllapiRemoting(mShowWinhllapiHostWindow, this.Adapter);
                mWinHllapiRemoting.WinHLLAPIAsyncNotification += new WinHLLAPIAsyncNotificationDelegate(mWinHllapiRemoting_WinHLLAPIAsyncNotification);
                mWinHllapiRemoting.Initialize(
                    this.UseExtendedFunctions,
                    mDoWinHllapiCleanupOnShutdown,
                    mSerializeWinhllapiAccess,
                    mApiType,
                    NativeFileHelper.GetNativeSearchPath(((System.ComponentModel.IComponent)mAdapter).Site),
                    this.Dll);

                base.Start();
            }

            // never call Dispose if the CTOR fails
            catch
            {
                // Any failure while creating, initializing or connecting detaches the handler and
                // shuts the remoting object down before the exception propagates. This leaves
                // mWinHllapiRemoting null, ready for a later Start.
                ShutDownWinHllapiRemoting();
                throw;
            }
        }

        /// <summary>
        /// Performs the work to connect to the session.
        /// </summary>
        public override void InternalConnect()
        {
            // With extended functions, a startup failure is fatal only for a fixed session ID. For
            // a dynamic session (blank ID) it is just traced.
            if (this.UseExtendedFunctions)
            {
                Startup(!mIsDynamicSession);
            }

            // This first attempt is best-effort. If it fails, the parameters are applied again at
            // the end, after the presentation space is connected, and that second attempt throws
            // on failure.
            bool wasSetupBySession = SetSessionParameters(throwException: false);

            try
            {
            ConnectPresentationSpace();
            }
            catch (NativeException actExc)
            {
                // Without extended functions, SystemNotReady triggers Startup, a second connect
                // attempt and mDoCleanup, so the matching Cleanup happens at disconnect. Every
                // other error, including a session timeout, is rethrown at once.
                short SystemNotReady = -4093;
                if (!(UseExtendedFunctions) && actExc.HllapiErrorCode == SystemNotReady)
                {
                    Diagnostic.TraceVerbose(TraceCategory.TEXT, "InternalConnect: Caught SystemNotReady Exception.  Calling Startup and ReConnecting to Presentation Space");
                    Startup(!mIsDynamicSession); // If WinHLLAPI is not initialized use enhanced
                    ConnectPresentationSpace(true);  // try to connect again
                    mDoCleanup = true;  // clean up later cause we startup extended
                }
                else // If sessions timeout we get here and we should fail it fast
                {
                    throw;
                }
            }

            // Window services can only be connected to one presentation space at a time
            ConnectWindowServices();

            // Host notification
            if (this.UseExtendedFunctions)
            {
                // Tries the protocol selected by mStartHostNotificationWithAsyncProtocol, then the
                // other one once. The handle must be cleared first, because
                // StartHostNotificationAsync stores it before checking the return code and refuses
                // to run while it is non-zero. A second failure propagates.
                bool original = mStartHostNotificationWithAsyncProtocol;
                try
                {
                    StartHostNotificationAsync();
                }
                // if async protocol fails, we will try to switch to alternate protocol
                catch (Exception ex)
                {
                    string context = TraceCategory.TEXT;
                    Diagnostic.TraceInfo(context, $"Starting host notification failed using { (mStartHostNotificationWithAsyncProtocol ? "async" : "blocking") }." +
                        $"  Attempting { (!mStartHostNotificationWithAsyncProtocol ? "async" : "blocking") }. Ex:{ ex.Message }");
                    mHostNotificationHandle = IntPtr.Zero;
                    mStartHostNotificationWithAsyncProtocol = !original;
                    StartHostNotificationAsync();
                }

                var intercept = base.Adapter.IsMonitoringEvents;
            }

            // Reached only when the early best-effort call failed.
            if (!wasSetupBySession)
            {
                SetSessionParameters(throwException: true);
            }
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public override void Disconnect()
        {
            // Native teardown runs only while connected. The finally block always drops the
            // remoting object, releases the session claim and stops a pending monitor, even when
            // DisconnectSession throws.
            try
            {
                if (Connected)
                {
                    DisconnectSession();
                }
            }
            finally
            {
                ShutDownWinHllapiRemoting();
                WinHllapiSessionClaimRegistry.Release(this);
                mWinHllapiSessionMonitor?.Stop();
                mWinHllapiSessionMonitor = null;
            }
        }

        /// <summary>
        /// Gets the application HWND.
        /// </summary>
        /// <returns></returns>
        public override IntPtr GetApplicationHwnd()
        {
            // Refreshes mHwnd from the emulator; QueryWindowStatus throws when the session is not
            // connected.
            QueryWindowStatus();
            return mHwnd;
        }

        /// <summary>
        /// Gets the Main Emulator HWnd.
        /// </summary>
        public override IntPtr Hwnd
        {
            get {
                // Prefers the handle cached by the last window query while that window is visible.
                // Otherwise it asks the adapter for the emulator's main window, so a zero or
                // hidden cached handle is never returned.
                if (mHwnd != IntPtr.Zero && WindowHelper.IsVisible(mHwnd))
                    return mHwnd;
                else
                    return ((WinHllapiAdapter)mAdapter).GetEmulatorMainWindowHandle(); 
            }
        }

        /// <summary>
        /// Used on EventMonitoring to convert back to the foreign code page 
        /// so text can be tested properly.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string ConvertToForeignText(string text)
        {
            // Reads the bytes of text in the code page 0 encoding as characters of the configured
            // code page, the reverse of ConvertFromForeignText. With CodePage 0 the text comes
            // back unchanged.
            string result = text;
            if (CodePageEncoding != null)
            {
                result = CodePageEncoding.GetString(Encoding.GetEncoding(0).GetBytes(text));
            }
            return result;
        }

        /// <summary>
        /// Used on SendKeys to convert to the foreign code page so the 
        /// EBCDIC string is properly sent to the Host.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string ConvertFromForeignText(string text)
        {
            // Encodes text with the configured code page and decodes those bytes with the code
            // page 0 encoding. Each character thus becomes the code page 0 character carrying the
            // same byte value, which is the form SendKeyString passes to the native call.
            string result = text;
            if (CodePageEncoding != null)
            {
                result = Encoding.GetEncoding(0).GetString(CodePageEncoding.GetBytes(text));
            }
            return result;
        }

        protected void InitializeHllapiDataParser()
        {
            // This choice fixes how every session-ID argument, async argument string and GetKey
            // reply below is built and parsed.
            if ((mAdapter as WinHllapiAdapter).EnhancedHllapi)
            {
                mHllapiDataParser = new HllapiDataParsers.HllapiDataParserEnhanced(mSessionID);
            }
            else
            {
                mHllapiDataParser = new HllapiDataParsers.HllapiDataParserStandard(mSessionID);
            }
        }

        protected override void Connect()
        {
            // A fixed ID must first be claimed in the registry, so a second adapter asking for the
            // same session and dll gets an exception. The claim is released again if the base
            // connect fails.
            if (!mIsDynamicSession)
            {
                if (!WinHllapiSessionClaimRegistry.TryClaim(this, null))
                    throw new ApplicationException($"Session {SessionID} for dll {Dll} is already connected by another adapter.");
                try
                {
                    base.Connect();
                }
                catch
                {
                    WinHllapiSessionClaimRegistry.Release(this);
                    throw;
                }
            }
            else
            {
                // A dynamic session does not connect here. It runs Startup with throwing on, shows
                // a waiting indicator and starts a monitor; the actual connect happens later in
                // HandleConnection through SessionAdded.
                if (UseExtendedFunctions)
                {            
                    Startup(throwException: true);
                }
                ((WinHllapiAdapter)this.Adapter).ShowIndicator("Waiting for an emulator session...");
                mWinHllapiSessionMonitor = new WinHllapiSessionMonitor(this, 200);
                mWinHllapiSessionMonitor.StartMonitoring();
            }

            // Dynamic sessions cache their IDs in HandleConnection once a session has been chosen.
            if (!mIsDynamicSession && WinHllapiSessionManager.IsMonitoringEvents((WinHllapiAdapter)Adapter))
                CacheObjectIds();
        }

        protected override void FireScreenTextChangedEvent()
        {
            // Local listeners are notified first. While the adapter is monitoring events, the
            // current screen text is also forwarded as a generic ScreenTextChanged event.
            base.FireScreenTextChangedEvent();

            if (WinHllapiSessionManager.IsMonitoringEvents((WinHllapiAdapter)Adapter))
            {
                WinHllapiSessionManager.SendGenericEvent(this, "ScreenTextChanged",
                    mScreen.Text, null);
            }
        }

        protected void mWinHllapiRemoting_WinHLLAPIAsyncNotification(IntPtr handle)
        {
            //CRBug-01274 - WinHllapi callbacks should be serialized.
            lock (mNotificationLock)
            {
                // Callbacks are matched by task handle. A handle that matches neither stored
                // handle, such as the close-intercept handle, is ignored.
                if (handle == mHostNotificationHandle)
                {
                    OnScreenTextChanged();
                }
                else if (handle == mKeystrokeInterceptHandle)
                {
                    OnKeystrokeIntercepted();
                }
            }
        }

        /// <summary>
        /// All calls to mWinhllapiRemoting = null should go through this method
        /// </summary>
        protected virtual void ShutDownWinHllapiRemoting()
        {
            // Does nothing once the field is null, so a second call is a no-op. Each step swallows
            // its own exceptions, so Shutdown still runs when detaching fails, and the field is
            // always cleared.
            if (mWinHllapiRemoting != null)
            {
                try
                {
                    mWinHllapiRemoting.WinHLLAPIAsyncNotification -= new WinHLLAPIAsyncNotificationDelegate(mWinHllapiRemoting_WinHLLAPIAsyncNotification);
                }
                catch(Exception) {}

                try
                {
                    mWinHllapiRemoting.Shutdown();
                }
                catch (Exception) { }

                mWinHllapiRemoting = null;
            }
        }

        /// <summary>
        /// Delegate for Keystroke Intercepted notification.
        /// Keystrokes are gotten from the queue via GetKey until
        /// a null is returned from the queue.
        /// </summary>
        protected internal override void OnKeystrokeIntercepted()
        {
            string keyString = string.Empty;
            // GetKey returns null both for an empty queue and after an error, so either one ends
            // this loop.
            while (keyString != null)
            {
                keyString = GetKey();
                if (keyString != null)
                {
                    HostModifierKeys modifiers;
                    string hexKeyString;
                    // Splits the raw reply into a host key, its modifiers and the key text as
                    // reported.
                    HostKeys hostKey = ParseGetKeyString(keyString, out modifiers, out hexKeyString);
                    KeystrokeInterceptedEventArgs kea = new KeystrokeInterceptedEventArgs(hexKeyString, hostKey, modifiers);

                    //only send one intercepted key at a time.
                    //There are emulators that do not handle
                    //receiving too many key events at one time and freeze up.
                    mKeyStrokeInterceptedEvent.WaitOne(200, false);
                    // The wait above gives up after 200 ms even if the event was never signaled.
                    // The event is then reset, so the next key waits again before its event is
                    // fired.
                    mKeyStrokeInterceptedEvent.Reset();

                    FireKeystrokeInterceptedEvent(kea);
                }
            }
        }

        protected override void Initialize()
        {
            // Initializes only when the remote side reports WinHLLAPI as not yet initialized, so
            // an already initialized instance is reused. A false result from InitializeWinHLLAPI
            // becomes an exception.
            bool isWinHLLAPIInitialized = mWinHllapiRemoting.RemoteWinHllapi.GetIsWinHLLAPIInitialized();
            if (!isWinHLLAPIInitialized)
            {
                bool InitializResult = mWinHllapiRemoting.RemoteWinHllapi.InitializeWinHLLAPI(Dll);
                if (!InitializResult)
                {
                    throw new Torrovio.Exceptions.BaseApplicationException("Could not initialize WinHLLAPI. Unknown error.");
                }
            }
        }

        protected virtual void Cleanup()
        {
            // Turns a false cleanup result into an exception; DisconnectSession swallows that
            // exception.
            if (!WinHLLAPICleanup())
            {
                throw new Torrovio.Exceptions.BaseApplicationException("Unable to cleanup WinHllapi.");
            }
        }

        /// <summary>
        /// Resets the system.
        /// </summary>
        protected virtual void ResetSystem()
        {
            // ResetSystem
            short function = (short)WinHllapiFunction.ResetSystem;

            // Never set to NULL, may crash in 16-bit DLLs
            string lpString = string.Empty;
            // No input data is sent: the call gets an empty string with length 0.
            short length = 0;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);

            string error;
            // Only Success returns. Named failures and any other code throw a NativeException
            // carrying the code.
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "ResetSystem request failed, specified short name session ID is invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "ResetSystem request failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Connects to the presentation space of the session.
        /// </summary>
        /// <param name="throwExceptionIfConnected">Whether to throw if the session is already connected.</param>
        protected virtual void ConnectPresentationSpace(bool throwExceptionIfConnected = true)
        {
            // make sure PS is not alreayd connected
            if ((throwExceptionIfConnected) && (Connected))
                throw new Torrovio.Exceptions.BaseApplicationException("Session is already connected.");

            // connect
            short function = (short)WinHllapiFunction.ConnectPresentationSpace;
            // The session-ID argument and its length come from the parser, so they match the
            // enhanced or standard layout.
            string lpString = mHllapiDataParser.SessionIdData;
            short length = mHllapiDataParser.SessionIdLength;
            short returnCode = 0;

            // The settings ConnectPSRetryCount and ConnectPSRetryDelay override the defaults. Only
            // InvalidSessionId is retried, with a sleep of retryDelay ms after a failed attempt.
            // With the defaults 2 and 100, the call is made at most three times before the error
            // is thrown.
            int retryCount = GetRetrySetting("ConnectPSRetryCount", 2);
            int retryDelay = GetRetrySetting("ConnectPSRetryDelay", 100);
            while (retryCount >= 0)
            {
                // Cleared before every attempt, so the code from the previous attempt is not
                // passed back in by reference.
                returnCode = 0;
                WinHLLAPI(ref function, lpString, ref length, ref returnCode);
                if (returnCode != (short)WinHllapiReturnCode.InvalidSessionId)
                    break;
                Diagnostic.TraceWarning(TraceCategory.TEXT, string.Format("Session shortname {0} invalid. Retries left = {1}", SessionID, retryCount));
                System.Threading.Thread.Sleep(retryDelay);
                retryCount--;
            }

            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "Connect request failed, specified short name session ID is invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "Connect request failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.SessionIsUnavailable:
                    error = "Connect request failed, specified session is unavailable (already in use).";
                    break;
                // A minimized or zero-size window and a non-ASCII session still count as
                // connected.
                case (short)WinHllapiReturnCode.Success:
                case (short)WinHllapiReturnCode.MinimizedOrZeroSize:
                case (short)WinHllapiReturnCode.SessionIsNotASCII:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }

            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Connects the window services.
        /// </summary>
        protected virtual void ConnectWindowServices()
        {
            // make sure this Host Session is not already connected
            if (this.Connected)
                throw new Torrovio.Exceptions.BaseApplicationException("Session is already connected.");

            // connect
            short function = (short)WinHllapiFunction.ConnectWindowServices;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = this.mHllapiDataParser.SessionIdData;
            // Window services take the same parser-built session-ID argument as the presentation
            // space connect.
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            // Only Success returns; every other code throws with its own message.
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidPresentationSpace:
                    error = "An invalid presentation space was specified.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.FunctionNotSupportedByDLL:
                    error = "The function was not supported by the emulation program.";
                    break;
                case (short)WinHllapiReturnCode.PresentationSpaceIsBeingUsed:
                    error = "The presentation space was being used by another function.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Disconnects the presentation space.
        /// </summary>
        protected virtual void DisconnectPresentationSpace()
        {
            // make sure this Host Session is connected
            if (!Connected)
                throw new Torrovio.Exceptions.BaseApplicationException("Session is not connected.");

            // disconnect
            // short, 2, Disconnect Presentation Space 
            short function = (short)WinHllapiFunction.DisconnectPresentationspace;
            // Sends an empty string with length 0 as the data.
            short length = 0;
            short returnCode = 0;
            WinHLLAPI(ref function, "", ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "Your Windows HLLAPI application is not currently connected to a Host session.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The disconnect failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    // The connected flag is cleared only on success here, and DisconnectSession
                    // clears it again in its finally block. Because DisconnectWindowServices
                    // requires Connected, window services must be disconnected before this call.
                    this.SetConnected(false);
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Disconnects the window services.
        /// </summary>
        protected virtual void DisconnectWindowServices()
        {
            // nake sure this Host Session is connected
            if (!this.Connected)
                throw new Torrovio.Exceptions.BaseApplicationException("Session is not connected.");

            // disconnect Window Services
            short function = (short)WinHllapiFunction.DisconnectWindowServices;
            // Requires Connected to still be true, which is why DisconnectSession calls this
            // before DisconnectPresentationSpace.
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;
            this.WinHLLAPI(ref function, this.mHllapiDataParser.SessionIdData, ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidPresentationSpace:
                    error = "An invalid presentation space was specified, or was not connected for window services.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Queries the host for an update to the presentation space.
        /// </summary>
        /// <returns>True if there is an update available; otherwise false.</returns>
        protected virtual bool QueryHostUpdate()
        {
            // Starts as false, so the no-update codes return false without further work.
            bool isUpdateAvailable = false;

            // QueryHostUpdate
            short function = (short)WinHllapiFunction.QueryHostUpdate;
            string lpString = this.mHllapiDataParser.SessionIdData;
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
                string error;
            switch (returnCode)
            {
                // A non-empty keystroke queue and an updated presentation space or OIA both count
                // as an update. Success and NoHostUpdate mean no update, and other codes throw.
                case (short)WinHllapiReturnCode.KeystrokeQueueIsNotEmpty:                
                case (short)WinHllapiReturnCode.PresentationSpaceAndOiaUpdated:
                    isUpdateAvailable = true;
                    return isUpdateAvailable;

                // This code appears when host notification was not registered for the session
                // beforehand.
                case (short)WinHllapiReturnCode.HostNotificationNotRegistered:
                    error = "Start Host Notification (function 23) has not been called prior to this function for the specified Host session.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                case (short)WinHllapiReturnCode.NoHostUpdate:
                    return isUpdateAvailable;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Queries the window status.
        /// Actually retrieves the HWND.
        /// </summary>
        protected virtual void QueryWindowStatus()
        {
            if (!this.Connected)
                throw new Torrovio.Exceptions.BaseApplicationException("Session is not connected.");

            // Looks the window up through the remoting object, using the session ID and the
            // adapter's enhanced flag. The result is cached in mHwnd for GetApplicationHwnd and
            // Hwnd.
            mHwnd =  mWinHllapiRemoting.GetApplicationHwnd(SessionID, ((WinHllapiAdapter)this.mAdapter).EnhancedHllapi);
        }
        
        /// <summary>
        /// Starts close intercept.
        /// </summary>
        protected virtual void StartCloseInterceptAsync()
        {
            // Allows one close-intercept registration per session; the guard reads the stored
            // handle.
            if (mCloseInterceptHandle != IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start close intercept has already been called.");

            short function = (short)WinHllapiFunction.StartCloseIntercept;
            string lpString;
            short length = mHllapiDataParser.BuildArgsStartCloseIntercept(out lpString);
            short returnCode = 0;
            // A zero handle is treated as failure before the return code is looked at.
            mCloseInterceptHandle = WinHLLAPIAsync(ref function, lpString, ref length, ref returnCode);

            if (mCloseInterceptHandle == IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start Close Intercept did not return a valid task handle.");
            
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.FunctionNotSupportedByDLL:
                    error = "The function is not supported.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Starts the host notification (Async).
        /// </summary>
        protected virtual void StartHostNotificationAsync()
        {
            // Guards on the stored handle, which DisconnectSession and the retry in
            // InternalConnect clear.
            if (mHostNotificationHandle != IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start Host Notification has already been called.");

            // The parser builds the argument string and returns its length, and the flag selects
            // the async or blocking form of that string.
            short function = (short)WinHllapiFunction.StartHostNotification;
            string lpString;
            // mStartHostNotificationWithAsyncProtocol determines if we are using async or blocking method
            short length = mHllapiDataParser.BuildArgsAsyncHostNotification(mStartHostNotificationWithAsyncProtocol, out lpString);
            short returnCode = 0;
            Diagnostic.TraceVerbose(TraceCategory.TEXT, string.Format("Starting host nofication using {0} form", (mStartHostNotificationWithAsyncProtocol ? "async" : "blocking")));
            // Stored before the return code is checked; InternalConnect clears it before retrying
            // with the other protocol.
            mHostNotificationHandle = WinHLLAPIAsync(ref function, lpString, ref length, ref returnCode);

            if (mHostNotificationHandle == IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start Host Notification did not return a valid task handle.");

            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Starts the keystroke interception async.
        /// </summary>
        protected virtual void StartKeystrokeInterceptAsync()
        {
            if (mKeystrokeInterceptHandle != IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start Keystroke Intercept has already been called.");

            short function = (short)WinHllapiFunction.StartKeystrokeIntercept;
            string lpString;
            // Callbacks carrying the handle stored on the next line are routed by the notification
            // handler to OnKeystrokeIntercepted.
            short length = mHllapiDataParser.BuildArgsStartKeystrokeIntercept(out lpString);
            short returnCode = 0;
            mKeystrokeInterceptHandle = WinHLLAPIAsync(ref function, lpString, ref length, ref returnCode);

            if (mKeystrokeInterceptHandle == IntPtr.Zero)
                throw new Torrovio.Exceptions.BaseApplicationException("Start Keystroke Intercept did not return a valid task handle.");

            string error;
            switch (returnCode)
            {
                // In addition to the codes shared with the other start calls, HostSessionIsBusy is
                // a failure here.
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.HostSessionIsBusy:
                    error = "The host session is busy.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// The synchronous variants build their argument inline from the session ID character plus
        /// letters and padding, instead of asking the parser.
        /// </summary>
        protected virtual void StartCloseIntercept()
        {
            // start close intercept
            short function = (short)WinHllapiFunction.StartCloseIntercept;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = SessionID + "    ";
            // Length 5 matches the session ID followed by four spaces.
            short length = 5;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.FunctionNotSupportedByDLL:
                    error = "The function is not supported.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Starts the host notification.
        /// </summary>
        protected virtual void StartHostNotification()
        {
            // start host notification
            short function = (short)WinHllapiFunction.StartHostNotification;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = SessionID + "P     ";
            short length = 256;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }
        
        /// <summary>
        /// Starts the keystroke interception.
        /// </summary>
        protected virtual void StartKeystrokeIntercept()
        {
            // start keystroke intercept
            short function = (short)WinHllapiFunction.StartKeystrokeIntercept;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = SessionID + "L    ";
            // Length 6 covers the session ID, the letter L and four spaces.
            short length = 6;
            short returnCode = 0;
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.HostSessionIsBusy:
                    error = "The host session is busy.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        internal QuerySessionInfo[] QuerySessions()
        {
            // Returns an empty array rather than null when there is no remoting object, that is
            // before Start or after shutdown.
            bool isEnhancedHllapi = ((WinHllapiAdapter)base.Adapter).EnhancedHllapi;
            return mWinHllapiRemoting?.QuerySessions(isEnhancedHllapi) ?? Array.Empty<QuerySessionInfo>();
        }

        internal bool SessionAdded(QuerySessionInfo sessionInfo)
        {
            // The result is inverted. True means this session did not take the new emulator
            // session; false means it connected to that session and the waiting indicator was
            // cleared.
            bool handled = HandleConnection(sessionInfo);
            Diagnostic.TraceInfo(TraceCategory.TEXT, $"{nameof(SessionAdded)}: New session added: {sessionInfo.SessionId}, Handled: {handled}");
            if (handled)   
                ((WinHllapiAdapter)base.Adapter).ClearIndicator();
            return !handled; 
        }

        internal bool SessionRemoved(QuerySessionInfo sessionInfo)
        {
            // Only traces the removal and always returns true.
            Diagnostic.TraceInfo(TraceCategory.TEXT, $"{nameof(SessionRemoved)}: Session removed: {sessionInfo.SessionId}");
            return true;
        }

        private bool HandleConnection(QuerySessionInfo sessionInfo)
        {
            // Claims that specific ID first. If another adapter already holds it, nothing changes
            // and false is returned.
            char sessionId = sessionInfo.SessionId;
            if (!WinHllapiSessionClaimRegistry.TryClaim(this, sessionId))
            {
                return false;
            }

            try
            {
                // The monitor is stopped and dropped before connecting.
                mWinHllapiSessionMonitor?.Stop();
                mWinHllapiSessionMonitor = null;

                // The new ID must be set before the parser is rebuilt, since the parser is bound
                // to the ID, and both must happen before base.Connect.
                mSessionID = sessionId;
                InitializeHllapiDataParser();

                base.Connect();
                if (WinHllapiSessionManager.IsMonitoringEvents((WinHllapiAdapter)Adapter))
                    CacheObjectIds();
                // Raises an initial screen-change event for the newly attached session.
                FireScreenTextChangedEvent();
            }
            catch
            {
                // A failed connect releases the claim so the ID can be taken again, and the
                // exception goes on to the caller.
                WinHllapiSessionClaimRegistry.Release(this);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Sets the session parameters.
        /// </summary>
        public virtual bool SetSessionParameters(bool throwException = true)
        {
            try
            {
                string sessionParams;
                // An advanced-config value replaces the whole string. Otherwise the string is
                // built from the adapter's ShowHiddenFields, e.g. NWAIT WRITE_READ DISPLAY when it
                // is true or NWAIT WRITE_READ NODISPLAY when it is false.
                string advancedConfigSessionParams = ((WindowsAdapterBase)base.Adapter).GetAdvancedConfigOption(AC_WINHLLAPI_SESSION_PARAMS, false);
                if (!string.IsNullOrEmpty(advancedConfigSessionParams))
                {
                    sessionParams = advancedConfigSessionParams;
                }
                else
                {
                    sessionParams = "NWAIT WRITE_READ";
                    sessionParams += ((WinHllapiAdapter)base.Adapter).ShowHiddenFields ? " DISPLAY" : " NODISPLAY";
                }
                Diagnostic.TraceInfo(TraceCategory.TEXT, "SetSessionParameters: Using parameters [" + sessionParams + "]");

                // The length is the character count of the chosen string, e.g. 24 for NWAIT
                // WRITE_READ DISPLAY and 26 for the NODISPLAY form.
                short length = (short)sessionParams.Length;
                short function = (short)WinHllapiFunction.SetSessionParameters;
                short returnCode = 0;
                WinHLLAPI(ref function, sessionParams, ref length, ref returnCode);
                // An invalid-parameter reply gets one retry with NWAIT alone. Whatever that retry
                // returns goes through the switch below.
                if (returnCode == (short)WinHllapiReturnCode.InvalidParameter)
                {
                    Diagnostic.TraceWarning(TraceCategory.TEXT, "SetSessionParameters: Invalid parameter error, retrying with NWAIT");
                    length = (short)DEFAULT_SESSION_PARAMS.Length;
                    function = (short)WinHllapiFunction.SetSessionParameters;
                    returnCode = 0;
                    WinHLLAPI(ref function, DEFAULT_SESSION_PARAMS, ref length, ref returnCode);
                }

                // Every non-success code becomes a NativeException. The catch below either
                // rethrows it or traces it and returns false, depending on throwException.
                switch (returnCode)
                {
                    case (short)WinHllapiReturnCode.InvalidSessionId:
                        throw new NativeException(returnCode, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                    case (short)WinHllapiReturnCode.InvalidParameter:
                        throw new NativeException(returnCode, "One or more parameters are invalid.");
                    case (short)WinHllapiReturnCode.SystemError:
                        throw new NativeException(returnCode, "The function failed due to a system error.");
                    case (short)WinHllapiReturnCode.Success:
                        return true;
                    default:
                        throw new NativeException(returnCode, "Unknown error.");                       
                }
            }
            catch (NativeException ex)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.TEXT, "SetSessionParameters: Failed due to " + ex.Message);
                    return false;
                }
            }
        }

        public override string GetKey()
        {
            string keyString = string.Empty;
            short function = (short)WinHllapiFunction.GetKey;
            StringBuilder lpString;
            // The parser supplies a buffer and its length in the layout used by GetKey replies,
            // and WinHLLAPI_S returns the filled string.
            short length = mHllapiDataParser.BuildArgsGetKey(out lpString);
            short returnCode = 0;
            keyString = WinHLLAPI_S(ref function, lpString, ref length, ref returnCode);

            string error = "";
            switch (returnCode)
            {
                // An empty queue is not an error: keyString becomes empty and the method returns
                // null.
                case (short)WinHllapiReturnCode.KeystrokeQueueEmpty:
                    keyString = string.Empty;
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.";
                    break;
                case (short)WinHllapiReturnCode.QueueNotEmptyOrFKWithEscape:
                    error = "Start Keystroke Intercept (function 50) was called with the 'D' option (intercept AID keys only). Non-AID keys are not returned.";
                    break;
                case (short)WinHllapiReturnCode.InterceptNotStarted:
                    error = "Start Keystroke Intercept (function 50) was not called prior to this function call.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.InvalidKeyCombination:
                    error = "The user entered an invalid key combination for this Host session presentation space.";
                    break;
                case (short)WinHllapiReturnCode.KeystrokeBufferOverflow:
                    error = "The keystroke queue has overflowed and keystroke(s) were lost.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                     break;
                default:
                    error = "Unknown error.";
                    break;
            }

            // Errors are passed to HandleException with false and also yield null, so the caller's
            // drain loop stops. Any text returned alongside the error is discarded.
            if (error.Length>0)
            {
                keyString = string.Empty;
                HandleException(new NativeException(returnCode, error), false);
            }

            // An empty string means no key, and callers get null instead.
            return (keyString == "") ? null : keyString;

        }

        private void ParseSpecialKey(ref HostModifierKeys modifiers, ref string keyString)
        {
            // A key string longer than three characters with @ in the third position loses its
            // first three characters and gets no modifiers, e.g. ab@C becomes C.
            if (keyString.Length > 3 && keyString[2] == '@')
            {
                keyString = keyString.Substring(3);
                return;
            }

            // Otherwise, when the string is longer than two characters, the second character picks
            // the modifier: A for Alt, S for Shift, anything else both. The first two characters
            // are then removed, e.g. xSab gives Shift and ab. Strings of two characters or fewer
            // stay untouched.
            if (keyString.Length > 2)
            {
                switch (keyString[1])
                {
                    case 'A':
                        modifiers = HostModifierKeys.Alt;
                        break;
                    case 'S':
                        modifiers = HostModifierKeys.Shift;
                        break;
                    default:
                        modifiers = (HostModifierKeys)(HostModifierKeys.Alt | HostModifierKeys.Shift);
                        break;
                }
                keyString = keyString.Substring(2);
            }
        }

        public virtual HostKeys FormatKey(char optionCode, string keyString, out HostModifierKeys modifiers)
        {   
            HostKeys formattedKey = (HostKeys)0;
            // Both outputs start at zero. Zero is also the result for an empty key string, for an
            // option code other than A, M or S, and for text the converter maps to null.
            modifiers = (HostModifierKeys)0;

            if (!string.IsNullOrEmpty(keyString))
            {
                bool gotIt = true;
                
                switch (optionCode)
                {
                    case 'A':
                        break;
                    case 'M':
                        break;
                    case 'S':
                        // Only the S option carries modifier prefixes; text under A and M reaches
                        // the converter unchanged.
                        ParseSpecialKey(ref modifiers, ref keyString);
                        break;
                    default:
                        gotIt = false;
                        break;
                }

                    if (gotIt)
                    {
                        object key = mKeysConverter.ConvertFromString(keyString);
                        if (key!=null)
                            formattedKey = (HostKeys)key;
                    }
            }

            return formattedKey;
        }

        /// <summary>
        /// Sends the Win32 key.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void SendWin32Key(Keys key)
        {
            // Goes through the Keys overload, so Win32 keys use the same converter and send path
            // as the other overloads.
            this.SendKey(key);
        }

        public override void SendKeyString(string key)
        {
            // A null key is ignored. An empty key is still sent, with length 0.
            if (key == null) 
                return;

            // The key is converted to its code page 0 form first, and the length is taken after
            // that conversion.
            key = this.ConvertFromForeignText(key);
            short length = (short)key.Length;
            short function = (short)WinHllapiFunction.SendKey;
            short returnCode = 0;
            WinHLLAPI(ref function, key, ref length, ref returnCode);
            string error;
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                // Busy and rejected-keystroke replies throw with a NativeExceptionType (HostBusy
                // or InputInhibited), so callers can tell them apart from the generic failures
                // thrown below.
                case (short)WinHllapiReturnCode.HostSessionIsBusy:
                    throw new NativeException(returnCode, NativeExceptionType.HostBusy, "The session was busy; all of the keystrokes could not be sent.");
                case (short)WinHllapiReturnCode.KeystrokesSomeRejected:
                    throw new NativeException(returnCode, NativeExceptionType.InputInhibited, "Input to the session was inhibited; keystrokes were rejected because the field was protected, or invalid data or keyboard mnemonics were sent. All of the keystrokes could not be sent");
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        public override void SendKey(HostKeys key)
        {
            // Every SendKey overload converts to the host key string form and shares
            // SendKeyString, including its code page conversion and its error mapping.
            this.SendKeyString(mKeysConverter.ConvertToString(key));
        }

        /// <summary>
        /// Sends the key string.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void SendKey(Keys key)
        {
            this.SendKeyString(mKeysConverter.ConvertToString(key));
        }

        public override void SendKey(char key)
        {

            this.SendKeyString(mKeysConverter.ConvertToString(key));
        }


        /// <summary>
        /// Notifies the hidden fields changed.
        /// Users can call this method if on-the-fly they change
        /// whether or not the HLLAPI shows hidden fields.
        /// This will generate a ScreenTextUpdate after
        /// turning hidden fields on/off.
        /// </summary>
        public void NotifyHiddenFieldsChanged()
        {
            // Does nothing while disconnected. Sending the parameters again picks up the current
            // ShowHiddenFields value, unless an advanced-config string overrides it, and the
            // screen-change event then refreshes listeners.
            if (Connected)
            {
                SetSessionParameters(throwException: true);
                OnScreenTextChanged();
            }
        }

        /// <summary>
        /// Starts up WinHLLAPI.
        /// </summary>
        /// <param name="throwException">Whether a failed startup throws.</param>
        protected virtual void Startup(bool throwException)
        {
            // Packs mMajor and mMinor into a short with BitConverter, which follows machine byte
            // order: on a little-endian machine the bytes 1 and 0 give 1.
            LPWHLLAPIDATA data = new LPWHLLAPIDATA();
            data.Version = BitConverter.ToInt16(new byte[2] { mMajor, mMinor }, 0);

            // Only STARTUP_SUCCESS returns normally. Each other code becomes a NativeException,
            // which is rethrown or traced depending on throwException.
            int returnCode = (int)WinHLLAPIStartup(data.Version, ref data);
            try
            {
                switch (returnCode)
                {
                    case STARTUP_VERSION_NOT_SUPPORTED:
                        throw new NativeException(returnCode, "The version of Windows HLLAPI support requested is not provided by this Windows HLLAPI implementation.");
                    case STARTUP_SYSTEM_NOT_READY:
                        throw new NativeException(returnCode, "The underlying network subsystem is not ready for network communication.");
                    case STARTUP_VERSION_NOT_CORRECT:
                        throw new NativeException(returnCode, "The Windows HLLAPI version specified by the application is not supported by this DLL.");
                    case STARTUP_SUCCESS:
                        return;
                    default:
                        throw new NativeException(returnCode, "Unknown error.");
                }
            }
            catch (NativeException ex)
            {
                if (throwException)
                {
                    throw;
                }
                Diagnostic.TraceWarning(TraceCategory.TEXT, "Startup: Call to WinHllapiStartup failed, continuing: " + ex.Message);
            }
        }

        protected virtual void StopCloseIntercept()
        {
            // stop close intercept
            short function = (short)WinHllapiFunction.StopCloseIntercept;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = this.mHllapiDataParser.SessionIdData;
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;

            // close intercept
            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            // Cancelled is accepted as well as Success. Calling this without a prior start yields
            // CloseInterceptNotStarted, which throws.
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.InvalidParameter:
                    error = "One or more parameters are invalid.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.CloseInterceptNotStarted:
                    error = "StartCloseIntercept must be called prior to calling StopCloseIntercept.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                case (short)WinHllapiReturnCode.Cancelled:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Stops the host notification.
        /// </summary>
        protected virtual void StopHostNotification()
        {
            // stop host notification
            short function = (short)WinHllapiFunction.StopHostNotification;
            //If we are using wnplproginterfaceda then we need to specify the session id in the 
            //HLLAPI interface
            string lpString = this.mHllapiDataParser.SessionIdData;
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;

            WinHLLAPI(ref function, lpString, ref length, ref returnCode);
            string error;
            // DisconnectSession calls this only when extended functions are in use; an
            // unregistered notification throws.
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.HostNotificationNotRegistered:
                    error = "Start Host Notification (function 23) has not been called prior to this function for the specified Host session.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }
            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Stops the keystroke intercept.
        /// </summary>
        protected virtual void StopKeystrokeIntercept()
        {
            // stop keystroke intercept
            short function = (short)WinHllapiFunction.StopKeystrokeIntercept;
            short length = this.mHllapiDataParser.SessionIdLength;
            short returnCode = 0;

            this.WinHLLAPI(ref function, this.mHllapiDataParser.SessionIdData, ref length, ref returnCode);
            string error;
            // Calling this without a started intercept yields KeystrokeInterceptNotYetStarted and
            // throws; only Success returns.
            switch (returnCode)
            {
                case (short)WinHllapiReturnCode.InvalidSessionId:
                    error = "The specified Host session is invalid.";
                    break;
                case (short)WinHllapiReturnCode.KeystrokeInterceptNotYetStarted:
                    error = "Start Keystroke Intercept (function 50) was not called prior to this function call.";
                    break;
                case (short)WinHllapiReturnCode.SystemError:
                    error = "The function failed due to a system error.";
                    break;
                case (short)WinHllapiReturnCode.Success:
                    return;
                default:
                    error = "Unknown error.";
                    break;
            }

            throw new NativeException(returnCode, error);
        }

        /// <summary>
        /// Creates the native screen.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        protected override NativeScreen CreateNativeScreen(NativeSession session)
        {
            // The screen is always built for this WinHllapiSession.
            return new WinHllapiScreen(this);
        }

        private HostKeys ParseGetKeyString(string getKeyDataString, out HostModifierKeys modifier, out string keyString)
        {
            HostKeys formattedKey = (HostKeys)0;
            modifier = (HostModifierKeys)0;

            char optionCode;
            // When the parser cannot split the reply, an error is traced and a zero key with no
            // modifiers comes back, with keyString left as the parser set it.
            if (!mHllapiDataParser.ParseGetKeyString(getKeyDataString, out optionCode, out keyString))
                Diagnostic.TraceError(TraceCategory.TEXT, string.Format("Error parsing getkey string of length {0}", getKeyDataString.Length));
            else
            {
                // hack cause the key conerter does not know how to convert the string value
                if (keyString == "@")
                    keyString += "@";
                // An S reply that starts with @A@ is converted directly after dropping those three
                // characters and gets no modifiers. Every other reply goes through FormatKey.
                if ((optionCode == 'S') & (keyString.StartsWith("@A@")))
                {
                    keyString = keyString.Substring(3);
                    formattedKey = (HostKeys)mKeysConverter.ConvertFromString(keyString);
                }
                else
                    formattedKey = FormatKey(optionCode, keyString, out modifier);
            }
            return formattedKey;
        }

        private void CacheObjectIds()
        {
            // ObjectId is always assigned, while the other IDs depend on finding the emulator
            // window. GetApplicationHwnd throws when not connected, so this must run after
            // connecting.
            mObjectId = string.Format("WINHLLAPI:{0}:{1}", SessionID, mCounter++);
            IntPtr h = this.GetApplicationHwnd();
            if (h != IntPtr.Zero)
            {
                // The parent comes from the window's ancestor. Process IDs come from
                // GetWindowThreadProcessId, first for the window itself and then for its top
                // parent form, reusing pid.
                IntPtr parent = WindowHelper.GetAncestorParent(h);
                mParentObjectId = WindowHelper.HwndToString(parent);
                int pid = 0;

                //get the process ID for this window.
                RaltaRix.Interop.External.Windows.User.GetWindowThreadProcessId(h, ref pid);
                mProcessObjectId = WindowHelper.PidToString(pid);

                IntPtr rootWindow = WindowHelper.GetTopParentForm(h);
                RaltaRix.Interop.External.Windows.User.GetWindowThreadProcessId(rootWindow, ref pid);
                mRootProcessObjectId = WindowHelper.PidToString(pid);
                mRootWindowObjectId = WindowHelper.HwndToString(rootWindow);

            }
            else
            {
                // Without a window handle, every dependent ID gets the same placeholder text.
                mParentObjectId = "[NOT FOUND]";
                mProcessObjectId = "[NOT FOUND]";
                mRootProcessObjectId = "[NOT FOUND]";
                mRootWindowObjectId = "[NOT FOUND]";
            }
        }

        private static int GetRetrySetting(string key, int defaultValue)
        {
            // A failure reading the setting, a missing value or non-numeric text all fall back to
            // the default, e.g. abc gives defaultValue while 5 gives 5.
            string setting = defaultValue.ToString();
            try { setting = AppSettings.GetValue(key); }
            catch { }
            int settingValue;
            if (!int.TryParse(setting, out settingValue))
            {
                settingValue = defaultValue;
            }
            return settingValue;
        }

        private void DisconnectSession()
        {
            try
            {
                // Teardown order is host notification (extended functions only), then window
                // services, then the presentation space, which clears Connected last.
                if (UseExtendedFunctions)
                {
                    var intercept = base.Adapter.IsMonitoringEvents;

                    StopHostNotification();
                }
                DisconnectWindowServices();
                DisconnectPresentationSpace();
            }
            catch (NativeException ex)
            {
                // InvalidSessionId is published rather than thrown. Other native errors propagate
                // after the finally block has run.
                if (ex.HllapiErrorCode != (int)WinHllapiReturnCode.InvalidSessionId)
                {
                    throw; // Rethrow the actual exception
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                try
                {
                    // Cleanup pairs with Startup. It runs when extended functions are in use or
                    // when InternalConnect fell back to Startup, and its failures are swallowed.
                    if ((UseExtendedFunctions) || (mDoCleanup))
                    {
                        Cleanup();
                    }
                }
                catch { }
                // State is reset whatever happened above. Clearing the handles lets a later
                // connect register host notification and keystroke intercept again.
                SetConnected(false);
                mHostNotificationHandle = IntPtr.Zero;
                mKeystrokeInterceptHandle = IntPtr.Zero;
            }
        }
     
        #region WinHLLAPI and other calls into Native DLL's

        protected internal void SetHLLAPIProcName(string procName)
        {
            // This wrapper and the ones below forward to mWinHllapiRemoting.RemoteWinHllapi and
            // throw a NullReferenceException if Start has not created the remoting object.
            mWinHllapiRemoting.RemoteWinHllapi.SetHLLAPIProcName(procName);
        }

        protected internal short WinHLLAPI(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            // The return code is written to lpwReturnCode and also returned, so callers can use
            // either.
            mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPI(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            return lpwReturnCode;
        }

        /// <summary>
        /// This StringBuilder variant hands back the reply text directly, and GetKey relies on
        /// that.
        /// </summary>
        protected internal string WinHLLAPI_S(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            return mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPI_S(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
        }

        protected internal void WinHLLAPI(ref short lpwFunction, ref byte[] lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPI(ref lpwFunction, ref lpString, ref lpwLength, ref lpwReturnCode);
        }

        protected internal IntPtr WinHLLAPIAsync(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            // The remote side returns the task handle as an int, wrapped here in an IntPtr. The
            // start methods treat zero as failure.
            int result = mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPIAsync(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            return new IntPtr(result);
        }

        protected internal IntPtr WinHLLAPIAsync(ref short lpwFunction, System.Text.StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            int result = mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPIAsync(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            return new IntPtr(result);
        }

        public IntPtr WinHLLAPIAsync(ref short lpwFunction, byte[] lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            int result = mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPIAsync(ref lpwFunction, ref lpString, ref lpwLength, ref lpwReturnCode);
            return new IntPtr(result);
        }

        protected internal bool WinHLLAPICleanup()
        {
            // Returns the remote cleanup result unchanged; Cleanup turns false into an exception.
            return mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPICleanup();
        }

        protected internal int WinHLLAPICancelAsyncRequest(IntPtr hAsyncTaskID, short wFunction)
        {
            // Cancels an outstanding asynchronous request, identified by its task handle and
            // function number, and returns the remote result.
            return mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPICancelAsyncRequest(hAsyncTaskID, wFunction);
        }

        protected internal int WinHLLAPIStartup(short wVersionRequired, ref LPWHLLAPIDATA lpData)
        {
            // The startup call runs as a task from the ITaskRunner service on the adapter's site,
            // and this thread blocks on Wait. result keeps -1 only if the task body never assigns
            // it.
            int result = -1;
            ITaskRunner runner = ((System.ComponentModel.IComponent)mAdapter).Site.GetService<ITaskRunner>(true);
            ITask task = runner.Run(() => { result = mWinHllapiRemoting.RemoteWinHllapi.WinHLLAPIStartup(wVersionRequired, Major, Minor); });

            task.Wait();
            return result;
        }

        #endregion WinHLLAPI and other calls into Native DLL's

        #region winhllapi delegates

        /// <summary>
        /// Delegate shapes for the WinHLLAPI entry points. The synchronous forms take the function,
        /// data, length and return code, mostly by reference. The asynchronous forms add a window
        /// handle first and return a task handle.
        /// </summary>
        protected internal delegate IntPtr WinHLLAPIAsyncDelegate(IntPtr hWnd, ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate IntPtr WinHLLAPIAsyncDelegateB(IntPtr hWnd, ref short lpwFunction, byte[] lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate IntPtr WinHLLAPIAsyncDelegateSB(IntPtr hWnd, ref short lpwFunction, System.Text.StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPICancelAsyncRequestDelegate(IntPtr hAsyncTaskID, short wFunction);
        protected internal delegate bool WinHLLAPICleanupDelegate();
        protected internal delegate short WinHLLAPIDelegate(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate void WinHLLAPIDelegateB(ref short lpwFunction, byte[] lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate void WinHLLAPIDelegateSB(ref short lpwFunction, ref System.Text.StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate string WinHLLAPIDelegateSB_S(ref short lpwFunction, System.Text.StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPIStartupDelegate(short wVersionRequired, ref LPWHLLAPIDATA lpData);
        protected internal delegate void WinhllapiAsyncNotificationDelegate(IntPtr handle);

        #endregion 
        #endregion methods
    }

}
