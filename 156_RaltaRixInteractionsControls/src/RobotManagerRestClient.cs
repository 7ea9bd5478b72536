/*
 * Sends REST requests to Robot Manager, with the base URL resolved once at construction. Each
 * request first chooses how to authenticate. Either it uses the shared connection manager's
 * configuration, or it builds basic authentication from the control's own username and password,
 * with the proxy of the enabled authentication server. The configuration is then overlaid with the
 * control's custom headers and timeout. Query parameters are appended, and a body is sent only for
 * POST, PUT and PATCH. Credentials are held as SecureString and converted to plain strings only
 * when the properties are read or set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Security;
using RaltaRix.Server.Clients;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Server;
using RaltaRix.TypeManagement;

namespace RaltaRix.Interactions.Controls
{
    [ToolboxBitmap(typeof(RobotManagerRestClient), "RobotManagerRestClient.bmp")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [ToolboxItem(true)]
    [Scope(ConnectableScope.Global)]
    [DesignerCategory("Code")]
    public class RobotManagerRestClient : RestClientBase, ISensitiveControl
    {
        #region Private Members

        /// <summary>
        /// Backing stores for Username and Password; the request path checks these directly rather
        /// than the string properties.
        /// </summary>
        private SecureString mSecureUsername;
        private SecureString mSecurePassword;

        #endregion

        #region Public Properties

        /// <summary>
        /// The server address to RobotManager
        /// </summary>
        [Category("Server Connectivity")]
        [Description("The base Uri of Robot Manager.")]
        [MemberVisibility(MemberVisibilityLevel.Minimal)]
        [RefreshProperties(RefreshProperties.All)]
        public string ServerUriBase { get; }

        /// <summary>
        /// Recomputed on every read, so it reflects the current ServerUriPath.
        /// </summary>
        [Category("Server Connectivity")]
        [Description("The full Uri of Robot Manager combined from base and path.")]
        [MemberVisibility(MemberVisibilityLevel.Minimal)]
        public override string ServerUriFull => UrlCombine(ServerUriBase, ServerUriPath);

        /// <summary>
        /// When true, Username and Password are ignored and never validated, and authentication
        /// comes from the connection manager service.
        /// </summary>
        [Category("Server Connectivity")]
        [Description("Only applies when Runtime is not started from Studio")]
        public bool UseRobotManagerConnection { get; set; }

        [Category("Server Connectivity")]
        [Description("The username to use when connecting to Torrovio server")]
        public string Username
        {
            get => this.mSecureUsername.FromSecureString();
            set => this.mSecureUsername = value.ToSecureString();
        }

        [Category("Server Connectivity")]
        [Description("The password to use when connecting to Torrovio server")]
        [PasswordPropertyText(true)]
        [Sensitive]
        public string Password
        {
            get => this.mSecurePassword.FromSecureString();
            set => this.mSecurePassword = value.ToSecureString();
        }

        #endregion

        #region Constructor

        public RobotManagerRestClient()
        {
            // Read once; the property has no setter, so the base URL stays fixed for the life of
            // the control.
            ServerUriBase = RaltaRixServerHelper.GetServerBaseUrl(ServerType.RobotManager);
        }

        #endregion

        #region Protected Methods

        protected override HttpResponseMessage InternalExecuteRequest(string url, HttpContent content)
        {
            // A null, empty or whitespace URL is rejected before any authentication work is done.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new UriFormatException();
            }

            if (this.RemoveContentTypeCharset)
            {
                if (content?.Headers.ContentType != null)
                {
                    // Clearing CharSet removes the charset parameter from the Content-Type header,
                    // leaving only the media type.
                    content.Headers.ContentType.CharSet = string.Empty;
                }
            }

            HttpConfiguration httpConfiguration;

            if (this.UseRobotManagerConnection)
            {
                // Forced basic authentication is used only when the process was started by Studio
                // and is not in the design environment; every other case uses the default
                // authenticated configuration.
                if (RaltaRixServerHelper.StartedByStudio && !EnvironmentProperties.DesignEnvironment)
                {
                    httpConfiguration = RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHttpConfigurationForceBasic();
                }
                else
                {
                    httpConfiguration = RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHttpConfiguration();
                }
            }
            else
            {
                // Without the shared connection, both credentials are mandatory, and a missing one
                // throws before any configuration is built.
                if (this.mSecureUsername.IsNullOrEmpty())
                {
                    throw new ApplicationException("Username is required.");
                }

                if (this.mSecurePassword.IsNullOrEmpty())
                {
                    throw new ApplicationException("Password is required.");
                }

                // The proxy comes from the configuration of the enabled authentication server; if
                // no server is enabled or its item has no proxy, proxyUri is null.
                ServerType? enabledAuthServer = RaltaRixServerHelper.GetEnabledAuthenticationServer();
                var oConfigItem = enabledAuthServer != null ? RaltaRixServerHelper.GetServerConfigurationItem(enabledAuthServer.Value) : null;
                var proxyUri =  oConfigItem?.ProxyUri;
                httpConfiguration = HttpConfigurationHelper.GetBasicHttpConfiguration(this.mSecureUsername, this.mSecurePassword, proxyUri);
            }

            // This check covers both branches, so a null from the connection manager also ends in
            // this exception.
            if (httpConfiguration == null)
            {
                throw new ApplicationException("Failed to obtain authenticated HTTP client.");
            }

            #region Override http configuration with activity settings

            // Headers are added after authentication is set up, so they go on top of whatever
            // headers the obtained configuration already holds.
            foreach (var header in this.CustomHeaders)
            {
                httpConfiguration.Headers.AddPlain(header.HeaderName, header.HeaderValue);
            }

            // Timeout is in milliseconds, so 30000 becomes 30 seconds; zero or a negative value
            // keeps the configuration's own timeout.
            if (this.Timeout > 0)
            {
                httpConfiguration.Timeout = TimeSpan.FromMilliseconds(this.Timeout);
            }

            #endregion

            // The query string is appended before tracing, so the logged URI includes it.
            url = AddQueryStringtoUri(url);
            HttpContent normalizedContent = null;
            // For any other method, such as GET or DELETE, the supplied content is dropped and no
            // body is sent.
            if (this.HttpMethod == SupportedHttpMethods.POST || this.HttpMethod == SupportedHttpMethods.PUT || this.HttpMethod == SupportedHttpMethods.PATCH)
            {
                normalizedContent = content;
            }

            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, $"{nameof(RobotManagerRestClient)} - Start executing request. Method:'{this.HttpMethod.ToString()}'. URI:'{url}'.");
            var response = RESTClient.ExecuteRequest(url, this.HttpMethod.ToString(), normalizedContent, httpConfiguration, false);
            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, $"{nameof(RobotManagerRestClient)} - Finished executing request. Method:'{this.HttpMethod.ToString()}'. URI:'{url}'. Status Code:'{response.StatusCode.ToString()}({(int)response.StatusCode})'.");

            // The status code is only traced here, and error statuses are returned to the caller
            // like successful ones.
            return response.ResponseMessage;
        }

        #endregion

        #region ISensitiveControl Implementation

        /// <summary>
        /// Always true, so the control is marked sensitive whatever its settings.
        /// </summary>
        public bool InherentlySensitive => true;

        #endregion
    }
}
