/*
 * Turns a stored configuration for an authentication type and operator type into
 * AuthenticationOptions, and caches the latest result. SetConfiguration fills the lookup.
 * GetAuthenticationTokenAsync reads it and builds Basic and Kerberos options locally, but hands
 * Idp to the shared IAuthenticationService, which keeps the provider and token. IsTokenExpired and
 * RefreshTokenAsync then read that service's last authentication type, so a token must have been
 * obtained first. Failures in the token getters end in a logged null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Tokens;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Authentication options service implementation.
    /// </summary>
    public class AuthenticationOptionsService : IAuthenticationOptionsService
    {
        private readonly IAuthenticationService mAuthenticationService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Keyed by the pair, so one authentication type can hold a different configuration for
        /// each operator type.
        /// </summary>
        private readonly Dictionary<(AuthenticationType authenticationType, OperatorType operatorType), AuthenticationConfiguration> mConfigurations = new();

        /// <inheritdoc/>
        public AuthenticationOptions AuthenticationOptions { get; private set; }

        /// <inheritdoc/>
        public AuthenticationConfiguration AuthenticationConfiguration { get; private set; }

        public AuthenticationOptionsService(ILogger logger, IAuthenticationService authenticationService)
        {
            mLogger = logger;
            mAuthenticationService = authenticationService;
        }

        /// <inheritdoc/>
        public void SetConfiguration(AuthenticationType authenticationType, OperatorType operatorType, AuthenticationConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // Indexer assignment adds or overwrites, so setting the same pair twice keeps only the
            // last config.
            mConfigurations[(authenticationType, operatorType)] = config;
        }

        /// <inheritdoc/>
        public bool TryGetConfiguration(AuthenticationType authenticationType, OperatorType operatorType, out AuthenticationConfiguration configuration)
        {
            return mConfigurations.TryGetValue((authenticationType, operatorType), out configuration);
        }

        /// <inheritdoc/>
        public async Task<AuthenticationOptions> GetAuthenticationTokenAsync(AuthenticationType authenticationType, OperatorType operatorType)
        {
            try
            {
                // Cleared first, so a failed attempt leaves both properties null instead of
                // holding the previous result.
                AuthenticationOptions = null;
                AuthenticationConfiguration = null;

                if (!TryGetConfiguration(authenticationType, operatorType, out AuthenticationConfiguration config))
                {
                    throw new ApplicationException($"Could not find valid configuration for authentication type '{authenticationType}'.");
                }

                // Each builder throws ApplicationException for a config of the wrong class or
                // missing fields; the catch below turns that, and the NotSupportedException for
                // any other type, into a logged null.
                AuthenticationOptions options = authenticationType switch
                {
                    AuthenticationType.Basic => GetBasicAuthenticationOptions(config),
                    AuthenticationType.Kerberos => GetKerberosAuthenticationOptions(config),
                    AuthenticationType.Idp => await GetIdpAuthenticationOptions(config).ConfigureAwait(false),
                    _ => throw new NotSupportedException($"Authentication type {authenticationType} is not supported."),
                };

                // Both properties are set together, so they either describe the last success or
                // both stay null.
                if (options != null)
                {
                    AuthenticationOptions = options;
                    AuthenticationConfiguration = config;
                }

                return options;
            }
            catch (Exception e)
            {
                // Any exception from lookup, building or the Idp call ends here, so callers must
                // test for null and never see the exception.
                mLogger.LogError<AuthenticationOptionsService>(nameof(Authentication), e, "Failed to authenticate.");
                return null;
            }
        }

        /// <inheritdoc/>
        public AuthenticationOptions GetAuthenticationToken(AuthenticationType authenticationType, OperatorType operatorType)
        {
            // Blocks on the async version; because that method catches its own exceptions, this
            // returns null on failure instead of throwing.
            return GetAuthenticationTokenAsync(authenticationType, operatorType).Result;
        }

        /// <inheritdoc/>
        public bool IsTokenExpired()
        {
            // Basic and Kerberos never count as expired. Any other value asks the service. This
            // includes null, when the service has not authenticated yet. The service's
            // IsTokenValid returns false without a token, so the result is true.
            return mAuthenticationService.AuthenticationType switch
            {
                AuthenticationType.Basic or AuthenticationType.Kerberos => false,
                _ => !mAuthenticationService.IsTokenValid(),
            };
        }

        /// <inheritdoc/>
        public async Task<AuthenticationOptions> RefreshTokenAsync()
        {
            AuthenticationOptions tokenOptions = null;
            // This is the authentication service's type, which only the Idp branch of
            // GetAuthenticationTokenAsync sets; Basic and Kerberos options built here leave it
            // unchanged.
            switch (mAuthenticationService.AuthenticationType)
            {
                case AuthenticationType.Basic or AuthenticationType.Kerberos:
                    // Nothing to renew: the cached options are returned as they are.
                    tokenOptions = AuthenticationOptions;
                    break;

                case AuthenticationType.Idp:
                    // Yields null when no provider has been resolved yet or the provider returns
                    // no token.
                    tokenOptions = await mAuthenticationService.RefreshTokenAsync().ConfigureAwait(false);
                    break;

                // Reached when the service has no type yet, leaving the result null.
                default:
                    break;
            }

            // A null result leaves the cached options untouched, so the last good options stay
            // readable after a failed refresh.
            if (tokenOptions != null)
            {
                AuthenticationOptions = tokenOptions;
            }

            return tokenOptions;
        }

        /// <inheritdoc/>
        public AuthenticationOptions RefreshToken()
        {
            // Unlike GetAuthenticationToken, exceptions from the Idp refresh are not caught in the
            // async method, so they surface here wrapped in an AggregateException.
            return RefreshTokenAsync().Result;
        }

        /// <summary>
        /// Get basic authentication options.
        /// </summary>
        /// <param name="config"><see cref="AuthenticationConfiguration"/></param>
        /// <returns><see cref="AuthenticationOptions"/>.</returns>
        private AuthenticationOptions GetBasicAuthenticationOptions(AuthenticationConfiguration config)
        {
            if (config is not BasicConfiguration basic)
            {
                throw new ApplicationException($"Configuration for authentication type '{AuthenticationType.Basic}' is not of type '{nameof(BasicConfiguration)}'.");
            }

            // Basic needs both a user name and a password, and the options carry them as given.
            if (basic.UserName.IsNullOrEmpty())
            {
                throw new ApplicationException($"'{nameof(basic.UserName)}' cannot be empty for authentication type '{AuthenticationType.Basic}' .");
            }

            if (basic.Password.IsNullOrEmpty())
            {
                throw new ApplicationException($"'{nameof(basic.Password)}' cannot be empty for authentication type '{AuthenticationType.Basic}' .");
            }

            return new AuthenticationOptions(basic.UserName, basic.Password);
        }

        /// <summary>
        /// Get Kerberos authentication options.
        /// </summary>
        /// <param name="config"><see cref="AuthenticationConfiguration"/></param>
        /// <returns><see cref="AuthenticationOptions"/>.</returns>
        private AuthenticationOptions GetKerberosAuthenticationOptions(AuthenticationConfiguration config)
        {
            // Kerberos reuses BasicConfiguration but needs only the user name; any password in it
            // is ignored.
            if (config is not BasicConfiguration basic)
            {
                throw new ApplicationException($"Configuration for authentication type '{AuthenticationType.Kerberos}' is not of type '{nameof(BasicConfiguration)}'.");
            }

            if (basic.UserName.IsNullOrEmpty())
            {
                throw new ApplicationException($"'{nameof(basic.UserName)}' cannot be empty for authentication type '{AuthenticationType.Kerberos}' .");
            }

            // The cast selects the constructor overload whose second parameter is a SecureString,
            // passing no password.
            return new AuthenticationOptions(basic.UserName, (SecureString)null);
        }

        /// <summary>
        /// Get idp authentication options.
        /// </summary>
        /// <param name="config"><see cref="AuthenticationConfiguration"/></param>
        /// <returns><see cref="AuthenticationOptions"/>.</returns>
        private async Task<AuthenticationOptions> GetIdpAuthenticationOptions(AuthenticationConfiguration config)
        {
            if (config is not IdpConfiguration idp)
            {
                throw new ApplicationException($"Configuration for authentication type '{AuthenticationType.Idp}' is not of type '{nameof(IdpConfiguration)}'.");
            }

            // The shared service resolves a provider, fetches the token and stores both for later
            // refresh and validity checks; it throws when no token comes back.
            AuthenticationOptions options = await mAuthenticationService.AuthenticateAsync(AuthenticationType.Idp, idp).ConfigureAwait(false);
            return options;
        }
    }
}
