using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Gets, refreshes and checks a token through the token provider its configuration resolves to.
    /// </summary>
    public interface IAuthenticationService
    {
        AuthenticationConfiguration Configuration { get; }

        AuthenticationType? AuthenticationType { get; }

        AuthenticationOptions AuthenticationOptions { get; }

        Task<AuthenticationOptions> AuthenticateAsync(AuthenticationType authenticationType, AuthenticationConfiguration config);

        /// <summary>
        /// Refreshes the token of the last authentication; null when there is none or it fails.
        /// </summary>
        Task<AuthenticationOptions> RefreshTokenAsync();

        bool IsTokenValid();
    }
}
