using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Additional filter criteria for **both** Subscribe call by BYOB and requests sent from Server to BYOB
    /// </summary>
    public class MessageFilter
    {
        /// <summary>
        /// Only messages matching the criteria are routed here.
        /// This must be set to "AttendedRPA".
        /// </summary>
        [JsonProperty("matcher")]
        public string Matcher { get { return "AttendedRPA"; } }

        /// <summary>
        /// Message filter criteria
        /// </summary>
        [JsonProperty("criteria")]
        public Dictionary<string, string> Criteria { get; set; } = new Dictionary<string, string>();
    }
}
