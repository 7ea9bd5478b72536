using System;
using System.Net.Http;
using System.Security;
using RaltaRix.Server;
using RaltaRix.Server.Configuration;
using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// The connection of this program to the configured server: its configuration items, credentials, state and events.
    /// </summary>
    public interface IServerConnectionService
    {
        event EventHandler Connected;
        event EventHandler Disconnected;
        event EventHandler ServerRefreshed;

        bool IsConnected { get; }
        bool IsServerEnabled { get; }
        bool EndpointsEnabled { get; }
        bool IsBasicAuthentication { get; }
        bool AreRpaCredentialsAvailable { get; }
        bool StartedByStudio { get; set; }
        string ServerUrl { get; }
        ConnectionManagerStatus ConnectionManagerStatus { get; }

        bool Connect(bool refreshEndpoints, ExceptionNotificationType throwException, bool showProgressBar = false, bool allowPartialConnection = false, bool ignoreConnectionStatus = false);
        bool Connect(ServerType server, bool refreshEndpoints, ExceptionNotificationType throwException, bool removeRetryWorkflow = false);
        void Disconnect(bool mustClearAppContext = true);
        bool GetEndpoints(bool excludeOperatorId, out bool isCredentialError);
        HttpClient GetAuthenticatedHttpClient(out HttpClientHandler handler);
        void NotifyServerRefreshed();

        void SetServerCredentials();
        void SetServerCredentials(string userName, SecureString password);
        void ReadRpaCredentials(out SecureString userName, out SecureString password);

        ServerConfigurationItem GetServerConfigurationItem(ServerType server);
        void SetServerConfigurationItem(ServerConfigurationItem item, ServerType server);
        void SyncServerConfigurationItems();
        AuthenticationType GetAuthenticationType(ServerConfigurationItem authServerItem, ServerConfigurationItem idpServerItem);
        void SetServerItemAuthenticationType(ServerConfigurationItem item, string authenticationType);
        void SetServerItemProviderType(ServerConfigurationItem item, string providerType);
        void SetServerItemTechnology(ServerConfigurationItem item, string technologyType);
        void SetServerItemCertificateInfo(ServerConfigurationItem item, string certificateName, string storeName, string storeLocation);
        (IdpProvider? provider, IdpTechnology? technology) GetServerItemIdpProviderInfo(ServerConfigurationItem item);
        (string certificateName, string storeName, string storeLocation) GetServerItemCertificateInfo(ServerConfigurationItem item);
    }
}
