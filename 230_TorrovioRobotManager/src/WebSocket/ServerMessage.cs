using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Format of message sent from server to BYOB
    /// </summary>
    public class ServerMessage
    {
        /// <summary>
        /// Server message content
        /// </summary>
        [JsonProperty("message")]
        public MessageContent Message { get; set; }

        /// <summary>
        /// Server message content
        /// </summary>
        public class MessageContent
        {
            /// <summary>
            /// Server sends a string key-value pair JSON object.
            /// BYOB is supposed to send this back to the server as-is when it sends results.
            ///
            /// Example:
            /// BYOB would received the following:
            /// "requiredResponseFields": {"responseId": "1838f504-69db-4094-c65d-3157da737c18"}
            ///
            /// And must send back the same information like this:
            /// message.requiredResponseFields.responseId = "1838f504-69db-4094-c65d-3157da737c18"
            /// </summary>
            [JsonProperty("requiredResponseFields")]
            public Dictionary<string, object> RequiredResponseFields { get; set; }

            /// <summary>
            /// Input data for the requested automation.
            /// </summary>
            [JsonProperty("automationData")]
            public Dictionary<string, object> AutomationData { get; set; }

            /// <summary>
            /// Server is requesting an RPA automation.
            /// BYOB should check if it has that deployed and then call it with below automation name.
            /// </summary>
            [JsonProperty("automationName")]
            public string AutomationName { get; set; }
        }
    }
}
