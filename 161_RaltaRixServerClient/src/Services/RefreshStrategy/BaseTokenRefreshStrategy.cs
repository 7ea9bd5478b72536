/*
 * Base token refresh strategy: it never opts in to refreshing on its own and allows one retry. It
 * produces a token by refreshing the connection manager's active session and reading back the
 * access token.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Authentication.RefreshStrategy;

namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    public class BaseTokenRefreshStrategy : ITokenRefreshStrategy
    {
        public int MaxRetryAttempts => 1;

        public virtual bool CanRefreshToken()
        {
            return false;
        }

        public virtual string RefreshToken()
        {
            // The session is refreshed first so that the options read next carry the renewed
            // token. Missing options or a missing token yield null.
            RaltaRixServerHelper.ConnectionManagerService.RefreshActiveSession();

            var authenticationOptions = RaltaRixServerHelper.ConnectionManagerService.AuthenticationOptions;
            if (authenticationOptions == null)
            {
                return null;
            }

            var token = authenticationOptions.Token;
            if (token == null)
            {
                return null;
            }

            return token.AccessToken.FromSecureString();
        }
    }
}
