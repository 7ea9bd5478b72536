using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.Tokens;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// OIDC authorization code flow with PKCE (RFC 7636). The endpoints come from the authority's
    /// discovery document; the browser returns the code to a listener on the redirect URI.
    /// </summary>
    public class OidcPkceTokenService : IOidcPkceTokenService
    {
        private const string DISCOVERY_PATH = "/.well-known/openid-configuration";
        private const int DEFAULT_SIGN_IN_TIMEOUT_SECS = 120;

        private readonly ILogger mLogger;
        private readonly IHttpClientFactory mHttpClientFactory;

        public OidcPkceTokenService(ILogger logger, IHttpClientFactory httpClientFactory)
        {
            mLogger = logger;
            mHttpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Opens the sign-in page; the system browser by default.
        /// </summary>
        protected internal Action<string> OpenBrowser { get; set; } = url => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <inheritdoc/>
        public async Task<OidcToken> GetTokenAsync(string authority, string clientId, string redirectUri, string[] scopes, Uri proxy, int? timeoutInSeconds)
        {
            if (string.IsNullOrWhiteSpace(authority)) throw new ArgumentNullException(nameof(authority));
            if (string.IsNullOrWhiteSpace(clientId)) throw new ArgumentNullException(nameof(clientId));
            if (string.IsNullOrWhiteSpace(redirectUri)) throw new ArgumentNullException(nameof(redirectUri));

            try
            {
                using HttpClient client = mHttpClientFactory.CreateHttpClient(timeoutInSeconds, proxy);
                JObject discovery = await GetDiscoveryAsync(client, authority).ConfigureAwait(false);
                if (discovery == null)
                {
                    return null;
                }

                string verifier = Base64Url(RandomBytes(32));
                string challenge;
                using (var sha = SHA256.Create())
                {
                    challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
                }
                string state = Base64Url(RandomBytes(16));
                string scope = string.Join(" ", scopes ?? new[] { "openid" });

                string authorizeUrl = (string)discovery["authorization_endpoint"]
                    + "?response_type=code"
                    + "&client_id=" + Uri.EscapeDataString(clientId)
                    + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                    + "&scope=" + Uri.EscapeDataString(scope)
                    + "&state=" + state
                    + "&code_challenge=" + challenge
                    + "&code_challenge_method=S256";

                string code = await ReceiveCodeAsync(authorizeUrl, redirectUri, state, timeoutInSeconds ?? DEFAULT_SIGN_IN_TIMEOUT_SECS).ConfigureAwait(false);
                if (code == null)
                {
                    return null;
                }

                var form = new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" },
                    { "code", code },
                    { "redirect_uri", redirectUri },
                    { "client_id", clientId },
                    { "code_verifier", verifier }
                };
                return await RequestTokenAsync(client, (string)discovery["token_endpoint"], form, null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                mLogger.LogError<OidcPkceTokenService>(nameof(Authentication), ex, $"OIDC sign-in at '{authority}' failed.");
                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<OidcToken> RefreshAsync(string authority, string clientId, OidcToken token)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));
            if (token.RefreshToken.IsNullOrEmpty())
            {
                mLogger.LogInformation<OidcPkceTokenService>(nameof(Authentication), "OIDC token has no refresh token.");
                return null;
            }

            try
            {
                using HttpClient client = mHttpClientFactory.CreateHttpClient(null, null);
                JObject discovery = await GetDiscoveryAsync(client, authority).ConfigureAwait(false);
                if (discovery == null)
                {
                    return null;
                }

                var form = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", token.RefreshToken.ToStringExtension() },
                    { "client_id", clientId }
                };
                return await RequestTokenAsync(client, (string)discovery["token_endpoint"], form, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                mLogger.LogError<OidcPkceTokenService>(nameof(Authentication), ex, $"OIDC token refresh at '{authority}' failed.");
                return null;
            }
        }

        private async Task<JObject> GetDiscoveryAsync(HttpClient client, string authority)
        {
            HttpResponseMessage response = await client.GetAsync(authority.UrlCombine(DISCOVERY_PATH)).ConfigureAwait(false);
            await mHttpClientFactory.LogHttpResponse(response).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// Opens the sign-in page and waits on the redirect URI for the code; null on error, a
        /// state mismatch or timeout.
        /// </summary>
        private async Task<string> ReceiveCodeAsync(string authorizeUrl, string redirectUri, string state, int timeoutSecs)
        {
            string prefix = redirectUri.EndsWith("/") ? redirectUri : redirectUri + "/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();

            OpenBrowser(authorizeUrl);

            Task<HttpListenerContext> contextTask = listener.GetContextAsync();
            if (await Task.WhenAny(contextTask, Task.Delay(TimeSpan.FromSeconds(timeoutSecs))).ConfigureAwait(false) != contextTask)
            {
                mLogger.LogError<OidcPkceTokenService>(nameof(Authentication), $"Browser login process timeout. The authentication flow was not completed within {timeoutSecs} seconds.");
                return null;
            }

            HttpListenerContext context = contextTask.Result;
            string code = context.Request.QueryString["code"];
            string error = context.Request.QueryString["error"];
            bool stateMatches = context.Request.QueryString["state"] == state;

            byte[] page = Encoding.UTF8.GetBytes("<html><body>Sign-in " + (code != null && stateMatches ? "complete" : "failed") + ". You can close this window.</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.ContentLength64 = page.Length;
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();

            if (!string.IsNullOrEmpty(error) || code == null || !stateMatches)
            {
                mLogger.LogError<OidcPkceTokenService>(nameof(Authentication), $"Authorization failed. Error: '{error}', state matches: '{stateMatches}'.");
                return null;
            }

            return code;
        }

        private async Task<OidcToken> RequestTokenAsync(HttpClient client, string tokenEndpoint, Dictionary<string, string> form, OidcToken previous)
        {
            HttpResponseMessage response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form)).ConfigureAwait(false);
            await mHttpClientFactory.LogHttpResponse(response).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var token = JsonConvert.DeserializeObject<OidcToken>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            if (token == null || token.AccessToken.IsNullOrEmpty())
            {
                mLogger.LogError<OidcPkceTokenService>(nameof(Authentication), "Token response holds no access token.");
                return null;
            }

            // A refresh response may leave out the refresh and ID tokens: the earlier ones stay valid.
            token.RefreshToken ??= previous?.RefreshToken;
            token.IdToken ??= previous?.IdToken;
            ReadClaims(token.IdToken, token.IdTokenClaims);
            ReadClaims(token.AccessToken, token.AccessTokenClaims);
            return token;
        }

        /// <summary>
        /// Copies the claims of a JWT; a token that is not a JWT (an opaque access token) gives none.
        /// </summary>
        private static void ReadClaims(System.Security.SecureString token, Dictionary<string, string> claims)
        {
            string jwt = token.ToStringExtension();
            var handler = new JwtSecurityTokenHandler();
            if (string.IsNullOrEmpty(jwt) || !handler.CanReadToken(jwt))
            {
                return;
            }

            foreach (var claim in handler.ReadJwtToken(jwt).Claims)
            {
                claims[claim.Type] = claim.Value;
            }
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
