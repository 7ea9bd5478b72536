/*
 * Gets an authentication token through a provider chosen by the token provider resolver, and keeps
 * the provider, configuration, type and token between calls. AuthenticateAsync must succeed first.
 * Until then, RefreshTokenAsync returns null and IsTokenValid returns false, because both reuse
 * the stored provider.
 */
using System;
using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Tokens;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Authentication service implementation.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        #region Members

        private readonly ITokenProviderResolver mTokenProviderResolver;
        private readonly ILogger mLogger;
        /// <summary>
        /// Set by AuthenticateAsync and reused by refresh and validity checks; null until the first
        /// authentication.
        /// </summary>
        private ITokenProvider mTokenProvider;

        #endregion

        #region Constructor

        public AuthenticationService(ILogger logger, ITokenProviderResolver tokenProviderResolver)
        {
            mLogger = logger;
            mTokenProviderResolver = tokenProviderResolver;
        }

        #endregion

        /// <inheritdoc/>
        public AuthenticationConfiguration Configuration { get; private set; }

        /// <inheritdoc/>
        public AuthenticationType? AuthenticationType { get; private set; }

        /// <inheritdoc/>
        public AuthenticationOptions AuthenticationOptions { get; private set; }

        /// <inheritdoc/>
        public async Task<AuthenticationOptions> AuthenticateAsync(AuthenticationType authenticationType, AuthenticationConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Cleared before the provider call, so a failed authentication leaves no options,
            // configuration or type from an earlier success.
            AuthenticationOptions = null;
            Configuration = null;
            AuthenticationType = null;
            mLogger.LogInformation<AuthenticationService>(nameof(Authentication), $"Resolving token provider for '{authenticationType}'.");
            mTokenProvider = mTokenProviderResolver.GetProvider(authenticationType, config);
            mLogger.LogInformation<AuthenticationService>(nameof(Authentication), $"Requesting new token using '{authenticationType}'.");
            AuthenticationToken token = await mTokenProvider.GetTokenAsync(config).ConfigureAwait(false);
            if (token == null)
            {
                mLogger.LogError<AuthenticationService>(nameof(Authentication), "Failed to get token. Token is Null.");
                // Here a missing token is an exception; in RefreshTokenAsync it is a null result.
                throw new ApplicationException($"Failed to acquire authentication token using {authenticationType} authentication.");
            }

            mLogger.LogInformation<AuthenticationService>(nameof(Authentication), $"Authentication token issued at '{DateTimeOffset.Now}'.");
            // The three properties are set together, and only after a token arrives.
            AuthenticationType = authenticationType;
            Configuration = config;
            AuthenticationOptions = new AuthenticationOptions(token);
            return AuthenticationOptions;
        }

        /// <inheritdoc/>
        public async Task<AuthenticationOptions> RefreshTokenAsync()
        {
            if (mTokenProvider == null)
            {
                mLogger.LogInformation<AuthenticationService>(nameof(Authentication), "Cannot refresh authentication token. Need to authenticate.");
                return null;
            }

            mLogger.LogInformation<AuthenticationService>(nameof(Authentication), "Refreshing authentication token.");
            // Passes the configuration and token kept from the last authentication;
            // RobotManagerTokenProvider, for one, ignores the old token and requests a fresh one.
            AuthenticationToken token = await mTokenProvider.RefreshTokenAsync(Configuration, AuthenticationOptions?.Token).ConfigureAwait(false);
            if (token == null)
            {
                mLogger.LogError<AuthenticationService>(nameof(Authentication), "Failed to get token. Token is Null.");
                // A failed refresh returns null and keeps the previous options, configuration and
                // type.
                return null;
            }

            mLogger.LogInformation<AuthenticationService>(nameof(Authentication), $"Token refreshed at '{DateTimeOffset.Now}'.");
            AuthenticationOptions = new AuthenticationOptions(token);
            return AuthenticationOptions;
        }

        /// <inheritdoc/>
        public bool IsTokenValid()
        {
            // False until a successful authentication; after that the provider decides, so expiry
            // rules differ per provider.
            if (AuthenticationOptions?.Token == null || mTokenProvider == null)
            {
                return false;
            }

            return mTokenProvider.IsTokenValid(AuthenticationOptions.Token);
        }
    }
}
