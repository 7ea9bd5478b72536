/*
 * Shared token refresh strategy. RefreshToken requests a new RPA service token through the
 * authentication options service, resolved from the DI provider on each call, and returns the
 * stored access token, with a single retry allowed. CanRefreshToken is false here, so this class
 * alone never reports that it can refresh; subclasses override it per identity provider.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.Shared;
using System.Security.Principal;

namespace Torrovio.RpaService.Service.Services.RefreshToken
{
    public class BaseTokenRefreshStrategy : ITokenRefreshStrategy
    {
        private readonly IDIProvider mServiceProvider;

        public BaseTokenRefreshStrategy(IDIProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
        }

        public int MaxRetryAttempts
        {
            get
            {
                return 1;
            }
        }

        public virtual bool CanRefreshToken()
        {
            return false;
        }

        public virtual string RefreshToken()
        {
            IAuthenticationOptionsService authenticationOptionsService = mServiceProvider.GetInstance<IAuthenticationOptionsService>();
            _ = authenticationOptionsService.GetAuthenticationToken(AppSettings.AuthenticationType, OperatorType.RpaService);
            // Reads the token held by the service after the synchronous fetch; the
            // null-conditionals pass null on when no options or token are held.
            return CredentialHelper.ToStringExtension(authenticationOptionsService.AuthenticationOptions?.Token?.AccessToken);
        }
    }
}
