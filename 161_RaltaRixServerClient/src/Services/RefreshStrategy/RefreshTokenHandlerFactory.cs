/*
 * Transient factory, registered for runtime, designer and studio containers. Every handler it
 * creates receives the same injected strategy resolver and logger, so all handlers resolve
 * strategies through one shared resolver.
 */
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.Shared;

namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    [Torrovio.RaltaRix.Service(typeof(IRefreshTokenHandlerFactory), Torrovio.RaltaRix.ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Runtime | Torrovio.RaltaRix.SupportedContainers.Designer | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class RefreshTokenHandlerFactory : IRefreshTokenHandlerFactory
    {
        private readonly ITokenRefreshStrategyResolver mRefreshTokenStrategyResolver;
        private readonly ILogger mLogger;

        public RefreshTokenHandlerFactory(ITokenRefreshStrategyResolver refreshTokenStrategyResolver, ILogger logger)
        {
            mRefreshTokenStrategyResolver = refreshTokenStrategyResolver;
            mLogger = logger;
        }

        /// <summary>
        /// Each call returns a new handler; none is cached or reused.
        /// </summary>
        public RefreshTokenHandler CreateHandler()
        {
            return new RefreshTokenHandler(mRefreshTokenStrategyResolver, mLogger);
        }
    }
}
