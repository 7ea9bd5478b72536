/*
 * Keeps the client's connection to the server: it chooses which server configuration to
 * authenticate against, builds authentication options for basic, Kerberos or IdP sign-in, and
 * tracks whether the connection is up. Connect resolves the active auth server and takes a lock.
 * It then calls ConnectToRobotManager, which runs Authenticate to store a configuration and token
 * in the authentication options service. Next it calls a connection endpoint, and finally
 * GetEndpoints fetches endpoint details and caches them per base URL. Items given to
 * SetServerConfigurationItem wait in an in-memory dictionary, guarded by a static reader/writer
 * lock, and take priority over the persisted configuration until SyncServerConfigurationItems
 * writes them out and clears the dictionary. Failures become a connection status through
 * InternalHandleException, and SetConnectionStatus raises Connected or Disconnected only for
 * certain state changes.
 */
using Newtonsoft.Json;
using RaltaRix.Diagnostics;
using RaltaRix.Server;
using RaltaRix.Server.Client.Entities;
using RaltaRix.Server.Client.Properties;
using RaltaRix.Server.Client.Services.RefreshStrategy;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.Tokens;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using MessageBox = System.Windows.Forms.MessageBox;
using ILogger = Torrovio.Shared.ILogger;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace RaltaRix.Server.Client.Services
{
    /// <summary>
    /// Manages connections between client and server
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IConnectionManagerService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Runtime | Torrovio.RaltaRix.SupportedContainers.Designer | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class ConnectionManagerService : IConnectionManagerService
    {
        /// <summary>
        /// Endpoint-details path used for Basic authentication. Certificate IdP sign-in also uses
        /// it when the basic package has been detected. GetEndpoints combines it with the server's
        /// base URL.
        /// </summary>
        private const string TORROVIO_ROBOT_GET_ENDPOINTS_BASIC_PATH = "/api/robotics/v1/RM/details";

        /// <summary>
        /// SSO endpoint-details path, used for Kerberos and for non-certificate IdP sign-in.
        /// Certificate sign-in uses it when the basic path answers 401 or the SSO package was
        /// detected earlier.
        /// </summary>
        private const string TORROVIO_ROBOT_GET_ENDPOINTS_SSO_PATH = "/api/roboticsSSO/v1/RM/details";

        /// <summary>
        /// Connection path that ConnectToRobotManager calls to confirm the sign-in before endpoints
        /// are requested. It serves Basic, and is the first probe for certificate IdP sign-in.
        /// </summary>
        private const string TORROVIO_AUTH_BASIC_PATH = "/api/robotics/v1/attended/connection";

        /// <summary>
        /// SSO connection path, used for Kerberos, for interactive or STS IdP sign-in, and as the
        /// second probe for certificate sign-in.
        /// </summary>
        private const string TORROVIO_AUTH_SSO_PATH = "/api/roboticsSSO/v1/attended/connection";

        /// <summary>
        /// Lock for the cached server configuration items.
        /// </summary>
        private static readonly ReaderWriterLockSlim mServerConfigurationItemsLock = new ReaderWriterLockSlim();
        
        /// <summary>
        /// System Service Provider
        /// </summary>
        private readonly IServiceProvider mServiceProvider;

        /// <summary>
        /// Service for getting username and password information from the user
        /// </summary>
        private readonly ICredentialDialogService mCredentialDialogService;
        
        /// <summary>
        /// Used for displaying visual indicator while authenticating with server
        /// </summary>
        private readonly IProcessingIndicatorService mProcessingIndicatorService;

        /// <summary>
        /// Service for setting and getting authentication options.
        /// </summary>
        private readonly IAuthenticationOptionsService mAuthOptionsService;

        /// <summary>
        /// Service for getting authentication configurations.
        /// </summary>
        private readonly IAuthenticationConfigurationService mAuthenticationConfigurationService;

        /// <summary>
        /// Factory for the handlers that refresh tokens of HTTP requests.
        /// </summary>
        private readonly IRefreshTokenHandlerFactory mRefreshTokenHandlerFactory;

        /// <summary>
        /// For getting UI context
        /// </summary>
        private readonly IUIService mUIService;

        /// <summary>
        /// Publish log/trace for service calls.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// Information about the current user/robot
        /// </summary>
        private User mUserInformation;

        /// <summary>
        /// Sync object for server configuration items
        /// </summary>
        private readonly object mSyncObject = new();

        /// <summary>
        /// Server configuration items that are not yet saved to the configuration file.
        /// </summary>
        private readonly Dictionary<ServerType, ServerConfigurationItem> mServerConfigurationItems = new Dictionary<ServerType, ServerConfigurationItem>();

        /// <summary>
        /// Status of the Automation Server connection.
        /// </summary>
        public ConnectionManagerStatus ConnectionState { get; private set; } =
     ConnectionManagerStatus.Unknown;

        /// <summary>
        /// Most recent username used for basic authentication.
        /// Default for API use only, consuming code without IAuthenticationOptionsService injection, or to retrieve token.
        /// </summary>
        private SecureString mUsername;

        /// <summary>
        /// Most recent password used for basic authentication.
        /// Default for API use only, consuming code without IAuthenticationOptionsService injection, or to retrieve token.
        /// </summary>
        private SecureString mPassword;

        /// <summary>
        /// Will indicate whether currently authenticating with Robot Manager using basic auth certificate package.
        /// </summary>
        private bool? mIsRmCertAuthUsingBasicPackage;

        /// <summary>
        /// Indicator variable to prevent repeated attempts to open connection dialog while dialog is open.
        /// </summary>
        private bool mConnectionDialogActive;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManagerService"/> class
        /// </summary>
        /// <param name="serviceProvider">Reference to a service provider</param>
        /// <param name="credentialDialogService">Service that prompts user to enter username/password</param>
        /// <param name="authOptionsService">Service for setting and getting authentication options for server.</param>
        /// <param name="authenticationConfigurationService">Service for getting authentication configurations for server.</param>
        /// <param name="refreshTokenHandlerFactory">Factory for the handlers that refresh tokens.</param>
        /// <param name="uiService">UI Service proxy</param>
        /// <param name="logger">Publish log/trace for service calls.</param>
        public ConnectionManagerService(
            IServiceProvider serviceProvider,
            ICredentialDialogService credentialDialogService,
            IAuthenticationOptionsService authOptionsService,
            IAuthenticationConfigurationService authenticationConfigurationService,
            IRefreshTokenHandlerFactory refreshTokenHandlerFactory,
            IUIService uiService,
            ILogger logger)
        {
            mServiceProvider = serviceProvider;
            mCredentialDialogService = credentialDialogService;
            // The processing indicator is fetched as optional, so it may be null; that is why
            // every use of it in this class goes through the null-conditional operator.
            mProcessingIndicatorService = serviceProvider.GetService<IProcessingIndicatorService>(false);

            mAuthOptionsService = authOptionsService;
            mAuthenticationConfigurationService = authenticationConfigurationService;
            mRefreshTokenHandlerFactory = refreshTokenHandlerFactory;
            mUIService = uiService;
            mLogger = logger;
        }

        /// <summary>
        /// Gets the identity of the current user/robot.
        /// This method should not be used to format the Agent-Type header value.
        /// </summary>
        public string UserIdentity
        {
            get
            {
                // Empty until a successful Connect or a SetBasicCredentials call stores a User.
                // Disconnect sets it back to null, so the identity reads as an empty string again.
                if (mUserInformation != null)
                {
                    return mUserInformation.Id;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets authentication options.
        /// </summary>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public AuthenticationOptions AuthenticationOptions
        {
            get
            {
                // Read live from the options service on every access, so the value reflects
                // whatever SetConfiguration and GetAuthenticationToken stored most recently. That
                // includes configuration stored by RequestOAuthTokenViaSts.
                return mAuthOptionsService.AuthenticationOptions;
            }
        }

        /// <summary>
        /// Gets authentication configuration.
        /// Represents configurations for IdP and auth server.
        /// </summary>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public AuthenticationConfiguration AuthenticationConfiguration
        {
            get
            {
                return mAuthOptionsService.AuthenticationConfiguration;
            }
        }

        /// <summary>
        /// Gets a value indicating whether connected to server.
        /// </summary>
        public bool IsConnected
        {
            get { return this.ConnectionState == ConnectionManagerStatus.Connected; }
        }

        /// <summary>
        /// Gets a value indicating whether there is an error trying to connect to the automation server
        /// </summary>
        public bool IsConnectionError
        {
            // Unknown and SettingsUpdatedConnectionLost count as neither connected nor an error,
            // so both IsConnected and IsConnectionError are false in those two states.
            get { return this.ConnectionState == ConnectionManagerStatus.ConnectionError || this.ConnectionState == ConnectionManagerStatus.Disconnected || this.ConnectionState == ConnectionManagerStatus.CredentialsError; }
        }

        /// <summary>
        /// Fired when this class successfully connects to the automation server
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Fired when this class disconnects to the automation server
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Fired when connection manager refreshed the server configurations.
        /// </summary>
        public event EventHandler ServerRefreshed;

        /// <summary>
        /// Authenticate with the server being used. Server item indicated by serverType arg, use active auth server if no value provided. 
        /// </summary>
        /// <param name="serverType">Server being authenticated with. Null will use active Authentication Server item. </param>
        /// <param name="operatorType">Type of API using the operator authentication provided to the method.</param>
        /// <param name="force">Whether to disregard active Authentication Options and be forced to provide new authentication.</param>
        /// <returns>Indicates if authentication was successful.</returns>
        public bool Authenticate(
            ServerType? serverType = null,
            OperatorType operatorType = OperatorType.Regular,
            bool force = false)
        {
            // Chooses the item to authenticate against. GetServerConfigurationItem never returns
            // null because it falls back to a new item that carries only the name. The null check
            // below is therefore reached only when GetAuthServerItem finds no enabled server.
            ServerConfigurationItem serverItem = (serverType == null)
                ? this.GetAuthServerItem()
                : this.GetServerConfigurationItem((ServerType)serverType);

            if (serverItem == null)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Authenticate)}: Error authenticating. No valid server configuration.");
                return false;
            }

            // Without force, an existing connection is reused while NeedsReauthentication reports
            // that the current options still match; for Basic, that means the stored user name and
            // password.
            if (!force)
            {
                // Authentication not required.
                if (IsConnected && !NeedsReauthentication(serverItem.Name))
                    return true;
            }

            ServerConfigurationItem idpServerItem = GetIdpServerItem();
            // The helper decides the authentication type from both the auth server item and the
            // IdP server item. The IdP item also supplies the provider, technology, certificate
            // and proxy details used below.
            AuthenticationType authType = GetAuthenticationType(serverItem, idpServerItem);
            // Set only in the two interactive OIDC cases, where token retrieval may open a sign-in
            // window and the progress indicator is hidden around it.
            bool isShowingDialog = false;
            Torrovio.Authentication.Configurations.AuthenticationType type;


            #region Authentication Configuration Setup

            // Get configuration based on Auth Server settings.
            switch (authType)
            {
                case AuthenticationType.Basic:

                    // Throw exception if using basic, but credentials aren't available,
                    if (mUsername.IsNullOrEmpty() || mPassword.IsNullOrEmpty())
                    {
                        // Basic sign-in needs credentials stored earlier through
                        // SetBasicCredentials, the connection dialog or the credential overload of
                        // Connect. When this is thrown inside ConnectToRobotManager, the
                        // ApplicationException is reported as a credentials error.
                        throw new ApplicationException("User name or password not available.");
                    }

                    type = Torrovio.Authentication.Configurations.AuthenticationType.Basic;
                    var basicConfig = this.mAuthenticationConfigurationService.GetBasicConfiguration(
                        this.mUsername,
                        this.mPassword,
                        serverItem.ProxyUri);
                    // Each case stores its configuration under the chosen type and operator type.
                    // GetAuthenticationToken below reads it back with the same pair, so the two
                    // must stay in step.
                    this.mAuthOptionsService.SetConfiguration(type, operatorType, basicConfig);
                    break;

                case AuthenticationType.Kerberos:
                    type = Torrovio.Authentication.Configurations.AuthenticationType.Kerberos;
                    // In unattended RPA mode the robot name serves as the principal, otherwise the
                    // signed-in user's principal name; this type passes no password.
                    string principalName = RaltaRixServerHelper.IsRpaEnabled
                        ? RaltaRixServerHelper.RobotName
                        : RaltaRixServerHelper.CurrentUserPrincipalName;
                    var basicConfigADFS = this.mAuthenticationConfigurationService.GetBasicConfiguration(
                        principalName.ToSecureString(),
                        null, // not needed for ADFS type
                        serverItem.ProxyUri);

                    mAuthOptionsService.SetConfiguration(type, operatorType, basicConfigADFS);
                    break;


                case AuthenticationType.Idp:

                    type = Torrovio.Authentication.Configurations.AuthenticationType.Idp;

                    // Provider and technology both come from the IdP server item, and the cases
                    // match on the pair. A known provider with an unexpected technology, such as
                    // EntraId with Certificate, falls to the default case and throws.
                    var (providerType, providerTechnology) = RaltaRixServerHelper.GetServerItemIdpProviderInfo(idpServerItem);

                    switch (providerType)
                    {
                        // Use certificate for Robot (i.e. client) authentication, use basic auth with certificate info
                        // to request a STS token for the Robot, use STS token to request auth token from server.
                        case IdpProvider.RobotManager when providerTechnology == IdpTechnology.Certificate:
                            // Certificate sign-in identifies the client certificate by the
                            // subject, issuer and thumbprint read from the IdP item. It also
                            // passes the stored basic user name as plain text.
                            var (subject, issuer, thumbprint) = RaltaRixServerHelper.GetServerItemCertificateInfo(idpServerItem);
                            var idpRmCertificateConfiguration = mAuthenticationConfigurationService.GetIdpRmCertConfiguration(
                                serverItem.BaseUrl,
                                serverItem.ProxyUri,
                                mUsername.FromSecureString(),
                                subject,
                                issuer,
                                thumbprint);
                            mAuthOptionsService.SetConfiguration(type, operatorType, idpRmCertificateConfiguration);
                            break;

                        // Use user interactive (non-headless) mode
                        case IdpProvider.Common when providerTechnology == IdpTechnology.OidcAuthorizationCode:
                            // The common OIDC authorization-code provider gets both the auth
                            // server URL and proxy and the IdP server URL and proxy.
                            var idpAdfsConfiguration = mAuthenticationConfigurationService.GetIdpConfiguration(
                                IdpProvider.Common,
                                IdpTechnology.OidcAuthorizationCode,
                                serverItem.BaseUrl,
                                serverItem.ProxyUri,
                                idpServerItem.BaseUrl,
                                idpServerItem.ProxyUri);
                            isShowingDialog = true;
                            mAuthOptionsService.SetConfiguration(type, operatorType, idpAdfsConfiguration);
                            break;

                        // Use user interactive (non-headless) mode
                        case IdpProvider.EntraId when providerTechnology == IdpTechnology.OidcAuthorizationCode:
                            // The Entra ID configuration gets no tenant id and no IdP base URL,
                            // only the IdP proxy alongside the auth server details.
                            var idpEntraIdConfiguration = mAuthenticationConfigurationService.GetIdpEntraIdConfiguration(
                                IdpProvider.EntraId,
                                IdpTechnology.OidcAuthorizationCode,
                                serverItem.BaseUrl,
                                serverItem.ProxyUri,
                                null, // tenantId
                                idpServerItem.ProxyUri);
                            isShowingDialog = true;
                            mAuthOptionsService.SetConfiguration(type, operatorType, idpEntraIdConfiguration);
                            break;

                        // Request a SAML token from the STS using the configured WS-Trust version.
                        case IdpProvider.Sts:
                            // Only the two WS-Trust versions are accepted for the STS provider.
                            // The technology goes to the configuration service as its enum name,
                            // so WsTrust13 is passed as "WsTrust13".
                            if (providerTechnology != IdpTechnology.WsTrust13 && providerTechnology != IdpTechnology.WsTrustFeb2005)
                            {
                                throw new ApplicationException($"Unsupported WS-Trust technology '{providerTechnology}'.");
                            }

                            // Unlike the other cases, the IdP proxy is passed as the string
                            // ProxyUriString, while the auth server proxy stays a Uri.
                            var idpStsConfiguration = mAuthenticationConfigurationService.GetIdpStsSamlConfiguration(
                                idpServerItem.BaseUrl,
                                idpServerItem.ProxyUriString,
                                serverItem.BaseUrl,
                                serverItem.ProxyUri,
                                providerTechnology.ToString());
                            mAuthOptionsService.SetConfiguration(type, operatorType, idpStsConfiguration);
                            break;

                        default:
                            throw new ApplicationException($"IdP provider type '{providerType}' and technology '{providerTechnology}' is not supported.");
                    }
                    break;

                default:
                    // Any type other than Basic, Kerberos or Idp throws here, including None, even
                    // though NeedsReauthentication accepts None without throwing.
                    throw new ApplicationException($"Authentication type {authType} is not supported.");
            }

            #endregion

            Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Authenticate)}: Preparing authentication options. Server: '{serverItem.BaseUrl}', Authentication Type: '{authType}'");

            // Setting up authentication may display a dialog (e.g. for SSO). 
            // The processing indicator isn't needed for that case.
            if (isShowingDialog)
                mProcessingIndicatorService?.Clear();

            // Requests a token for the configuration just stored. Success depends only on a
            // non-null result, so a refused token makes Authenticate return false rather than
            // throw. When a sign-in window may appear, the indicator is cleared before this call
            // and shown again after it.
            AuthenticationOptions authOptions = mAuthOptionsService.GetAuthenticationToken(type, operatorType);
            bool success = (authOptions != null);

            // Resume showing progress bar if required
            if (isShowingDialog)
                mProcessingIndicatorService?.Show(Resources.Dialog_Message_Connecting);

            Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Authenticate)}: {(success ? "Successfully prepared" : "Failed to prepare")} authentication options.");

            return success;
        }

        /// <summary>
        /// Refreshes all tokens and sessions with active server. Backwards compatibility for consumers
        /// using V1 SSO Consumer API.
        /// </summary>
        public void RefreshActiveSession()
        {
            // Delegates entirely to the options service, which refreshes whichever token it
            // currently holds; the connection status is not touched.
            mAuthOptionsService.RefreshToken();
        }

        /// <summary>
        /// Creates headers needed to connect to RaltaRix Server
        /// </summary>
        /// <returns>A <see cref="CustomHeaders"/> object</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public CustomHeaders GetAuthenticatedHeader()
        {
            // Builds an HTTP configuration from the current options, configuration and auth type
            // and returns only its headers. The null-conditional yields null when the helper
            // returns no configuration.
            return HttpConfigurationHelper.GetHttpConfiguration(
                AuthenticationOptions,
                AuthenticationConfiguration,
                GetAuthenticationType()
                )?.Headers;
        }

        /// <summary>
        /// Creates an instance of HttpClient with appropriate header values. This method logs and updates the connection status only in case of errors; caller is
        /// responsible for handling them.
        /// </summary>
        /// <param name="handler">The <see cref="HttpClientHandler"/> that was used to create the <see cref="HttpClient"/></param>
        /// <returns>The created <see cref="HttpClient"/>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public HttpClient GetAuthenticatedHttpClient(out HttpClientHandler handler)
        {
            HttpConfiguration httpConfig = HttpConfigurationHelper.GetHttpConfiguration(
                AuthenticationOptions,
                AuthenticationConfiguration,
                GetAuthenticationType()
                );

            // The handler used to build the client is handed back through the out parameter so the
            // caller can keep hold of it alongside the client.
            return RESTClient.GetHttpClient(httpConfig, out handler);
        }

        public HttpConfiguration GetAuthenticatedHttpConfiguration()
        {
            // Same configuration that GetAuthenticatedHeader and GetAuthenticatedHttpClient build,
            // returned whole so callers can set further properties such as the proxy.
            return HttpConfigurationHelper.GetHttpConfiguration(
                AuthenticationOptions,
                AuthenticationConfiguration,
                GetAuthenticationType()
                );
        }

        /// <summary>
        /// Gets HttpConfiguration and force basic credentials even for SSO so that we can call RaltaRix Server. Basic auth for the server case.
        /// </summary>
        /// <returns>The configuration for the HttpClient.</returns>
        public HttpConfiguration GetAuthenticatedHttpConfigurationForceBasic()
        {
            // When no basic credentials are stored, the user is asked for them first.
            // Dispatcher.Invoke runs the dialog synchronously on the WPF application's UI thread,
            // so this method can be called from another thread and still waits for the answer.
            if (mUsername.IsNullOrEmpty() || mPassword.IsNullOrEmpty())
            {
                bool result = false;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    result = ShowConnectionDialog(string.Empty, out _);
                });

                // Returns null when the dialog reports no success, which includes the case where
                // another dialog was already open and the call returned at once.
                if (!result)
                {
                    return null;
                }
            }

            // Always builds a basic configuration from the stored credentials, whatever
            // authentication type is configured. The proxy comes from the active auth server item,
            // or none when there is no such item.
            return HttpConfigurationHelper.GetBasicHttpConfiguration(
                mUsername,
                mPassword,
                GetAuthServerItem()?.ProxyUri
                );
        }
        
        /// <summary>
        /// Shows the connect to server dialog and gathers user/password.
        /// </summary>
        /// <param name="initialUserName">User name to prepopulate fields with.</param>
        /// <param name="userName">The user name the user provided.</param>
        /// <returns>boolean indicating if the user successfully updated the settings</returns>
        public bool ShowConnectionDialog(string initialUserName, out string userName)
        {
            userName = string.Empty;

            // Stops a second dialog from opening while one is shown. The flag is a plain field,
            // not a lock; a rejected call returns false with an empty user name.
            if (this.mConnectionDialogActive)
            {
                return false;
            }

            this.mConnectionDialogActive = true;

            try
            {
                var result = this.mCredentialDialogService.ShowCredentialDialog(
                    initialUserName,
                    null,
                    out userName,
                    out var password
                );
                
                // The entered values replace the stored basic credentials. SetBasicCredentials
                // also records the user name as the current user identity.
                SetBasicCredentials(
                    userName?.ToSecureString(),
                    password
                    );
                return result;
            }
            finally
            {
                // Cleared in finally, so an exception from the dialog service does not leave the
                // guard set and refuse every later dialog.
                this.mConnectionDialogActive = false;
            }
        }

        /// <summary>
        /// Updates the current connection status
        /// </summary>
        /// <param name="status">The new connection status</param>
        /// <param name="suppressNotification">Should we suppress any notification if the status changes</param>
        public void SetConnectionStatus(ConnectionManagerStatus status, bool suppressNotification)
        {
            bool isConnected = false;
            bool isDisconnected = false;

            var oldStatus = this.ConnectionState;

            // Events are decided only when the status actually changes. Calling with the current
            // status leaves both flags false, so repeating a status never raises Connected or
            // Disconnected again.
            if (this.ConnectionState != status)
            {
                this.ConnectionState = status;

                // Entering Connected raises Connected when coming from Unknown, Disconnected,
                // CredentialsError or ConnectionError. Moving from Connected, CredentialsError or
                // ConnectionError to Disconnected or another error raises Disconnected. Moving
                // from Disconnected to CredentialsError or ConnectionError also raises
                // Disconnected. Any move into SettingsUpdatedConnectionLost raises nothing, and
                // leaving Unknown raises nothing unless the new state is Connected.
                switch (oldStatus)
                {
                    case ConnectionManagerStatus.Unknown:
                        if (status == ConnectionManagerStatus.Connected)
                            isConnected = true;
                        break;
                    case ConnectionManagerStatus.Disconnected:
                        switch (status)
                        {
                            case ConnectionManagerStatus.Connected:
                                isConnected = true;
                                break;
                            case ConnectionManagerStatus.CredentialsError:
                                isDisconnected = true;
                                break;
                            case ConnectionManagerStatus.SettingsUpdatedConnectionLost:
                                break;
                            case ConnectionManagerStatus.ConnectionError:
                                isDisconnected = true;
                                break;
                        }
                        break;
                    case ConnectionManagerStatus.Connected:
                        switch (status)
                        {
                            case ConnectionManagerStatus.SettingsUpdatedConnectionLost:
                                break;
                            case ConnectionManagerStatus.Disconnected:
                                isDisconnected = true;
                                break;
                            case ConnectionManagerStatus.CredentialsError:
                                isDisconnected = true;
                                break;
                            case ConnectionManagerStatus.ConnectionError:
                                isDisconnected = true;
                                break;
                        }
                        break;
                    case ConnectionManagerStatus.CredentialsError:
                        switch (status)
                        {
                            case ConnectionManagerStatus.Disconnected:
                                isDisconnected = true;
                                break;
                            case ConnectionManagerStatus.Connected:
                                isConnected = true;
                                break;
                            case ConnectionManagerStatus.SettingsUpdatedConnectionLost:
                                break;
                            case ConnectionManagerStatus.ConnectionError:
                                isDisconnected = true;
                                break;
                        }
                        break;

                    // Once in SettingsUpdatedConnectionLost, no transition raises an event, so a
                    // later change to Connected is applied without notifying subscribers.
                    case ConnectionManagerStatus.SettingsUpdatedConnectionLost:
                        break;

                    case ConnectionManagerStatus.ConnectionError:
                        switch (status)
                        {
                            case ConnectionManagerStatus.Disconnected:
                                isDisconnected = true;
                                break;
                            case ConnectionManagerStatus.Connected:
                                isConnected = true;
                                break;
                            case ConnectionManagerStatus.CredentialsError:
                                isDisconnected = true;
                                break;
                        }
                        break;
                }
            }

            this.ConnectionState = status;
            // With suppressNotification, the status still changes and only the events are skipped.
            // For example, Connected to CredentialsError with suppression makes IsConnected false
            // but raises no Disconnected event.
            if (!suppressNotification)
            {
                if (isConnected)
                {
                    this.Connected?.Invoke(this, EventArgs.Empty);
                }
                else if (isDisconnected)
                {
                    this.Disconnected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns basic credentials used by the service (if any).
        /// </summary>
        public (SecureString userName, SecureString password) GetBasicCredentials()
        {
            // Returns the stored SecureString instances as they are; either may be null when no
            // credentials have been set yet.
            return (mUsername, mPassword);
        }

        /// <summary>
        /// Gets information about IdP type and technology based on currently set client-side configuration.
        /// </summary>
        /// <returns><see cref="ValueTuple<>"/> containing <see cref="IdpProvider"/> and <see cref="IdpTechnology"/>.</returns>
        public (IdpProvider? provider, IdpTechnology? technology) GetIdpProviderInfo()
        {
            // Uses the pending IdP item when one is cached, otherwise the enabled IdP item from
            // the configuration, and lets the helper read provider and technology from it.
            return RaltaRixServerHelper.GetServerItemIdpProviderInfo(GetIdpServerItem());
        }

        /// <summary>
        /// Requests an OAuth token must be via the secure token service configured in the providing 
        /// <see cref="AuthenticationConfiguration"/>.
        /// </summary>
        /// <param name="stsUrl">URL of secure token service server (URL of IdP).</param>
        /// <param name="stsProxy">Optional proxy path, used by tenant.</param>
        /// <param name="oAuthServerUrl">SSO RP URL (e.g. RaltaRix server).</param>
        /// <param name="oAuthServerProxy">Optional proxy path, used by tenant.</param>
        /// <param name="wsTrustVersion">Specific version of WS-Trust protocol. Below makes IdP initial support backwards compatible with other WS Trust version</param>
        /// <param name="stsServerResponded">(out) set to true if a valid token received from OAuth server.</param>
        /// <param name="stsTokenIssued">(out) set to true if STS returned SAML token.</param>
        /// <param name="oAuthToken">(out) configured OAuth server specific SecureString token.</param>
        /// <param name="tokenExpiration">(out) Expiration date of returned oAuthToken.</param>
        /// <returns>boolean indicating if the token retrieval succeeded.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public bool RequestOAuthTokenViaSts(
            string stsUrl,
            string stsProxy,
            string oAuthServerUrl,
            string oAuthServerProxy,
            string wsTrustVersion,
            out bool stsServerResponded,
            out bool stsTokenIssued,
            out SecureString oAuthToken,
            out DateTime tokenExpiration)
        {
            // Blank or whitespace URLs are rejected with ArgumentNullException, as well as null
            // ones.
            if (string.IsNullOrWhiteSpace(stsUrl))
            {
                throw new ArgumentNullException(nameof(stsUrl));
            }

            if (string.IsNullOrWhiteSpace(oAuthServerUrl))
            {
                throw new ArgumentNullException(nameof(oAuthServerUrl));
            }

            // Defaults are assigned before the try, so the failure returns and the catch hand them
            // back unchanged: false flags, a null token and DateTime.MinValue.
            stsServerResponded = false;
            stsTokenIssued = false;
            oAuthToken = null;
            tokenExpiration = DateTime.MinValue;

            try
            {
                AuthenticationConfiguration idpConfiguration = mAuthenticationConfigurationService.GetIdpStsSamlConfiguration(
                    stsUrl,
                    stsProxy,
                    oAuthServerUrl,
                    RESTClient.CreateUri(oAuthServerProxy),
                    wsTrustVersion
                    );

                if (idpConfiguration == null)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RequestOAuthTokenViaSts)}: Failed to get SSO configuration.");
                    return false;
                }

                // Stores the STS configuration as the active Idp configuration for regular
                // operators. This replaces whatever configuration was set before, so later header
                // and client calls on this service use it too.
                mAuthOptionsService.SetConfiguration(Torrovio.Authentication.Configurations.AuthenticationType.Idp, OperatorType.Regular, idpConfiguration);
                // Blocks on the asynchronous token request through Result. An exception from that
                // request is caught below and becomes a false return.
                AuthenticationOptions authOptions = mAuthOptionsService.GetAuthenticationTokenAsync(
                    Torrovio.Authentication.Configurations.AuthenticationType.Idp,
                    OperatorType.Regular).Result;

                if (authOptions?.Token == null)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RequestOAuthTokenViaSts)}: Failed to get SSO authentication token.");
                    return false;
                }

                if (AuthenticationOptions.Token is not TorrovioOAuth2Token ssoToken)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RequestOAuthTokenViaSts)}: SSO authentication token type '{AuthenticationOptions.Token.GetType()}' is not expected.");
                    return false;
                }

                // The access token is handed out as the SecureString held by the token object.
                oAuthToken = ssoToken.AccessToken;

                // Convert from UTC time epoch time
                tokenExpiration = DateTimeOffset.FromUnixTimeSeconds(ssoToken.ExpiresIn).DateTime;

                return true;
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RequestOAuthTokenViaSts)}: Error while parsing OAuth token received from server '{stsUrl}'.");
                // The exception is logged and swallowed; callers only see the false return and the
                // default out values.
                Diagnostic.PublishException(e);
                return false;
            }
        }

        /// <summary>
        /// Refreshes JWT Session if needed to maintain connection.
        /// </summary>
        /// <param name="server">Server to reauthenticate with.</param>
        /// <param name="notificationType">Specifies how to notify users about errors.</param>
        /// <param name="force">Forces execution of this method.</param>
        /// <param name="error">Holds the output arguments. Contains the result description.</param>
        /// <returns></returns>
        public bool RefreshActiveSession(
            ServerType server,
            ExceptionNotificationType notificationType,
            bool force,
            out string error)
        {
            // Stays empty on every success path. On failure it holds the connection state name,
            // for example "CredentialsError".
            error = string.Empty;

            // Authentication not required.
            if (!force && IsConnected && !NeedsReauthentication(server))
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RefreshActiveSession)}: Already authenticated with server {server}");

                return true;
            }

            // Only RobotManager and TorrovioDevServer can be reauthenticated. Other types throw,
            // either from NeedsReauthentication above when connected and not forced, or from the
            // else branch.
            if (server == ServerType.RobotManager || server == ServerType.TorrovioDevServer)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, $"ConnectionManagerService.RefreshActiveSession: Reauthenticating...");

                // This overload connects to the auth server resolved by GetAuthServerItem.
                // Exceptions are handled inside and partial connection is allowed, so a server
                // that answered with a non-credential failure still counts as reconnected.
                bool connected = Connect(
                    handleExceptions: true,
                    notificationType,
                    showProgressBar: true,
                    allowPartialConnection: true,
                    force: force);

                if (connected)
                {
                    return true;
                }
                else
                {
                    error = this.ConnectionState.ToString();
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(RefreshActiveSession)}: Failed to reauthenticate. Connection state: {this.ConnectionState}");

                    return false;
                }
            }
            else
            {

                throw new ApplicationException($"Authentication is not supported for server {server}.");
            }
        }

        /// <summary>
        /// Sets the basic credentials that will be used during basic authentication or for non SSO connections.
        /// </summary>
        /// <param name="userName">User name of the credentials.</param>
        /// <param name="password">Password of the credentials</param>
        public void SetBasicCredentials(SecureString userName, SecureString password)
        {
            // NeedsReauthentication compares these stored values with the ones in the current
            // authentication options. Credentials that differ make the next non-forced Connect or
            // Authenticate sign in again.
            mUsername = userName;
            mPassword = password;

            // Set the user information that will be passed to the server so that we can log which user connected
            this.BurnContextInformation(new User
            {
                Id = userName.FromSecureString(),
            });
        }

        /// <summary>
        /// Gets the ServerConfigurationItem for the speficied ServerType.
        /// </summary>
        /// <param name="server">The Server Type</param>
        /// <returns>The request Server Configuration Item</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public ServerConfigurationItem GetServerConfigurationItem(ServerType server)
        {
            // Pending items win over the persisted configuration. The read lock is released before
            // the helper is called, so configuration lookups run outside the lock.
            mServerConfigurationItemsLock.EnterReadLock();

            // Start new try to make sure unlock occurs.
            try
            {
                if (mServerConfigurationItems.TryGetValue(server, out var item))
                {
                    return item;
                }
            }
            finally
            {
                mServerConfigurationItemsLock.ExitReadLock();
            }

            ServerConfigurationItem result = RaltaRixServerHelper.GetServerConfigurationItem(server);

            // Never returns null. A server missing from both the dictionary and the configuration
            // yields a new item that carries only the requested name, with every other property at
            // its default.
            if (result == null)
            {
                result = new ServerConfigurationItem
                {
                    Name = server
                };
            }

            return result;
        }

        /// <summary>
        /// Sets the ServerConfigurationItem for the specidied ServerType.
        /// </summary>
        /// <param name="item">The values of the configuration item to be used. Null removes the cached item.</param>
        /// <param name="server">The type of Server configuration.</param>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public void SetServerConfigurationItem(ServerConfigurationItem item, ServerType server)
        {
            mServerConfigurationItemsLock.EnterWriteLock();

            // Start new try to make sure unlock occurs.
            try
            {
                // Passing null removes the pending item, so later reads for that server fall back
                // to the persisted configuration.
                if (item == null)
                {
                    this.mServerConfigurationItems.Remove(server);
                    return;
                }

                // The item goes through EnforceHttpsScheme and is then cached under the given
                // server type, replacing any pending item already held for that type.
                RaltaRixServerHelper.EnforceHttpsScheme(item);
                this.mServerConfigurationItems[server] = item;
            }
            finally
            {
                mServerConfigurationItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Saves all configuration items to configuration file.
        /// </summary>
        public void SyncServerConfigurationItems()
        {
            mServerConfigurationItemsLock.EnterWriteLock();

            // Start new try to make sure unlock occurs.
            try
            {
                // Persists every pending item and clears the dictionary under the same write lock,
                // so no item can be added between the save and the clear. From then on, reads go
                // to the persisted configuration.
                RaltaRixServerHelper.UpdateServerConfigurationItem(mServerConfigurationItems.Values);
                this.mServerConfigurationItems.Clear();
            }
            finally
            {
                mServerConfigurationItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Connects to the current server and authenticates with the server using the current server configuration
        /// </summary>
        /// <returns>A boolean indicating if the connection was successful</returns>
        public bool Connect()
        {
            // Default connection: exceptions handled inside, all errors shown to the user,
            // progress bar on, partial connection allowed, and an existing connection reused.
            return this.Connect(true, ExceptionNotificationType.All, true, true, false);
        }

        /// <summary>
        /// Connects to the automation server with specified credentials.
        /// </summary>
        /// <param name="userName">String, security principal username.</param>
        /// <param name="password">SecureString, user password.</param>
        /// <param name="serverUrl">Server url.</param>
        /// <returns>A boolean indicating if the connection was successful.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public bool Connect(string userName, SecureString password, string serverUrl)
        {
            // All three inputs are required. Whitespace user names or URLs and empty passwords are
            // rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentNullException(nameof(userName));
            
            if (password.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(password));

            if (string.IsNullOrWhiteSpace(serverUrl))
                throw new ArgumentNullException(nameof(serverUrl));

            Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Connect)}(DEBUG): Connecting to '{serverUrl}' as '{userName}' using basic authentication.");

            // Builds a basic-only setup: an enabled RobotManager item for the URL, plus disabled
            // IdP and TorrovioDevServer items, so RobotManager is the only enabled server of the
            // three.
            var primaryServerItem = new ServerConfigurationItem()
            {
                Name = ServerType.RobotManager,
                BaseUrl = serverUrl,
                Enabled = true,
            };
            
                // Indicate use of basic installer agent authentication type.
                // For Connect usage only, use API outside of ServerConfigurationItem class to survive refresh cache.
                primaryServerItem.OptionalAttributes[nameof(AuthenticationType)] = AuthenticationType.Basic.ToString();

                SetServerConfigurationItem(primaryServerItem, ServerType.RobotManager);

                var idpServerItem = new ServerConfigurationItem()
                {
                    Name = ServerType.IdP,
                    Enabled = false // don't use idp server
                };
                SetServerConfigurationItem(idpServerItem, ServerType.IdP);

                var authServerItem = new ServerConfigurationItem()
                {
                    Name = ServerType.TorrovioDevServer,
                    Enabled = false // don't use authentication server
                };
                SetServerConfigurationItem(authServerItem, ServerType.TorrovioDevServer);

                // The three items are persisted and the pending dictionary is emptied, so
                // everything after this point reads them back from the configuration.
                SyncServerConfigurationItems();

            // The package server client is fetched as required and told to reread its server URL.
            // ServerRefreshed subscribers then learn that the configuration changed.
            var packageServerClient = mServiceProvider.GetService<IPackageServerClient>(true);
            packageServerClient.RefreshServerUrl();
            NotifyServerRefreshed();

            // Credentials are stored before connecting because Authenticate's Basic branch reads
            // them and throws when they are missing.
            SetBasicCredentials(userName.ToSecureString(), password);


            // Forced connection to RobotManager with exceptions handled, no user notification, no
            // progress bar and no partial success. Any failure returns false, including a server
            // that answered with an error.
            return this.Connect(ServerType.RobotManager, true, ExceptionNotificationType.None, showProgressBar: false, allowPartialConnection: false, force: true);
        }

        /// <summary>
        /// Connects to the current server and authenticates with the server using the current server configuration
        /// </summary>
        /// <param name="handleExceptions">Specifies whether the exceptions need to be handled inside this method or not.</param>
        /// <param name="exceptionNotificationType">Specifies how to notify users about errors.</param>
        /// <param name="showProgressBar">Specifies whether progress bar should be displayed or not.</param>
        /// <param name="allowPartialConnection">Specifies whether the complete process of connection should happen before declaring success or not.</param>
        /// <returns>A boolean indicating if the connection was successful</returns>
        public bool Connect(bool handleExceptions,
            ExceptionNotificationType exceptionNotificationType,
            bool showProgressBar,
            bool allowPartialConnection,
            bool force)
        {
            // Undefined stands for no enabled auth server and makes the overload below log an
            // error and return false.
            var authServer = GetAuthServerItem()?.Name ?? ServerType.Undefined;

            return Connect(
                authServer,
                handleExceptions,
                exceptionNotificationType,
                showProgressBar,
                allowPartialConnection,
                force);
        }

        /// <summary>
        /// Connects to the current server and authenticates with the server using the current server configuration
        /// </summary>
        /// <param name="authServer">Specifies which server configuration should be used for authentication.</param>
        /// <param name="handleExceptions">Specifies whether the exceptions need to be handled inside this method or not.</param>
        /// <param name="exceptionNotificationType">Specifies how to notify users about errors.</param>
        /// <param name="showProgressBar">Specifies whether progress bar should be displayed or not.</param>
        /// <param name="allowPartialConnection">Specifies whether the complete process of connection should happen before declaring success or not.</param>
        /// <returns>A boolean indicating if the connection was successful</returns>
        public bool Connect(
            ServerType authServer,
            bool handleExceptions,
            ExceptionNotificationType exceptionNotificationType,
            bool showProgressBar,
            bool allowPartialConnection,
            bool force)
        {
            var result = false;

            if (authServer == ServerType.Undefined)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Connect)}: Error authenticating. No valid server configuration.");
                return false;
            }

            // This check runs before the lock, so a caller that is already connected returns
            // without waiting for a connection attempt in progress.
            if (!force)
            {
                // In case if it is already authenticated, then no need to authenticate again
                if (IsConnected && !NeedsReauthentication(authServer))
                {
                    Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Connect)}: Already authenticated with server {authServer}");

                    return true;
                }
            }

            // Serializes connection attempts on this instance. Two callers that both passed the
            // check above will authenticate one after the other.
            lock (mSyncObject)
            {
                try
                {
                    if (showProgressBar)
                        mProcessingIndicatorService?.Show(Resources.Dialog_Message_Connecting);

                    User user = null;

                    // Only these two server types are supported. Others throw, and the throw is
                    // then logged and either swallowed or rethrown according to handleExceptions.
                    if (authServer == ServerType.RobotManager || authServer == ServerType.TorrovioDevServer)
                    {
                        result = ConnectToRobotManager(authServer, exceptionNotificationType, handleExceptions, allowPartialConnection, force, out user);
                    }
                    else
                    {
                        throw new ApplicationException($"Authentication for server '{authServer}' is not supported.");
                    }

                    // Only success stores the user and sets Connected. A failure leaves whatever
                    // status InternalHandleException set, or the old status when
                    // ConnectToRobotManager returned false without an exception.
                    if (result)
                    {
                        BurnContextInformation(user);
                        this.SetConnectionStatus(ConnectionManagerStatus.Connected, suppressNotification: false);
                    }

                    Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Connect)}: Finished authentication with server. Result :{result}.");
                }
                catch (Exception exception)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(Connect)}: Error occurred while connecting to server.");
                    Diagnostic.PublishException(TraceCategory.OSS, exception);

                    // With handleExceptions false, the exception is rethrown after logging.
                    // Otherwise the method falls through and returns false.
                    if (!handleExceptions)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs in every case, so the indicator is cleared even when showProgressBar
                    // was false.
                    mProcessingIndicatorService?.Clear();
                }
            }
            return result;
        }

        /// <summary>
        /// Disconnects from the current Automation Server
        /// </summary>
        public void Disconnect(bool suppressNotification = true)
        {
            // Forgets the user identity and sets Disconnected; events are suppressed by default.
            // Stored basic credentials and authentication options are left as they are.
            mUserInformation = null;
            this.SetConnectionStatus(ConnectionManagerStatus.Disconnected, suppressNotification);

            // Clear cache so updated endpoints will be retrieved on the next connection.
            RobotManagerEndpointHelper.ClearAllCache();
        }
        
        /// <summary>
        /// Gets the credential status of the current server.
        /// Should be used after connection only.
        /// </summary>
        /// <param name="excludeOperatorId">Whether to skip setting the <see cref="CustomHeaders.OperatorIdHeaderName"/> header. Used by status update and initial authentication.</param>
        /// <returns><c>false</c> if request to endpoints fails due to invalid credentials or authorization failure, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public bool GetEndpointsForCurrentServer(
            bool excludeOperatorId,
            out bool isCredentialError)
        {
            // Convenience overload that never notifies the user about errors.
            return this.GetEndpointsForCurrentServer(
                excludeOperatorId,
                ExceptionNotificationType.None,
                out isCredentialError);
        }

        /// <summary>
        /// Gets the credential status of the current server.
        /// Should be used after connection only.
        /// </summary>
        /// <param name="excludeOperatorId">Whether to skip setting the <see cref="CustomHeaders.OperatorIdHeaderName"/> header. Used by status update and initial authentication.</param>
        /// <param name="notificationType">How to show any exceptions that occur.</param>
        /// <returns><c>false</c> if request to endpoints fails due to invalid credentials or authorization failure, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        public bool GetEndpointsForCurrentServer(
            bool excludeOperatorId,
            ExceptionNotificationType notificationType,
            out bool isCredentialError)
        {
            isCredentialError = false;
            var serverItem = GetAuthServerItem();

            if (serverItem == null)
            {
                Diagnostic.TraceWarning(TraceCategory.OSS, "Cannot request endpoints from server. No valid server configuration.");
                return false;
            }

            // Endpoints not requited if cached endpoints correspond to current server.
            if (RobotManagerEndpointHelper.HasCache(serverItem.BaseUrl))
            {
                // A cached base URL returns true without any request, so true here does not prove
                // that the current credentials are still accepted.
                return true;
            }

            // Without options or a configuration no request can be signed; this is the state
            // before the first successful Authenticate.
            if (AuthenticationOptions == null || AuthenticationConfiguration == null)
            {
                Diagnostic.TraceWarning(TraceCategory.OSS, "Cannot request endpoints from server. No valid authentication options or configuration.");
                return false;
            }

            // Exceptions are handled and the caller's notification type applies. With None, a
            // failure just returns false, and isCredentialError tells whether the server answered
            // 401.
            return this.GetEndpoints(
                AuthenticationOptions,
                AuthenticationConfiguration,
                GetAuthenticationType(),
                serverItem.BaseUrl,
                excludeOperatorId,
                notificationType,
                handleExceptions: true,
                out isCredentialError,
                out _);
        }

        /// <summary>
        /// Gets the credential status of the specified server.
        /// </summary>
        /// <param name="baseUrl">Base url of the server for which endpoints need to be determined.</param>
        /// <param name="proxyUri">Optional proxy used for the request.</param>
        /// <param name="userName">User name to be used for authentication.</param>
        /// <param name="password">Password associated with the specified username.</param>
        /// <returns><c>false</c> if request to endpoints fails due to invalid credentials or authorization failure, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="baseUrl"/> is <see langword="null"/>,</para>
        /// <para><paramref name="userName"/> is <see langword="null"/> or empty, or</para>
        /// <para><paramref name="password"/> is <see langword="null"/> or empty.</para>
        /// </exception>
        public bool GetEndpointsForServer(string baseUrl, Uri proxyUri, SecureString userName, SecureString password)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));

            if (userName.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(userName));

            if (password.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(password));

            // Endpoints not requited if cached endpoints correspond to current server.
            if (RobotManagerEndpointHelper.HasCache(baseUrl))
            {
                return true;
            }

            // Builds a one-off basic configuration from the given credentials, leaving the stored
            // credentials and authentication options untouched. On success the endpoints are
            // cached under baseUrl, so later calls for the same URL return true from the cache.
            var httpConfig = HttpConfigurationHelper.GetBasicHttpConfiguration(
                userName,
                password,
                proxyUri);

            return GetEndpoints(
                httpConfig,
                AuthenticationType.Basic,
                baseUrl,
                excludeOperatorId: false,
                ExceptionNotificationType.None,
                handleExceptions: true,
                out _,
                out _);
        }

        /// <summary>
        /// Gets the credential status of the specified server using the configured 
        /// authentication options.
        /// </summary>
        /// <param name="baseUrl">Base url of the server for which endpoints need to be determined.</param>
        /// <returns><c>false</c> if request to endpoints fails due to invalid credentials or authorization failure, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="baseUrl"/> is <see langword="null"/> or empty.
        /// </exception>
        public bool GetEndpointsForServer(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));

            // When not connected, the current auth server is authenticated first so that
            // AuthenticationOptions is filled. Its return value is not checked, and any exception
            // it throws reaches the caller.
            if (ConnectionState != ConnectionManagerStatus.Connected)
            {
                // Authenticate with current auth server to request endpoints for the current IdP server.
                this.Authenticate();
            }

            // Requests endpoints with the operator id kept, no user notification and exceptions
            // handled, so every failure shows only as false.
            return this.GetEndpoints(
                AuthenticationOptions,
                AuthenticationConfiguration,
                GetAuthenticationType(),
                baseUrl,
                false,
                ExceptionNotificationType.None,
                true,
                out _,
                out _);
        }

        /// <summary>
        /// Builds custom delegating handler including DelegatingHandlerWrapper for HTTP request manipulation. 
        /// </summary>
        /// <param name="innerHandler"></param>
        /// <returns></returns>
        public IDelegatingHandler GetCustomHttpHandler(HttpClientHandler innerHandler)
        {
            if (innerHandler == null)
            {
                throw new ArgumentNullException(nameof(innerHandler));
            }

           
                // A new refresh handler is made by the factory on every call and combined with the
                // given inner handler in a DelegatingHandlerWrapper.
                var handler = mRefreshTokenHandlerFactory.CreateHandler();
                return new DelegatingHandlerWrapper(handler, innerHandler);
           
        }

        public void NotifyServerRefreshed()
        {
            // Raised synchronously on the caller's thread; Connect with credentials raises it
            // after persisting new server items.
            this.ServerRefreshed?.Invoke(this, EventArgs.Empty);
        }

        private AuthenticationType GetAuthenticationType(ServerType? serverType = null)
        {
            // With a server type, the item comes from GetServerConfigurationItem and is never
            // null; without one, it comes from GetAuthServerItem and can be null.
            var authServerItem = serverType != null
                    ? GetServerConfigurationItem((ServerType)serverType)
                    : GetAuthServerItem();

            var idpServerItem = GetIdpServerItem();

            return GetAuthenticationType(
                authServerItem,
                idpServerItem);
        }

        private AuthenticationType GetAuthenticationType(
            ServerConfigurationItem authServerItem,
            ServerConfigurationItem idpServerItem)
        {
            return RaltaRixServerHelper.GetAuthenticationType(authServerItem, idpServerItem);
        }

        private bool NeedsReauthentication(ServerType server)
        {
            // Only the two auth server types are valid; callers such as Authenticate reach this
            // with serverItem.Name, so an item for any other type throws here.
            if (server != ServerType.RobotManager && server != ServerType.TorrovioDevServer)
            {
                throw new ApplicationException($"Server {server} is not supported.");
            }

            AuthenticationType authType = GetAuthenticationType(
                    serverType: server);

            switch (authType)
            {
                case AuthenticationType.Basic:

                    // Basic returns true when nothing is stored, or when either stored value does
                    // not equal the one in the current options. SecureString does not override
                    // Equals, so this compares instances. Fresh SecureStrings with the same text
                    // therefore still count as different.
                    if (mUsername == null || mPassword == null)
                        return true; // No credentials cached.

                    if (!mUsername.Equals(AuthenticationOptions?.Username))
                        return true; // Username different.

                    if (!mPassword.Equals(AuthenticationOptions?.Password))
                        return true; // password different.

                    return false; // Credentials have not changed.

                case AuthenticationType.Idp:
                    // For Idp only the presence of options matters; token expiry is not checked
                    // here.
                    if (AuthenticationOptions == null)
                        return true; // No authentication options cached.

                    return false;

                // None and Kerberos never ask for reauthentication through this check.
                case AuthenticationType.None:
                case AuthenticationType.Kerberos:
                    return false;

                default:
                    throw new ApplicationException($"{nameof(AuthenticationType)} {authType} is not supported.");
            }
        }

        /// <summary>
        /// Connects server working as a part of Automation Server.
        /// </summary>
        /// <param name="server">Type of automation server.</param>
        /// <param name="notifyType">How/whether the user should be notified about any exceptions. Determines logging.</param>
        /// <param name="handleExceptions">Whether to suppress certain exceptions (but not <paramref name="notifyType"/> related subset). When false, still logs all exceptions.</param>
        /// <param name="user">(out) user.</param>
        /// <returns>True if it successfully connects; false, otherwise.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        private bool ConnectToRobotManager(ServerType server, ExceptionNotificationType notifyType, bool handleExceptions, bool allowPartialConnection, bool force, out User user)
        {
            Diagnostic.TraceVerbose(TraceCategory.OSS, "Started authenticating...");

            user = null;

            bool isCredentialError = false;
            bool serverResponded;

            try
            {
                // A false return from Authenticate becomes an ApplicationException.
                // InternalHandleException classifies it as a credentials error with the server
                // counted as having responded.
                if (!this.Authenticate(server, OperatorType.Regular, force))
                {
                    throw new ApplicationException("Failed to authenticate.");
                }

                ServerConfigurationItem serverItem = GetServerConfigurationItem(server);

                AuthenticationType authType = GetAuthenticationType(server);

                // Apply URI from ServerConfigurationItem, as always used for custom API calls.
                var httpConfig = HttpConfigurationHelper.GetHttpConfiguration(AuthenticationOptions, AuthenticationConfiguration, authType);
                // The server item's proxy overrides whatever proxy the helper put into the
                // configuration.
                httpConfig.ProxyUri = serverItem.ProxyUri;

                IHttpWebResponse response;

                switch (authType)
                {
                    case AuthenticationType.Basic:
                        // For Basic and Kerberos the user id comes from the options' user name;
                        // for Kerberos that is the principal name Authenticate put there.
                        user = new User { Id = AuthenticationOptions.Username.FromSecureString() };

                        response = ExecuteConnectionEndpoint(
                            serverItem.BaseUrl,
                            TORROVIO_AUTH_BASIC_PATH,
                            httpConfig);
                        break;

                    case AuthenticationType.Kerberos:
                        user = new User { Id = AuthenticationOptions.Username.FromSecureString() };

                        // Kerberos requests authenticate with the process's Windows credentials
                        // through UseDefaultCredentials.
                        httpConfig.UseDefaultCredentials = true;

                        response = ExecuteConnectionEndpoint(
                           serverItem.BaseUrl,
                           TORROVIO_AUTH_SSO_PATH,
                           httpConfig);
                        break;


                    case AuthenticationType.Idp:
                        var idpConfiguration = AuthenticationConfiguration as IdpConfiguration;
                        if (idpConfiguration == null)
                        {
                            Diagnostic.TraceWarning(TraceCategory.OSS, $"Failed to connect to server '{server}' using authentication type '{authType}' due to invalid configuration.");
                            return false;
                        }

                        // For IdP the identity is the stored basic user name in RPA mode, and the
                        // current user principal name otherwise.
                        user = RaltaRixServerHelper.IsRpaEnabled
                            ? new User { Id = mUsername.FromSecureString() }
                            : new User { Id = RaltaRixServerHelper.CurrentUserPrincipalName };

                        var (providerType, providerTechnology) = (idpConfiguration.ProviderType, idpConfiguration.ProviderTechnology);
                        if (providerType == IdpProvider.RobotManager && providerTechnology == IdpTechnology.Certificate)
                        {
                            // The server may expose either the basic (Robotics) or the SSO
                            // (RoboticsSSO) package. On the first attempt the basic path is tried,
                            // then the SSO path, and the flag records which one answered; later
                            // calls go straight to the recorded path. For example, if basic fails
                            // and SSO succeeds, the flag becomes false and the SSO paths are used
                            // here and in GetEndpoints.
                            Diagnostic.TraceVerbose(TraceCategory.OSS, $"Connecting to server '{server}' using authentication type '{authType}' provider type '{IdpProvider.RobotManager}' technology '{IdpTechnology.Certificate}'.");

                            // Check if using basic or SSO Robot Manager package.
                            if (mIsRmCertAuthUsingBasicPackage == null)
                            {
                                // Attempt to connect to Robotics package endpoint.
                                Diagnostic.TraceVerbose(TraceCategory.OSS, "Attempting to connect to 'Robotics' package endpoint.");
                                response = ExecuteConnectionEndpoint(
                                    serverItem.BaseUrl,
                                    TORROVIO_AUTH_BASIC_PATH,
                                    httpConfig);
                                // Set before the success check, so that on success the flag
                                // already says basic.
                                mIsRmCertAuthUsingBasicPackage = true;
                                if (response.Success)
                                {
                                    break;
                                }

                                // Attempt to connect to RoboticsSSO package endpoint.
                                Diagnostic.TraceVerbose(TraceCategory.OSS, "Attempting to connect to 'RoboticsSSO' package endpoint.");
                                response = ExecuteConnectionEndpoint(
                                    serverItem.BaseUrl,
                                    TORROVIO_AUTH_SSO_PATH,
                                    httpConfig);
                                mIsRmCertAuthUsingBasicPackage = false;
                                if (response.Success)
                                {
                                    break;
                                }

                                // Reset flag to indicate RM endpoint couldn't be discovered.
                                Diagnostic.TraceWarning(TraceCategory.OSS, "Failed to connect to both 'Robotics' and 'RoboticsSSO' packages endpoints.");
                                // Neither path answered, so the flag returns to null and the next
                                // connection probes again. The response still holds the SSO
                                // failure, which the checks below turn into an exception.
                                mIsRmCertAuthUsingBasicPackage = null;
                                break;
                            }

                            response = ExecuteConnectionEndpoint(
                                serverItem.BaseUrl,
                                mIsRmCertAuthUsingBasicPackage.Value ? TORROVIO_AUTH_BASIC_PATH : TORROVIO_AUTH_SSO_PATH,
                                httpConfig);
                            break;
                        }

                        // Every other IdP provider is rejected in unattended RPA mode; in attended
                        // mode it uses the SSO connection path.
                        if (RaltaRixServerHelper.IsRpaEnabled)
                        {
                            throw new ApplicationException($"Unattended RPA mode is not supported for authentication mode '{authType}', " +
                                $"provider type '{idpConfiguration.ProviderType}', technology '{idpConfiguration.ProviderTechnology}'.");
                        }

                        response = ExecuteConnectionEndpoint(
                            serverItem.BaseUrl,
                            TORROVIO_AUTH_SSO_PATH,
                            httpConfig);
                        break;

                    default:
                        throw new ApplicationException($"Authentication type {authType} is not supported.");
                }

                // Used to differentiate between credential error and other communication errors.
                serverResponded = true;
                // Taken from the connection response before the failure check. If
                // CheckHttpResponseFailure throws, a 401 is still known as a credentials error at
                // the partial-connection decision below. On success, GetEndpoints replaces the
                // value.
                isCredentialError = response.StatusCode == HttpStatusCode.Unauthorized;

                // Throws ApplicationException for 4xx responses and WebException otherwise; the
                // catch turns these into CredentialsError or ConnectionError.
                CheckHttpResponseFailure(response, $"Failed to authenticate. {response.GetErrorMessage()}");

                Diagnostic.TraceInfo(TraceCategory.OSS, $"Successfully authenticated with server '{serverItem.Name}'.");

                // A 403 or 404 from the endpoint-details request still returns true, because the
                // connection call above has already succeeded; GetEndpoints also turns endpoint
                // use off in that case.
                bool result = GetEndpoints(
                    AuthenticationOptions,
                    AuthenticationConfiguration,
                    authType,
                    serverItem.BaseUrl,
                    excludeOperatorId: false,
                    notifyType,
                    handleExceptions,
                    out isCredentialError,
                    out bool isAccessError);

                // Return if successful
                if (result || isAccessError)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error while authenticating with server.");

                // Print stacktrace as error on first attempt as it will update connection status.
                Diagnostic.PublishException(TraceCategory.OSS, e);

                // Sets serverResponded to true for ApplicationException and JsonException, false
                // for anything else, and rethrows when handleExceptions is false.
                InternalHandleException(e, out serverResponded, handleExceptions, notifyType);
            }

            // With partial connection allowed, a failure where the server answered and the reason
            // was not a 401 still counts as success. A 403 from the connection call throws
            // ApplicationException, so serverResponded is true and isCredentialError false, giving
            // true. A 401 makes isCredentialError true, and a 503 throws WebException, so
            // serverResponded is false; both give false.
            if (allowPartialConnection && serverResponded && !isCredentialError)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "Non-credentials related communication error happened, treat as succeeded.");
                return true;
            }

            Diagnostic.TraceError(TraceCategory.OSS, $"Failed to connect or authenticated with server. Server responded: {serverResponded}, is credential error: {isCredentialError}.");
            return false;
        }

        /// <summary>
        /// Executes the connection endpoint for the provided base URL using the provided configuration.
        /// </summary>
        private IHttpWebResponse ExecuteConnectionEndpoint(
            string baseUrl,
            string relativeUrl,
            HttpConfiguration configuration)
        {
            // Joins the relative path to the base URL, logs it, and sends a GET without a body.
            string url = RESTClient.UrlCombine(baseUrl, relativeUrl);
            Diagnostic.TraceInfo(TraceCategory.OSS, $"Authentication URL: {url}");

            var response = RESTClient.ExecuteRequest(url,"GET", null, configuration, true);

            return response;
        }

        /// <summary>
        /// Check the response of a HTTPs request and throw an exception if there is in issue.
        /// </summary>
        private void CheckHttpResponseFailure(IHttpWebResponse response, string errorMsg)
        {
            // A successful response returns quietly. Otherwise the status code picks the
            // exception: 401 or 403 raise ApplicationException, while 500 or 502 raise
            // WebException. Each exception carries the response's own exception as its inner
            // exception.
            if (response.Success)
                return;

            int code = (int)(response.StatusCode);

            if (code >= 400 && code < 500)
                throw new ApplicationException(errorMsg, response.Exception);
            else
                throw new WebException(errorMsg, response.Exception);
        }

        /// <summary>
        /// Handles both basic authentication and RaltaRix SSO exceptions (Login error or communication error)
        /// </summary>
        /// <param name="ex">Exception object</param>
        private void InternalHandleException(Exception ex, out bool authServerResponded, bool handleExceptions, ExceptionNotificationType notifyType)
        {
            // None changes the status without raising events or showing anything. All shows a
            // message for every error. CredentialErrorsOnly shows one only for
            // ApplicationException and JsonException, and ConnectionErrorsOnly only for other
            // exceptions.
            bool showLogsOnly = (notifyType == ExceptionNotificationType.None); // don't show any error message
            bool showProcessIndicator = (notifyType == ExceptionNotificationType.All || notifyType == ExceptionNotificationType.CredentialErrorsOnly); // show message for credential and response errors
            bool showErrorMessage = (notifyType == ExceptionNotificationType.All || notifyType == ExceptionNotificationType.ConnectionErrorsOnly); // show message for communication errors

            ConnectionManagerStatus connectionState;
            bool showMessage;
            string msg;

            if (ex is ApplicationException)
            {
                // ApplicationException covers 4xx responses from CheckHttpResponseFailure and the
                // failures thrown in Authenticate and ConnectToRobotManager. All of them count as
                // credentials errors from a server that responded.
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(InternalHandleException)}: Credential error occurred while authenticating.");

                authServerResponded = true;
                connectionState = ConnectionManagerStatus.CredentialsError;
                showMessage = showProcessIndicator;
                msg = Resources.Dialog_Message_AuthenticationError;
            }
            else if (ex is JsonException)
            {
                // A JSON failure means the server answered with an unexpected body. It is also
                // reported as a credentials error, but with its own message.
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(InternalHandleException)}: Error occurred. Unexpected server response body.");

                authServerResponded = true;
                connectionState = ConnectionManagerStatus.CredentialsError;
                showMessage = showProcessIndicator;
                msg = Resources.Dialog_Message_ServerResponseError;
            }
            else
            {
                // Everything else, including WebException for statuses outside 4xx, is treated as
                // the server not responding, and the exception text is appended to the message.
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(ConnectionManagerService)}.{nameof(InternalHandleException)}: Server failed to respond.");

                authServerResponded = false;
                connectionState = ConnectionManagerStatus.ConnectionError;
                showMessage = showErrorMessage;
                msg = Resources.Dialog_Message_ConnectionError + " " + ex.Message;
            }

            // The status changes before any message box, so subscribers see the new state while
            // the box is open; notification is suppressed only for None.
            SetConnectionStatus(connectionState, suppressNotification: showLogsOnly);

            if (showMessage)
            {
                // The progress indicator is cleared before the error box is shown.
                mProcessingIndicatorService?.Clear();
                this.ShowErrorMessage(msg, Resources.Dialog_Caption_CommunicationError);
            }

            if (handleExceptions == false)
            {
                // Rethrows the same exception object when the caller asked for exceptions not to
                // be handled.
                throw ex;
            }
        }

        /// <summary>
        /// Burns the context information based on the mode of deployment.
        /// </summary>
        /// <param name="user">The user information.</param>
        private void BurnContextInformation(User user)
        {
            // Apart from Disconnect clearing it, this is the only place the current user
            // information is set.
            mUserInformation = user;
        }

        /// <summary>
        /// Gets the server configuration item for the active auth server.
        /// </summary>
        /// <returns>The server configuration item, or <c>null</c> if no authentication server is enabled.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        private ServerConfigurationItem GetAuthServerItem()
        {
            // In the design environment, a pending enabled TorrovioDevServer item wins. Otherwise
            // a pending enabled RobotManager item is used, then the helper's enabled auth server,
            // and null when there is none. In the designer, a disabled TorrovioDevServer and an
            // enabled RobotManager give the RobotManager item.
            mServerConfigurationItemsLock.EnterReadLock();

            try
            {
                //  - Designer uses Authentication server
                //  - Runtime uses Primary server

                if (EnvironmentProperties.DesignEnvironment
                    && mServerConfigurationItems.TryGetValue(ServerType.TorrovioDevServer, out var item)
                    && item.Enabled)
                {
                    return item;
                }
                else if (mServerConfigurationItems.TryGetValue(ServerType.RobotManager, out item)
                    && item.Enabled)
                {
                    return item;
                }
            }
            finally
            {
                mServerConfigurationItemsLock.ExitReadLock();
            }

            // Reached with the read lock already released, so the configuration lookup runs
            // outside the lock.
            var enabledServer = RaltaRixServerHelper.GetEnabledAuthenticationServer();
            if (enabledServer != null)
            {
                return RaltaRixServerHelper.GetServerConfigurationItem((ServerType)enabledServer);
            }

            return null;
        }

        /// <summary>
        /// Gets the server configuration item for the IdP server.
        /// </summary>
        /// <returns>The IdP server configuration item.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        private ServerConfigurationItem GetIdpServerItem()
        {
            mServerConfigurationItemsLock.EnterReadLock();

            try
            {
                // A pending IdP item is returned even when disabled, because Enabled is not
                // checked here. The fallback asks the helper for the enabled IdP item only.
                if (mServerConfigurationItems.TryGetValue(ServerType.IdP, out var item))
                {
                    return item;
                }
            }
            finally
            {
                mServerConfigurationItemsLock.ExitReadLock();
            }

            return RaltaRixServerHelper.GetEnabledServerItem(ServerType.IdP);
        }

        /// <summary>
        /// Shows an error message to the user.
        /// </summary>
        /// <param name="message">Message text.</param>
        /// <param name="caption">Message caption.</param>
        private void ShowErrorMessage(string message, string caption)
        {
            // When an IExtendedUIService is registered, a WinForms error box with the error icon
            // is shown directly. Otherwise the message goes through the UI service with only an OK
            // button.
            var uiService = this.mServiceProvider.GetService<IExtendedUIService>(false);

            if (uiService != null)
            {
                MessageBox.Show(
                    message,
                    caption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            else
            {
                this.mUIService.ShowMessage(message, caption, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Gets cached or new endpoints of Robot Manager used for auth.
        /// </summary>
        /// <param name="authOptions">Authentication options.</param>
        /// <param name="authConfig">Authentication configuration.</param>
        /// <param name="authType">Authentication type.</param>
        /// <param name="baseUrl">Base url of sever with RM endpoints.</param>
        /// <param name="exceptionNotificationType">Specifies how to notify users about errors.</param>
        /// <param name="handleExceptions">Specifies whether the exceptions need to be handled inside this method or not.</param>
        /// <param name="isCredentialError">(out) Shows whether attempt to get endpoints failed because of invalid credentials.</param>
        /// <param name="isAccessError">(out) Shows whether attempt to get endpoints failed because of authorization (permission) issue or missing endpoints.</param>
        /// <returns><c>false</c> if request to endpoints fails due to invalid credentials or authorization failure, otherwise <c>true</c>.</returns>
        /// <remarks>
        /// Not for use with .NET Security API in rpaasync build.
        /// </remarks>
        private bool GetEndpoints(
            AuthenticationOptions authOptions,
            AuthenticationConfiguration authConfig,
            AuthenticationType authType,
            string baseUrl,
            bool excludeOperatorId,
            ExceptionNotificationType exceptionNotificationType,
            bool handleExceptions,
            out bool isCredentialError,
            out bool isAccessError)
        {
            // Builds the HTTP configuration for the given options and type, then delegates to the
            // overload that sends the request.
            var httpConfig = HttpConfigurationHelper.GetHttpConfiguration(authOptions, authConfig, authType);
            return this.GetEndpoints(
                httpConfig, 
                authType, 
                baseUrl, 
                excludeOperatorId, 
                exceptionNotificationType, 
                handleExceptions, 
                out isCredentialError, 
                out isAccessError);
        }

        /// <summary>
        /// Gets cached or new endpoints.
        /// </summary>
        private bool GetEndpoints(
            HttpConfiguration httpConfig,
            AuthenticationType authType,
            string baseUrl,
            bool excludeOperatorId,
            ExceptionNotificationType exceptionNotificationType,
            bool handleExceptions,
            out bool isCredentialError,
            out bool isAccessError)
        {
            // Both flags are reset first, so a cache hit or an early return reports neither kind
            // of error.
            isCredentialError = false;
            isAccessError = false;

            // No need to request endpoints if cached endpoints correspond to current server.
            if (RobotManagerEndpointHelper.HasCache(baseUrl))
            {
                // A cache hit for this base URL returns true without sending any request.
                return true;
            }

            // Always attempt to get new endpoints from server.
            Diagnostic.TraceInfo(TraceCategory.OSS, $"Getting endpoints details from server '{baseUrl}' using authentication type '{authType}'.");

            try
            {
                string url;
                IHttpWebResponse response;

                if (excludeOperatorId)
                {
                    // Removes the operator id header from the configuration that was passed in, so
                    // that configuration object keeps the change.
                    httpConfig.Headers.RemoveOperatorId();
                }

                switch (authType)
                {
                    case AuthenticationType.Basic:

                        url = RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_BASIC_PATH);
                        Diagnostic.TraceInfo(TraceCategory.OSS, $"Get endpoints details. URL: '{url}', Authentication type: '{authType}'");

                        response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                        break;

                    case AuthenticationType.Kerberos:

                        url = RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_SSO_PATH);
                        Diagnostic.TraceInfo(TraceCategory.OSS, $"Get endpoints details. URL: '{url}', Authentication type: '{authType}'");

                        response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                        break;

                    case AuthenticationType.Idp:

                        var idpConfiguration = AuthenticationConfiguration as IdpConfiguration;
                        if (idpConfiguration == null)
                        {
                            Diagnostic.TraceWarning(TraceCategory.OSS, $"Failed to get endpoints details. Current authentication configuration is not of type '{nameof(IdpConfiguration)}'.");
                            return false;
                        }

                        Diagnostic.TraceVerbose(TraceCategory.OSS, $"Connecting to server before getting endpoints, using provider type '{idpConfiguration.ProviderType}' technology '{idpConfiguration.ProviderTechnology}'.");

                        var (providerType, providerTechnology) = (idpConfiguration.ProviderType, idpConfiguration.ProviderTechnology);

                        // For certificate sign-in, the server package is probed when not yet
                        // known. Unlike ConnectToRobotManager, the SSO path is tried only after a
                        // 401 from the basic path. A 404 from the basic path, for example, leaves
                        // the flag true and becomes an access error below.
                        if (providerType == IdpProvider.RobotManager && providerTechnology == IdpTechnology.Certificate)
                        {
                            // Check if using basic or SSO Robot Manager package.
                            if (mIsRmCertAuthUsingBasicPackage == null)
                            {
                                // Attempt to connect to Robotics package endpoint.
                                Diagnostic.TraceVerbose(TraceCategory.OSS, $"Attempting to connect to 'Robotics' package endpoint.");
                                url = RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_BASIC_PATH);
                                response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                                mIsRmCertAuthUsingBasicPackage = true;
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // Attempt to connect to RoboticsSSO package endpoint.
                                    Diagnostic.TraceVerbose(TraceCategory.OSS, $"Attempting to connect to 'RoboticsSSO' package endpoint.");
                                    url = RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_SSO_PATH);
                                    response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                                    mIsRmCertAuthUsingBasicPackage = false;
                                }

                                // If the last response is still 401, the flag goes back to null so
                                // the next call probes both paths again.
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // Reset flag to indicate RM endpoint couldn't be discovered.
                                    mIsRmCertAuthUsingBasicPackage = null;
                                }
                            }
                            else
                            {
                                // Check if successfully determined Robotics endpoint, connect to it.
                                // Otherwise, connect to RoboticsSSO endpoint.
                                url = mIsRmCertAuthUsingBasicPackage.Value
                                    ? RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_BASIC_PATH)
                                    : RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_SSO_PATH);

                                response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                            }

                            break;
                        }

                        url = RESTClient.UrlCombine(baseUrl, TORROVIO_ROBOT_GET_ENDPOINTS_SSO_PATH);
                        response = RESTClient.ExecuteRequest(url, "GET", null, httpConfig, true);
                        break;

                    default:
                        throw new ApplicationException($"Unsupported authentication type: {authType}");
                }

                // A 401 marks a credentials error. A 403 or 404 marks an access error, which turns
                // endpoint use off through the helper and returns false without throwing.
                isCredentialError = (response.StatusCode == HttpStatusCode.Unauthorized);
                isAccessError = (response.StatusCode == HttpStatusCode.Forbidden) || (response.StatusCode == HttpStatusCode.NotFound);

                if (isAccessError)
                {
                    Diagnostic.TraceWarning(TraceCategory.OSS, $"Robot Manager endpoints details do not exist.");
                    RobotManagerEndpointHelper.EndpointsEnabled = false;
                    return false;
                }

                // Any other failure throws here. A 401 also reaches this point and becomes an
                // ApplicationException, with isCredentialError already set.
                CheckHttpResponseFailure(response, $"Failed to authenticate when getting endpoints. {response.GetErrorMessage()}");

                string responseBody;
                // The whole body is read as text and cached under the base URL, so later calls for
                // that URL hit the cache check at the top.
                using (StreamReader reader = new StreamReader(response.Content))
                {
                    responseBody = reader.ReadToEnd();
                }

                // Store response body to Local Storage
                RobotManagerEndpointHelper.UpdateCache(baseUrl, responseBody);

                // Success indicates that this server supports endpoint retrieval. All further calls will use new endpoints.
                Diagnostic.TraceInfo(TraceCategory.OSS, $"GetEndpoints succeeded. This server supports endpoint retrieval. All further calls will use new endpoints.");
                return true;
            }
            catch (Exception e)
            {
                // With notification None, the exception is swallowed without logging or a status
                // change, and the error flags keep the values set before the throw. A 401
                // therefore returns false with isCredentialError true.
                if (exceptionNotificationType == ExceptionNotificationType.None)
                {
                    return false;
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"GetEndpoints failed with error.");

                    // Print stacktrace as error on first attempt as it will update connection status.
                    Diagnostic.PublishException(TraceCategory.OSS, e);

                    // Other notification types get full handling and a status change. When
                    // handleExceptions is false, InternalHandleException rethrows, so the return
                    // below is reached only for handled errors.
                    this.InternalHandleException(e, out _, handleExceptions, exceptionNotificationType);

                    return false;
                }
            }
        }
    }
}
