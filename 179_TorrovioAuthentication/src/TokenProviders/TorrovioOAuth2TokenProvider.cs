/*
 * Gets an OAuth2 token from a server by posting form-encoded client credentials and an assertion.
 * GetTokenAsync checks the IdpConfiguration, sends the form built by GetFormUrlEncodedContent and
 * deserializes the JSON reply. It then stamps an absolute expiry time on the token, which
 * IsTokenValid later compares with the clock. Refreshing repeats the whole request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.Tokens;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;

namespace Torrovio.Authentication.TokenProviders
{
    /// <summary>
    /// Token provider class for torrovio oauth2.
    /// </summary>
    public class TorrovioOAuth2TokenProvider : ITokenProvider
    {
        #region Members

        /// <summary>
        /// Relative token endpoint path joined to the configured ServerUrl.
        /// </summary>
        protected internal const string TORROVIO_OAUTH2_PATH = "/PRRestService/oauth2/v1/token";

        private readonly ILogger mLogger;
        private readonly IHttpClientFactory mHttpClientFactory;
        private readonly ISerializerService mSerializerService;

        #endregion

        #region Constructor

        public TorrovioOAuth2TokenProvider(ILogger logger, IHttpClientFactory httpClientFactory, ISerializerService serializerService)
        {
            mLogger = logger;
            mHttpClientFactory = httpClientFactory;
            mSerializerService = serializerService;
        }

        #endregion

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public async Task<AuthenticationToken> GetTokenAsync(AuthenticationConfiguration configuration)
        {
            if (configuration is not IdpConfiguration idp)
            {
                throw new ArgumentException("Configuration must be IdpConfiguration.", nameof(configuration));
            }

            // All five form fields must be non-blank before any request is made.
            if (String.IsNullOrWhiteSpace(idp.ServerUrl))
            {
                throw new ArgumentException("ServerUrl cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(idp.ClientId))
            {
                throw new ArgumentException("ClientId cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(idp.ClientSecret))
            {
                throw new ArgumentException("ClientSecret cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(idp.GrantType))
            {
                throw new ArgumentException("GrantType cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(idp.Assertion))
            {
                throw new ArgumentException("Assertion cannot be null.");
            }

            using HttpClient client = mHttpClientFactory.CreateHttpClient(idp.TimeoutInSeconds, idp.ServerProxy);
            // Asks for a JSON reply and turns off Expect: 100-continue, so the form body goes with
            // the first request instead of waiting for the server to confirm.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.ExpectContinue = false;

            // Configuration headers are added without validation; a rejected header is skipped,
            // because the returned flag is ignored.
            foreach (KeyValuePair<string, string> header in idp.Headers)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }

            string url = idp.ServerUrl.UrlCombine(TORROVIO_OAUTH2_PATH);
            FormUrlEncodedContent content = GetFormUrlEncodedContent(idp);
            HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false);
            // The clock is read as soon as the response arrives, before logging and reading the
            // body, so expiry counts from receipt rather than from the end of the method.
            DateTime responseTime = DateTime.UtcNow;
            await mHttpClientFactory.LogHttpResponse(response).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // Non-success gives null, which AuthenticationService.AuthenticateAsync turns into
                // an exception and its RefreshTokenAsync into a null result.
                return null;
            }

            string responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string data = responseJson;
            TorrovioOAuth2Token token = mSerializerService.Deserialize<TorrovioOAuth2Token>(data);
            if (token == null)
            {
                mLogger.LogError<TorrovioOAuth2TokenProvider>(nameof(Authentication), "Failed to deserialize authentication token.");
                return null;
            }

            // ExpiresIn is a number of seconds: with ExpiresIn 3600 and a response at 12:00:00
            // UTC, ExpirationTime becomes 13:00:00 UTC.
            token.ExpirationTime = responseTime.AddSeconds(token.ExpiresIn);

            return token;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public async Task<AuthenticationToken> RefreshTokenAsync(AuthenticationConfiguration configuration, AuthenticationToken token = null)
        {
            // The previous token is not used; a refresh posts the same credentials again.
            AuthenticationToken rToken = await GetTokenAsync(configuration).ConfigureAwait(false);
            return rToken;
        }

        /// <inheritdoc/>
        public bool IsTokenValid(AuthenticationToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (token is not TorrovioOAuth2Token torrovioOAuth2Token)
            {
                throw new ArgumentException("Token must be of type 'TorrovioOAuth2Token'.", nameof(token));
            }

            // A token with no access token or no expiry time, such as one not stamped by
            // GetTokenAsync, counts as invalid.
            if (torrovioOAuth2Token.AccessToken.IsNullOrEmpty() || !torrovioOAuth2Token.ExpirationTime.HasValue)
            {
                return false;
            }

            // Tokens expire 60 seconds early: with ExpirationTime 13:00:00 UTC, this returns true
            // until 12:59:00 UTC and false from then on.
            return DateTime.UtcNow < torrovioOAuth2Token.ExpirationTime.Value.AddSeconds(-60);
        }

        /// <summary>
        /// Url encodes the content.
        /// </summary>
        /// <param name="config">Authentication configuration</param>
        /// <returns><see cref="FormUrlEncodedContent"/></returns>
        protected internal FormUrlEncodedContent GetFormUrlEncodedContent(IdpConfiguration config)
        {
            // These are the field names the form body sends; the values come straight from the
            // configuration, and FormUrlEncodedContent percent-encodes them.
            Dictionary<string, string> httpContent = new()
            {
                { "client_id", config.ClientId },
                { "client_secret", config.ClientSecret },
                { "grant_type", config.GrantType },
                { "assertion", config.Assertion }
            };
            return new FormUrlEncodedContent(httpContent);
        }
    }
}
