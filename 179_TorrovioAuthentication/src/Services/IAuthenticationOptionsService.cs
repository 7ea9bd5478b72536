using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Keeps one configuration per authentication type and operator, and the options (token or
    /// credentials) of the last authentication.
    /// </summary>
    public interface IAuthenticationOptionsService
    {
        /// <summary>
        /// Options of the last successful authentication; null before or after a failed one.
        /// </summary>
        AuthenticationOptions AuthenticationOptions { get; }

        /// <summary>
        /// Configuration of the last successful authentication.
        /// </summary>
        AuthenticationConfiguration AuthenticationConfiguration { get; }

        void SetConfiguration(AuthenticationType authenticationType, OperatorType operatorType, AuthenticationConfiguration config);

        bool TryGetConfiguration(AuthenticationType authenticationType, OperatorType operatorType, out AuthenticationConfiguration configuration);

        /// <summary>
        /// Authenticates with the configuration set for the type and operator; null on failure.
        /// </summary>
        Task<AuthenticationOptions> GetAuthenticationTokenAsync(AuthenticationType authenticationType, OperatorType operatorType);

        AuthenticationOptions GetAuthenticationToken(AuthenticationType authenticationType, OperatorType operatorType);

        bool IsTokenExpired();

        Task<AuthenticationOptions> RefreshTokenAsync();

        AuthenticationOptions RefreshToken();
    }
}
