/*
 * Runs WinHLLAPI calls for a client through a hidden monitor form, forwarding each IWinHllapi
 * method to WinHllapiInterop. When serialization is on and the caller is not on the form's thread,
 * a method re-enters itself on that thread through Invoke. Otherwise it calls the native function
 * directly, logs, publishes and swallows InvalidOperationException, and then calls CheckLastError.
 * Initialize must run first: it takes the form from MonitorForm's static field, hooks four form
 * events and loads the DLL. Async completions raised by the form free any stored native buffer and
 * are passed to the client on a thread-pool thread. These are limited per task handle and wait on
 * mInboundCallPending while a call that reset it is running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Text;

using RaltaRix;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Interop.External.Windows;

using Torrovio.WinHllapi.Interop;
using Constants = Torrovio.WinHllapi.Interop.Constants;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.WinHLLAPIHost
{
    /// <summary>
    /// Remoting host object for WinHLLAPI
    /// </summary>
    public class WinHllapiRemotingObject : IWinHllapi, IWinHllapiHostControl
    {
        /// <summary>
        /// File name that IsLoggingEnabled combines with mLogPath to build mLogFileName.
        /// </summary>
        private const string LOGGING_FILE_NAME = "WinHLLAPIHostLog.txt";

        /// <summary>
        /// Overwritten by Initialize. When true, a call arriving off the form's thread is marshaled
        /// with Invoke, so the native work runs on the form's thread; when false, it runs on the
        /// caller's thread.
        /// </summary>
        private bool mSerializeWinhllapiAccess = true;
        /// <summary>
        /// Read only by WinHLLAPICleanup. When false, that method returns true without calling the
        /// native cleanup.
        /// </summary>
        private bool mDoWinHllapiCleanupOnShutdown = true;
        #region Instance Variables

        /// <summary>
        /// Used here only to pass to mMonitorForm.InitializeForm during Initialize.
        /// </summary>
        private bool mUseExtendedFunctions;
        /// <summary>
        /// Taken from MonitorForm's static field in Initialize. Nearly every method dereferences
        /// it, so calls made before Initialize fail on a null reference, including the ones that
        /// skip CheckInitialized.
        /// </summary>
        private MonitorForm mMonitorForm;
        /// <summary>
        /// Set to true at the end of Initialize, after the DLL load succeeds. CheckInitialized
        /// throws while it is false.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Set by InitializeWinHLLAPI and read only when CheckLastError formats its error message,
        /// so errors raised before that call format with null.
        /// </summary>
        private string mDllName;
        /// <summary>
        /// Built lazily by IsLoggingEnabled. LogToFile reads it only after that property has
        /// returned true.
        /// </summary>
        private string mLogFileName;
        /// <summary>
        /// Copied from MonitorForm in Initialize, and only when the static form exists.
        /// </summary>
        private string mLogPath;
        /// <summary>
        /// A named mutex is shared by every process that opens the same name. Writes to the log
        /// from any instance on the machine are therefore taken one at a time.
        /// </summary>
        private Mutex mLogFileMutex = new Mutex(false, "WinHllapiRemotingObject_LogFileMutex");
        /// <summary>
        /// Null until IsLoggingEnabled is first read, then fixed for the object's lifetime. A log
        /// path that appears later is never picked up.
        /// </summary>
        private bool? mIsLoggingEnabled;

        #region delegates

        /// <summary>
        /// Each of these delegate fields is created on the first call to its matching overload and
        /// reused after that. The delegate is bound to that same overload, so Invoke re-enters the
        /// exact method on the form's thread.
        /// </summary>
        private WinHLLAPIDelegate mWinHLLAPIDelegate;
        private WinHLLAPIDelegateSB mWinHLLAPIDelegateSB;
        private WinHLLAPIDelegateSB_S mWinHLLAPIDelegateSB_S;
        private WinHLLAPIDelegateB mWinHLLAPIDelegateB;
        private WinHLLAPIAsyncDelegate mWinHLLAPIAsyncDelegate;
        private WinHLLAPIAsyncDelegateSB mWinHLLAPIAsyncDelegateSB;
        private WinHLLAPIAsyncDelegateB mWinHLLAPIAsyncDelegateB;
        private WinHLLAPICleanupDelegate mWinHLLAPICleanupDelegate;
        private WinHLLAPIUnloadDelegate mWinHLLAPIUnloadDelegate;
        private WinHLLAPICancelAsyncRequestDelegate mWinHLLAPICancelAsyncRequestDelegate;
        private WinHLLAPIStartupDelegate mWinHLLAPIStartupDelegate;

        /// <summary>
        /// These delegate types mirror the public method signatures so Control.Invoke can target
        /// those methods. The ref parameters are written back into the argument array that Invoke
        /// receives.
        /// </summary>
        private delegate void CloseDelegate();
        protected internal delegate int CloseWorkstationDelegate(int shortId);
        protected internal delegate string GetWorkstationNameDelegate(uint workstationKind);
        private delegate bool InitWinHllapiDelegate(string dllName);
        protected internal delegate int OpenWorkstationDelegate(int shortId, string args, string windowName, bool showWindow);
        private delegate void SetAPITypeDelegate(ApiType apiType);
        private delegate void SetHLLAPIProcNameDelegate(string procName);
        protected internal delegate int WinHLLAPIAsyncDelegate(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPIAsyncDelegateB(ref short lpwFunction, ref byte[] lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPIAsyncDelegateSB(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPICancelAsyncRequestDelegate(IntPtr hAsyncTaskID, short wFunction);
        protected internal delegate bool WinHLLAPICleanupDelegate();
        protected internal delegate void WinHLLAPIDelegate(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate void WinHLLAPIDelegateB(ref short lpwFunction, ref byte[] lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate void WinHLLAPIDelegateSB(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate string WinHLLAPIDelegateSB_S(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode);
        protected internal delegate int WinHLLAPIStartupDelegate(short wVersionRequired, byte major, byte minor);
        protected internal delegate bool WinHLLAPIUnloadDelegate();

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the adapter object.
        /// </summary>
        /// <param name="useExtendedFunctions">
        /// Specifies whether to use <see cref="WinHllapiInterop"/> or <see cref="WinHllapiExtInterop"/>
        /// </param>
        /// <param name="doWinHllapiCleanupOnShutdown">
        /// Specifies whether to invoke <see cref="IWinHllapi.WinHLLAPICleanup"/> during shutdown
        /// </param>
        /// <param name="serializeWinhllapiAccess">
        /// Specifies whether to make sure all WinHllapi calls are made on the same thread
        /// </param>
        public void Initialize(bool useExtendedFunctions, bool doWinHllapiCleanupOnShutdown, bool serializeWinhllapiAccess)
        {

            // If MonitorForm's static form is null, the call to InitializeForm below throws a
            // NullReferenceException and the object stays uninitialized.
            mMonitorForm = MonitorForm.mMonitorForm;
            if (MonitorForm.mMonitorForm != null)
            {
                mLogPath = MonitorForm.mLogPath;
            }

            // These three assignments replace the field defaults with the client's choices. They
            // happen before anything that reads them.
            mUseExtendedFunctions = useExtendedFunctions;
            mSerializeWinhllapiAccess = serializeWinhllapiAccess;
            mDoWinHllapiCleanupOnShutdown = doWinHllapiCleanupOnShutdown;
            mMonitorForm.InitializeForm(mUseExtendedFunctions);

            //hook up handlers for forwarding events to client
            mMonitorForm.WinHLLAPIAsyncNotification += new WinHLLAPIAsyncNotificationDelegate(mMonitorForm_WinHLLAPIAsyncNotificationDelegate);
            // These handlers forward form events to this object's events and handle client
            // shutdown and form log messages. Shutdown removes the same four handlers.
            mMonitorForm.UpdatePresentationSpace += new EventHandler(mMonitorForm_UpdatePresentationSpace);
            mMonitorForm.ClientShutdownEvent += new MethodInvoker(OnClientShutdown);
            mMonitorForm.LogMessageEvent += new MonitorForm.LogMessageDelegate(OnLogMessage);

            // The DLL is loaded before mInitialized is set. If loading throws, CheckInitialized
            // keeps rejecting every later call.
            WinHllapiInterop.LoadHllapiDll();

            mInitialized = true;
            // Written after mInitialized is set. mLogPath is already known, so this is the first
            // line that can reach the log file.
            LogMessage("Initialize called.  Connection established between client and server");
        }

        /// <summary>
        /// Shutdown the host.
        /// </summary>
        public void Shutdown()
        {
            // Logged before the handlers are removed, so this line still reaches the form's log.
            LogMessage("Shutting down");
            // The static flag is raised before anything else is torn down.
            MonitorForm.shuttingDown = true;
            //Unhook event handlers
            mMonitorForm.WinHLLAPIAsyncNotification -= new WinHLLAPIAsyncNotificationDelegate(mMonitorForm_WinHLLAPIAsyncNotificationDelegate);
            // Removal works with a fresh delegate instance because delegates compare equal when
            // their target and method match.
            mMonitorForm.UpdatePresentationSpace -= new EventHandler(mMonitorForm_UpdatePresentationSpace);
            mMonitorForm.ClientShutdownEvent -= new MethodInvoker(OnClientShutdown);
            mMonitorForm.LogMessageEvent -= new MonitorForm.LogMessageDelegate(OnLogMessage);

            // WinHLLAPIUnload runs CheckInitialized and may marshal onto the form. Any failure is
            // swallowed so the form still receives the close request queued afterwards.
            try
            {
                WinHLLAPIUnload();
            }
            catch { }

            //Shutdown WinHLLAPIHost.exe
            mMonitorForm.BeginInvoke(new CloseDelegate(mMonitorForm.Close));
        }

        /// <summary>
        /// Set main form visibility.
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisible(bool visible)
        {
            // Sets the property on the calling thread, with no Invoke check.
            mMonitorForm.Visible = visible;
        }

        #endregion

        #region IWinHllapiHostControl Members

        /// <summary>
        /// Raised when an async request completes.
        /// </summary>
        public event EventHandler<AsyncIntNotificationEventArgs> WinHLLAPIAsyncNotification;

        /// <summary>
        /// Raised when the WinHLLAPIHost wants to update the presentation space information.
        /// </summary>
        public event EventHandler UpdatePresentationSpace;


        #endregion

        #region IWinHllapi Members

        /// <summary>
        /// <see cref="IWinHllapi.SetHLLAPIProcName"/>
        /// </summary>
        public void SetHLLAPIProcName(string procName)
        {
            // Resetting marks an inbound call as running, which makes
            // MakeAsyncNotificationRemotingCall block at WaitOne. The finally sets it again even
            // on an exception. A call re-entered through Invoke resets and sets it a second time.
            mInboundCallPending.Reset();
            try
            {
            // This is the dispatch pattern shared by the public methods. Off the form's thread
            // with serialization on, the method re-enters itself through Invoke; otherwise it does
            // the work where it is.
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                mMonitorForm.Invoke(new SetHLLAPIProcNameDelegate(this.SetHLLAPIProcName), procName);
            }
            else
            {
                LogMessage("SetHLLAPIProcName called with proc name " + procName);
                try
                {
                    // Only InvalidOperationException is published and swallowed. Any other
                    // exception propagates to the caller, after the finally has set the event.
                    WinHllapiInterop.SetHLLAPIProcName(procName);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }
                // Can throw ApplicationException even when the native call returned normally, if
                // the thread's last error is listed in the error table.
                CheckLastError("SetHLLAPIProcName");
            }
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.InitializeWinHLLAPI"/>
        /// </summary>
        public bool InitializeWinHLLAPI(string dllName)
        {
            mInboundCallPending.Reset();
            try
            {
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                // Invoke returns the nested call's boxed bool, which is unboxed here. The nested
                // call runs the rest of this method on the form's thread.
                return (bool)mMonitorForm.Invoke(new InitWinHllapiDelegate(this.InitializeWinHLLAPI), dllName);
            }

            // The DLL name is stored before CheckInitialized. A rejected call still leaves the
            // name in place for CheckLastError's messages.
            mDllName = dllName;
            CheckInitialized();

            LogMessage("InitializeWinHLLAPI called with DLL name " + dllName);

            // Stays false if the native call throws InvalidOperationException.
            bool returnValue = false;

            try
            {
                returnValue = WinHllapiInterop.InitializeWinHLLAPI(dllName);
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }
            CheckLastError("InitializeWinHllapi");
            // Passing false appends the result to the preceding log line instead of starting a new
            // timestamped line.
            LogMessage("   Returns " + returnValue.ToString(), false);
            return returnValue;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.GetIsWinHLLAPIInitialized"/>
        /// </summary>
        public bool GetIsWinHLLAPIInitialized()
        {
            mInboundCallPending.Reset();
            try
            {
            // Neither checks initialization nor marshals, so this runs on the caller's thread
            // whatever the serialization setting.
            LogMessage("IsWinHLLAPIInitialized called");
            bool returnValue = false;

            try
            {
                returnValue = WinHllapiInterop.IsWinHLLAPIInitialized();
            }

            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }
            CheckLastError("IsWinHllapiInitialized");
            LogMessage("   Returns " + returnValue.ToString(), false);
            return returnValue;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPI"/>
        /// </summary>
        public void WinHLLAPI(ref short function, ref byte[] dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();

            // This overload binds its own byte-array signature, which keeps the cached delegate
            // apart from the string and StringBuilder overloads.
            if (mWinHLLAPIDelegateB == null)
                mWinHLLAPIDelegateB = new WinHLLAPIDelegateB(WinHLLAPI);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                // The ref arguments are boxed into the array, and Invoke writes the nested call's
                // ref results back into it. They are read back below. The data comes back because
                // the nested call copies into this same array instance.
                object[] param = { function, dataString, length, returnCode };
                mMonitorForm.Invoke(mWinHLLAPIDelegateB, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
            }
            else
            {
                LogMessage(string.Format("WinHLLAPI called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));
                // The native buffer is sized from the array, not from length. A 1920-byte array
                // gets 1920 bytes whatever length says, and a null array throws here before any
                // allocation.
                IntPtr ptr = Marshal.AllocHGlobal(dataString.Length);
                try
                {
                    Marshal.Copy(dataString, 0, ptr, dataString.Length);

                    try
                    {
                        WinHllapiInterop.WinHLLAPI(ref function, ptr, ref length, ref returnCode);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Diagnostic.PublishException(ex);
                    }
                    CheckLastError("WinHllapi");
                    LogMessage("   Returns " + returnCode.ToString(), false);
                    // The whole buffer is copied back even if the native call threw
                    // InvalidOperationException. If CheckLastError throws first, the copy is
                    // skipped, but the finally still frees the buffer.
                    Marshal.Copy(ptr, dataString, 0, dataString.Length);
                }
                finally
                {
                    // The call is synchronous, so the native side is done with the buffer and it
                    // can be freed right away.
                    Marshal.FreeHGlobal(ptr);
                }
            }
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPI_S"/>
        /// </summary>
        public string WinHLLAPI_S(ref short function, StringBuilder dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();
            if (mWinHLLAPIDelegateSB_S == null)
                mWinHLLAPIDelegateSB_S = new WinHLLAPIDelegateSB_S(WinHLLAPI_S);

            string returnData;
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                object[] param = { function, dataString, length, returnCode };
                // The StringBuilder is passed by reference, so the native writes made on the
                // form's thread are visible to the caller as well as in the returned string.
                returnData = (string)mMonitorForm.Invoke(mWinHLLAPIDelegateSB_S, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
            }
            else
            {
                LogMessage(string.Format("WinHLLAPI_S called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

                try
                {
                    WinHllapiInterop.WinHLLAPI(ref function, dataString, ref length, ref returnCode);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                // The text is read before CheckLastError. If that throws, the caller gets the
                // exception and no string.
                returnData = dataString.ToString();

                CheckLastError("WinHllapi_S");
                LogMessage("   Returns " + returnCode.ToString(), false);
            }
            return returnData;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPI"/>
        /// </summary>
        public void WinHLLAPI(ref short function, StringBuilder dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();
            if (mWinHLLAPIDelegateSB == null)
                mWinHLLAPIDelegateSB = new WinHLLAPIDelegateSB(WinHLLAPI);

            // Same dispatch as the byte-array overload. Here the caller sees the data through the
            // shared StringBuilder, not through a copy.
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                object[] param = { function, dataString, length, returnCode };
                mMonitorForm.Invoke(mWinHLLAPIDelegateSB, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
            }
            else
            {
                LogMessage(string.Format("WinHLLAPI called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

                try
                {
                    WinHllapiInterop.WinHLLAPI(ref function, dataString, ref length, ref returnCode);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                CheckLastError("WinHllapi");
                LogMessage("   Returns " + returnCode.ToString(), false);
            }
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPI"/>
        /// </summary>
        public void WinHLLAPI(ref short function, string dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();
            // Cached string-overload delegate. Only function, length and returnCode come back to
            // the caller; the string argument is not read back.
            if (mWinHLLAPIDelegate == null)
                mWinHLLAPIDelegate = new WinHLLAPIDelegate(WinHLLAPI);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                object[] param = { function, dataString, length, returnCode };
                mMonitorForm.Invoke(mWinHLLAPIDelegate, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
            }
            else
            {
                LogMessage(string.Format("WinHLLAPI called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

                try
                {
                    WinHllapiInterop.WinHLLAPI(ref function, dataString, ref length, ref returnCode);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                CheckLastError("WinHllapi");
                LogMessage("   Returns " + returnCode.ToString(), false);
            }
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIIsBlocking"/>
        /// </summary>
        public bool GetWinHLLAPIIsBlocking()
        {
            // Does not reset mInboundCallPending and never marshals, so it runs on the caller's
            // thread even when serialization is on.
            CheckInitialized();

            LogMessage("WinHLLAPIIsBlocking called");
            // Defaults to true, which is the value returned if the native call throws
            // InvalidOperationException.
            bool returnCode = true;

            try
            {
                returnCode = WinHllapiInterop.WinHLLAPIIsBlocking();
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }
            CheckLastError("WinHllapiIsBlocking");
            LogMessage("   Returns " + returnCode.ToString(), false);

            return returnCode;
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIStartup"/>
        /// </summary>
        public int WinHLLAPIStartup(short versionRequired, byte major, byte minor)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();
            if (mWinHLLAPIStartupDelegate == null)
                mWinHLLAPIStartupDelegate = new WinHLLAPIStartupDelegate(WinHLLAPIStartup);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                // The arguments are passed by value, so unlike the WinHLLAPI overloads there is
                // nothing to read back from an array.
                return (int)mMonitorForm.Invoke(mWinHLLAPIStartupDelegate, versionRequired, major, minor);
            }
            LogMessage(string.Format("WinHLLAPIStartup called with parameters: versionRequired={0}, major={1}, minor={2}", versionRequired, major, minor));

            LPWHLLAPIDATA HLLAPIData;
            HLLAPIData = new LPWHLLAPIDATA();
            // Packs major and minor into one short. On a little-endian machine major is the low
            // byte, so major=1, minor=2 gives 0x0201 = 513.
            HLLAPIData.Version = BitConverter.ToInt16(new byte[2] { major, minor }, 0);

            // Stays -1 if the native call throws InvalidOperationException.
            int ret = -1;
            try
            {
                ret = WinHllapiInterop.WinHLLAPIStartup(versionRequired, ref HLLAPIData);
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }

            CheckLastError("WinHllapiStartup");
            LogMessage("   Returns " + ret.ToString(), false);
            return ret;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPICancelBlockingCall"/>
        /// </summary>
        public int WinHLLAPICancelBlockingCall()
        {
            // Neither marshals nor resets mInboundCallPending, so it runs on the caller's thread.
            CheckInitialized();

            LogMessage("WinHLLAPICancelBlockingCall called");
            int returnCode = -1;

            try
            {
                returnCode = WinHllapiInterop.WinHLLAPICancelBlockingCall();
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }

            CheckLastError("WinHllapiCancelBlockingCall");
            LogMessage("   Returns " + returnCode.ToString(), false);

            return returnCode;
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPICancelAsyncRequest"/>
        /// </summary>
        public int WinHLLAPICancelAsyncRequest(IntPtr asyncTaskID, short function)
        {
            // Checks initialization but does not reset mInboundCallPending, so pending
            // notifications are not held back while it runs.
            CheckInitialized();
            if (mWinHLLAPICancelAsyncRequestDelegate == null)
                mWinHLLAPICancelAsyncRequestDelegate = new WinHLLAPICancelAsyncRequestDelegate(WinHLLAPICancelAsyncRequest);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                return (int)mMonitorForm.Invoke(mWinHLLAPICancelAsyncRequestDelegate, asyncTaskID, function);
            }
            LogMessage(string.Format("WinHLLAPICancelAsync called with parameters: asyncTaskID={0}, function={1}", asyncTaskID, function));
            int returnCode = -1;

            try
            {
                returnCode = WinHllapiInterop.WinHLLAPICancelAsyncRequest(asyncTaskID, function);
                // The stored buffer is freed only when the cancel reports WHLLOK. Otherwise it
                // stays mapped until a completion notification for that handle frees it.
                if (returnCode == Constants.ReturnCodes.WHLLOK)
                    FreeAsyncDataBuffer(asyncTaskID);
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }

            CheckLastError("WinHllapiCancelAsyncRequest");
            LogMessage("   Returns " + returnCode.ToString(), false);

            return returnCode;
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIAsync"/>
        /// </summary>
        public int WinHLLAPIAsync(ref short function, ref byte[] dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();

            if (mWinHLLAPIAsyncDelegateB == null)
                mWinHLLAPIAsyncDelegateB = new WinHLLAPIAsyncDelegateB(WinHLLAPIAsync);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                // The int result of the nested call is the task handle. The ref values are read
                // back before it is returned.
                object[] param = { function, dataString, length, returnCode };
                int retval = (int)mMonitorForm.Invoke(mWinHLLAPIAsyncDelegateB, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
                return retval;
            }
            LogMessage(string.Format("WinHLLAPIAsync called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

            IntPtr ret = IntPtr.Zero;

            // Ownership of this buffer depends on the outcome. If the request fails to start it is
            // freed below; if it starts, the handle-keyed map takes it over.
            IntPtr ptrToData = Marshal.AllocHGlobal(dataString.Length);
            try
            {
                Marshal.Copy(dataString, 0, ptrToData, dataString.Length);

                try
                {
                    // Passes the form's window handle. The form's notification handler in this
                    // class treats its argument as the task handle that keys mAsyncDataBuffers.
                    ret = WinHllapiInterop.WinHLLAPIAsync(mMonitorForm.Handle, ref function, ptrToData, ref length, ref returnCode);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                CheckLastError("WinHllapiAsync");
                LogMessage(string.Format("   Returns: handle={0}, returnCode={1}", ret, returnCode), false);

                // Copies back only what the buffer holds now. Data the native side writes later
                // stays in native memory and never reaches this array.
                Marshal.Copy(ptrToData, dataString, 0, dataString.Length);
            }
            finally
            {
                // A started request still writes into the buffer until it completes or is cancelled, so it is freed then.
                if (ret == IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrToData);
                else
                    lock (mAsyncDataBuffers)
                        mAsyncDataBuffers[ret] = ptrToData;
            }
            // The task handle is narrowed to int for the client, which passes it back as an IntPtr
            // when cancelling.
            return ret.ToInt32();
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIAsync"/>
        /// </summary>
        public int WinHLLAPIAsync(ref short function, StringBuilder dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {
            CheckInitialized();

            if (mWinHLLAPIAsyncDelegateSB == null)
                mWinHLLAPIAsyncDelegateSB = new WinHLLAPIAsyncDelegateSB(WinHLLAPIAsync);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                object[] param = { function, dataString, length, returnCode };
                int retval = (int)mMonitorForm.Invoke(mWinHLLAPIAsyncDelegateSB, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
                return retval;
            }
            LogMessage(string.Format("WinHLLAPIAsync called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

            int ret = -1;
            try
            {
                // The StringBuilder goes straight to the native call, so no buffer is stored.
                // FreeAsyncDataBuffer finds nothing for these handles.
                ret = WinHllapiInterop.WinHLLAPIAsync(mMonitorForm.Handle, ref function, dataString, ref length, ref returnCode).ToInt32();
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }

            CheckLastError("WinHllapiAsync");
            LogMessage(string.Format("   Returns: handle={0}, returnCode={1}", ret, returnCode), false);
            return ret;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIAsync"/>
        /// </summary>
        public int WinHLLAPIAsync(ref short function, string dataString, ref short length, ref short returnCode)
        {
            mInboundCallPending.Reset();
            try
            {

            CheckInitialized();

            if (mWinHLLAPIAsyncDelegate == null)
                mWinHLLAPIAsyncDelegate = new WinHLLAPIAsyncDelegate(WinHLLAPIAsync);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                object[] param = { function, dataString, length, returnCode };
                int retval = (int)mMonitorForm.Invoke(mWinHLLAPIAsyncDelegate, param);
                function = (short)param[0];
                length = (short)param[2];
                returnCode = (short)param[3];
                return retval;
            }
            LogMessage(string.Format("WinHLLAPIAsync called with function {0} ({1})", Constants.Functions.GetFunctionDescription(function), function));

            int ret = -1;
            try
            {
                // Same as the StringBuilder overload: no native buffer is stored for this handle.
                // The result is -1 only if the call throws InvalidOperationException.
                ret = WinHllapiInterop.WinHLLAPIAsync(mMonitorForm.Handle, ref function, dataString, ref length, ref returnCode).ToInt32();
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }

            CheckLastError("WinHllapiAsync");
            LogMessage(string.Format("   Returns: handle={0}, returnCode={1}", ret, returnCode), false);

            return ret;
            }
            finally
            {
                mInboundCallPending.Set();
            }
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPICleanup"/>
        /// </summary>
        public bool WinHLLAPICleanup()
        {
            // Does not reset mInboundCallPending. It still marshals when serialization is on.
            CheckInitialized();
            if (mWinHLLAPICleanupDelegate == null)
                mWinHLLAPICleanupDelegate = new WinHLLAPICleanupDelegate(WinHLLAPICleanup);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                return (bool)mMonitorForm.Invoke(mWinHLLAPICleanupDelegate);
            }
            // Returned unchanged when cleanup is turned off or the native call throws.
            bool retval = true;

            if (mDoWinHllapiCleanupOnShutdown)
            {
                LogMessage("WinHLLAPICleanup called");
                try
                {
                    retval = WinHllapiInterop.WinHLLAPICleanup();
                    // Runs inside the try, so any ApplicationException it raises falls to the bare
                    // catch and is discarded. Cleanup errors never reach the caller.
                    CheckLastError("WinHllapiCleanup");
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }
                catch { }
            }
            return retval;
        }

        /// <summary>
        /// <see cref="IWinHllapi.WinHLLAPIUnload"/>
        /// </summary>
        public bool WinHLLAPIUnload()
        {
            CheckInitialized();

            if (mWinHLLAPIUnloadDelegate == null)
                mWinHLLAPIUnloadDelegate = new WinHLLAPIUnloadDelegate(WinHLLAPIUnload);

            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                return (bool)mMonitorForm.Invoke(mWinHLLAPIUnloadDelegate);
            }
            // True unless the native unload runs and returns false.
            bool retval = true;

            LogMessage("WinHLLAPIUnload called");
            try
            {
                retval = WinHllapiInterop.WinHLLAPIUnload();
                // As in cleanup, an error raised here is swallowed by the bare catch. That lets
                // Shutdown continue to the form close.
                CheckLastError("WinHllapiUnload");
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// <see cref="IWinHllapi.SetAPIType"/>
        /// </summary>
        public void SetAPIType(ApiType apiType)
        {
            // Skips CheckInitialized, so it works only once Initialize has set mMonitorForm.
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                mMonitorForm.Invoke(new SetAPITypeDelegate(SetAPIType), apiType);
                return;
            }
            LogMessage("SetAPIType called with ApiType " + apiType.ToString());
            try
            {
                // The enum is passed to the native layer as its underlying number, cast to short.
                WinHllapiInterop.SetAPIType((short)apiType);
            }
            catch (InvalidOperationException ex)
            {
                Diagnostic.PublishException(ex);
            }
            CheckLastError("SetAPIType");
        }

        /// <summary>
        /// <see cref="IWinHllapi.GetWorkstationName"/>
        /// </summary>
        public string GetWorkstationName(uint workstationKind)
        {
            // Gives the native call a 1024-character buffer and passes that capacity as its size.
            // On the marshaled path the builder is replaced by one built from the returned string.
            StringBuilder returnString = new StringBuilder(1024);
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                returnString = new StringBuilder((string)mMonitorForm.Invoke(new GetWorkstationNameDelegate(this.GetWorkstationName), workstationKind));
            }
            else
            {
                LogMessage(string.Format("{0} called with workstationKind {1}", "WinHllapiRemotingObject.GetWorkstationName", workstationKind));

                try
                {
                    WinHllapiInterop.WinHLLAPIWorkStationWindowName(workstationKind, returnString, (uint)returnString.Capacity);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                // The name is logged before CheckLastError, so it appears in the log even when an
                // error is then raised.
                LogMessage(string.Format("   Workstation Window Name: {0}", returnString), false);

                CheckLastError("WinHllapiRemotingObject.GetWorkstationName");
            }

            return returnString.ToString();
        }

        /// <summary>
        /// <see cref="IWinHllapi.OpenWorkstation"/>
        /// </summary>
        public int OpenWorkstation(int shortId, string args, string windowName, bool showWindow)
        {
            int returnCode;
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                returnCode = (int)mMonitorForm.Invoke(new OpenWorkstationDelegate(OpenWorkstation), shortId, args, windowName, showWindow);
            }
            else
            {
                // shortId is logged as a character, so 65 appears as A.
                LogMessage(string.Format(
                    "{0} called, shortId = {1}, args = {2}, windowName = {3}, showWindow = {4}",
                    "WinHllapiRemotingObject.OpenWorkstation", (char)shortId, args, windowName, showWindow));

                // The native result is returned unchanged whatever its value. It is -1 only when
                // an InvalidOperationException was caught.
                returnCode = -1;
                try
                {
                    returnCode = WinHllapiInterop.WinHLLAPIOpenWorkStationExplicit(shortId, args, windowName, showWindow);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                LogMessage(string.Format("   Returns: {0} (>= {1} means succeeded)", returnCode, 33), false);
                CheckLastError("WinHllapiRemotingObject.OpenWorkstation");
            }
            return returnCode;
        }

        /// <summary>
        /// <see cref="IWinHllapi.CloseWorkstation"/>
        /// </summary>
        public int CloseWorkstation(int shortId)
        {
            int returnCode;
            if (mMonitorForm.InvokeRequired && mSerializeWinhllapiAccess)
            {
                returnCode = (int)mMonitorForm.Invoke(new CloseWorkstationDelegate(CloseWorkstation), shortId);
            }
            else
            {
                // Logs shortId as a character, as OpenWorkstation does.
                LogMessage(string.Format("{0} called with shortId {1}", "WinHllapiRemotingObject.CloseWorkstation", (char)shortId));

                // Stays -1 if the native call throws InvalidOperationException.
                returnCode = -1;
                try
                {
                    returnCode = WinHllapiInterop.WinHLLAPICloseWorkStation(shortId);
                }
                catch (InvalidOperationException ex)
                {
                    Diagnostic.PublishException(ex);
                }

                LogMessage(string.Format("   Returns: {0}", returnCode), false);

                CheckLastError("WinHllapiRemotingObject.CloseWorkstation");
            }
            return returnCode;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Calls <see cref="Marshal.GetLastWin32Error"/> and determines what error code to raise (if any)
        /// </summary>
        /// <param name="func">
        /// The name of the WinHLLAPI function returned data
        /// </param>
        protected void CheckLastError(string func)
        {
            // Reads the thread's last error through Kernel.GetLastError. Only codes present as
            // keys in HllapiInteropErrors raise anything; any other value is ignored.
            int lastError = Kernel.GetLastError();
            if (Constants.Errors.HllapiInteropErrors.ContainsKey(lastError))
            {
                // The table entry is used as a format string, with mDllName and the function name
                // as its arguments.
                throw new ApplicationException(string.Format(Constants.Errors.HllapiInteropErrors[lastError], mDllName, func));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called by the <see cref="WinHLLAPIAsyncNotification"/> handler to make remoting calls
        /// to the client asynchrnously.
        /// </summary>
        /// <param name="state">
        /// Object passed to this method through <see cref="ThreadPool.QueueUserWorkItem(WaitCallback)"/>
        /// </param>
        private void MakeAsyncNotificationRemotingCall(object state)
        {
            // With no client subscribed, the notification is dropped. Its native buffer was
            // already freed by the form handler.
            if (WinHLLAPIAsyncNotification != null)
            {
                // Returns true only when one notification for this handle is already in flight and
                // another is waiting. This one is then dropped.
                bool pendingAsyncNotification = StartNotificationUpdate(state);

                //If there's an async send already pending, don't send another by just returning
                if (pendingAsyncNotification)
                {
                    LogToFile(string.Format("{0}: Not making remoting call due to second pending asynch request {1}", "WinHllapiRemotingObject.MakeAsyncNotificationRemotingCall", state), true);
                    return;
                }

                try
                {
                    LogToFile(string.Format("{0}: Waiting for pending inbound call to complete for {1}", "WinHllapiRemotingObject.MakeAsyncNotificationRemotingCall", state), true);
                    // Blocks while an inbound call that reset the event is still running. If the
                    // event is set, it returns at once.
                    mInboundCallPending.WaitOne();
                    //serializing all async calls back to client - gets deadlocky otherwise
                    lock (mAsyncCallLock)
                    {
                        LogToFile(string.Format("{0}: Making async call for {1}", "WinHllapiRemotingObject.MakeAsyncNotificationRemotingCall", state), true);
                        // Raises the client event synchronously under mAsyncCallLock. The state is
                        // the boxed IntPtr task handle, narrowed to int.
                        WinHLLAPIAsyncNotification(this, new AsyncIntNotificationEventArgs(((IntPtr)state).ToInt32()));
                        LogToFile(string.Format("{0}: Done making async call for {1}", "WinHllapiRemotingObject.MakeAsyncNotificationRemotingCall", state), true);
                    }
                }
                catch (Exception ex)
                {
                    // Logged rather than rethrown, because an unhandled exception on a thread-pool
                    // thread ends the process.
                    LogMessage(string.Format("{0}: Caught exception making async remote call: {1}", "WinHllapiRemotingObject.MakeAsyncNotificationRemotingCall", ex.Message));
                }
                finally
                {
                    // Always runs, so the per-handle count drops even when the client callback
                    // fails.
                    EndNotificationUpdate(state);
                }
            }
        }

        /// <summary>
        /// A single lock means only one client notification is delivered at a time.
        /// </summary>
        private readonly object mAsyncCallLock = new object();

        /// <summary>
        /// Holds per-handle state. A missing key means none in flight, false means one in flight,
        /// and true means one in flight plus one waiting. Trace: the first notification turns
        /// missing into false and proceeds. A second turns false into true and proceeds to wait at
        /// the lock. A third sees true and is dropped.
        /// </summary>
        private Dictionary<object, bool> mPendingAsyncList = new Dictionary<object, bool>();
        /// <summary>
        /// Keys are boxed IntPtr values, which compare by value, so notifications for the same
        /// handle share one entry.
        /// </summary>
        private bool StartNotificationUpdate(object state)
        {
            bool pendingAsyncNotification = false;

            lock (mPendingAsyncList)
            {
                if (mPendingAsyncList.ContainsKey(state))
                {
                    pendingAsyncNotification = mPendingAsyncList[state];
                    if (!pendingAsyncNotification)
                        mPendingAsyncList[state] = true;
                }
                else
                    mPendingAsyncList[state] = false;
            }
            return pendingAsyncNotification;
        }

        /// <summary>
        /// Reverses StartNotificationUpdate. A true entry drops back to false so the waiting
        /// notification still counts as one in flight; a false entry is removed.
        /// </summary>
        private void EndNotificationUpdate(object state)
        {
            lock (mPendingAsyncList)
            {
                //only remove if there were not two pending async notifications for this state
                if (mPendingAsyncList.ContainsKey(state))
                {
                    bool hadPendingAsyncNotification = mPendingAsyncList[state];
                    if (hadPendingAsyncNotification)
                        //in case we fire another, leave ContainsKey(state) = true
                        mPendingAsyncList[state] = false;
                    else
                        mPendingAsyncList.Remove(state);
                }
            }
        }

        /// <summary>
        /// /// Called when the inner WinHLLAPIAsyncNotification is fired.
        /// </summary>
        /// <param name="wparam">
        /// state object to pass to the .NET 1.1-style async delegate callback
        /// </param>
        private void mMonitorForm_WinHLLAPIAsyncNotificationDelegate(IntPtr wparam)
        {
            // Frees the buffer before the client hears of completion. The client's array got its
            // data only when the request was started.
            FreeAsyncDataBuffer(wparam);
            // Queued to the thread pool so the thread that raised the event is not held by
            // WaitOne, the lock or the remote call.
            ThreadPool.QueueUserWorkItem(new WaitCallback(MakeAsyncNotificationRemotingCall), wparam);
        }

        /// <summary>
        /// The native data buffers of started byte-array async requests, by task handle.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> mAsyncDataBuffers = new Dictionary<IntPtr, IntPtr>();

        /// <summary>
        /// Frees the native data buffer of an async request that completed or was cancelled.
        /// </summary>
        private void FreeAsyncDataBuffer(IntPtr asyncTaskID)
        {
            // Lookup, removal and free happen under one lock. A completion and a cancel for the
            // same handle therefore free the buffer at most once, and unknown handles are ignored.
            lock (mAsyncDataBuffers)
            {
                if (mAsyncDataBuffers.TryGetValue(asyncTaskID, out IntPtr buffer))
                {
                    mAsyncDataBuffers.Remove(asyncTaskID);
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Starts signaled, so notifications arriving before any inbound call are not blocked.
        /// </summary>
        private ManualResetEvent mInboundCallPending = new ManualResetEvent(true);

        private bool IsLoggingEnabled
        {
            get
            {
                // Evaluated once. An empty or missing log path disables file logging for the
                // object's lifetime and traces a single error.
                if (mIsLoggingEnabled == null)
                {
                    if (!String.IsNullOrEmpty(mLogPath) && Directory.Exists(mLogPath))
                    {
                        mLogFileName = Path.Combine(mLogPath, LOGGING_FILE_NAME);
                        mIsLoggingEnabled = true;
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.ADAPTERS, "RemotingObject.IsLoggingEnabled - Log path was not provided to WinHllapiHost.exe startup. Setting mIsLoggingEnabled to false.");
                        mIsLoggingEnabled = false;
                    }
                }
                return (bool)mIsLoggingEnabled;
            }
        }

        /// <summary>
        /// Write a log message to the log file and monitor form.
        /// </summary>
        /// <param name="logText">
        /// The message to log.
        /// </param>
        /// <param name="newLine">
        /// If true, then the message is to be considered a new line.
        /// </param>
        private void LogMessage(string logText, bool newLine = true)
        {
            // Written to the file first, then to the form. The form always gets false for its line
            // flag, whatever newLine was.
            LogToFile(logText, newLine);
            mMonitorForm.LogMessage(logText, false);
        }


        /// <summary>
        /// Write a log message to the log file.
        /// </summary>
        /// <param name="logText">
        /// The message to log.
        /// </param>
        /// <param name="newLine">
        /// If true, then the message is to be considered a new line.
        /// </param>
        private void LogToFile(string logText, bool newLine)
        {
            // When logging is disabled, the mutex is never touched.
            if (IsLoggingEnabled)
            {
                try
                {
                    //lock it so we're not writing two logs at once
                    mLogFileMutex.WaitOne();

                    // Append mode creates the file if it is missing and adds to the end otherwise.
                    using (FileStream fs =
                        new FileStream(mLogFileName, FileMode.Append, FileAccess.Write))
                    {
                        // The prefix uses a 12-hour clock with milliseconds, followed by the
                        // managed thread id.
                        string logTextPrefix = String.Format("{0:hh:mm:ss.fff} {1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId);
                        // Encoded as UTF-16. With newLine false, only ": " and the text are
                        // appended, so "   Returns True" lands on the previous line as ":
                        // Returns True".
                        byte[] buf = Encoding.Unicode.GetBytes(String.Format("{0}{1}: {2}", newLine ? System.Environment.NewLine: "", newLine ? logTextPrefix: "", logText));
                        fs.Write(buf, 0, buf.Length);
                    }
                }
                catch
                {
                }
                finally
                {
                    // Released in finally so a failed write does not leave other writers blocked.
                    mLogFileMutex.ReleaseMutex();
                }
            }
        }

        private void mMonitorForm_UpdatePresentationSpace(object sender, EventArgs e)
        {
            // Re-raises the form's event with this object as the sender and the form's original
            // arguments.
            if (UpdatePresentationSpace != null)
                UpdatePresentationSpace(this, e);
        }

        /// <summary>
        /// Throws exception is server has not been initialized
        /// </summary>
        private void CheckInitialized()
        {
            // Throws a plain Exception, not ApplicationException, so callers cannot confuse it
            // with CheckLastError's errors.
            if (!mInitialized)
                throw new Exception("Initialize not called");
        }

        /// <summary>
        /// Called when client disconnects (indicating shutdown)
        /// </summary>
        private void OnClientShutdown()
        {
            // Runs the shutdown on the form's thread by re-entering this method through Invoke.
            if (mMonitorForm.InvokeRequired)
            {
                mMonitorForm.Invoke(new MethodInvoker(OnClientShutdown), null);
                return;
            }

            LogMessage("Shutdown event called - Shutting down", true);
            // Shutdown unhooks this handler, unloads the DLL and queues the form close.
            Shutdown();
        }

        /// <summary>
        /// Called when the form logs a message.  Passes it to the client.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        private void OnLogMessage(string message)
        {
            // Messages raised by the form are written to the log file and also echoed back to the
            // form's own log.
            LogMessage(message);
        }

        #endregion
    }
}
