using System;
using System.Net.Http;
using System.Security;
using RaltaRix.Server;
using RaltaRix.Server.Configuration;
using Torrovio.RaltaRix;
using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// The service form of the server connection: the connection manager does the connecting, and
    /// <see cref="RaltaRixServerHelper"/> and <see cref="RpaCredentialsHelper"/> keep the server items and credentials.
    /// </summary>
    [Service(typeof(IServerConnectionService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class ServerConnectionService : IServerConnectionService
    {
        private readonly IConnectionManagerService mConnectionManagerService;

        public ServerConnectionService(IConnectionManagerService connectionManagerService)
        {
            mConnectionManagerService = connectionManagerService;
        }

        public event EventHandler Connected
        {
            add => mConnectionManagerService.Connected += value;
            remove => mConnectionManagerService.Connected -= value;
        }

        public event EventHandler Disconnected
        {
            add => mConnectionManagerService.Disconnected += value;
            remove => mConnectionManagerService.Disconnected -= value;
        }

        public event EventHandler ServerRefreshed
        {
            add => mConnectionManagerService.ServerRefreshed += value;
            remove => mConnectionManagerService.ServerRefreshed -= value;
        }

        public bool IsConnected => mConnectionManagerService.IsConnected;

        public bool IsServerEnabled => RaltaRixServerHelper.GetEnabledAuthenticationServer() != null;

        public bool EndpointsEnabled => RaltaRixServerHelper.CanConnect;

        public bool IsBasicAuthentication => RaltaRixServerHelper.AuthenticationType == AuthenticationType.Basic;

        public bool AreRpaCredentialsAvailable => RpaCredentialsHelper.AreRpaCredentialsAvailable;

        public bool StartedByStudio
        {
            get => RaltaRixServerHelper.StartedByStudio;
            set => RaltaRixServerHelper.StartedByStudio = value;
        }

        public string ServerUrl => RaltaRixServerHelper.GetAuthenticationServerUrl();

        public ConnectionManagerStatus ConnectionManagerStatus => mConnectionManagerService.ConnectionState;

        public bool Connect(bool refreshEndpoints, ExceptionNotificationType throwException, bool showProgressBar = false, bool allowPartialConnection = false, bool ignoreConnectionStatus = false)
        {
            return mConnectionManagerService.Connect(refreshEndpoints, throwException, showProgressBar, allowPartialConnection, ignoreConnectionStatus);
        }

        public bool Connect(ServerType server, bool refreshEndpoints, ExceptionNotificationType throwException, bool removeRetryWorkflow = false)
        {
            return mConnectionManagerService.Connect(server, refreshEndpoints, throwException, false, false, removeRetryWorkflow);
        }

        public void Disconnect(bool mustClearAppContext = true)
        {
            mConnectionManagerService.Disconnect(!mustClearAppContext);
        }

        public bool GetEndpoints(bool excludeOperatorId, out bool isCredentialError)
        {
            // the endpoints are requested with the authentication options, prepared from the credentials set
            mConnectionManagerService.Authenticate();
            return mConnectionManagerService.GetEndpointsForCurrentServer(excludeOperatorId, out isCredentialError);
        }

        public HttpClient GetAuthenticatedHttpClient(out HttpClientHandler handler)
        {
            return mConnectionManagerService.GetAuthenticatedHttpClient(out handler);
        }

        public void NotifyServerRefreshed()
        {
            mConnectionManagerService.NotifyServerRefreshed();
        }

        public void SetServerCredentials()
        {
            mConnectionManagerService.SetBasicCredentials(null, null);
        }

        public void SetServerCredentials(string userName, SecureString password)
        {
            SecureString secureUserName = null;
            if (userName != null)
            {
                secureUserName = new SecureString();
                foreach (var c in userName)
                {
                    secureUserName.AppendChar(c);
                }
                secureUserName.MakeReadOnly();
            }

            mConnectionManagerService.SetBasicCredentials(secureUserName, password);
        }

        public void ReadRpaCredentials(out SecureString userName, out SecureString password)
        {
            RpaCredentialsHelper.ReadRpaCredentials(out userName, out password);
        }

        public ServerConfigurationItem GetServerConfigurationItem(ServerType server)
        {
            return mConnectionManagerService.GetServerConfigurationItem(server);
        }

        public void SetServerConfigurationItem(ServerConfigurationItem item, ServerType server)
        {
            mConnectionManagerService.SetServerConfigurationItem(item, server);
        }

        public void SyncServerConfigurationItems()
        {
            mConnectionManagerService.SyncServerConfigurationItems();
        }

        public AuthenticationType GetAuthenticationType(ServerConfigurationItem authServerItem, ServerConfigurationItem idpServerItem)
        {
            return RaltaRixServerHelper.GetAuthenticationType(authServerItem, idpServerItem);
        }

        public void SetServerItemAuthenticationType(ServerConfigurationItem item, string authenticationType)
        {
            RaltaRixServerHelper.SetServerItemAuthenticationType(item, authenticationType);
        }

        public void SetServerItemProviderType(ServerConfigurationItem item, string providerType)
        {
            RaltaRixServerHelper.SetServerItemProviderType(item, providerType);
        }

        public void SetServerItemTechnology(ServerConfigurationItem item, string technologyType)
        {
            RaltaRixServerHelper.SetServerItemTechnology(item, technologyType);
        }

        public void SetServerItemCertificateInfo(ServerConfigurationItem item, string certificateName, string storeName, string storeLocation)
        {
            RaltaRixServerHelper.SetServerItemCertificateInfo(item, certificateName, storeName, storeLocation);
        }

        public (IdpProvider? provider, IdpTechnology? technology) GetServerItemIdpProviderInfo(ServerConfigurationItem item)
        {
            return RaltaRixServerHelper.GetServerItemIdpProviderInfo(item);
        }

        public (string certificateName, string storeName, string storeLocation) GetServerItemCertificateInfo(ServerConfigurationItem item)
        {
            return RaltaRixServerHelper.GetServerItemCertificateInfo(item);
        }
    }
}
