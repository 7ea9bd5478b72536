/*
 * Lets a process that does not own the locking mutex still take part in multi-profile for its
 * browser type. It listens on a per-process endpoint and sends its name to the well-known server
 * on start. It then receives the endpoint list and stored connection data in one catch-up message,
 * followed by new connection data and endpoint notices, and feeds all of them to
 * BrowserConnectionManager or to its endpoint list.
 */
using System.Diagnostics;
using RaltaRix.Adapters.Web.Universal.Common;

using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    public class MultiProfileUniqueServer : MultiProfileRpcServerBase
    {
        public MultiProfileUniqueServer(BrowserConnectionManager browserConnectionManager) : base(browserConnectionManager)
        {
        }

        protected override string ClassName { get; } = typeof(MultiProfileUniqueServer).Name;

        /// <summary>
        /// Performs initialization of the RPC interop launch so this class can receive RPC messages
        /// </summary>
        public override void Initialize()
        {
            // start RPC message processing 
            base.Initialize();

            var methodName = this.ClassName + ".Initialize";

            var destinationEndpoint = MultiProfileHelper.GetProfileRPCServerName(this.BrowserConnectionManager.BrowserType);

            // New RpcServer. Send our endpoint to the other well-known endpoint
            this.TraceMessage(TraceLevel.Info, methodName, $"Sending unique endpoint {this.EndpointName} to well-known server {destinationEndpoint}");

            // The base server is already listening at this point, which matters because the
            // well-known server answers this notice with a catch-up message sent directly to
            // EndpointName.
            this.SendRpcMessage(destinationEndpoint, RpcMessageId.NewEndpointNotification, EndpointName);
        }

        /// <summary>
        /// Returns endpoint name for unique server
        /// Note: this will change after each restart
        /// </summary>
        /// <returns></returns>
        protected override string GetEndpointName()
        {
            // The process id makes the name unique per process, for example process 4321 gets
            // UniqueRpcServer_{BrowserType}_4321; this runs from the base constructor, where only
            // BrowserConnectionManager has been set.
            return $"UniqueRpcServer_{this.BrowserConnectionManager.BrowserType}_{Process.GetCurrentProcess().Id}";
        }

        /// <summary>
        /// Determines how to handle an RPC message for the unique endpoint
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="parsedMessage"></param>
        protected override void HandleRpcMessage(RpcMessageId messageId, string parsedMessage)
        {
            // Any other id, including InvalidMessage from a failed parse, is ignored.
            switch (messageId)
            {
                case RpcMessageId.NewConnectionData:
                    // Pass along new connection data
                    this.ProcessConnectionData(parsedMessage);
                    break;
                case RpcMessageId.NewEndpointNotification:
                    this.AddNewEndpoint(parsedMessage);
                    break;
                case RpcMessageId.CatchupConnectionAndEndpoints:
                    // Catch up on known endpoints and connection data
                    this.HandleCatchupConnectionsAndEndpoints(parsedMessage);
                    break;
            }
        }

        private void HandleCatchupConnectionsAndEndpoints(string endpointAndConnectionDataMessage)
        {
            var methodName = this.ClassName + ".HandleCatchupConnectionsAndEndpoints";

            // Property names are looked up exactly as declared, matching the names the well-known
            // server's serializer writes; a missing property makes GetValue return null, and the
            // ToObject call on it then throws.
            JObject jobject = JObject.Parse(endpointAndConnectionDataMessage);
            var endpointAndConnectionData = new EndpointAndConnectionData(
                jobject.GetValue(nameof(EndpointAndConnectionData.KnownEndpoints)).ToObject<List<string>>(),
                jobject.GetValue(nameof(EndpointAndConnectionData.StoredProfileConnectionData)).ToObject<List<ProfileConnectionData>>());

            // The list is replaced by the well-known server's snapshot, which was taken before
            // this endpoint was added and so does not contain it.
            this.UniqueEndpoints = new SafeList<string>(endpointAndConnectionData.KnownEndpoints);
            this.TraceMessage(TraceLevel.Info, methodName, $"Saved {this.UniqueEndpoints.Count} other endpoints to Endpoint List");

            this.TraceMessage(TraceLevel.Info, methodName, $"Processing {endpointAndConnectionData.StoredProfileConnectionData.Count} ProfileConnectionData");

            // Catchup profiles
            foreach (var storedConnectionData in endpointAndConnectionData.StoredProfileConnectionData)
            {
                // Stored data goes straight to the manager, so each item keeps the BrowserType it
                // was serialized with instead of being stamped as ProcessConnectionData does.
                this.BrowserConnectionManager.ProcessConnectionData(storedConnectionData);
            }
        }
    }
}
