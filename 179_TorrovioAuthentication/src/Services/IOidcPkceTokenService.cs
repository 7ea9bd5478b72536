using System;
using System.Threading.Tasks;
using Torrovio.Authentication.Tokens;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// OIDC authorization code flow with PKCE, signed in through the system browser.
    /// </summary>
    public interface IOidcPkceTokenService
    {
        /// <summary>
        /// Signs in at the authority; null when the sign-in fails or times out.
        /// </summary>
        Task<OidcToken> GetTokenAsync(string authority, string clientId, string redirectUri, string[] scopes, Uri proxy, int? timeoutInSeconds);

        /// <summary>
        /// Redeems the token's refresh token; null when it fails.
        /// </summary>
        Task<OidcToken> RefreshAsync(string authority, string clientId, OidcToken token);
    }
}
