/*
 * Holds two lists side by side: string identifiers of known endpoints and stored profile
 * connection data, both set by the constructor and replaceable through their setters.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.Universal.Common;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    public class EndpointAndConnectionData
    {
        /// <summary>
        /// A collection of noted IDs of pre and post endpoints that indicate the communication is live
        /// Uniqueness is verified via the ProcessId and WmCopyData.dwValue.Id (session id)
        /// </summary>
        public List<string> KnownEndpoints { get; set; }
        public List<ProfileConnectionData> StoredProfileConnectionData { get; set; }

        public EndpointAndConnectionData(
            List<string> knownEndpoints,
            List<ProfileConnectionData> storedProfileConnectionData)
        {
            KnownEndpoints = knownEndpoints;
            // Both lists are stored as given; the constructor neither copies nor null-checks them.
            StoredProfileConnectionData = storedProfileConnectionData;
        }
    }
}
