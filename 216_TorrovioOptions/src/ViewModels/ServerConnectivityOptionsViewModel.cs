/*
 * Backs a server connectivity options page: it loads the configured servers, shows the settings of
 * one chosen server and its authentication details, and writes user edits back both to the live
 * server connection service and to the common config XML file. Control cascades through setters:
 * setting SelectedServer loads that server's fields and sets SelectedAuthenticationType, which
 * loads IdP details and sets SelectedProviderType, which refills Technologies and picks a
 * technology. These cascades do nothing until Initialize has loaded mModel. Connecting validates
 * the fields, pushes them into the connection service, and tests the connection on a worker
 * thread. A successful test, like an OptionsChanged event, then saves the settings to the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

using Torrovio.Authentication.Configurations;
using Torrovio.Core.Configuration;
using Torrovio.Core.Extensions;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Options.Models;
using Torrovio.Options.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

using RaltaRix.Server;
using RaltaRix.Server.Configuration;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;
using IAuthenticationService = Torrovio.RaltaRix.Services.IAuthenticationService;

namespace Torrovio.Options.ViewModels
{
    /// <summary>
    /// Manages interaction of data for display and input of server connectivity.
    /// </summary>
    [Service(typeof(ServerConnectivityOptionsViewModel), ServiceType.Singleton, SupportedContainers.New)]
    public class ServerConnectivityOptionsViewModel : InputValidationProviderBindableBase, IStartupInitialization, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Only these server types can be chosen on the page; Initialize drops every other server
        /// in the model, and the IdP server is handled through its own ServerType.IdP item.
        /// </summary>
        private static readonly ServerType[] mServerTypes = { ServerType.TorrovioDevServer, ServerType.RobotManager };
        /// <summary>
        /// Display strings for the authentication combo box in their shown order;
        /// GetAuthenticationType maps each one back to the AuthenticationType enum.
        /// </summary>
        private static readonly string[] mAuthenticationTypes = { AUTH_TYPE_BASIC, AUTH_TYPE_IDP, AUTH_TYPE_KERBEROS };
        /// <summary>
        /// Static and shared by all instances; ProviderTypes hands out a new copy on every read, so
        /// binding to it cannot change this list.
        /// </summary>
        private static readonly ObservableCollection<string> mProviderTypes = new(new[] { PROVIDER_STS, PROVIDER_ROBOT_MANAGER, PROVIDER_ENTRA_ID, PROVIDER_COMMON });
        /// <summary>
        /// One technology list per provider; SelectedProviderType copies the matching list into
        /// Technologies, so these static lists are never bound directly.
        /// </summary>
        private static readonly ObservableCollection<string> mTechnologiesRobotManager = new(new[] { TECH_CERTIFICATE });
        private static readonly ObservableCollection<string> mTechnologiesEntraId = new(new[] { TECH_OIDC_AUTH_CODE });
        private static readonly ObservableCollection<string> mTechnologiesCommon = new(new[] { TECH_OIDC_AUTH_CODE });
        /// <summary>
        /// STS is the only provider offering two technologies, so it is the only case where the
        /// technology choice matters to the user.
        /// </summary>
        private static readonly ObservableCollection<string> mTechnologiesSts = new(new[] { TECH_WSTRUST_FEB2005, TECH_WSTRUST_13 });
        private readonly ICommonConfigService mCommonConfigService;
        private readonly ICommonConfigLoaderService mCommonConfigLoaderService;
        private readonly IFileService mFileService;
        private readonly ILogger mLogger;
        private readonly IServerConnectivityOptionsLoaderService mServerConnectivityOptionsLoaderService;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IMessageService mMessageService;
        private readonly IAuthenticationService mAuthenticationService;
        private readonly ISettingsManager mSettingsManager;
        private readonly global::RaltaRix.Server.IPackageServerClient mPackageServerClient;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IThreadFactory mThreadFactory;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Starts true; ConnectExecute sets it false while a connection test runs, and Connect
        /// restores it in its finally block.
        /// </summary>
        private bool mIsConnectEnabled = true;
        /// <summary>
        /// Holds the server type chosen when Initialize last ran; SaveConnectionSettings compares
        /// it with SelectedServer to decide whether the old server's XML element must be disabled.
        /// </summary>
        protected internal ServerType mOriginalServer;
        private ServerType mSelectedServer;
        /// <summary>
        /// Not readonly because Dispose sets it to null after removing the OptionsChanged handler.
        /// </summary>
        private IOptionsService mOptionsService;
        /// <summary>
        /// Stays null until Initialize runs; UpdateSelectedServer and UpdateAuthenticationDetails
        /// return at once while it is null, so setters used before then only store values.
        /// </summary>
        private ServerConnectivityOptionsModel mModel;
        /// <summary>
        /// Read by IsValid through its Length and passed to the connection service as the Basic
        /// credential.
        /// </summary>
        private SecureString mPassword;

        private bool mServerEnabled;
        private string mServerUrl;
        private string mProxyAddress;
        private string mUsername;
        private string mIdpAddress;
        private string mIdpProxyAddress;
        private string mIdpCertificateName;
        private string mSelectedAuthenticationType;
        private string mSelectedProviderType;
        private string mSelectedTechnology;
        private StoreName mSelectedCertificateStoreName;
        private StoreLocation mSelectedCertificateStoreLocation;

        /// <summary>
        /// Makes Dispose run its body only once, and lets the Connect worker skip saving when the
        /// view model was disposed during a connection test.
        /// </summary>
        private bool mDisposed = false;

        #endregion

        #region Protected Internal Fields

        /// <summary>
        /// The name of the authentication type for Basic.
        /// </summary>
        protected internal const string AUTH_TYPE_BASIC = "Username and password";

        /// <summary>
        /// The name of the authentication type for IDP.
        /// </summary>
        protected internal const string AUTH_TYPE_IDP = "Identity Provider";

        /// <summary>
        /// The name of the authentication type for Kerberos.
        /// </summary>
        protected internal const string AUTH_TYPE_KERBEROS = "Kerberos";

        /// <summary>
        /// The name of the IDP provider of type STS.
        /// </summary>
        protected internal const string PROVIDER_STS = "STS";

        /// <summary>
        /// The name of the IDP provider of type EntraID.
        /// </summary>
        protected internal const string PROVIDER_ENTRA_ID = "EntraID";

        /// <summary>
        /// The name of the IDP provider of type RobotManager.
        /// </summary>
        protected internal const string PROVIDER_ROBOT_MANAGER = "RobotManager";

        /// <summary>
        /// The name of the IDP provider of type Common.
        /// </summary>
        protected internal const string PROVIDER_COMMON = "Common";

        /// <summary>
        /// The name of the authentication technology for Code with PKCE.
        /// </summary>
        protected internal const string TECH_OIDC_AUTH_CODE = "OIDCAuthorizationCode";

        /// <summary>
        /// The name of the authentication technology for certificate.
        /// </summary>
        protected internal const string TECH_CERTIFICATE = "Certificate";

        /// <summary>
        /// The name of the authentication technology for WsTrust Feb2005.
        /// </summary>
        protected internal const string TECH_WSTRUST_FEB2005 = "WsTrustFeb2005";

        /// <summary>
        /// The name of the authentication technology for WsTrust 1.3.
        /// </summary>
        protected internal const string TECH_WSTRUST_13 = "WsTrust13";

        #endregion

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerConnectivityOptionsViewModel"/> class.
        /// </summary>
        /// <remarks>
        /// Intended for testing use only.
        /// </remarks>
        [ExcludeFromCodeCoverage]
        public ServerConnectivityOptionsViewModel()
        {
            // mModel is null here, so the SelectedServer and SelectedAuthenticationType setters
            // skip their Update methods and no injected service is touched.
            SelectedServer = ServerType.RobotManager;
            ServerEnabled = true;
            ServerUrl = "address";
            ProxyAddress = "proxy address";
            SelectedAuthenticationType = AUTH_TYPE_BASIC;
            Username = "user name";

            // SecureString has no constructor taking a string, so the value is appended one
            // character at a time.
            Password = new();
            "password".ToList().ForEach(c => Password.AppendChar(c));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerConnectivityOptionsViewModel"/> class.
        /// </summary>
        /// <param name="commonConfigService">Instance of <see cref="ICommonConfigService"/>.</param>
        /// <param name="commonConfigLoaderService">Instance of <see cref="ICommonConfigLoaderService"/>.</param>
        /// <param name="fileService">Instance of <see cref="IFileService"/>.</param>
        /// <param name="logger">Instance of <see cref="ILogger"/>.</param>
        /// <param name="optionsService">Instance of <see cref="IOptionsService"/>.</param>
        /// <param name="serverConnectivityOptionsLoaderService">Instance of <see cref="IServerConnectivityOptionsLoaderService"/>.</param>
        /// <param name="commandFactory">Instance of <see cref="ICommandFactory"/>.</param>
        /// <param name="serverConnectionService">Instance of <see cref="IServerConnectionService"/>.</param>
        /// <param name="messageService">Instance of <see cref="IMessageService"/>.</param>
        /// <param name="authenticationService">Instance of <see cref="IAuthenticationService"/>.</param>
        /// <param name="settingsManager">Instance of <see cref="ISettingsManager"/>.</param>
        /// <param name="packageServerClient">Instance of <see cref="RaltaRix.Server.IPackageServerClient"/>.</param>
        /// <param name="processingIndicator">Instance of <see cref="IProcessingIndicator"/>.</param>
        /// <param name="threadFactory">Instance of <see cref="IThreadFactory"/>.</param>
        /// <param name="uiThreadInvoker">Instance of <see cref="IUIThreadInvoker"/>.</param>
        public ServerConnectivityOptionsViewModel(ICommonConfigService commonConfigService, ICommonConfigLoaderService commonConfigLoaderService, IFileService fileService, ILogger logger, IOptionsService optionsService,
            IServerConnectivityOptionsLoaderService serverConnectivityOptionsLoaderService, ICommandFactory commandFactory, IServerConnectionService serverConnectionService, IMessageService messageService, IAuthenticationService authenticationService,
            ISettingsManager settingsManager, global::RaltaRix.Server.IPackageServerClient packageServerClient, IProcessingIndicator processingIndicator, IThreadFactory threadFactory, IUIThreadInvoker uiThreadInvoker)
        {
            // The constructor only stores its dependencies; loading the model and selecting a
            // server wait for Initialize.
            mCommonConfigService = commonConfigService;
            mCommonConfigLoaderService = commonConfigLoaderService;
            mFileService = fileService;
            mLogger = logger;
            mOptionsService = optionsService;
            mServerConnectivityOptionsLoaderService = serverConnectivityOptionsLoaderService;
            mServerConnectionService = serverConnectionService;
            mMessageService = messageService;
            mAuthenticationService = authenticationService;
            mSettingsManager = settingsManager;
            mPackageServerClient = packageServerClient;
            mProcessingIndicator = processingIndicator;
            mThreadFactory = threadFactory;
            mUIThreadInvoker = uiThreadInvoker;

            // Both commands ignore their parameter; Connect runs validation and a connection test,
            // while Reset simply calls Initialize again.
            ConnectCommand = commandFactory.CreateCommand(ConnectExecute);
            ResetCommand = commandFactory.CreateCommand(ResetExecute);

            // After this subscription every OptionsChanged event pushes the current fields into
            // the connection service and writes them to the file; Dispose removes the handler.
            mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets whether can connect to server wth the current information entered.
        /// </summary>
        public bool IsConnectEnabled
        {
            get => mIsConnectEnabled;
            set
            {
                // Like every setter in this class, it raises PropertyChanged on each assignment,
                // even when the new value is the same as the old one.
                mIsConnectEnabled = value;
                RaisePropertyChanged(nameof(IsConnectEnabled));
            }
        }

        /// <summary>
        /// Gets or sets whether the current server is enabled.
        /// </summary>
        public bool ServerEnabled
        {
            get => mServerEnabled;
            set
            {
                mServerEnabled = value;
                RaisePropertyChanged(nameof(ServerEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the server URL.
        /// </summary>
        public string ServerUrl
        {
            get => mServerUrl;
            set
            {
                mServerUrl = value;
                RaisePropertyChanged(nameof(ServerUrl));
            }
        }

        /// <summary>
        /// Gets or sets the proxy address for the current server.
        /// </summary>
        public string ProxyAddress
        {
            get => mProxyAddress;
            set
            {
                mProxyAddress = value;
                RaisePropertyChanged(nameof(ProxyAddress));
            }
        }

        /// <summary>
        /// Gets or sets the selected server.
        /// </summary>
        public ServerType SelectedServer
        {
            get => mSelectedServer;
            set
            {
                // The field is set and announced before UpdateSelectedServer runs, because that
                // method reads SelectedServer to find the model entry.
                mSelectedServer = value;

                RaisePropertyChanged(nameof(SelectedServer));

                // This replaces ServerEnabled, ServerUrl, ProxyAddress and the authentication type
                // with the stored values of the new server, so unsaved edits made for the previous
                // server are dropped.
                UpdateSelectedServer();
            }
        }

        /// <summary>
        /// Gets or sets the selected authentication type.
        /// </summary>
        public string SelectedAuthenticationType
        {
            get => mSelectedAuthenticationType;
            set
            {
                // The five Visibility properties are computed from this value, so each of them is
                // re-raised here for the bound fields to show or hide.
                mSelectedAuthenticationType = value;

                RaisePropertyChanged(nameof(SelectedAuthenticationType));
                RaisePropertyChanged(nameof(BasicAuthVisibility));
                RaisePropertyChanged(nameof(IdpVisibility));
                RaisePropertyChanged(nameof(IdpAddressVisibility));
                RaisePropertyChanged(nameof(IdpProxyAddressVisibility));
                RaisePropertyChanged(nameof(CertificateInfoVisibility));

                // With a loaded model, any value other than the three AUTH_TYPE constants makes
                // UpdateAuthenticationDetails throw an ApplicationException.
                UpdateAuthenticationDetails();
            }
        }

        /// <summary>
        /// Gets or sets the selected provider type.
        /// </summary>
        public string SelectedProviderType
        {
            get => mSelectedProviderType;
            set
            {
                // The field is assigned and Technologies cleared before the switch, so an unknown
                // provider still leaves both changed when the exception is thrown.
                mSelectedProviderType = value;

                Technologies.Clear();

                // For example, PROVIDER_STS leaves Technologies holding WsTrustFeb2005 and
                // WsTrust13 with WsTrust13 selected; every other known provider gets a single
                // technology, which becomes the selection.
                switch(mSelectedProviderType)
                {
                    case PROVIDER_STS:
                        SelectedTechnology = TECH_WSTRUST_13;
                        Technologies.AddRange(mTechnologiesSts);
                        break;

                    case PROVIDER_ROBOT_MANAGER:
                        Technologies.AddRange(mTechnologiesRobotManager);
                        SelectedTechnology = TECH_CERTIFICATE;
                        break;

                    case PROVIDER_ENTRA_ID:
                        Technologies.AddRange(mTechnologiesEntraId);
                        SelectedTechnology = TECH_OIDC_AUTH_CODE;
                        break;

                    case PROVIDER_COMMON:
                        Technologies.AddRange(mTechnologiesCommon);
                        SelectedTechnology = TECH_OIDC_AUTH_CODE;
                        break;

                    default:
                        // A null provider also lands here, because none of the case constants
                        // match it.
                        throw new ApplicationException($"Invalid ProviderType '{mSelectedProviderType}'.");
                }

                RaisePropertyChanged(nameof(SelectedProviderType));
                RaisePropertyChanged(nameof(CertificateInfoVisibility));
                RaisePropertyChanged(nameof(IdpAddressVisibility));
                RaisePropertyChanged(nameof(IdpProxyAddressVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the selected technology.
        /// </summary>
        public string SelectedTechnology
        {
            get => mSelectedTechnology;
            set
            {
                // The value is not checked against Technologies, so a caller can set a technology
                // the current provider does not list.
                mSelectedTechnology = value;

                RaisePropertyChanged(nameof(SelectedTechnology));
                RaisePropertyChanged(nameof(CertificateInfoVisibility));
                RaisePropertyChanged(nameof(IdpAddressVisibility));
                RaisePropertyChanged(nameof(IdpProxyAddressVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the selected certificate store name.
        /// </summary>
        public StoreName SelectedCertificateStoreName
        {
            get => mSelectedCertificateStoreName;
            set
            {
                mSelectedCertificateStoreName = value;
                RaisePropertyChanged(nameof(SelectedCertificateStoreName));
            }
        }

        /// <summary>
        /// Gets or sets the selected certificate store location.
        /// </summary>
        public StoreLocation SelectedCertificateStoreLocation
        {
            get => mSelectedCertificateStoreLocation;
            set
            {
                mSelectedCertificateStoreLocation = value;
                RaisePropertyChanged(nameof(SelectedCertificateStoreLocation));
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username
        {
            get => mUsername;
            set
            {
                mUsername = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public SecureString Password
        {
            get => mPassword;
            set
            {
                mPassword = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Gets or sets the IDP address.
        /// </summary>
        public string IdpAddress
        {
            get => mIdpAddress;
            set
            {
                mIdpAddress = value;
                RaisePropertyChanged(nameof(IdpAddress));
            }
        }

        /// <summary>
        /// Gets or sets the IDP proxy address.
        /// </summary>
        public string IdpProxyAddress
        {
            get => mIdpProxyAddress;
            set
            {
                mIdpProxyAddress = value;
                RaisePropertyChanged(nameof(IdpProxyAddress));
            }
        }

        /// <summary>
        /// Gets or sets the IDP certificate name.
        /// </summary>
        public string IdpCertificateName
        {
            get => mIdpCertificateName;
            set
            {
                mIdpCertificateName = value;
                RaisePropertyChanged(nameof(IdpCertificateName));
            }
        }

        /// <summary>
        /// Gets the visibility of the Basic authentication fields.
        /// </summary>
        public Visibility BasicAuthVisibility => SelectedAuthenticationType switch
        {
            AUTH_TYPE_BASIC => Visibility.Visible,
            _ => Visibility.Collapsed,
        };

        /// <summary>
        /// Gets the visibility of the IDP authentication fields.
        /// </summary>
        public Visibility IdpVisibility => SelectedAuthenticationType switch
        {
            AUTH_TYPE_IDP => Visibility.Visible,
            _ => Visibility.Collapsed,
        };

        /// <summary>
        /// Gets the visibility of the IDP address.
        /// </summary>
        public Visibility IdpAddressVisibility =>
            SelectedAuthenticationType == AUTH_TYPE_IDP &&
           (SelectedProviderType == PROVIDER_ENTRA_ID ||
            SelectedProviderType == PROVIDER_ROBOT_MANAGER)
            ? Visibility.Collapsed : IdpVisibility;

        /// <summary>
        /// Gets the visibility of the IDP proxy address.
        /// </summary>
        public Visibility IdpProxyAddressVisibility =>
            SelectedAuthenticationType == AUTH_TYPE_IDP &&
            SelectedProviderType == PROVIDER_ROBOT_MANAGER
            ? Visibility.Collapsed : IdpVisibility;

        /// <summary>
        /// Gets the visibility of the certificate info fields.
        /// </summary>
        public Visibility CertificateInfoVisibility =>
            SelectedAuthenticationType == AUTH_TYPE_IDP &&
            SelectedProviderType == PROVIDER_ROBOT_MANAGER &&
            SelectedTechnology == TECH_CERTIFICATE
            ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the enumeration of supported server types.
        /// </summary>
        public ObservableCollection<ServerType> ServerTypes => new(mServerTypes);

        /// <summary>
        /// Gets the enumeration of supported authentication types.
        /// </summary>
        public ObservableCollection<string> AuthenticationTypes => new(mAuthenticationTypes);

        /// <summary>
        /// Gets the enumeration of supported provider types.
        /// </summary>
        public ObservableCollection<string> ProviderTypes => new(mProviderTypes);

        /// <summary>
        /// Gets the enumeration of supported technologies.
        /// </summary>
        public ObservableCollection<string> Technologies { get; } = new();

        /// <summary>
        /// Gets the enumeration of supported certificate store names.
        /// </summary>
        public ObservableCollection<StoreName> CertificateStoreNames { get; } = new(Enum.GetValues(typeof(StoreName)).Cast<StoreName>());

        /// <summary>
        /// Gets the enumeration of supported certificate store locations.
        /// </summary>
        public ObservableCollection<StoreLocation> CertificateStoreLocations { get; } = new(Enum.GetValues(typeof(StoreLocation)).Cast<StoreLocation>());

        /// <summary>
        /// Gets the command to connect to a given server with the current settings.
        /// </summary>
        public ICommand ConnectCommand { get; }

        /// <summary>
        /// Gets the command to reset the current options.
        /// </summary>
        public ICommand ResetCommand { get; }

        #endregion

        #region Public Interface

        /// <inheritdoc/>
        public void Initialize()
        {
            // A fresh model is fetched on every call, so calling Initialize again through Reset
            // discards all edits and reloads the stored state.
            mModel = mServerConnectivityOptionsLoaderService.GetModel();

            // Servers whose type is outside mServerTypes, such as the IdP entry, can never be
            // picked as the main server.
            var servers = mModel.Servers.Where(server => mServerTypes.Contains(server.ServerType)).ToList();

            // An empty list is fatal here because the page always needs one server selected.
            if (servers.Count == 0)
            {
                throw new ApplicationException("No valid servers found.");
            }

            // For example, with TorrovioDevServer disabled and RobotManager enabled, RobotManager
            // is chosen; when both are disabled, the first server in model order is chosen.
            var server = servers.FirstOrDefault(s => s.Enabled) ?? servers[0];

            // UpdateSelectedServer later sets this again from the same server entry, so setting it
            // before SelectedServer does not change the result.
            ServerEnabled = server.Enabled;
            // This assignment starts the whole load cascade: server fields, then authentication
            // type, then IdP provider and technology.
            SelectedServer = server.ServerType;
            // Recorded after the cascade, so a later save knows which server was stored as the
            // active one when the page was loaded.
            mOriginalServer = server.ServerType;

            // The username comes from the authentication service, not from the server model, and
            // no setter in the cascade overwrites it.
            Username = mAuthenticationService.UserName;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Repeated calls return here, so the handler is removed and the indicator cleared only
            // once.
            if (mDisposed)
            {
                return;
            }

            mDisposed = true;

            if (mOptionsService is not null)
            {
                mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
                mOptionsService = null;
            }

            // Clears any indicator left by a connection test that is still running when the view
            // model is disposed.
            mProcessingIndicator.Clear();
        }

        #endregion

        #region Protected Internal Methods

        /// <summary>
        /// Updates the active server configuration.
        /// </summary>
        protected internal void UpdateServerConfiguration()
        {
            // Copies the UI fields onto the selected server's configuration item, then fills in
            // the IdP item according to the authentication type.
            var serverItem = mServerConnectionService.GetServerConfigurationItem(SelectedServer);
            serverItem.Enabled = ServerEnabled;
            serverItem.BaseUrl = ServerUrl;
            serverItem.ProxyUriString = ProxyAddress;

            // The IdP item is fetched and written back on every path, so choosing Basic or
            // Kerberos also stores it as disabled.
            var idpServerItem = mServerConnectionService.GetServerConfigurationItem(ServerType.IdP);
            // An unknown display name throws here, before either item has been handed back to
            // SetServerConfigurationItem.
            var authenticationType = GetAuthenticationType(SelectedAuthenticationType);

            switch(authenticationType)
            {
                case AuthenticationType.Basic:
                    // Only Basic passes credentials to the service; Kerberos and Idp leave any
                    // credentials already set unchanged.
                    mServerConnectionService.SetServerCredentials(Username, Password);
                    mServerConnectionService.SetServerItemAuthenticationType(serverItem, authenticationType.ToString());
                    idpServerItem.Enabled = false;
                    break;

                case AuthenticationType.Kerberos:
                    idpServerItem.Enabled = false;
                    mServerConnectionService.SetServerItemAuthenticationType(serverItem, authenticationType.ToString());
                    break;

                // Certificate details are written only for RobotManager with Certificate; for any
                // other provider, existing certificate info on the IdP item is not touched.
                case AuthenticationType.Idp:
                    idpServerItem.Enabled = true;
                    idpServerItem.BaseUrl = IdpAddress;
                    idpServerItem.ProxyUriString = IdpProxyAddress;

                    mServerConnectionService.SetServerItemProviderType(idpServerItem, SelectedProviderType);
                    mServerConnectionService.SetServerItemTechnology(idpServerItem, SelectedTechnology);

                    if (SelectedProviderType == PROVIDER_ROBOT_MANAGER && SelectedTechnology == TECH_CERTIFICATE)
                    {
                        // Store name and location are passed as their enum names, such as My and
                        // CurrentUser, which UpdateAuthenticationDetails later parses back.
                        mServerConnectionService.SetServerItemCertificateInfo(
                            idpServerItem,
                            IdpCertificateName,
                            SelectedCertificateStoreName.ToString(),
                            SelectedCertificateStoreLocation.ToString());
                    }
                    break;
            }

            // The IdP item is stored before the selected server's item, and both are stored even
            // when authentication is not Idp.
            mServerConnectionService.SetServerConfigurationItem(idpServerItem, ServerType.IdP);
            mServerConnectionService.SetServerConfigurationItem(serverItem, SelectedServer);

            // Turning the selected server off while connected drops the live connection with the
            // same false argument that ConnectExecute uses.
            if (!serverItem.Enabled && mServerConnectionService.IsConnected)
            {
                mServerConnectionService.Disconnect(false);
            }
        }

        /// <summary>
        /// Gets whether the current configuration is valid.
        /// </summary>
        /// <returns>Whether the current configuration is valid.</returns>
        protected internal bool IsValid()
        {
            // Validation stops at the first problem, so at most one error is raised per call;
            // ServerUrl is checked only for being blank, not for URL format.
            if (string.IsNullOrWhiteSpace(ServerUrl))
            {
                RaiseError(nameof(ServerUrl), "Invalid server url");
                return false;
            }

            switch(SelectedAuthenticationType)
            {
                // Basic needs a non-blank username and a non-empty password, checked in that
                // order.
                case AUTH_TYPE_BASIC:
                    if (string.IsNullOrWhiteSpace(Username))
                    {
                        RaiseError(nameof(Username), "Field is empty");
                        return false;
                    }

                    if (Password is null || Password.Length == 0)
                    {
                        RaiseError(nameof(Password), "Field is empty");
                        return false;
                    }

                    break;

                // RobotManager with Certificate, Common with OIDC and EntraID with OIDC return
                // early; every other combination, including all STS cases, falls through and
                // requires IdpAddress.
                case AUTH_TYPE_IDP:
                    switch (SelectedProviderType)
                    {
                        case PROVIDER_ROBOT_MANAGER:
                            switch (SelectedTechnology)
                            {
                                case TECH_CERTIFICATE:
                                    // A blank certificate name fails even though no IdP address is
                                    // required for this combination.
                                    if (string.IsNullOrWhiteSpace(IdpCertificateName))
                                    {
                                        RaiseError(nameof(IdpCertificateName), "Field is empty");
                                        return false;
                                    }

                                    return true;
                            }
                            break;

                        case PROVIDER_COMMON:
                            switch (SelectedTechnology)
                            {
                                case TECH_OIDC_AUTH_CODE:
                                    return true;
                            }
                            break;

                        case PROVIDER_ENTRA_ID:
                            switch (SelectedTechnology)
                            {
                                case TECH_OIDC_AUTH_CODE:
                                    return true;
                            }
                            break;
                    }

                    if (string.IsNullOrWhiteSpace(IdpAddress))
                    {
                        RaiseError(nameof(IdpAddress), "Field is empty");
                        return false;
                    }

                    break;

                // Kerberos needs only the server URL that was already checked above.
                case AUTH_TYPE_KERBEROS:
                    break;
            }

            // A null or unrecognized authentication type also reaches here and counts as valid.
            return true;
        }

        /// <summary>
        /// Handles the Connect command.
        /// </summary>
        /// <param name="parameter">The required command parameter.</param>
        protected internal void ConnectExecute(object parameter)
        {
            // Errors from the previous attempt are cleared first so that a passing validation
            // leaves no stale messages.
            ClearErrors();

            if (!IsValid())
            {
                // When validation fails, nothing is disconnected and the connection service
                // configuration is not changed.
                return;
            }

            // The existing connection is dropped before the new settings are applied, so the test
            // always connects with what is on screen.
            mServerConnectionService.Disconnect(mustClearAppContext: false);
            UpdateServerConfiguration();

            // The button is disabled and the indicator shown on the calling thread before the
            // worker starts, which blocks a second concurrent test.
            IsConnectEnabled = false;

            mProcessingIndicator.Show("Testing server connectivity...");

            // The worker runs Connect, so this method returns at once while the test continues in
            // the background.
            var thread = mThreadFactory.CreateThread(Connect);
            thread.Start();
        }

        /// <summary>
        /// Connects to a given server with the current settings.
        /// </summary>
        protected internal void Connect()
        {
            try
            {
                // On failure, the message depends on ConnectionManagerStatus: CredentialsError
                // gives the authentication message and any other status gives the connection
                // message; it is raised through the UI thread invoker.
                if (!mServerConnectionService.Connect(true, ExceptionNotificationType.None, false, false, true))
                {
                    mUIThreadInvoker.Invoke(() => 
                    { 
                        RaiseError(mServerConnectionService.ConnectionManagerStatus == ConnectionManagerStatus.CredentialsError
                                    ? "Failed to authenticate with server." 
                                    : "Failed to connect to server.");
                    });

                    // SetServerCredentials is called with no arguments after every failed attempt,
                    // and nothing is saved to the file.
                    mServerConnectionService.SetServerCredentials();
                    return;
                }

                // When the page was disposed during the test, saving and notifications are
                // skipped; the finally block still clears the indicator.
                if (mDisposed)
                {
                    return;
                }

                // Settings are saved only after a successful connection; SaveConnectionSettings
                // reports file problems itself instead of throwing them for the common file
                // errors.
                SaveConnectionSettings();

                // The package server client refreshes its URL, then the connection service
                // announces the refresh, both after the file has been handled.
                mPackageServerClient.RefreshServerUrl();

                mServerConnectionService.NotifyServerRefreshed();

                // The success message is raised through the UI thread invoker, as the failure
                // message is.
                mUIThreadInvoker.Invoke(() => RaiseInformation("Connection successful."));
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so the indicator
                // never stays visible and Connect is always re-enabled.
                mProcessingIndicator.Clear();
                IsConnectEnabled = true;
            }
        }

        /// <summary>
        /// Handles the options service options changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        protected internal void OptionsService_OptionsChanged(object sender, EventArgs e)
        {
            // Applies and saves the current fields without calling IsValid and without testing a
            // connection.
            UpdateServerConfiguration();
            SaveConnectionSettings();
        }

        /// <summary>
        /// Writes the current connection settings to the common config file.
        /// </summary>
        protected internal void SaveConnectionSettings()
        {
            // The connection service syncs its items before the file is read and rewritten.
            mServerConnectionService.SyncServerConfigurationItems();

            // The read-only check applies only to a non-empty path that exists; other bad paths go
            // on to ReadAllText and are handled by the catch blocks.
            var path = mCommonConfigLoaderService.GetCommonConfigFilePath();

            if(!string.IsNullOrEmpty(path)
                && mFileService.FileExists(path)
                && mFileService.IsFileReadOnly(path))
            {
                mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, $"Error saving {mFileService.GetFileName(path)}. File is read-only.");
                return;
            }

            try
            {
                var xml = mFileService.ReadAllText(path);
                var xDocument = new XDocument().Parse(xml, false);

                // When the user switched servers, the originally active server's element is set to
                // enabled false; mOriginalServer is not updated afterwards, so later saves repeat
                // this step.
                if (SelectedServer != mOriginalServer)
                {
                    // Server elements are found under Root/ServerConfiguration/Servers/Server by a
                    // name attribute equal to the enum name, so a missing root or path also gives
                    // null here.
                    var originalServerElement = xDocument.Root?.Elements("ServerConfiguration")
                    .Elements("Servers").Elements("Server")
                    .FirstOrDefault(el => (string)el.Attribute("name") == mOriginalServer.ToString());
                    if (originalServerElement == null)
                    {
                        mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, $"Unable to load CommonConfig.xml {mOriginalServer} settings: No {mOriginalServer} settings found.");
                        // This return aborts the whole save before any change is written to the
                        // file.
                        return;
                    }

                    originalServerElement.SetAttributeValue("enabled", false);
                }

                // Searched the same way as the original server, with the selected server's enum
                // name as the name to match.
                var serverElement = xDocument.Root?.Elements("ServerConfiguration")
                    .Elements("Servers").Elements("Server")
                    .FirstOrDefault(el => (string)el.Attribute("name") == SelectedServer.ToString());
                if (serverElement == null)
                {
                    mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, $"Unable to load CommonConfig.xml settings: No {SelectedServer} server found.");
                    return;
                }

                // Values without an XML conversion, such as the authenticationType enum, are
                // written through ToString, so the file gets Basic, Idp or Kerberos and never the
                // display strings.
                serverElement.SetAttributeValue("enabled", ServerEnabled);
                serverElement.SetAttributeValue("baseURL", ServerUrl);
                serverElement.SetAttributeValue("proxyAddress", ProxyAddress);
                serverElement.SetAttributeValue("authenticationType", GetAuthenticationType(SelectedAuthenticationType));

                // The IdP element must exist for every authentication type, because every branch
                // below writes to it.
                var idpElement = xDocument.Root?.Elements("ServerConfiguration")
                    .Elements("Servers").Elements("Server")
                    .FirstOrDefault(el => (string)el.Attribute("name") == ServerType.IdP.ToString());
                // The selected server's element was already changed in memory, but returning here
                // means none of it is written to the file.
                if (idpElement == null)
                {
                    mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, $"Unable to load CommonConfig.xml Idp settings: No Idp settings found.");
                    return;
                }

                switch (SelectedAuthenticationType)
                {
                    // The username is saved through the settings manager before the file write, so
                    // it stays saved even if writing the file fails later.
                    case AUTH_TYPE_BASIC:
                        mAuthenticationService.UserName = Username;
                        mSettingsManager.Save();
                        idpElement.SetAttributeValue("enabled", false);
                        break;

                    // Certificate attributes are written only for RobotManager with Certificate;
                    // for other providers, certificate attributes already in the file stay as they
                    // are.
                    case AUTH_TYPE_IDP:
                        idpElement.SetAttributeValue("baseURL", IdpAddress);
                        idpElement.SetAttributeValue("proxyAddress", IdpProxyAddress);
                        idpElement.SetAttributeValue("enabled", true);
                        idpElement.SetAttributeValue("providerType", SelectedProviderType);
                        idpElement.SetAttributeValue("technology", SelectedTechnology);

                        if (SelectedProviderType == PROVIDER_ROBOT_MANAGER && SelectedTechnology == TECH_CERTIFICATE)
                        {
                            idpElement.SetAttributeValue("certificateName", IdpCertificateName);
                            idpElement.SetAttributeValue("certificateStoreName", SelectedCertificateStoreName);
                            idpElement.SetAttributeValue("certificateStoreLocation", SelectedCertificateStoreLocation);
                        }
                        break;

                    // Kerberos, and any unrecognized type, marks the IdP server as disabled.
                    default:
                        idpElement.SetAttributeValue("enabled", false);
                        break;
                }

                // The config model is reloaded after the write so that later reads of the common
                // config see the new values.
                mFileService.WriteAllText(path, xDocument.Serialize());

                mCommonConfigService.ReloadCommonConfigModel();
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                // The connection service already holds these settings from
                // UpdateServerConfiguration, which is why the message says they apply to this
                // session only.
                mMessageService.ShowMessage("You do not have permission to save this URL in the CommonConfig.xml file. The URL that you specified will be used for this session only. Contact your system administrator for permission questions.");
                mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, unauthorizedAccessException, "You do not have permission to save this URL in the CommonConfig.xml file. The URL that you specified will be used for this session only. Contact your system administrator for permission questions.");
            }
            catch (Exception exception)
            {
                // Every other failure, including XML parsing and missing files, is shown to the
                // user and logged, and is never rethrown to the caller.
                mMessageService.ShowMessage("This URL could not be saved in the CommonConfig.xml file and will be used for this session only. Please see the TorrovioRobotStudio.log for details.");
                mLogger.LogError<ServerConnectivityOptionsViewModel>(StudioLoggerConsts.OPTIONS, exception, $"Unable to save Server Connectivity options to CommonConfig.");
            }
        }

        /// <summary>
        /// Updates the UI to reflect the configuration of the currently selected server.
        /// </summary>
        protected internal void UpdateSelectedServer()
        {
            // Does nothing before Initialize, which is what keeps the parameterless constructor
            // from reaching services.
            if (mModel == null)
            {
                return;
            }

            // Throws only when SelectedServer names a type absent from the model, since Initialize
            // selects only types it found there.
            var server = mModel.Servers.FirstOrDefault(s => s.ServerType == SelectedServer);
            if (server is null)
            {
                throw new ApplicationException($"{SelectedServer} not found.");
            }

            // Server fields come from the model, while the authentication type below is worked out
            // from the connection service's live items.
            ServerEnabled = server.Enabled;
            ServerUrl = server.BaseUrl;
            ProxyAddress = server.ProxyAddress;

            var item = mServerConnectionService.GetServerConfigurationItem(server.ServerType);
            var idpItem = mServerConnectionService.GetServerConfigurationItem(ServerType.IdP);

            // Kerberos and Idp map to their display names; any other result, Basic included,
            // selects the username and password option.
            var authenticationType = mServerConnectionService.GetAuthenticationType(item, idpItem);
            switch (authenticationType)
            {
                case AuthenticationType.Kerberos:
                    // Each assignment runs the SelectedAuthenticationType setter and so
                    // UpdateAuthenticationDetails.
                    SelectedAuthenticationType = AUTH_TYPE_KERBEROS;
                    break;
                case AuthenticationType.Idp:
                    SelectedAuthenticationType = AUTH_TYPE_IDP;
                    break;
                default:
                    SelectedAuthenticationType = AUTH_TYPE_BASIC;
                    break;
            }
        }

        /// <summary>
        /// Updates the UI to reflect the configuration of the currently selected authentication type.
        /// </summary>
        protected internal void UpdateAuthenticationDetails()
        {
            // Same guard as UpdateSelectedServer, so nothing here runs before Initialize.
            if (mModel == null)
            {
                return;
            }

            switch (SelectedAuthenticationType)
            {
                case AUTH_TYPE_IDP:
                    // Without an IdP item, the IdP fields keep whatever values they already had.
                    var item = mServerConnectionService.GetServerConfigurationItem(ServerType.IdP);
                    if (item is null)
                    {
                        return;
                    }

                    IdpAddress = item.BaseUrl;
                    IdpProxyAddress = item.ProxyUriString;

                    // SelectedProviderType is set before SelectedTechnology in every branch,
                    // because the provider setter refills Technologies and picks a default that
                    // the next line then replaces.
                    var (provider, technology) = mServerConnectionService.GetServerItemIdpProviderInfo(item);

                    // A provider value that matches no case leaves the provider, technology and
                    // certificate fields unchanged.
                    switch (provider)
                    {
                        case null:
                            // For example, a null provider leaves Technologies as WsTrustFeb2005
                            // and WsTrust13, and the provider setter's WsTrust13 default is then
                            // replaced with WsTrustFeb2005.
                            SelectedProviderType = PROVIDER_STS;
                            SelectedTechnology = TECH_WSTRUST_FEB2005;
                            break;

                        case IdpProvider.Sts:

                            // Any STS technology other than WsTrust13, null included, is shown as
                            // WsTrustFeb2005.
                            switch(technology)
                            {
                                case IdpTechnology.WsTrust13:
                                    SelectedProviderType = PROVIDER_STS;
                                    SelectedTechnology = TECH_WSTRUST_13;
                                    break;

                                default:
                                    SelectedProviderType = PROVIDER_STS;
                                    SelectedTechnology = TECH_WSTRUST_FEB2005;
                                    break;
                            }

                            break;

                        case IdpProvider.RobotManager:
                            SelectedProviderType = PROVIDER_ROBOT_MANAGER;
                            SelectedTechnology = TECH_CERTIFICATE;

                            // Store names are parsed case-insensitively, so a stored root becomes
                            // StoreName.Root; an unrecognized name falls back to My and an
                            // unrecognized location to CurrentUser.
                            var (certificateName, certificateStoreName, certificateStoreLocation) = mServerConnectionService.GetServerItemCertificateInfo(item);

                            IdpCertificateName = certificateName;
                            SelectedCertificateStoreName = Enum.TryParse<StoreName>(certificateStoreName, true, out var parsedStoreName) 
                                                           ? parsedStoreName : StoreName.My;
                            SelectedCertificateStoreLocation = Enum.TryParse<StoreLocation>(certificateStoreLocation, true, out var parsedStoreLocation)
                                                           ? parsedStoreLocation : StoreLocation.CurrentUser;
                            break;

                        case IdpProvider.EntraId:
                            SelectedProviderType = PROVIDER_ENTRA_ID;
                            SelectedTechnology = TECH_OIDC_AUTH_CODE;
                            break;

                        case IdpProvider.Common:
                            SelectedProviderType = PROVIDER_COMMON;
                            SelectedTechnology = TECH_OIDC_AUTH_CODE;
                            break;
                    }
                    break;

                // The default label may come before other cases in C#; Basic and Kerberos have no
                // IdP fields to load, so they only break.
                default:
                    throw new ApplicationException($"Authentication type '{SelectedAuthenticationType}' is invalid.");

                case AUTH_TYPE_BASIC:
                case AUTH_TYPE_KERBEROS:
                    break;
            }
        }

        /// <summary>
        /// Gets the authentication type for a given display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns>The authentication type.</returns>
        protected internal AuthenticationType GetAuthenticationType(string displayName)
        {
            // The inverse of the AUTH_TYPE display strings; null or any other text throws instead
            // of falling back to a default.
            return displayName switch
            {
                AUTH_TYPE_BASIC => AuthenticationType.Basic,
                AUTH_TYPE_IDP => AuthenticationType.Idp,
                AUTH_TYPE_KERBEROS => AuthenticationType.Kerberos,

                _ => throw new ApplicationException($"Unexpected value for AuthenticationType. Value: {displayName}"),
            };
        }

        /// <summary>
        /// Handles the Reset command.
        /// </summary>
        /// <param name="parameter">The required command parameter.</param>
        protected internal void ResetExecute(object parameter)
        {
            // Reloads everything from the stored model, re-records mOriginalServer and rereads the
            // username; Password and any raised errors are not cleared.
            Initialize();
        }

        #endregion
    }
}
