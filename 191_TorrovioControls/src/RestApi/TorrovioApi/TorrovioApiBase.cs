using System;
using System.ComponentModel;
using System.Security;
using RaltaRix.Server;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;
using Torrovio.Controls.RestApi.TorrovioApi.Models;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Controls.RestApi.TorrovioApi
{
    /// <summary>
    /// Base of the controls that call the Torrovio server's application API: the server, how the calls
    /// authenticate, and the HTTP client and logger the API methods use. The client and logger come from
    /// the site once the component is initialized.
    /// </summary>
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    public abstract class TorrovioApiBase : System.ComponentModel.Component, IPostInitialization
    {
        protected const string HTTP_CONTENT_JSON = "application/json";
        protected const string HTTP_CONTENT_TEXT = "text/plain";
        protected const string HEADER_CONTENT_TRANSFER_ENCODING = "Content-Transfer-Encoding";

        // An OAuth token this close to its expiry is renewed before the call.
        private const int EARLY_EXPIRATION_SEC = 60;

        protected ILogger mLogger;
        protected IHttpClientService mClient;

        private SecureString mSecurePassword;
        private SecureString mToken;
        private DateTime? mTokenExpiration;

        /// <summary>
        /// When inherited, returns the name of the API.
        /// </summary>
        [Browsable(false)]
        public abstract string ApiName { get; }

        /// <summary>
        /// The address of the Torrovio server, "http://server[:port]".
        /// </summary>
        [Category("Server")]
        public virtual string ServerUrl { get; set; }

        /// <summary>
        /// How the calls authenticate: Basic with UserName and Password, OAuth with a token the identity
        /// provider issues, RobotManager with the robot's Robot Manager credentials.
        /// </summary>
        [Category("Authentication")]
        public TorrovioApiAuthenticationMode AuthenticationMode { get; set; } = TorrovioApiAuthenticationMode.Basic;

        [Category("Authentication")]
        public string UserName { get; set; }

        [Category("Authentication")]
        [PasswordPropertyText(true)]
        public string Password
        {
            get => mSecurePassword.FromSecureString();
            set => mSecurePassword = value.ToSecureString();
        }

        [Category("Authentication")]
        public string IdentityProviderUrl { get; set; }

        [Category("Authentication")]
        public string IdentityProviderProxy { get; set; }

        [Category("Server")]
        public string ProxyUrl { get; set; }

        public virtual void OnInitializationComplete(object sender)
        {
            if (Site == null)
            {
                throw new ApplicationException($"Component {GetType()} is not sited.");
            }

            mLogger = Site.GetService<ILogger>(true);
            mClient = Site.GetService<IHttpClientService>(true);
        }

        /// <summary>
        /// Makes the HTTP client ready for a call with the authentication of AuthenticationMode. Logs why
        /// and returns false when it cannot.
        /// </summary>
        protected bool PrepareAuthenticatedClient()
        {
            if (string.IsNullOrWhiteSpace(ServerUrl))
            {
                mLogger.LogError<TorrovioApiBase>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - No server url is set for API {ApiName}.");
                return false;
            }

            try
            {
                if (!mClient.Initialized)
                    mClient.InitializeClient(false, ProxyUrl);

                switch (AuthenticationMode)
                {
                    case TorrovioApiAuthenticationMode.Basic:
                        mClient.SetBasicAuthorization(UserName, mSecurePassword);
                        break;

                    case TorrovioApiAuthenticationMode.OAuth:
                        if (!IsOAuthTokenValid())
                        {
                            if (!RaltaRixServerHelper.ConnectionManagerService.RequestOAuthTokenViaSts(IdentityProviderUrl, IdentityProviderProxy,
                                    ServerUrl, ProxyUrl, null, out _, out _, out var token, out var expiration))
                            {
                                mLogger.LogError<TorrovioApiBase>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed to retrieve OAuth token for API {ApiName}.");
                                return false;
                            }

                            mToken = token;
                            mTokenExpiration = expiration;
                        }
                        mClient.SetBearerAuthorization(mToken);
                        break;

                    case TorrovioApiAuthenticationMode.RobotManager:
                        var (userName, password) = RaltaRixServerHelper.ConnectionManagerService.GetBasicCredentials();
                        mClient.SetBasicAuthorization(userName.FromSecureString(), password);
                        break;

                    default:
                        throw new ApplicationException($"Not supported authentication mode '{AuthenticationMode}'.");
                }

                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiBase>(RuntimeLoggerConsts.CONTROLS, ex, $"{Site.Name} - Cannot prepare the client for API {ApiName}.");
                return false;
            }
        }

        /// <summary>
        /// Joins a base url and a path with one slash between them.
        /// </summary>
        protected static string UrlCombine(string baseUrl, string path)
        {
            return (baseUrl ?? string.Empty).TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
        }

        private bool IsOAuthTokenValid()
        {
            return mToken != null && mToken.Length > 0
                && mTokenExpiration.HasValue && mTokenExpiration > DateTime.UtcNow.AddSeconds(EARLY_EXPIRATION_SEC);
        }
    }
}
