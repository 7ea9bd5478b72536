using System;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.TokenProviders;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Resolves the token provider from the container by the configuration's IdP provider.
    /// </summary>
    public class TokenProviderResolver : ITokenProviderResolver
    {
        private readonly IDIProvider mServiceProvider;

        public TokenProviderResolver(IDIProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public ITokenProvider GetProvider(AuthenticationType authenticationType, AuthenticationConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (authenticationType != AuthenticationType.Idp || configuration is not IdpConfiguration idp)
            {
                throw new NotSupportedException($"No token provider for authentication type '{authenticationType}' with configuration '{configuration.GetType().Name}'.");
            }

            return idp.ProviderType switch
            {
                IdpProvider.RobotManager => mServiceProvider.GetInstance<RobotManagerTokenProvider>(),
                IdpProvider.Sts or IdpProvider.TorrovioOAuth2 => mServiceProvider.GetInstance<TorrovioOAuth2TokenProvider>(),
                IdpProvider.EntraId => mServiceProvider.GetInstance<MicrosoftEntraIdTokenProvider>(),
                IdpProvider.Common => mServiceProvider.GetInstance<CommonOidcTokenProvider>(),
                _ => throw new NotSupportedException($"IdP provider '{idp.ProviderType}' is not supported."),
            };
        }
    }
}
