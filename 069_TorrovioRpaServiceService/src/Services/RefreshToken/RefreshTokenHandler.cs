/*
 * Token handler built from the injected strategy resolver and logger; it treats identity-provider
 * login as enabled only when the app's authentication type is Idp.
 */
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.RpaService.Common;
using Torrovio.Shared;

namespace Torrovio.RpaService.Service.Services.RefreshToken
{
    public class RefreshTokenHandler : TokenHandler
    {
        public RefreshTokenHandler(ITokenRefreshStrategyResolver refreshTokenStrategyResolver, ILogger logger) : 
            base(refreshTokenStrategyResolver, logger)
        {
        }

        public override bool IsIdpEnabled => AppSettings.AuthenticationType == Authentication.Configurations.AuthenticationType.Idp;
    }
}
