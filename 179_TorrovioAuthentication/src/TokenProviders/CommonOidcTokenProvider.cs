/*
 * Signs the user in through a generic OIDC identity provider and trades the result for a Torrovio
 * OAuth2 token. GetTokenAsync first fetches client details from the server's metadata service. It
 * then runs the sign-in through mOidcPkceTokenService and passes the OIDC token to
 * GetTorrovioOAuth2Token, which builds a JWT bearer request and sends it through a provider picked
 * by the resolver. The client details and OIDC token from the last successful sign-in are kept in
 * fields, so RefreshTokenAsync can reuse or refresh them instead of signing in again. IsTokenValid
 * delegates to whichever provider the last exchange used.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Configurations.Models;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.Tokens;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;
using System;
using System.Threading.Tasks;

namespace Torrovio.Authentication.TokenProviders
{
    /// <summary>
    /// Provides token retrieval services for OIDC token flow.
    /// </summary>
    public class CommonOidcTokenProvider : ITokenProvider
    {
        private readonly ILogger mLogger;
        private readonly ITokenProviderResolver mTokenProviderResolver;
        private readonly IRobotManagerIdpMetadataService mIdpMetadataService;
        private readonly IOidcPkceTokenService mOidcPkceTokenService;

        /// <summary>
        /// Set by the most recent exchange and null until one has happened, which makes
        /// IsTokenValid return false.
        /// </summary>
        private ITokenProvider mTorrovioOAuth2TokenProvider;
        /// <summary>
        /// These two fields hold the client details and OIDC token from the last successful
        /// GetTokenAsync. RefreshTokenAsync needs both and falls back to a full sign-in if either
        /// is null.
        /// </summary>
        private ClientDetailsResponseModel mClientDetails;
        private OidcToken mOidcToken;

        /// <summary>
        /// Constructor for CommonIdpTokenProvider class.
        /// </summary>
        public CommonOidcTokenProvider(ILogger logger, ITokenProviderResolver tokenProviderResolver, IRobotManagerIdpMetadataService idpMetadataService, IOidcPkceTokenService oidcPkceTokenService)
        {
            mLogger = logger;
            mTokenProviderResolver = tokenProviderResolver;
            mIdpMetadataService = idpMetadataService;
            mOidcPkceTokenService = oidcPkceTokenService;
        }

        /// <summary>
        /// Gets the token using the provided configuration.
        /// </summary>
        /// <param name="configuration">The authentication configuration.</param>
        /// <returns>The authentication token.</returns>
        public async Task<AuthenticationToken> GetTokenAsync(AuthenticationConfiguration configuration)
        {
            // Any other configuration type throws rather than returning null, unlike the failures
            // further down.
            if (configuration is not IdpConfiguration idpConfig)
            {
                throw new ArgumentException("Configuration must be IdpConfiguration.", nameof(configuration));
            }

            if (string.IsNullOrWhiteSpace(idpConfig.ServerUrl))
            {
                throw new ArgumentException("ServerUrl cannot be null.");
            }

            // A null from the metadata service ends the flow with null. The fields are only
            // overwritten on success, so they keep whatever an earlier sign-in stored.
            var clientDetails = await mIdpMetadataService.GetIdpClientDetails(idpConfig).ConfigureAwait(false);
            if (clientDetails == null)
            {
                return null;
            }
            mClientDetails = clientDetails;

            var oidcToken = await GetOidcToken(idpConfig, mClientDetails).ConfigureAwait(false);
            if (oidcToken == null)
            {
                return null;
            }
            mOidcToken = oidcToken;

            // If the exchange returns null, the new OIDC token stays cached, so the next refresh
            // can retry the exchange without a new sign-in.
            return await GetTorrovioOAuth2Token(idpConfig, mOidcToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the token using the provided configuration and existing token.
        /// </summary>
        /// <param name="configuration">The authentication configuration.</param>
        /// <param name="token">The existing authentication token.</param>
        /// <returns>The refreshed authentication token.</returns>
        public async Task<AuthenticationToken> RefreshTokenAsync(AuthenticationConfiguration configuration, AuthenticationToken token = null)
        {
            if (configuration is not IdpConfiguration idpConfig)
            {
                throw new ArgumentException("Configuration must be IdpConfiguration.", nameof(configuration));
            }

            // Refresh needs a prior sign-in; without one it runs the full flow of GetTokenAsync.
            if (mClientDetails == null || mOidcToken == null)
            {
                mLogger.LogInformation<CommonOidcTokenProvider>("Authentication", "Cannot refresh OIDC token. Need to authenticate first.");
                return await GetTokenAsync(idpConfig).ConfigureAwait(false);
            }

            // Expiry is TokenCreationTime, set when the OidcToken object is constructed, plus
            // ExpiresIn, minus a 60-second margin. With ExpiresIn 3600 the token counts as valid
            // until 3540 seconds after the object was created.
            var isAccessTokenValid = mOidcToken.TokenCreationTime.AddSeconds(mOidcToken.ExpiresIn) is var expirationTime
                && expirationTime.AddSeconds(-60) > DateTime.UtcNow; //Subtract 60 seconds to account for network latency

            // A still-valid OIDC token is reused, but a fresh Torrovio token is still exchanged on
            // every call.
            if (isAccessTokenValid)
            {
                mLogger.LogInformation<CommonOidcTokenProvider>("Authentication", "OIDC access token is still valid. Requesting Torrovio OAuth2 token.");
                return await GetTorrovioOAuth2Token(idpConfig, mOidcToken).ConfigureAwait(false);
            }

            // The refresh authority follows the same rule as sign-in: an explicit
            // IdentityProviderUrl wins, otherwise the issuer URI from the metadata.
            var refreshed = await mOidcPkceTokenService
                .RefreshAsync(!string.IsNullOrWhiteSpace(idpConfig.IdentityProviderUrl) ? idpConfig.IdentityProviderUrl : mClientDetails.IssuerUri, mClientDetails.ClientId, mOidcToken)
                .ConfigureAwait(false);

            // A failed refresh falls back to a full sign-in, which replaces the cached client
            // details and token only if it succeeds.
            if (refreshed == null)
            {
                mLogger.LogError<CommonOidcTokenProvider>("Authentication", "Failed to refresh OIDC token. Will re-authenticate.");
                return await GetTokenAsync(idpConfig).ConfigureAwait(false);
            }

            mOidcToken = refreshed;
            mLogger.LogInformation<CommonOidcTokenProvider>("Authentication", "Successfully refreshed OIDC token.");

            return await GetTorrovioOAuth2Token(idpConfig, mOidcToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates the provided authentication token.
        /// </summary>
        /// <param name="token">The authentication token to validate.</param>
        /// <returns>True if the token is valid, otherwise false.</returns>
        public bool IsTokenValid(AuthenticationToken token)
        {
            // A null token throws even before any exchange. Once a token is given, validation is
            // delegated to the provider resolved by the last exchange, and false is returned while
            // there is none.
            if (token == null) throw new ArgumentNullException(nameof(token));

            if (mTorrovioOAuth2TokenProvider == null)
            {
                return false;
            }
            return mTorrovioOAuth2TokenProvider.IsTokenValid(token);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private async Task<OidcToken> GetOidcToken(IdpConfiguration idpConfig, ClientDetailsResponseModel clientDetails)
        {
            // Prefer explicit configuration before falling back to metadata
            var issuerAuthority = !string.IsNullOrWhiteSpace(idpConfig.IdentityProviderUrl)
                ? idpConfig.IdentityProviderUrl
                : clientDetails.IssuerUri;
            
            // The configured IdentityProviderProxy wins. Otherwise the metadata's IssuerProxyUri
            // is used only if it parses as an absolute URI; a malformed value is logged and
            // dropped, leaving no proxy.
            Uri proxyToUse = null;
            
            if (idpConfig.IdentityProviderProxy != null)
            {
                proxyToUse = idpConfig.IdentityProviderProxy;
            }
            else if (!string.IsNullOrWhiteSpace(clientDetails.IssuerProxyUri))
            {
                if (Uri.TryCreate(clientDetails.IssuerProxyUri, UriKind.Absolute, out var issuerProxy))
                {
                    proxyToUse = issuerProxy;
                }
                else
                {
                    mLogger.LogWarning<CommonOidcTokenProvider>("Authentication","Invalid Issuer Proxy URI from server metadata '" + clientDetails.IssuerProxyUri + "' will be ignored.");
                }
            }
            
            // Build scopes list from space-delimited string
            var scopesList = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrWhiteSpace(clientDetails.Scope))
            {
                // Splitting on single spaces keeps empty entries where spaces repeat, and the
                // check below drops them, so "openid  profile" yields two scopes.
                var parts = clientDetails.Scope.Split(new[] { ' ' }, StringSplitOptions.None);
                foreach (var part in parts)
                {
                    if (!string.IsNullOrWhiteSpace(part)) scopesList.Add(part);
                }
            }
            
            // Compute scopes array once
            var scopes = scopesList.Count > 0 ? scopesList.ToArray() : null;

            // When the metadata gives no usable scope, scopes is null rather than an empty array.
            // Client ID and redirect URI come only from the metadata, while authority, proxy and
            // timeout may come from the configuration.
            var oidcToken = await mOidcPkceTokenService.GetTokenAsync(
                issuerAuthority,
                clientDetails.ClientId,
                clientDetails.RedirectUri,
                scopes,
                proxyToUse,
                idpConfig.TimeoutInSeconds).ConfigureAwait(false);

            if (oidcToken == null)
            {
                mLogger.LogError<CommonOidcTokenProvider>("Authentication", $"Failed to retrieve OIDC token from issuer '{idpConfig.IdentityProviderUrl}'.");
                return null;
            }

            return oidcToken;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private async Task<AuthenticationToken> GetTorrovioOAuth2Token(IdpConfiguration idpConfig, OidcToken token)
        {
            // The Torrovio client ID and secret are read from the OIDC token's AccessTokenClaims.
            // If either is missing or blank, no exchange is attempted and null is returned.
            var poc_client_id = token.AccessTokenClaims.ContainsKey("torrovio_oauth2_client_id") ? token.AccessTokenClaims["torrovio_oauth2_client_id"] : null;
            var poc_client_secret = token.AccessTokenClaims.ContainsKey("torrovio_oauth2_client_secret") ? token.AccessTokenClaims["torrovio_oauth2_client_secret"] : null;

            if (string.IsNullOrWhiteSpace(poc_client_id) || string.IsNullOrWhiteSpace(poc_client_secret))
            {
                mLogger.LogError<CommonOidcTokenProvider>("Authentication", "Missing required claims in OIDC token.");
                return null;
            }

            // The request is a JWT bearer grant: the OIDC access token, turned back into a plain
            // string, is the assertion, and the client credentials come from its claims. Timeout,
            // headers, server URL and server proxy are copied from the caller's configuration, so
            // the exchange goes to the same server.
            var torrovioOauthTokenRequest = new IdpConfiguration
            {  
                ClientId = poc_client_id,
                ClientSecret = poc_client_secret,
                GrantType = "urn:ietf:params:oauth:grant-type:jwt-bearer",
                Assertion = token.AccessToken.ToStringExtension(),
                ProviderType = IdpProvider.TorrovioOAuth2,
                TimeoutInSeconds = idpConfig.TimeoutInSeconds,
                Headers = idpConfig.Headers,
                ServerUrl = idpConfig.ServerUrl,
                ServerProxy = idpConfig.ServerProxy
            };

            mLogger.LogInformation<CommonOidcTokenProvider>("Authentication", $"Requesting Torrovio OAuth2 token using client ID '{torrovioOauthTokenRequest.ClientId}'.");

            // The provider is stored before the call, so IsTokenValid delegates to it even if the
            // exchange then fails.
            mTorrovioOAuth2TokenProvider = mTokenProviderResolver.GetProvider(AuthenticationType.Idp, torrovioOauthTokenRequest);
            var torrovioToken = await mTorrovioOAuth2TokenProvider.GetTokenAsync(torrovioOauthTokenRequest).ConfigureAwait(false);

            return torrovioToken;
        }
    }
}
