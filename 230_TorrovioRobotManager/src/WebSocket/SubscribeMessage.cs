/*
 * Builds the first frame sent on a new WebSocket. The operator id goes into both subscribe.id and
 * the filter criteria under runtimeOpID, next to the fixed AttendedRPA matcher, and the object is
 * serialized to compact JSON.
 */
using Newtonsoft.Json;
using System;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Subscribe message sent from BYOB to server via WebSocket
    /// </summary>
    public class SubscribeMessage
    {
        private const string OP_ID_FIELD = "runtimeOpID";

        /// <summary>
        /// Serializes message object through newtonsoft.json
        /// </summary>
        public static string SerializeMessage(string userId)
        {
            // Null and empty ids are both rejected with ArgumentNullException. The connection loop
            // catches this and gives up on that connection instead of subscribing without an id.
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            var subscribeMessage = new SubscribeMessage();
            subscribeMessage.Filter.Criteria.Add(OP_ID_FIELD, userId);
            subscribeMessage.Subscribe.Id = userId;
            return JsonConvert.SerializeObject(subscribeMessage, Formatting.None);
        }

        /// <summary>
        /// Addtional message filter criteria
        /// </summary>
        [JsonProperty("filter")]
        public MessageFilter Filter { get; set; } = new MessageFilter();

        /// <summary>
        /// BYOB identity holder
        /// </summary>
        [JsonProperty("subscribe")]
        public SubscribeContent Subscribe { get; set; } = new SubscribeContent();

        /// <summary>
        /// Subscribe content
        /// </summary>
        public class SubscribeContent
        {
            /// <summary>
            /// User's Operator ID
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }
        }
    }
}
