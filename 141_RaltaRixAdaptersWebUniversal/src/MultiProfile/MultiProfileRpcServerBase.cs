/*
 * Receives and sends cross-process RPC messages for one browser type's multi-profile setup, as the
 * shared base for the well-known and unique servers. Initialize registers OnNewRpcMessage with the
 * native RPC layer under EndpointName. Each incoming call is copied into a string by ParseMessage
 * on the callback thread, then handed to the subclass's HandleRpcMessage on a worker task under
 * mMessageProcessLock. SendRpcMessage posts UTF-16 text to another endpoint and drops a known
 * endpoint from UniqueEndpoints when posting fails. ProcessConnectionData turns a JSON connection
 * message into a ProfileConnectionData, stamps it with the manager's browser type and passes it to
 * BrowserConnectionManager.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Diagnostics;
using Torrovio.Interop;
using TraceLevel = System.Diagnostics.TraceLevel;

using Newtonsoft.Json.Linq;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{

    /// <summary>
    /// Base class for both the MultiProfileWellKnownServer and MultiProfileUniqueServer
    /// </summary>
    public abstract class MultiProfileRpcServerBase
    {
        #region fields

        /// <summary>
        /// Holds the delegate handed to native code so it stays reachable for as long as this
        /// object does; a delegate referenced only by unmanaged code can be collected by the
        /// garbage collector while native code still calls it.
        /// </summary>
        private RpcInterop.OnRpcServerMessageInternalDelegate mServerMessageHandler;

        #endregion

        #region properties

        /// <summary>
        /// The class name
        /// </summary>
        protected abstract string ClassName { get; }

        /// <summary>
        /// The endpoint name (either Profile_{BrowserType} or UUID)
        /// </summary>
        protected string EndpointName { get; set; }

        /// <summary>
        /// The reference to the BrowserConnectionManager
        /// </summary>
        protected BrowserConnectionManager BrowserConnectionManager { get; set; }

        /// <summary>
        /// All unique endpoints for this browser (including this process's endpoint)
        /// </summary>
        public SafeList<string> UniqueEndpoints { get; set; } = new SafeList<string>();

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="browserConnectionManager"></param>
        public MultiProfileRpcServerBase(BrowserConnectionManager browserConnectionManager)
        {
            // Must be set before GetEndpointName runs on the next line, because the subclass
            // overrides read BrowserConnectionManager.BrowserType; those overrides run before the
            // subclass constructor body, so they may use only members set here.
            this.BrowserConnectionManager = browserConnectionManager ?? throw new ArgumentNullException(nameof(browserConnectionManager));
            this.EndpointName = GetEndpointName();
        }

        /// <summary>
        /// Returns the expected endpoint name (either Profile_{BrowserType} or UUID)
        /// </summary>
        /// <returns></returns>
        protected abstract string GetEndpointName();

        /// <summary>
        /// Performs initialization of the RPC interop launch so this class can receive RPC messages
        /// </summary>
        public virtual void Initialize()
        {
            // Assigning the method group to the field first means one delegate instance is both
            // stored and passed, so the instance native code calls is the one kept alive.
            mServerMessageHandler = OnNewRpcMessage;
            Torrovio.Interop.RpcInterop.TorrovioRpcEzSpawnServer(this.EndpointName, mServerMessageHandler, out var contextOut, 1048576u);
        }

        /// <summary>
        /// Sends an RPC message to the other RpcServer using the other RpcServer's well known endpoint name given
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="messageId"></param>
        /// <param name="message"></param>
        public void SendRpcMessage(string destination, RpcMessageId messageId, string message)
        {
            var methodName = this.ClassName + ".SendRpcMessage";
            // UnicodeEncoding produces UTF-16 little-endian bytes, two per code unit, and GetBytes
            // adds no byte order mark; this matches ParseMessage halving the byte length on the
            // receiving side.
            var encoding = new UnicodeEncoding();
            var messageBytes = encoding.GetBytes(message);
            uint responseCode = RpcInterop.TorrovioRpcEzPostMessage(destination, (uint)messageId, messageBytes);
            // A nonzero response code counts as a failure. A destination found in UniqueEndpoints
            // is then dropped so later broadcasts skip it; any other destination, such as the
            // well-known name, is only traced.
            if (responseCode > 0)
            {
                if (this.UniqueEndpoints.Contains(destination))
                {
                    this.TraceMessage(TraceLevel.Info, methodName, $"Removing endpoint {destination} (Count = {this.UniqueEndpoints.Count}) due to failure " +
                        $"to send {messageId} message. Response code = {responseCode}");
                    this.UniqueEndpoints.Remove(destination);
                }
                else
                {
                    this.TraceMessage(TraceLevel.Error, methodName, $"Failed to send {messageId} message to unknown endpoint {destination}. Response code = {responseCode}");
                }
            }
        }

        /// <summary>
        /// Given a ProfileConnectionDataMessage from the RpcServer, creates a ProfileConnectionData object
        /// and process the ProfileConnectionData
        /// </summary>
        /// <param name="connectionDataMessage"></param>
        protected void ProcessConnectionData(string connectionDataMessage)
        {
            JObject jobject = JObject.Parse(connectionDataMessage);
            ProfileConnectionData actualProfileConnectionData = new ProfileConnectionData(
                jobject.GetValue(nameof(ProfileConnectionData.Hwnd)).ToObject<IntPtr>(),
                jobject.GetValue(nameof(ProfileConnectionData.BrowserProcessId)).ToObject<int>(),
                jobject.GetValue(nameof(ProfileConnectionData.ProfileName)).ToObject<string>(),
                jobject.GetValue(nameof(ProfileConnectionData.UserDataLocationInfo)).ToObject<UserDataLocationInfo>(),
                jobject.GetValue(nameof(ProfileConnectionData.ActualUserDataPath)).ToObject<string>());
            actualProfileConnectionData.BrowserType = this.BrowserConnectionManager.BrowserType;
            this.BrowserConnectionManager.ProcessConnectionData(actualProfileConnectionData);
        }

        /// <summary>
        /// Pareses an rpc message into a string so that it is safe across app domains
        /// </summary>
        /// <param name="methodId"></param>
        /// <param name="inputBuffer"></param>
        /// <param name="inputBufferLength"></param>
        /// <param name="parsedMessageId"></param>
        /// <returns></returns>
        protected string ParseMessage(int methodId, IntPtr inputBuffer, uint inputBufferLength, out RpcMessageId parsedMessageId)
        {
            var methodName = this.ClassName + ".ParseMessage";
            string parsedMessage = null;
            try
            {
                // Ids outside RpcMessageId are rejected before the cast, since casting an int to
                // an enum never fails on its own; the throw lands in the catch below, which turns
                // it into InvalidMessage with a null message.
                if (!Enum.IsDefined(typeof(RpcMessageId), methodId))
                {
                    throw new ArgumentException(nameof(methodId));
                }

                parsedMessageId = (RpcMessageId)methodId;
                if (parsedMessageId == RpcMessageId.InvalidMessage)
                {
                    throw new ArgumentException(nameof(methodId));
                }

                this.TraceMessage(TraceLevel.Info, methodName, $"Parsing message with methodId {parsedMessageId}, length {inputBufferLength / 2}");
                // The length arrives in bytes and PtrToStringUni takes characters, so it is
                // halved: a 10-byte buffer yields a 5-character string, and with an odd byte count
                // the last byte is dropped.
                parsedMessage = Marshal.PtrToStringUni(inputBuffer, (int)inputBufferLength / 2);
            }
            catch (Exception ex)
            {
                this.TraceMessage(TraceLevel.Error, methodName, $"{ex.GetType()} exception while attempting to parse RPC message: {ex.Message}");
                // On any failure the caller still gets a result: InvalidMessage with a null
                // message, which the subclass handlers ignore because neither switch has a case
                // for it.
                parsedMessageId = RpcMessageId.InvalidMessage;
            }

            return parsedMessage;
        }

        /// <summary>
        /// Native callback method for the RPC interop. This method is called in native code
        /// through the delegate held in mServerMessageHandler. It parses the RPC message and
        /// hands it to HandleRpcMessage on a worker thread.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="methodId"></param>
        /// <param name="inputBuffer"></param>
        /// <param name="inputBufferLength"></param>
        /// <param name="transportStack"></param>
        /// <param name="ppResponseBuffer">Always set to NULL because there is no response</param>
        /// <returns></returns>
        protected uint OnNewRpcMessage(IntPtr context, int methodId, IntPtr inputBuffer, uint inputBufferLength, IntPtr transportStack, out IntPtr ppResponseBuffer)
        {
            var methodName = this.ClassName + ".OnNewRpcMessage";
            ppResponseBuffer = IntPtr.Zero;

            // Parsing runs here on the native callback thread, so the buffer is copied into a
            // managed string before the callback returns; the worker task below never touches the
            // native pointer.
            var parsedMessage = this.ParseMessage(methodId, inputBuffer, inputBufferLength, out RpcMessageId parsedMessageId);

            // Handling runs on a pool task so the native callback returns at once. The lock makes
            // handlers run one at a time over UniqueEndpoints and connection data, but tasks
            // started close together may take the lock in any order.
            Task.Run(() =>
            {
                lock (this.mMessageProcessLock)
                {
                    this.HandleRpcMessage(parsedMessageId, parsedMessage);
                }
            });

            // Zero is returned for every message, including ones that failed to parse.
            return 0;
        }

        /// <summary>
        /// Method that subclass RpcServers implement to determine how to process RPC messages
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="parsedMessage"></param>
        protected abstract void HandleRpcMessage(RpcMessageId messageId, string parsedMessage);

        /// <summary>
        /// Object to lock to ensure that messages and mutated data are processed atomically
        /// </summary>
        protected object mMessageProcessLock = new object();

        /// <summary>
        /// Sends a trace message to RaltaRix.Diagnostics with the WEB trace category.
        /// </summary>
        /// <param name="traceLevel"></param>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        protected void TraceMessage(TraceLevel traceLevel, string methodName, string message)
        {
            // Interpolating this calls ToString, so every trace line is tagged with EndpointName.
            var fullMessage = $"{methodName}: [{this}] {message}";
            Diagnostic.Trace(traceLevel, TraceCategory.WEB, fullMessage);
        }

        /// <summary>
        /// Adds a new endpoint from a new process to the list of other known endpoints
        /// </summary>
        /// <param name="newEndpoint"></param>
        protected void AddNewEndpoint(string newEndpoint)
        {
            var methodName = this.ClassName + ".AddNewEndpoint";
            this.TraceMessage(TraceLevel.Info, methodName, $"Adding new endpoint {newEndpoint} to list of {this.UniqueEndpoints.Count} entries");
            this.UniqueEndpoints.Add(newEndpoint);
        }

        /// <summary>
        /// Returns the endpoint name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.EndpointName;
        }
    }
}
