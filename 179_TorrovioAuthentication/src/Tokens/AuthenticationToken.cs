using System.Security;

namespace Torrovio.Authentication.Tokens
{
    /// <summary>
    /// Base class for authentication tokens.
    /// </summary>
    public abstract class AuthenticationToken
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public abstract SecureString AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        public abstract SecureString RefreshToken { get; set; }
    }
}
