/*
 * Acts as the hub for one browser type's multi-profile setup in the process that holds the locking
 * mutex, listening on the fixed name that unique servers post to. Connection data it receives is
 * processed here and then forwarded to every unique endpoint. A newly announced endpoint is first
 * made known to all current endpoints, then sent a catch-up snapshot of endpoints and active
 * connection data, and only then added to the list. Endpoints learned by a replaced unique server
 * carry over through the constructor.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RaltaRix.Adapters.Web.Universal.Common;
using Newtonsoft.Json;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    /// <summary>
    /// RpcServer that receives all connection data, sends catchup data to new endpoints, and processes connection data locally
    /// </summary>
    public class MultiProfileWellKnownServer : MultiProfileRpcServerBase
    {
        #region properties

        protected override string ClassName { get; } = typeof(MultiProfileWellKnownServer).Name;

        #endregion

        #region methods

        /// <summary>
        /// Returns endpoint name for well known server
        /// </summary>
        /// <returns></returns>
        protected override string GetEndpointName()
        {
            // This is the same name MultiProfileUniqueServer uses as its destination, so whichever
            // process runs this server receives every unique server's notices.
            return MultiProfileHelper.GetProfileRPCServerName(this.BrowserConnectionManager.BrowserType);
        }

        /// <summary>
        /// Determines how to handle an RPC message for the well known endpoint
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="parsedMessage"></param>
        protected override void HandleRpcMessage(RpcMessageId messageId, string parsedMessage)
        {
            switch (messageId)
            {
                case RpcMessageId.NewConnectionData:
                    this.HandleNewConnectionData(parsedMessage);
                    break;
                case RpcMessageId.NewEndpointNotification:
                    this.HandleNewEndpointNotification(parsedMessage);
                    break;
                // Catch-up messages are only sent by this server, never handled here, and other
                // ids, including InvalidMessage, are dropped.
                default:
                    break;
            }
        }

        /// <summary>
        /// Given a new ProfileConnectionDataMessage for this RpcServer, processes the ProfileConnectionData,
        /// then passes the new connection data onto all known unique endpoints.
        /// </summary>
        /// <param name="jsonConnectionData"></param>
        private void HandleNewConnectionData(string jsonConnectionData)
        {
            var methodName = this.ClassName + ".HandleNewConnectionData";

            // Local processing comes first, so this process has the data before any other endpoint
            // is told.
            this.ProcessConnectionData(jsonConnectionData);

            // this must be a copy
            var knownEndpointsCopy = this.GetEndpointsCopy();

            if (knownEndpointsCopy.Count > 0)
            {
                this.TraceMessage(TraceLevel.Info, methodName, $"Sending new profile connection data to {knownEndpointsCopy.Count} known endpoints");

                // Each send runs on its own task so this loop, which runs under the message lock,
                // does not wait on slow endpoints; a failing send removes its endpoint from
                // UniqueEndpoints, which is why the loop walks a copy.
                foreach (var knownEndpoint in knownEndpointsCopy)
                {
                    this.TraceMessage(TraceLevel.Info, methodName, $"Sending new profile connection data to {knownEndpoint}");
                    // original implementation was synchronous; but received instances of 'timed-out' response after completing studio restart
                    Task.Run(() => this.SendRpcMessage(knownEndpoint, RpcMessageId.NewConnectionData, jsonConnectionData));
                }
            }
        }

        /// <summary>
        /// Given a new endpoint for a unique RpcServer (from a different process), distributes the new
        /// endpoint to all known endpoints, then sends catchup data (all known endpoints with existing ProfileConnectionData)
        /// to the new endpoint, then adds the new endpoint.
        /// </summary>
        /// <param name="newEndpoint"></param>
        private void HandleNewEndpointNotification(string newEndpoint)
        {
            var methodName = this.ClassName + ".HandleNewEndpointNotification";
            this.TraceMessage(TraceLevel.Info, methodName, $"Received new endpoint notification from {newEndpoint}");

            // Send this off to all known endpoints
            var knownEndpointsCopy = this.DistributeNewEndpoint(newEndpoint);

            // Send endpoint and connection information to new endpoint
            this.SendCatchupToNewEndpoint(newEndpoint, knownEndpointsCopy);

            // Added last so the new endpoint receives neither its own notice nor itself in the
            // catch-up list. Example: with A and B known and C new, A and B are told about C, C
            // gets [A, B] plus the active data, and the list becomes [A, B, C].
            this.AddNewEndpoint(newEndpoint);
        }

        /// <summary>
        /// Distributes a new endpoint to all known unique endpoints. Returns existing endpoints (not including the new one).
        /// </summary>
        /// <param name="newEndpoint"></param>
        /// <returns></returns>
        private List<string> DistributeNewEndpoint(string newEndpoint)
        {
            var methodName = this.ClassName + ".DistributeNewEndpoint";

            // this must be a copy
            var knownEndpointsCopy = this.GetEndpointsCopy();

            // Before adding new endpoint to the list, send the notification to all currently known endpoints
            if (knownEndpointsCopy.Count > 0)
            {
                this.TraceMessage(TraceLevel.Info, methodName, $"Sending new endpoint {newEndpoint} to {knownEndpointsCopy.Count} known endpoints");

                foreach (var endpoint in knownEndpointsCopy)
                {
                    // Sent one after another on this thread, unlike connection data; a failed send
                    // can remove an endpoint from the live list while this loop keeps walking the
                    // copy.
                    this.SendRpcMessage(endpoint, RpcMessageId.NewEndpointNotification, newEndpoint);
                }
            }

            // The same snapshot is returned so the catch-up message lists exactly the endpoints
            // that were just told about the new one.
            return knownEndpointsCopy;
        }

        /// <summary>
        /// Sends all known endpoints (before new endpoint is added to list)
        /// and all known ProfileConnectionData to the new endpoint
        /// </summary>
        /// <param name="newEndpoint"></param>
        /// <param name="knownEndpointsCopy"></param>
        private void SendCatchupToNewEndpoint(string newEndpoint, List<string> knownEndpointsCopy)
        {
            var methodName = this.ClassName + ".SendCatchupToNewEndpoint";

            // Prepare catchup details
            var storedConnectionData = this.BrowserConnectionManager.GetActiveProfileConnectionData();

            var endpointAndConnectionData = new EndpointAndConnectionData(knownEndpointsCopy, storedConnectionData);

            this.TraceMessage(TraceLevel.Info, methodName, $"Updating new endpoint {newEndpoint} " +
                $"with {endpointAndConnectionData.KnownEndpoints.Count} known endpoints " +
                $"and {endpointAndConnectionData.StoredProfileConnectionData.Count} profile connection data");

            // DefaultContractResolver keeps property names as declared, which is what the
            // receiving unique server's nameof lookups expect.
            var endpointAndConnectionMessage = JsonConvert.SerializeObject(endpointAndConnectionData, this.mJsonSettings);
            this.SendRpcMessage(newEndpoint, RpcMessageId.CatchupConnectionAndEndpoints, endpointAndConnectionMessage);
        }

        private JsonSerializerSettings mJsonSettings = new JsonSerializerSettings()
        {
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
        };
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="browserConnectionManager"></param>
        /// <param name="uniqueEndpoints"></param>
        public MultiProfileWellKnownServer(BrowserConnectionManager browserConnectionManager, SafeList<string> uniqueEndpoints = null) : base(browserConnectionManager)
        {
            // The list from the replaced unique server is taken by reference, not copied, so the
            // endpoints it learned carry over; null gives an empty list in place of the one the
            // base class created.
            this.UniqueEndpoints = uniqueEndpoints ?? new SafeList<string>();
        }

        /// <summary>
        /// Returns a new list including all current endpoints.
        /// </summary>
        /// <returns></returns>
        private List<string> GetEndpointsCopy()
        {
            // The copy is taken between Lock and Unlock on the SafeList; the returned List is a
            // separate object that later adds and removes on UniqueEndpoints do not change.
            this.UniqueEndpoints.Lock();
            var toReturn = this.UniqueEndpoints.ToList();
            this.UniqueEndpoints.Unlock();
            return toReturn;
        }

        #endregion
    }
}
