/*
 * Drives one HostTalk ICL emulator workstation through WinHLLAPI. Connect launches the emulator
 * via OpenAvailableSession with a command line built from the adapter's Path (as a short path),
 * SessionPath and the session id. While the emulator reports the id in use, it retries with the
 * next free id; only then does the base connect run. Every session shares one active presentation
 * space. So each key-sending call takes HostTalkIclHllapiSessionManager.LockObject and calls
 * MakeActiveSession first, and the screen type created here does the same. Function keys, hotspots
 * and Control combinations are translated into the emulator's @X and @> key strings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Host.WinHllapi;

namespace RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi
{
    /// <summary>
    /// Session specific to the HostTalk ICL HLLAPI emulator.
    /// </summary>
    public class HostTalkIclHllapiSession : WinHllapiSession
    {
        #region Consts
        /// <summary>
        /// Negative OpenWorkstation results that get a readable description; any other result below
        /// 33 gets a generic message.
        /// </summary>
        private const int CANT_FIND_WINDOW = -2;
        private const int OUT_OF_MEMORY = -3;
        private const int UNRECOGNIZED_WORKSTATION_KIND = -4;
        private const int SESSION_ID_IN_USE = -5;
        #endregion

        #region Fields
        /// <summary>
        /// The owning adapter, read for Path, SessionPath and EmulatorType, and rewritten when a
        /// retry changes the session id.
        /// </summary>
        private readonly HostTalkIclHllapiAdapter mHostTalkIclHllapiAdapter;
        private readonly Dictionary<int, string> mOpenWorkstationErrors = new Dictionary<int, string>();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HostTalkIclHllapiSession"/> class.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="adapter">The adapter.</param>
        public HostTalkIclHllapiSession(char sessionId, HostTalkIclHllapiAdapter adapter)
            : base(sessionId, adapter)
        {
            mScreenDefinition.SupportsFields = false;
            mHostTalkIclHllapiAdapter = adapter;
            // The table belongs to this instance and is only read by OpenWorkstation to describe a
            // failure code.
            mOpenWorkstationErrors.Add(CANT_FIND_WINDOW, "Can't find window");
            mOpenWorkstationErrors.Add(OUT_OF_MEMORY, "Out of memory");
            mOpenWorkstationErrors.Add(UNRECOGNIZED_WORKSTATION_KIND, "Unrecognized workstation kind");
            mOpenWorkstationErrors.Add(SESSION_ID_IN_USE, "Session ID in use");
        }
        #endregion

        #region Public
        /// <summary>
        /// Makes the active session to insures the correct presentation space is used when communicating with the emulator.
        /// </summary>
        public void MakeActiveSession()
        {
            bool isActiveSession;
            // The manager always records this id as active and reports whether it already was.
            // Only a switch from another session reconnects the presentation space, so repeated
            // calls on the same session skip the reconnect. Callers hold LockObject, because
            // SetActiveSession takes no lock of its own.
            HostTalkIclHllapiSessionManager.SetActiveSession(mSessionID, out isActiveSession);
            if(isActiveSession == false)
            {
                ConnectPresentationSpace(false);
            }
        }
        #endregion

        #region Overrides of NativeSession
        /// <summary>
        /// Sends the specified key to the session.
        /// </summary>
        /// <param name="key">The key string.</param>
        public override void SendKeyString(string key)
        {
            // The lock spans both the switch and the send, so no other session can take over the
            // presentation space in between.
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                MakeActiveSession();
                base.SendKeyString(key);
            }
        }

        /// <summary>
        /// Sends the specified key to the session.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void SendKey(HostKeys key)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                MakeActiveSession();
                // Hotspot keys map onto letters counted from HotspotA: a key two above HotspotA
                // gives 'C' and is sent as @XC. SendKeyString takes the same lock again, which
                // Monitor allows on the same thread. Its MakeActiveSession then finds the session
                // already active.
                if (key >= HostKeys.HotspotA && key <= HostKeys.HotspotZ)
                {
                    int offset = 'A';
                    int charToSend = offset + (int) key - (int) HostKeys.HotspotA;
                    string strToSend = string.Format("@X{0}", (char) charToSend);
                    SendKeyString(strToSend);
                }
                else
                {
                    base.SendKey(key);
                }
            }
        }

        /// <summary>
        /// Sends the specified key to the session.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void SendKey(Keys key)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                MakeActiveSession();
                base.SendKey(key);
            }
        }

        /// <summary>
        /// Sends the specified key to the session.
        /// </summary>
        /// <param name="key">The key as char.</param>
        public override void SendKey(char key)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                MakeActiveSession();
                base.SendKey(key);
            }
        }

        /// <summary>
        /// Send the specified key without using this session's key map
        /// </summary>
        /// <param name="key">The key.</param>
        public override void SendWin32Key(Keys key)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                MakeActiveSession();
                // Control combinations are sent as @> plus a character. Keys.Control is 131072, so
                // the remainder drops it and any higher modifier bits: Ctrl+A is 131137, leaves 65
                // and is sent as @>A. This branch is tested first, so Ctrl with a function key
                // also lands here.
                if ((key & Keys.Control) == Keys.Control)
                {
                    int charToSend = ((int) key % 131072);
                    string strToSend = string.Format("@>{0}", (char) charToSend);
                    SendKeyString(strToSend);
                }
                else if (key >= Keys.F1 && key <= Keys.F24)
                {
                    // F1 to F24 map to letters from 'A' onward: F3, two above F1, is sent as @XC,
                    // and F24 as @XX.
                    int offset = 'A';
                    int charToSend = offset + (int) key - (int) Keys.F1;
                    string strToSend = string.Format("@X{0}", (char) charToSend);
                    SendKeyString(strToSend);
                }
                else
                {
                    // All other keys use the base mapping.
                    base.SendWin32Key(key);
                }
            }
        }

        /// <summary>
        /// Connects to the NativeSession, establishing the session in a ready state.
        /// </summary>
        /// <exception cref="RaltaRix.Adapters.Text.NativeInterfaces.NativeException">Connect operation failed.</exception>
        protected override void Connect()
        {
            // Order matters here. The short path is resolved, the window name built, the details
            // logged and the workstation opened before the base connect. OpenWorkstation throws on
            // failure, so the base connect only runs once the emulator has accepted a session id.
            string shortName = GetShortName();
            string windowName = mWinHllapiRemoting.RemoteWinHllapi.GetWorkstationName((uint)mHostTalkIclHllapiAdapter.EmulatorType);
            // The session id's integer value is appended as eight hex digits; for example, 65
            // becomes 00000041.
            windowName += string.Format("{0:X8}", (int) SessionID);
            LogOpenWorkstationInfo(shortName, windowName);
            OpenWorkstation(shortName, windowName);
            base.Connect();
        }

        /// <summary>
        /// Shuts down the WinHLLAPI remoting.
        /// </summary>
        protected override void ShutDownWinHllapiRemoting()
        {
            // The workstation is closed through the remoting object before the base shuts that
            // object down.
            mWinHllapiRemoting.RemoteWinHllapi.CloseWorkstation((char)SessionID);
            base.ShutDownWinHllapiRemoting();
        }

        /// <summary>
        /// Gets the window handle of the session window.
        /// </summary>
        /// <returns>Handle of the window.</returns>
        public override IntPtr GetApplicationHwnd()
        {
            IntPtr window = IntPtr.Zero;

            short hllapiFunction = WinHllapi.Constants.Functions.GET_ICL_WINDOWHANDLE;
            // We must allocate an 18 byte buffer since
            // the HLLAPI function expects session identifier in first
            // one-byte parameter and the function will stomp the window handle
            // into the first 4-bytes if it succeeds.
            byte[] dataToApplicationWindow = new byte[18];
            dataToApplicationWindow[0] = (byte) SessionID;
            short dataLength = (short) dataToApplicationWindow.Length;
            short returnCode = 0;
            try
            {
                WinHLLAPI(ref hllapiFunction, ref dataToApplicationWindow, ref dataLength, ref returnCode);
                // The handle is taken from the first four bytes of the buffer. If the call throws,
                // a warning is traced, the exception published and IntPtr.Zero returned.
                window = new IntPtr(BitConverter.ToInt32(dataToApplicationWindow, 0));
            }
            catch(Exception ex)
            {
                Diagnostic.TraceWarning(string.Format("{0}: Exception thrown attempting to get the window handle", "HostTalkIclHllapiSession.GetApplicationHwnd"));
                Diagnostic.PublishException(ex);
            }
            return window;
        }
        #endregion

        #region Overrides of WinHllapiSession
        /// <summary>
        /// Creates the native screen object.
        /// </summary>
        /// <param name="session">The session.</param>
        protected override NativeScreen CreateNativeScreen(NativeSession session)
        {
            // The session argument is ignored; the screen is always bound to this session so its
            // calls can switch the active presentation space.
            return new HostTalkIclHllapiScreen(this);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // The HLLAPI entry name is set before the base initialization runs.
            SetHLLAPIProcName("icl_hllapi");
            base.Initialize();
        }

        /// <summary>
        /// Sets up session-specific parameters, if applicable.
        /// </summary>
        /// <returns>false if the parameters could not be set up.</returns>
        /// <exception cref="NativeException">Parameters could not be set up.</exception>
        public override bool SetSessionParameters(bool throwException = true)
        {
            return base.SetSessionParameters(throwException);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Gets the short name path to the emulator.
        /// </summary>
        /// <exception cref="ApplicationException">GetShortName operation failed.</exception>
        private string GetShortName()
        {
            // Reference: http://msdn.microsoft.com/en-us/library/aa364989(VS.85).aspx
            int shortPathLength = mHostTalkIclHllapiAdapter.Path.Length + 1;
            // The buffer holds the long path's length plus one character. GetShortPathName returns
            // 0 on failure, which is traced and turned into an ApplicationException that stops
            // Connect.
            StringBuilder shortPath = new StringBuilder(shortPathLength);
            if(RaltaRix.Interop.External.Windows.Kernel.GetShortPathName(mHostTalkIclHllapiAdapter.Path, shortPath, shortPathLength) == 0)
            {
                string message = string.Format("Could not get shortname path from {0}", mHostTalkIclHllapiAdapter.Path);
                Diagnostic.TraceError(TraceCategory.TEXT, mHostTalkIclHllapiAdapter, null, string.Format("{0}: {1}", "HostTalkIclHllapiSession.GetShortName", message));
                throw new ApplicationException(message);
            }
            return shortPath.ToString();
        }

        /// <summary>
        /// Logs the information that will form the dataToOpenWorkstation argument to the open workstation call.
        /// </summary>
        /// <param name="shortName">Short name of the application.</param>
        /// <param name="windowName">Name of the window.</param>
        private void LogOpenWorkstationInfo(string shortName, string windowName)
        {
            // Verbose trace only; nothing here changes the values passed to the open call.
            Diagnostic.TraceVerbose(string.Format("Starting Application: {0}", mHostTalkIclHllapiAdapter.Path));
            Diagnostic.TraceVerbose(string.Format("          Short Name: {0}", shortName));
            Diagnostic.TraceVerbose(string.Format("        Session Path: \"{0}\"", mHostTalkIclHllapiAdapter.SessionPath));
            Diagnostic.TraceVerbose(string.Format("       Emulator Type: {0}", Enum.GetName(typeof(EmulatorType), mHostTalkIclHllapiAdapter.EmulatorType)));
            Diagnostic.TraceVerbose(string.Format("         Window Name: {0}", windowName));
        }

        /// <summary>
        /// Attempts to open an available session.
        /// </summary>
        /// <param name="shortName">Short name of the application.</param>
        /// <param name="windowName">Name of the window.</param>
        /// <returns>Open workstation error code.</returns>
        private int OpenAvailableSession(string shortName, string windowName)
        {
            // Starts as the in-use code, so if the adapter's SessionID is already None the loop
            // never runs and OpenWorkstation reports the id as in use.
            int openWorkstationError  = SESSION_ID_IN_USE;
            HostSessionId startingInvalidId = HostSessionId.None;
            // The loop ends when the emulator returns anything other than session-in-use. It also
            // ends when FindAvailableSessionId finds nothing above the failed id and returns that
            // same id. Example: id A is in use, the manager offers B, and the command line is
            // rebuilt with B and tried again.
            while(mHostTalkIclHllapiAdapter.SessionID != startingInvalidId)
            {
                // Emulator command line: the short path, the quoted session file and the id in
                // hex, so session character 'A' (65) gives /hllapi_id=41.
                string dataToOpenWorkstation = string.Format("{0} \"{1}\" /hllapi_id={2:X}", shortName, mHostTalkIclHllapiAdapter.SessionPath, (int) mSessionID);
                openWorkstationError = (int) mWinHllapiRemoting.RemoteWinHllapi.OpenWorkstation(mSessionID, dataToOpenWorkstation, windowName, true);
                if (openWorkstationError != SESSION_ID_IN_USE)
                {
                    break;
                }
                startingInvalidId = mHostTalkIclHllapiAdapter.SessionID;
                // The adapter's SessionID and this session's mSessionID both take the new id
                // before the parser is re-initialized and the next attempt is made.
                mHostTalkIclHllapiAdapter.SessionID = HostTalkIclHllapiSessionManager.FindAvailableSessionId(startingInvalidId);
                mSessionID = (char) mHostTalkIclHllapiAdapter.SessionID;
                InitializeHllapiDataParser();
                Diagnostic.TraceWarning(TraceCategory.TEXT, mHostTalkIclHllapiAdapter, null, string.Format("{0}: Failed to open session id {1}, retrying with session id {2}", "HostTalkIclHllapiSession.OpenAvailableSession", startingInvalidId, mHostTalkIclHllapiAdapter.SessionID));
            }
            return openWorkstationError;
        }

        /// <summary>
        /// Opens the workstation.
        /// </summary>
        /// <param name="shortName">Short name of the application.</param>
        /// <param name="windowName">Name of the window.</param>
        /// <exception cref="NativeException">Failed to open workstation.</exception>
        private void OpenWorkstation(string shortName, string windowName)
        {
            int openWorkstationError = OpenAvailableSession(shortName, windowName);
            // Results of 33 and above count as success. Anything lower is looked up in the error
            // table, falls back to a generic message if absent, and is thrown as a NativeException
            // carrying the code.
            if (openWorkstationError >= 33)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, mHostTalkIclHllapiAdapter, null, string.Format("{0}: open workstation returned {1} (>= {2} is successful)", "HostTalkIclHllapiSession.OpenWorkstation", openWorkstationError, 33));
            }
            else
            {
                string errorDescription = "Failed to open workstation.";
                if (mOpenWorkstationErrors.ContainsKey(openWorkstationError))
                {
                    errorDescription = mOpenWorkstationErrors[openWorkstationError];
                }
                Diagnostic.TraceError(TraceCategory.TEXT, mHostTalkIclHllapiAdapter, null, string.Format("{0}: open workstation returned {1} - {2}", "HostTalkIclHllapiSession.OpenWorkstation", openWorkstationError, errorDescription));
                throw new NativeException(openWorkstationError, errorDescription);
            }
        }
        #endregion
    }
}
