/*
 * Opts in to the inherited session-refresh logic only when the client authenticates through an
 * identity provider and the configured IdP server's provider is RobotManager. Every other case
 * returns false.
 */
using RaltaRix.Server.Configuration;
using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    public class RobotManagerTokenRefreshStrategy : BaseTokenRefreshStrategy
    {
        public override bool CanRefreshToken()
        {
            if (RaltaRixServerHelper.AuthenticationType != AuthenticationType.Idp)
            {
                return false;
            }

            var serverConfig = RaltaRixServerHelper.GetServerConfigurationItem(ServerType.IdP);
            // Item1 of the returned info is the provider kind compared below.
            var idpProvider = RaltaRixServerHelper.GetServerItemIdpProviderInfo(serverConfig).Item1;

            return idpProvider == IdpProvider.RobotManager;
        }
    }
}
