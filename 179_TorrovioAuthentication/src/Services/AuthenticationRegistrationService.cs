/*
 * Registers the authentication services in the given container: the options service, the
 * authentication service and the refresh strategy resolver as singletons; resolvers, helpers and
 * token providers as transients.
 */
using System;
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.TokenProviders;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Dependency injection service for all services relating to authentication.
    /// </summary>
    public class AuthenticationRegistrationService : IAuthenticationRegistrationService
    {
        /// <inheritdoc/>
        public void LoadContainerServices(IDIContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // A singleton is one instance per container, so the options service and every other
            // consumer share the same authentication service and its stored provider and token.
            container.AddSingleton<IAuthenticationOptionsService, AuthenticationOptionsService>();
            container.AddSingleton<IAuthenticationService, AuthenticationService>();
            container.AddSingleton<ITokenRefreshStrategyResolver, TokenRefreshStrategyResolver>();

            container.AddTransient<ITokenProviderResolver, TokenProviderResolver>();
            container.AddTransient<ICertificateManager, CertificateManager>();
            container.AddTransient<IHttpClientFactory, HttpClientFactory>();
            container.AddTransient<IJwtTokenService, JwtTokenService>();
            container.AddTransient<IRobotManagerIdpMetadataService, RobotManagerIdpMetadataService>();
            container.AddTransient<IOidcPkceTokenService, OidcPkceTokenService>();

            // Providers are registered under their own class rather than an interface, and each
            // resolve creates a new instance.
            container.AddTransient<RobotManagerTokenProvider>();
            container.AddTransient<TorrovioOAuth2TokenProvider>();
            container.AddTransient<MicrosoftEntraIdTokenProvider>();
            container.AddTransient<CommonOidcTokenProvider>();
        }
    }
}
