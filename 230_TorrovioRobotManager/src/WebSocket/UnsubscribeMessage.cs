/*
 * Builds the frame sent before closing the socket on stop. Only unsubscribe.id carries the
 * operator id, with no filter, serialized as compact JSON.
 */
using Newtonsoft.Json;
using System;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Unsubscribe message sent from BYOB to server via WebSocket
    /// </summary>
    public class UnsubscribeMessage
    {
        /// <summary>
        /// Serializes message object through newtonsoft.json
        /// </summary>
        public static string SerializeMessage(string userId)
        {
            // Null and empty ids throw ArgumentNullException, which the caller logs before still
            // closing the socket.
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            var unsubscribeMessage = new UnsubscribeMessage();
            unsubscribeMessage.Unsubscribe.Id = userId;
            return JsonConvert.SerializeObject(unsubscribeMessage, Formatting.None);
        }

        /// <summary>
        /// BYOB identity holder
        /// </summary>
        [JsonProperty("unsubscribe")]
        public UnsubscribeContent Unsubscribe { get; set; } = new UnsubscribeContent();

        /// <summary>
        /// Unsubscribe content
        /// </summary>
        public class UnsubscribeContent
        {
            /// <summary>
            /// User's Operator ID
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }
        }
    }
}
