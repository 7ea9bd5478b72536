/*
 * Connects a UniversalWebSharingService process to the browser messaging host through window
 * messages and shared memory. Start queues FinishConnectToMessagingHost on the invocation thread.
 * That method waits for the host's startup signal or a cancel, reads the host's window handle from
 * shared memory, registers, watches for the host's exit, and then raises
 * MessagingHostConnectionComplete. The connection state moves from NotConnected to Connecting to
 * Connected. A failed attempt or a host exit resets it to NotConnected and raises
 * MessagingHostConnectionFailed or MessagingHostShutdown. Pause and resume unregister and
 * re-register with the host without dropping the connection.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Memory;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Synchronization object for UniversalWebSharingService to talk to MessagingHost (browser extension bridging process)
    /// </summary>
    public class BrowserSharingServiceSynchronization : BrowserSynchronizationBase
    {
        public BrowserSharingServiceSynchronization()
        {
        }

        /// <summary>
        /// Zero until FinishConnectToMessagingHost reads it from shared memory. Every message to
        /// the host is sent to this handle.
        /// </summary>
        protected IntPtr mMessagingHostHwnd;
        /// <summary>
        /// FinishConnectToMessagingHost moves this from NotConnected to Connecting to Connected. A
        /// failed attempt, a host exit or QuitStartupWait sets it back to NotConnected.
        /// SendAdapterInfo, PauseBrowserMessages and ResumeBrowserMessages act on the host only
        /// when it is Connected.
        /// </summary>
        private MessagingHostConnectionState mConnectionState;
        /// <summary>
        /// Index 0 in the startup WaitAny. Stop and QuitStartupWait set it to cancel the wait, and
        /// ConnectToMessagingHost resets it before each attempt so an earlier cancel does not end
        /// the new one. Because it auto-resets, one signal releases one wait.
        /// </summary>
        private readonly AutoResetEvent mQuitStartupWait = new AutoResetEvent(false);

        /// <summary>
        /// Event signal when a browser messaging host has shutdown and is no longer available to service requests for functionality.
        /// </summary>
        public event Action MessagingHostShutdown;
        /// <summary>
        /// An event signal indicated the sharing service has been successfully connected to a browser messaging host
        /// </summary>
        public event Action MessagingHostConnectionComplete;
        /// <summary>
        /// An event signal indicating the sharing service did not connect to a browser messaging host as intended
        /// </summary>
        public event Action MessagingHostConnectionFailed;

        /// <summary>
        /// Starts true so the first connection registers with the host. PauseBrowserMessages clears
        /// it and ResumeBrowserMessages sets it again.
        /// </summary>
        private bool mIsReceivingMessages = true;
        /// <summary>
        /// Only OnRemoteProcessExited sets this to true. A completed connection and QuitStartupWait
        /// set it back to false.
        /// </summary>
        public bool MessagingHostExited = false;

        /// <summary>
        /// Window handle of the connected MessagingHost
        /// </summary>
        public IntPtr MessagingHostHwnd
        {
            get { return mMessagingHostHwnd; }
        }

        private enum MessagingHostConnectionState
        {
            NotConnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Start listening to browser messaging host exe and start the connect to messaging host process
        /// </summary>
        /// <param name="infixName">Name of the adapter attempting connection.</param>
        /// <returns>True on connect</returns>
        public override bool Start(string infixName)
        {
            const string methodName = CLASS_NAME + ".Start";

            // When the base fails, no connection is attempted.
            if (!base.Start(infixName))
            {
                return false;
            }

            // This only queues the connection on the invocation thread, so returning true does not
            // mean connected. The outcome arrives through MessagingHostConnectionComplete or
            // MessagingHostConnectionFailed.
            ConnectToMessagingHost();

            return true;
        }

        /// <summary>
        /// Stop browser messaging host event listening process
        /// </summary>
        /// <returns>True on connect</returns>
        public override bool Stop()
        {
            try
            {
                // Setting the cancel event first lets a pending FinishConnectToMessagingHost end
                // as quitting rather than as a failure.
                mQuitStartupWait?.Set();

                // The shutdown message is sent even when not connected, and base.Stop runs in the
                // finally block either way.
                return SendServiceShutdownMessage();
            }
            finally
            {
                base.Stop();
            }
        }

        /// <summary>
        /// Send a message to the MessagingHost.
        /// </summary>
        /// <returns></returns>
        public override IntPtr SendMessageToRemote(int messageId, IntPtr wParam, IntPtr lParam)
        {
            // Before a connection completes the handle is zero, so the message reaches no window
            // and the reply is zero.
            return User.SendMessage(mMessagingHostHwnd, messageId, wParam, lParam);
        }

        /// <summary>
        /// Initiate connection to messaging host
        /// </summary>
        public void ConnectToMessagingHost()
        {
            const string methodName = CLASS_NAME + ".ConnectToMessagingHost";

            // Without an invocation thread there is nowhere to run the blocking wait, so the
            // attempt is abandoned.
            if (mInvocationThread == null) 
            {
                TraceMessage(TraceLevel.Warning, methodName,
                    "Invocation thread is null, no longer attempting to connect MessagingHost");
                return;
            }
            // Reset before queuing, so a cancel from an earlier Stop or QuitStartupWait does not
            // cancel this attempt.
            mQuitStartupWait.Reset();
            // BeginInvoke returns at once. FinishConnectToMessagingHost and its blocking wait run
            // on the invocation thread, not on the caller's.
            mInvocationThread?.BeginInvoke(new Action(FinishConnectToMessagingHost), null);
        }

        /// <summary>
        /// Send flag values to the MessagingHost
        /// </summary>
        /// <param name="adapterInfo">Flag values to send to Browser Extension message host</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool SendAdapterInfo(AdapterInfoProperties adapterInfo)
        {
            const string methodName = CLASS_NAME + ".SendAdapterInfo";

            bool returnValue = true;

            // When not connected, nothing is sent and the method still returns true.
            if (mConnectionState == MessagingHostConnectionState.Connected)
            {
                // This changes RecordingEnabled on the caller's own object, and the change remains
                // after the call.
                if (!(adapterInfo.EnableXrayVision))
                { 
                    // Don't tell the Browser Extension that recording should be enabled if X-Ray is not on.
                    adapterInfo.RecordingEnabled = false;
                }

                //serialize to a json object.
                string adapterInfoJson = JsonConvert.SerializeObject(adapterInfo);

                IntPtr returnCode = IntPtr.Zero;
                // The shared memory handle goes as wParam and this window's handle as lParam. The
                // memory is disposed only after SendMessage returns, by which time the host's
                // HandleAdapterInfo has read it.
                using (var memory = new SharedMemory(adapterInfoJson??String.Empty))
                {
                    returnCode = SendMessageToRemote(SendAdapterInfoMessageId, memory.Handle, Handle);
                }

                // The host replies 1 after handling SendAdapterInfoMessageId. Any other reply,
                // including zero from a missing window, is reported as failure.
                if (returnCode.ToInt32() != 1)
                {
                    TraceMessage(TraceLevel.Error, methodName, "Adapter info message was not processed by MessagingHost");
                    returnValue = false;
                }
                else
                {
                    TraceMessage(TraceLevel.Info, methodName, "Adapter info message was processed successfully by MessagingHost");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Stop receiving browser messages
        /// </summary>
        public void PauseBrowserMessages()
        {
            const string methodName = CLASS_NAME + ".PauseBrowserMessages";

            // The shutdown message is sent only when connected. The state stays Connected, so
            // ResumeBrowserMessages can register again without reconnecting.
            if (mConnectionState == MessagingHostConnectionState.Connected)
            {
                TraceMessage(TraceLevel.Verbose, methodName, "Sending service shutdown message");
                SendServiceShutdownMessage();
                //Disconnect from the browser messaging host to stop receiving messages.
            }
            // Cleared even when not connected, so a later FinishConnectToMessagingHost skips
            // registration until messages are resumed.
            mIsReceivingMessages = false;
        }

        /// <summary>
        /// Start receiving browser messages
        /// </summary>
        public void ResumeBrowserMessages()
        {
            // never call send register service message more than once.
            if (mIsReceivingMessages)
                return;

            const string methodName = CLASS_NAME + ".ResumeBrowserMessages";

            // When not connected, only the flag changes. The next completed connection then
            // registers because the flag is true.
            if (mConnectionState == MessagingHostConnectionState.Connected)
            {
                TraceMessage(TraceLevel.Verbose, methodName, "Sending service register message");
                //never execute this on the main thread.
                mInvocationThread?.BeginInvoke(new Action(() => { SendRegisterServiceMessage();}), null);
                // Reconnect to the browser messaging host pump browser messages
            }
            mIsReceivingMessages = true;
        }

        /// <summary>
        /// Get the process id of the MessagingHost process
        /// </summary>
        /// <returns>Pid of MessagingHost process</returns>
        public int GetMessagingHostProcessId()
        {
            int pid = 0;
            // GetWindowThreadProcessId returns a thread id, and zero on failure such as a zero
            // handle. In that case 0 is returned rather than whatever pid holds.
            if (User.GetWindowThreadProcessId(mMessagingHostHwnd, ref pid) == 0)
            {
                return 0;
            }

            return pid;
        }

        /// <summary>
        /// Cancels half-open messaging host process handshakes.
        /// Useful when we need to cancel a browserconnection request to a browser that will never connect.
        /// </summary>
        public void QuitStartupWait()
        {
            // Sets the cancel event and forces NotConnected at once, even if a connection had
            // completed. A pending attempt then ends as quitting without raising
            // MessagingHostConnectionFailed.
            mQuitStartupWait?.Set();
            mConnectionState = MessagingHostConnectionState.NotConnected;
            MessagingHostExited = false;
        }

        public override string ToString()
        {
            // TraceMessage formats this object into every line, so traces show the infix name.
            return InfixName;
        }

        #region Private Methods

        /// <summary>
        /// Background thread method to force a connection to a known browser messaging host process.
        /// </summary>
        private void FinishConnectToMessagingHost()
        {
            const string methodName = CLASS_NAME + ".FinishConnectToMessagingHost";

            // An attempt that finds the state Connecting or Connected returns here, before the try
            // block. The finally block's cleanup and failure event therefore do not run.
            if (mConnectionState != MessagingHostConnectionState.NotConnected)
            {
                TraceMessage(TraceLevel.Error, methodName, $"Not attempting to connect to MessagingHost.  Connection state is {mConnectionState}");
                return;
            }

            var isQuitting = false;
            try
            {
                // Set inside the try, so every later early return passes through the finally block
                // and is reset to NotConnected.
                mConnectionState = MessagingHostConnectionState.Connecting;

                var pid = Kernel.GetCurrentProcessId();
                TraceMessage(TraceLevel.Info, methodName, $"UniversalWebSharingService endpoint in process {pid} is connecting to MessagingHost...");

                // Opened before waiting. The host runs the same OpenStartupEvent before setting
                // mMessagingHostWaitHandle.
                if (!OpenStartupEvent())
                {
                    TraceMessage(TraceLevel.Error, methodName, "OpenSharedMemory failed");
                    return;
                }

                // Wait for MessagingHost to notify us that it's ready before proceeding
                // or signal to cancel the auto retry mechanism
                TraceMessage(TraceLevel.Info, methodName, "Waiting for MessagingHost to initialize or startup to be canceled ...");

                // Waits with no timeout. Index 0 is the cancel event and index 1 is the host's
                // startup signal. When both are set WaitAny reports the lower index, so a cancel
                // wins.
                int waitResult = WaitHandle.WaitAny(new WaitHandle[] { mQuitStartupWait, mMessagingHostWaitHandle });
                switch (waitResult)
                {
                    case 0:
                        TraceMessage(TraceLevel.Info, methodName, "Startup was canceled");
                        // Marks the exit as a deliberate cancel, so the finally block does not
                        // report it as a failed connection.
                        isQuitting = true;
                        return;

                    case 1:
                        TraceMessage(TraceLevel.Info, methodName, "MessagingHost finished initializing");
                        break;

                    case WaitHandle.WaitTimeout:
                        TraceMessage(TraceLevel.Info, methodName, "Timeout waiting for startup" );
                        break;

                    default:
                        TraceMessage(TraceLevel.Error, methodName, $"Unexpected wait index {waitResult} returned");
                        return;
                }

                // The mapping is opened only after the wait, by which time the host has written
                // its handle into it.
                if (!OpenSharedMemory())
                {
                    TraceMessage(TraceLevel.Error, methodName, "OpenSharedMemory failed");
                    return;
                }

                // Read the MessagingHost handle that's stored in shared memory
                mMessagingHostHwnd = Marshal.ReadIntPtr(mFileMappingPtr);
                // Zero means no handle was found. The attempt fails and the state returns to
                // NotConnected.
                if (mMessagingHostHwnd == IntPtr.Zero)
                {
                    TraceMessage(TraceLevel.Error, methodName, "Failed to read MessagingHost handle");
                    return;
                }

                TraceMessage(TraceLevel.Info, methodName, "Got MessagingHost handle: " + WindowHelper.HwndToString(mMessagingHostHwnd));

                // Registration is skipped while messages are paused. A failed registration ends
                // the attempt as a failure.
                if (mIsReceivingMessages && !SendRegisterServiceMessage())
                {
                    return;
                }

                // The exit watch leads to OnRemoteProcessExited when the host process ends.
                if (!StartWatchForRemoteProcessExit(mMessagingHostHwnd))
                {
                    TraceMessage(TraceLevel.Error, methodName,  "Unable to create watch for MessagingHost process exit");
                    return;
                }

                MessagingHostExited = false;
                // Connected is set before the completion event, so handlers already see a working
                // connection.
                mConnectionState = MessagingHostConnectionState.Connected;
                TraceMessage(TraceLevel.Info, methodName, "MessagingHost connection completed successfully");
                MessagingHostConnectionComplete?.Invoke();
            }
            finally
            {
                // The startup event and shared memory are needed only for the handshake, so they
                // are closed on every path, success included.
                CloseEventAndSharedMemory();

                // For example, if OpenSharedMemory fails the state is still Connecting here, so it
                // goes back to NotConnected and MessagingHostConnectionFailed fires. A cancel at
                // index 0 skips this because isQuitting is true.
                if (!isQuitting && mConnectionState != MessagingHostConnectionState.Connected)
                {
                    // FinishConnectToMessagingHost attempt ended in error.
                    // restore state to NotConnected.
                    TraceMessage(TraceLevel.Error, methodName, 
                        "Connection failed. Setting state to NotConnected");
                    mConnectionState = MessagingHostConnectionState.NotConnected;
                    MessagingHostConnectionFailed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Send a register service message to the remote browser messaging host process.
        /// </summary>
        /// <returns>boolean</returns>
        private bool SendRegisterServiceMessage()
        {
            const string methodName = CLASS_NAME + ".SendRegisterServiceMessage";

            bool returnValue = true;
            // Passes this window's handle as lParam. The host adds that handle to its registered
            // services and replies 1.
            IntPtr returnCode = SendMessageToRemote(RegisterServiceMessageId, IntPtr.Zero, Handle);
            if (returnCode.ToInt32() != 1)
            {
                TraceMessage(TraceLevel.Error, methodName, "RegisterService message was not processed by MessagingHost");
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Send a shutdown message to the remote browser messaging host process.
        /// </summary>
        /// <returns></returns>
        private bool SendServiceShutdownMessage()
        {
            const string methodName = CLASS_NAME + ".SendServiceShutdownMessage";

            bool success = true;
            
            // Sent with this window's handle, the same one used to register.
            var result = SendMessageToRemote(RemoteShutdownMessageId, IntPtr.Zero, Handle);
            
            // A reply other than 1 counts as a failure only while Connected. Otherwise the method
            // returns true, for example after the host has exited.
            if (result.ToInt32() != 1 && mConnectionState == MessagingHostConnectionState.Connected)
            {
                TraceMessage(TraceLevel.Error, methodName, $"Message failed to be sent. Error {result}");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Method from the WaitHandle that indicates the remote process with hwnd passed in has exited
        /// </summary>
        /// <param name="remoteProcessHwnd"></param>
        protected override void OnRemoteProcessExited(IntPtr remoteProcessHwnd)
        {
            const string methodName = CLASS_NAME + ".OnRemoteProcessExited";

            TraceMessage(TraceLevel.Info, methodName, "MessagingHost process exited");
            // Resetting to NotConnected lets a later ConnectToMessagingHost pass the state check
            // in FinishConnectToMessagingHost.
            mConnectionState = MessagingHostConnectionState.NotConnected;

            MessagingHostExited = true;
            // MessagingHostExited is set before the event, so handlers can read it.
            MessagingHostShutdown?.Invoke();
        }

        /// <summary>
        /// Write a diagnostic trace message with the specified trace level.
        /// </summary>
        /// <param name="traceLevel">Indicates the verbosity level for filtering messages</param>
        /// <param name="methodName">Method name prefix for the message.</param>
        /// <param name="message">Message string</param>
        private void TraceMessage(TraceLevel traceLevel, string methodName, string message)
        {
            // For example, with infix name X a failed registration is traced as
            // "BrowserSharingServiceSynchronization.SendRegisterServiceMessage: [X]
            // RegisterService message was not processed by MessagingHost".
            string fullMessage = $"{methodName}: [{this}] {message}";
            Diagnostic.Trace(traceLevel, TraceCategory.WEB, fullMessage);
        }

        #endregion

        // Private member variables.
        private const string CLASS_NAME = "BrowserSharingServiceSynchronization";
    }
}
