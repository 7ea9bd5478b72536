using Torrovio.Authentication.Configurations;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Picks the token provider for an authentication type and configuration.
    /// </summary>
    public interface ITokenProviderResolver
    {
        ITokenProvider GetProvider(AuthenticationType authenticationType, AuthenticationConfiguration configuration);
    }
}
