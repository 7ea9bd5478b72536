/*
 * Contract for the component that owns the server connection. It authenticates, connects and
 * disconnects, keeps a ConnectionManagerStatus, and raises Connected, Disconnected and
 * ServerRefreshed. It also holds per-server configuration items and basic credentials, looks up
 * server endpoints, and hands out HTTP clients, headers, configurations and handlers set up with
 * the current authentication. Many overloads add switches for error reporting, progress display,
 * partial connection and forcing.
 */
using System;
using System.Net.Http;
using System.Security;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;

using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Services;

namespace RaltaRix.Server
{
    public interface IConnectionManagerService
    {
        event EventHandler Connected;
        event EventHandler Disconnected;
        event EventHandler ServerRefreshed;
        /// <summary>
        /// IsConnected and IsConnectionError are bool views next to the full ConnectionState value.
        /// </summary>
        bool IsConnected { get; }
        bool IsConnectionError { get; }
        ConnectionManagerStatus ConnectionState { get; }
        AuthenticationOptions AuthenticationOptions { get; }
        AuthenticationConfiguration AuthenticationConfiguration { get; }
        string UserIdentity { get; }

        /// <summary>
        /// All parameters have defaults, so Authenticate() with no arguments passes a null server
        /// type, OperatorType.Regular and force false.
        /// </summary>
        bool Authenticate(ServerType? serverType = null, OperatorType operatorType = OperatorType.Regular, bool force = false);

        void RefreshActiveSession();
        /// <summary>
        /// This overload returns a bool and passes error text out through error, with
        /// notificationType choosing which error kinds are reported.
        /// </summary>
        bool RefreshActiveSession(ServerType server, ExceptionNotificationType notificationType, bool force, out string error);
        /// <summary>
        /// exceptionNotificationType takes an ExceptionNotificationType value, from None (0) to All
        /// (3).
        /// </summary>
        bool Connect(bool handleExceptions, ExceptionNotificationType exceptionNotificationType, bool showProgressBar, bool allowPartialConnection, bool force);
        bool Connect(ServerType authServer, bool handleExceptions, ExceptionNotificationType exceptionNotificationType, bool showProgressBar, bool allowPartialConnection, bool force);
        bool Connect();
        /// <summary>
        /// The password arrives as a SecureString rather than a plain string.
        /// </summary>
        bool Connect(string userName, SecureString password, string serverUrl);
        /// <summary>
        /// suppressNotification defaults to true, so a bare Disconnect() call asks for no
        /// notification.
        /// </summary>
        void Disconnect(bool suppressNotification = true);
        /// <summary>
        /// Basic credentials are set as two SecureStrings and read back as a named tuple of the
        /// same pair.
        /// </summary>
        void SetBasicCredentials(SecureString userName, SecureString password);
        (SecureString userName, SecureString password) GetBasicCredentials();
        (IdpProvider? provider, IdpTechnology? technology) GetIdpProviderInfo();
        /// <summary>
        /// Configuration items are stored and fetched per ServerType.
        /// </summary>
        ServerConfigurationItem GetServerConfigurationItem(ServerType server);
        void SetServerConfigurationItem(ServerConfigurationItem item, ServerType server);
        void SyncServerConfigurationItems();
        void SetConnectionStatus(ConnectionManagerStatus status, bool suppressNotification);
        /// <summary>
        /// STS token request. The out flags separately report whether the STS server responded and
        /// whether it issued a token. The OAuth token comes back as a SecureString together with
        /// its expiration time.
        /// </summary>
        bool RequestOAuthTokenViaSts(
            string stsUrl,
            string stsProxy,
            string oAuthServerUrl,
            string oAuthServerProxy,
            string wsTrustVersion,
            out bool stsServerResponded,
            out bool stsTokenIssued,
            out SecureString oAuthToken,
            out DateTime tokenExpiration);
        /// <summary>
        /// isCredentialError lets a caller tell a credential failure apart from other failures when
        /// the result is false.
        /// </summary>
        bool GetEndpointsForCurrentServer(bool excludeOperatorId, out bool isCredentialError);
        bool GetEndpointsForCurrentServer(bool excludeOperatorId, ExceptionNotificationType notificationType, out bool isCredentialError);
        /// <summary>
        /// Endpoint lookup for any base URL; the longer overload also takes a proxy URI and basic
        /// credentials.
        /// </summary>
        bool GetEndpointsForServer(string baseUrl, Uri proxyUri, SecureString userName, SecureString password);
        bool GetEndpointsForServer(string baseUrl);
        CustomHeaders GetAuthenticatedHeader();
        /// <summary>
        /// The inner HttpClientHandler used by the returned client is handed back through handler.
        /// </summary>
        HttpClient GetAuthenticatedHttpClient(out HttpClientHandler handler);
        HttpConfiguration GetAuthenticatedHttpConfiguration();
        /// <summary>
        /// ForceBasic variant of the authenticated configuration, next to the general one above.
        /// </summary>
        HttpConfiguration GetAuthenticatedHttpConfigurationForceBasic();
        bool ShowConnectionDialog(string initialUserName, out string userName);
        /// <summary>
        /// Takes an inner HttpClientHandler and returns an IDelegatingHandler whose Handler
        /// property exposes a DelegatingHandler.
        /// </summary>
        IDelegatingHandler GetCustomHttpHandler(HttpClientHandler innerHandler);

        void NotifyServerRefreshed();
    }
}
