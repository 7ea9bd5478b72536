/*
 * Reuses the shared token refresh but reports it can refresh only when the configured identity
 * provider is Entra ID.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.RpaService.Common;
using Torrovio.Shared;

namespace Torrovio.RpaService.Service.Services.RefreshToken
{
    public class EntraTokenRefreshStrategy : BaseTokenRefreshStrategy
    {
        public EntraTokenRefreshStrategy(IDIProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override bool CanRefreshToken()
        {
            return AppSettings.IdpProvider == IdpProvider.EntraId;
        }
    }
}
