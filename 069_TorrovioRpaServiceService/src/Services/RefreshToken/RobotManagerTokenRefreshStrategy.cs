/*
 * Reuses the shared token refresh but reports it can refresh only when Robot Manager is the
 * configured identity provider.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.RpaService.Common;
using Torrovio.Shared;

namespace Torrovio.RpaService.Service.Services.RefreshToken
{
    public class RobotManagerTokenRefreshStrategy : BaseTokenRefreshStrategy
    {
        public RobotManagerTokenRefreshStrategy(IDIProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override bool CanRefreshToken()
        {
            return AppSettings.IdpProvider == IdpProvider.RobotManager;
        }
    }
}
