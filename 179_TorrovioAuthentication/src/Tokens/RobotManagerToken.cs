using Newtonsoft.Json;
using Torrovio.Authentication.Utils;
using System.Security;

namespace Torrovio.Authentication.Tokens
{
    /// <summary>
    /// RobotManager token
    /// </summary>
    public class RobotManagerToken : AuthenticationToken
    {
        /// <summary>
        /// Access token used against Robot Manager Servers
        /// </summary>
        [JsonProperty("access_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString AccessToken { get; set; }

        /// <summary>
        /// Refresh token to be used to refresh the access token, if there was any refresh token in the authorization response.
        /// </summary>
        [JsonProperty("refresh_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString RefreshToken { get; set; }

        /// <summary>
        /// Token type. This value is usually undefined. If it is specified, the single value should be 'bearer'
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Expiry time of the token (in seconds) 
        /// </summary>
        [JsonProperty("expiry")]
        public long Expiry { get; set; }
    }
}
