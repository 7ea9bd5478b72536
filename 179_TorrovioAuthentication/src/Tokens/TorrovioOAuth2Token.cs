using Newtonsoft.Json;
using Torrovio.Authentication.Utils;
using System;
using System.Security;

namespace Torrovio.Authentication.Tokens
{
    /// <summary>
    /// TORROVIO Oauth2 token
    /// </summary>
    public class TorrovioOAuth2Token : AuthenticationToken
    {
        /// <summary>
        /// Access token to be used against Torrovio CDH
        /// </summary>
        [JsonProperty("access_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString AccessToken { get; set; }

        /// <summary>
        /// Refresh token to be used to refresh the access token
        /// </summary>
        [JsonProperty("refresh_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString RefreshToken { get; set; }

        /// <summary>
        /// Token type
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Expiry time of the token (in seconds)
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// The absolute expiry time of the token
        /// </summary>
        [JsonIgnore]
        public DateTime? ExpirationTime { get; set; }
    }
}
