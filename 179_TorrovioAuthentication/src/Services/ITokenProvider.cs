using System.Threading.Tasks;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Tokens;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Obtains tokens of one kind from one identity provider.
    /// </summary>
    public interface ITokenProvider
    {
        Task<AuthenticationToken> GetTokenAsync(AuthenticationConfiguration configuration);

        Task<AuthenticationToken> RefreshTokenAsync(AuthenticationConfiguration configuration, AuthenticationToken token = null);

        bool IsTokenValid(AuthenticationToken token);
    }
}
