using RaltaRix.Server.Configuration;
using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    public class RobotManagerTokenRefreshStrategy : BaseTokenRefreshStrategy
    {
        public override bool CanRefreshToken()
        {
            if (RaltaRixServerHelper.AuthenticationType != AuthenticationType.ADFS)
            {
                return false;
            }

            var serverConfig = RaltaRixServerHelper.GetServerConfigurationItem(ServerType.Torrovio);
            var idpProvider = RaltaRixServerHelper.GetServerItemIdpProviderInfo(serverConfig).Item1;

            return idpProvider == IdpProvider.Torrovio;
        }
    }
}
