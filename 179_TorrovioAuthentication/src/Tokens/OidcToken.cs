using Newtonsoft.Json;
using Torrovio.Authentication.Utils;
using System;
using System.Collections.Generic;
using System.Security;

namespace Torrovio.Authentication.Tokens
{
    /// <summary>
    /// Represents an OIDC token.
    /// </summary>
    public class OidcToken : AuthenticationToken
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        [JsonProperty("access_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        [JsonProperty("refresh_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public override SecureString RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the id token.
        /// </summary>
        [JsonProperty("id_token")]
        [JsonConverter(typeof(SecureStringJsonConverter))]
        public SecureString IdToken { get; set; }

        /// <summary>
        /// Gets or sets the expiry time for the token.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// When the token object was issued.
        /// </summary>
        public DateTime TokenCreationTime { get; } = DateTime.UtcNow;

        /// <summary>
        /// Dictionary to store claims from the Id token.
        /// </summary>
        public Dictionary<string, string> IdTokenClaims { get; } = [];
        
        /// <summary>
        /// Dictionary to store claims from the Access token.
        /// </summary>
        public Dictionary<string, string> AccessTokenClaims { get; } = [];
    }
}
