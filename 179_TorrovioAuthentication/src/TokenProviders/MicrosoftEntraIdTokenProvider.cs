/*
 * Signs the user in to Microsoft Entra ID with MSAL and the Windows broker, then trades the Entra
 * access token for a Torrovio OAuth2 token. GetTokenAsync fetches client and tenant details from
 * the metadata service. GetOidcToken gets a token silently or, when MSAL needs the user, through
 * an interactive prompt owned by the caller's window. GetTorrovioOAuth2Token then reads client
 * credentials from the JWT's claims and sends a JWT bearer request through a provider picked by
 * the resolver. The MSAL client, its options and the last AuthenticationResult are kept in fields,
 * so later calls reuse MSAL's account cache and RefreshTokenAsync can skip sign-in while the Entra
 * token is still valid.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Configurations.Models;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.Tokens;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Authentication.TokenProviders
{
    /// <summary>
    /// Provides token retrieval services for Microsoft Entra ID.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class MicrosoftEntraIdTokenProvider : ITokenProvider
    {
        private readonly ILogger mLogger;
        private readonly ITokenProviderResolver mTokenProviderResolver;
        private readonly IRobotManagerIdpMetadataService mIdpMetadataService;

        /// <summary>
        /// Set by the most recent exchange and null until one has happened, which makes
        /// IsTokenValid return false.
        /// </summary>
        private ITokenProvider mTorrovioOAuth2TokenProvider;
        /// <summary>
        /// Kept across calls so MSAL's in-memory account and token cache survives; GetOidcToken
        /// rebuilds it only when the client ID or tenant ID changes.
        /// </summary>
        private IPublicClientApplication mPublicClientApp;
        private PublicClientApplicationOptions mAppOptions;
        /// <summary>
        /// Holds the last successful Entra result and is set only on success. RefreshTokenAsync
        /// reads its ExpiresOn.
        /// </summary>
        private AuthenticationResult mAuthenticationResult;

        /// <summary>
        /// Construtor of MicrosoftEntraIdTokenProvider class.
        /// </summary>
        public MicrosoftEntraIdTokenProvider(ILogger logger, ITokenProviderResolver tokenProviderResolver, IRobotManagerIdpMetadataService idpMetadataService)
        {
            mLogger = logger;
            mIdpMetadataService = idpMetadataService;
            mTokenProviderResolver = tokenProviderResolver;
        }

        /// <summary>
        /// Gets the token using the provided configuration.
        /// </summary>
        /// <param name="configuration">The authentication configuration.</param>
        /// <returns>The authentication token.</returns>
        public async Task<AuthenticationToken> GetTokenAsync(AuthenticationConfiguration configuration)
        {
            // Any other configuration type throws rather than returning null.
            if (configuration is not IdpConfiguration entraIdConfig)
            {
                throw new ArgumentException("Configuration must be IdpConfiguration.", nameof(configuration));
            }

            if (string.IsNullOrWhiteSpace(entraIdConfig.ServerUrl))
            {
                throw new ArgumentException("ServerUrl cannot be null.");
            }

            // A null from the metadata service, or a failed acquisition below, returns null and
            // leaves the previously cached result in place.
            var clientDetails = await mIdpMetadataService.GetIdpClientDetails(entraIdConfig).ConfigureAwait(false);
            if (clientDetails == null)
            {
                return null;
            }

            // ParentWindowHandle must be non-zero, or GetOidcToken throws. That exception, like
            // the one for an empty ClientId, is not caught and reaches the caller.
            var result = await GetOidcToken(clientDetails, entraIdConfig.ParentWindowHandle).ConfigureAwait(false);
            if (result == null)
            {
                return null;
            }
            mAuthenticationResult = result;

            return await GetTorrovioOAuth2Token(result, entraIdConfig).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the token using the provided configuration and existing token.
        /// </summary>
        /// <param name="configuration">The authentication configuration.</param>
        /// <param name="token">The existing authentication token.</param>
        /// <returns>The refreshed authentication token.</returns>
        public async Task<AuthenticationToken> RefreshTokenAsync(AuthenticationConfiguration configuration, AuthenticationToken token = null)
        {
            if (configuration is not IdpConfiguration entraIdConfig)
            {
                throw new ArgumentException("Configuration must be IdpConfiguration.", nameof(configuration));
            }

            // The cached result is reused while its ExpiresOn lies more than 60 seconds ahead: for
            // ExpiresOn 10:00:00 UTC it is reused until 09:59:00. Otherwise, or when no result is
            // cached, the full GetTokenAsync runs, and that tries MSAL's silent acquisition before
            // prompting.
            if (mAuthenticationResult != null)
            {
                var isAccessTokenValid = mAuthenticationResult.ExpiresOn.UtcDateTime.AddSeconds(-60) > DateTimeOffset.UtcNow; //Subtract 60 seconds to account for network latency
                if (isAccessTokenValid)
                {
                    return await GetTorrovioOAuth2Token(mAuthenticationResult, entraIdConfig).ConfigureAwait(false);
                }
            }
            return await GetTokenAsync(entraIdConfig).ConfigureAwait(false);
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

        private async Task<AuthenticationResult> GetOidcToken(ClientDetailsResponseModel clientDetails, IntPtr parentWindowHandle)
        {
            // Both checks throw before the try block below, so they are not turned into a logged
            // null the way MSAL errors are.
            if (string.IsNullOrWhiteSpace(clientDetails.ClientId))
            {
                throw new ApplicationException("ClientId value received is null or empty.");
            }

            if (parentWindowHandle == IntPtr.Zero)
            {
                throw new ApplicationException("A parent window handle is required for interactive authentication.");
            }

            var appOptions = new PublicClientApplicationOptions
            {
                ClientId = clientDetails.ClientId,
                TenantId = clientDetails.TenantId,
            };
            var scopes = new List<string>();
            // A missing scope is a failure here and returns null, whereas the generic OIDC
            // provider would send no scopes. Empty parts from repeated spaces are skipped.
            if (string.IsNullOrWhiteSpace(clientDetails.Scope))
            {
                mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", "No scope value received from server.");
                return null;
            }
            var scopeArray = clientDetails.Scope.Split(new[] { ' ' }, StringSplitOptions.None);
            foreach (var scope in scopeArray)
            {
                if (!string.IsNullOrWhiteSpace(scope))
                {
                    scopes.Add(scope);
                }
            }

            try
            {
                // The MSAL client is built on first use or when the client or tenant ID differs
                // from the last build; otherwise it is reused, keeping its cached accounts so the
                // silent path below can succeed. It uses the default redirect URI and the Windows
                // broker, with operating-system accounts listed.
                if (mPublicClientApp == null ||
                    mAppOptions?.ClientId != appOptions.ClientId ||
                    mAppOptions?.TenantId != appOptions.TenantId)
                {
                    mAppOptions = appOptions;
                    mPublicClientApp = PublicClientApplicationBuilder.CreateWithApplicationOptions(mAppOptions)
                        .WithDefaultRedirectUri()
                        .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows) { ListOperatingSystemAccounts = true })
                        .Build();
                }

                AuthenticationResult result = null;
                try
                {
                    var existingAccounts = await mPublicClientApp.GetAccountsAsync().ConfigureAwait(false);
                    // Silent acquisition tries the first cached account, or the signed-in Windows
                    // account through the broker when none is cached.
                    var account = existingAccounts.FirstOrDefault() ?? PublicClientApplication.OperatingSystemAccount;
                    result = await mPublicClientApp.AcquireTokenSilent(scopes, account)
                        .ExecuteAsync()
                        .ConfigureAwait(false);
                }
                catch (MsalUiRequiredException)
                {
                    try
                    {
                        // MsalUiRequiredException means the silent path needs the user. The
                        // interactive prompt is parented to the caller's window and always asks
                        // for an account to be picked. It is cancelled after two minutes, which is
                        // logged and returns null.
                        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                        result = await mPublicClientApp.AcquireTokenInteractive(scopes)
                            .WithParentActivityOrWindow(parentWindowHandle)
                            .WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync(cts.Token)
                            .ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", $"Browser login process timeout. The authentication flow was not completed within {2} minutes.");
                        return null;
                    }
                }
                if (result == null)
                {
                    mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", "Failed to acquire OIDC token.");
                    return null;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any other failure, including MSAL errors from either path, is logged and turned
                // into null. An AggregateException is unwrapped to its first inner exception so
                // that an MSAL error code can still be logged.
                if (ex is AggregateException ae)
                {
                    ex = ae.InnerException;
                }

                if (ex is MsalException msalEx)
                {
                    mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", $"Error acquiring OIDC token: {msalEx.ErrorCode} - {msalEx.Message}");
                }
                else
                {
                    mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", $"Error acquiring OIDC token: {ex?.Message}");
                }

                return null;
            }
        }

        private async Task<AuthenticationToken> GetTorrovioOAuth2Token(AuthenticationResult result, IdpConfiguration entraIdConfig)
        {
            // The access token must parse as a JWT, because the Torrovio client ID and secret are
            // read from the claims in its payload. If either claim is missing, null is returned
            // without an exchange.
            var tokenHandler = new JwtSecurityTokenHandler();

            if (string.IsNullOrWhiteSpace(result.AccessToken) || !tokenHandler.CanReadToken(result.AccessToken))
            {
                mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", "Access token is missing or is not a readable JWT.");
                return null;
            }

            var jwtToken = tokenHandler.ReadJwtToken(result.AccessToken);

            var poc_client_id = jwtToken.Claims.FirstOrDefault(c => c.Type == "torrovio_oauth2_client_id")?.Value;
            var poc_client_secret = jwtToken.Claims.FirstOrDefault(c => c.Type == "torrovio_oauth2_client_secret")?.Value;

            if (string.IsNullOrWhiteSpace(poc_client_id) || string.IsNullOrWhiteSpace(poc_client_secret))
            {
                mLogger.LogError<MicrosoftEntraIdTokenProvider>("Authentication", "Missing required claims in OIDC token.");
                return null;
            }

            // This is a JWT bearer grant with the raw Entra access token as the assertion.
            // Timeout, headers, server URL and server proxy come from the caller's configuration.
            var torrovioOauthTokenRequest = new IdpConfiguration
            {
                ClientId = poc_client_id,
                ClientSecret = poc_client_secret,
                GrantType = "urn:ietf:params:oauth:grant-type:jwt-bearer",
                Assertion = result.AccessToken,
                ProviderType = IdpProvider.TorrovioOAuth2,
                TimeoutInSeconds = entraIdConfig.TimeoutInSeconds,
                Headers = entraIdConfig.Headers,
                ServerUrl = entraIdConfig.ServerUrl,
                ServerProxy = entraIdConfig.ServerProxy
            };

            // The provider is stored before the call, so IsTokenValid delegates to it even if the
            // exchange then fails or returns null.
            mTorrovioOAuth2TokenProvider = mTokenProviderResolver.GetProvider(AuthenticationType.Idp, torrovioOauthTokenRequest);
            var torrovioToken = await mTorrovioOAuth2TokenProvider.GetTokenAsync(torrovioOauthTokenRequest).ConfigureAwait(false);

            return torrovioToken;
        }
    }
}
