using System.Linq;
using Torrovio.Shared;

namespace Torrovio.Authentication.RefreshStrategy
{
    /// <summary>
    /// Looks through the strategies registered in the container.
    /// </summary>
    public class TokenRefreshStrategyResolver : ITokenRefreshStrategyResolver
    {
        private readonly IDIProvider mServiceProvider;

        public TokenRefreshStrategyResolver(IDIProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public ITokenRefreshStrategy Resolve()
        {
            return mServiceProvider.GetRegisteredServices()
                .Select(s => s.ImplementingType ?? s.ServiceType)
                .Where(t => typeof(ITokenRefreshStrategy).IsAssignableFrom(t))
                .Distinct()
                .Select(t => (ITokenRefreshStrategy)mServiceProvider.GetInstance(t))
                .FirstOrDefault(s => s.CanRefreshToken());
        }
    }
}
