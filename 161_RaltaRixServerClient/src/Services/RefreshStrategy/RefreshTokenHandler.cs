/*
 * Token handler that passes its strategy resolver and logger to the base class. It reports IdP as
 * enabled whenever the client's authentication type is Idp.
 */
using RaltaRix.Server.Configuration;
using Torrovio.Shared;
using Torrovio.Authentication.RefreshStrategy;

namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    public class RefreshTokenHandler : TokenHandler
    {
        public override bool IsIdpEnabled => RaltaRixServerHelper.AuthenticationType == AuthenticationType.Idp;

        public RefreshTokenHandler(ITokenRefreshStrategyResolver refreshTokenStrategyResolver, ILogger logger)
            : base(refreshTokenStrategyResolver, logger)
        {
        }
    }
}
