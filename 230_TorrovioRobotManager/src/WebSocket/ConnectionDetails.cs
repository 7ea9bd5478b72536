using Newtonsoft.Json;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Format of connection details returned from server
    /// </summary>
    public class ConnectionDetails
    {
        /// <summary>
        /// Server returns non-empty Base64Url JWT String encoded using its private key.
        /// Subscribe message sent through WebSocket must use this token.
        /// BYOB does not need to do anything with this.
        /// </summary>
        [JsonProperty("JWT_String")]
        public string JwtString { get; set; }

        /// <summary>
        /// Server returns WebSocket URL when the given connection and access token (from Auth user) are validated.
        /// </summary>
        [JsonProperty("Messaging_Service_URL")]
        public string MessagingServiceUrl { get; set; }

        /// <summary>
        /// Server returns non-empty proxy url for attended automation
        /// </summary>
        [JsonProperty("Messaging_Service_Proxy")]
        public string MessagingServiceProxy { get; set; }
    }
}
