/*
 * Posts a new case to a Torrovio server as JSON and returns the case ID found in the response.
 * Design-time fields become dynamic string properties, and their values are gathered through
 * SetPropertyValue into the message body. The server URL is found lazily when it is not set.
 * Authentication uses the connection manager's credentials, a username and password, or an OAuth
 * token that is cached until shortly before it expires. Changing the server or identity provider
 * URL drops the cached token, and every failure inside AddCase is traced and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Security;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using Torrovio.RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using System.Drawing;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Interactions.Robotics;

namespace RaltaRix.Interactions.Controls
{
    /// <summary>
    /// A component that builds a start-case message from its dynamic property values and sends it
    /// with the chosen authentication mode; it reports itself as sensitive, and its password
    /// property is marked sensitive.
    /// </summary>
    [ToolboxBitmap(typeof(Case), "Case.bmp")]
    [RaltaRix.Design.Scope(RaltaRix.Design.ConnectableScope.Global)]
    public class Case : Component, IDynamicMemberProvider, Torrovio.RaltaRix.ISensitiveControl
    {
        #region CONSTANTS

        private const string TORROVIO_ADD_CASE_ENDPOINT_PATH = "/cases";
        private const string TORROVIO_API_V1_PATH = "/api/v1";
        /// <summary>
        /// Serves as both the regex pattern and its replacement in AddCase, so a match in any
        /// letter case is rewritten to this lowercase form.
        /// </summary>
        private const string TORROVIO_SERVER_API_PATH_REGEX = "/prweb/api/v1";
        private const string TORROVIO_ADD_CASE_RESPONSE_ID_FIELD = "ID";
        private const string CATEGORY_SERVER = "Torrovio Server Connectivity";
        private const string CATEGORY_ROBOTICS = "Robotics";
        /// <summary>
        /// A cached OAuth token counts as expired once fewer than this many seconds of its lifetime
        /// remain.
        /// </summary>
        private const int EARLY_EXPIRATION_SEC = 60;

        #endregion

        #region ENUMS

        /// <summary>
        /// RobotManager takes credentials and connection details from the connection manager
        /// service, while Basic and OAuth use this component's own username, password, identity
        /// provider and proxy settings.
        /// </summary>
        public enum CaseAuthenticationMode
        {
            Basic,
            OAuth,
            RobotManager
        }

        #endregion

        #region INDEXED PROPERTIES

        /// <summary>
        /// The list has no setter and is serialized as Content, so the designer fills this same
        /// instance; the converter shows it as a count such as "3 fields selected".
        /// </summary>
        [TypeConverter(typeof(ClassFieldsConverter))]
        [Category(CATEGORY_ROBOTICS)]
        [Description("The Class fields associated with this case")]
        [Editor("Torrovio.Interactions.Controls.Design.UI.Editors.ClassFieldSelectionEditor, Torrovio.Interactions.Controls.Design", typeof(UITypeEditor))]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public List<ClassField> Fields
        {
            get
            {
                return mClassFields;
            }
        }
        #endregion

        /// <summary>
        /// Gets the component's dynamic members' collection at design time for deep serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public DynamicMemberCollection DynamicMembers
        {
            get
            {
                return mDynamicMembers;
            }
        }

        #region MEMBERS

        private string mClassName;
        private string mServerBaseUrl;
        private readonly List<ClassField> mClassFields;
        private readonly DynamicMemberCollection mDynamicMembers;
        /// <summary>
        /// Maps a dynamic property name to its last value as text; JsonMessage skips null values.
        /// </summary>
        private readonly Dictionary<string, string> mPropertyItems;
        /// <summary>
        /// Maps a dynamic property name to the source passed with its value, which becomes the key
        /// in the message content; SetPropertyValue always writes this together with
        /// mPropertyItems, so any key found there has an entry here.
        /// </summary>
        private readonly Dictionary<string, string> mRuleNames;
        private SecureString mSecureUsername;
        private SecureString mSecurePassword;
        private SecureString mToken;
        /// <summary>
        /// UTC expiry of mToken; null whenever no token is cached.
        /// </summary>
        private DateTime? mTokenExpiration;
        private bool mUseRobotManagerConnection;
        private string mIdentityProviderUrl;
        #endregion

        public Case()
        {
            mClassName = string.Empty;
            mClassFields = new List<ClassField>();
            mDynamicMembers = new DynamicMemberCollection(this);
            mPropertyItems = new Dictionary<string, string>();
            mRuleNames = new Dictionary<string, string>();
        }

        [Category(CATEGORY_ROBOTICS)]
        public String ClassName
        {
            get => mClassName ?? string.Empty;
            set => mClassName = value ?? string.Empty;
        }

        [Browsable(false)]
        public string JsonMessage
        {
            get
            {
                // Example: with ClassName "Loan" and SetPropertyValue("Amount", 5, "LoanAmount"),
                // the result is
                // {"classID":"Loan","pyActivity":"pyStartCase","content":{"LoanAmount":"5"}}.
                var message = new
                {
                    classID = ClassName,
                    pyActivity = "pyStartCase",
                    content = new Dictionary<string, string>()
                };

                foreach (var @field in mPropertyItems)
                {
                    // Entries with a blank name or a null value are left out of the content
                    // entirely, so they are not sent as empty strings.
                    if (!string.IsNullOrWhiteSpace(@field.Key) && @field.Value != null)
                    {
                        message.content.Add(mRuleNames[@field.Key], @field.Value);
                    }
                }

                return JsonConvert.SerializeObject(message);
            }
        }

        [Category(CATEGORY_SERVER)]
        [Description("The Torrovio server URL to use for adding case")]
        public string TorrovioServerURL
        {
            get
            {
                // At runtime, when no URL is set, the Torrovio dev server base URL from the server
                // helper gets the API v1 path appended and is cached; in design mode the empty
                // value is kept so nothing is filled in and serialized.
                if (!(Site?.DesignMode ?? false) && string.IsNullOrWhiteSpace(mServerBaseUrl))
                {
                    var baseServerUrl = RaltaRixServerHelper.GetServerBaseUrl(ServerType.TorrovioDevServer);

                    if (!string.IsNullOrWhiteSpace(baseServerUrl))
                    {
                        // Build up complete Torrovio server URL (add API V1 path).
                        mServerBaseUrl = RESTClient.UrlCombine(baseServerUrl, TORROVIO_API_V1_PATH);
                    }
                }

                return mServerBaseUrl;
            }
            set
            {
                // Trailing slashes are trimmed so later UrlCombine calls join cleanly, and the
                // token is dropped because it was issued for the previous server.
                mServerBaseUrl = value?.TrimEnd('/');
                ClearToken();
            }
        }

        [Category(CATEGORY_SERVER)]
        public string TorrovioServerProxy { get; set; }

        [Category(CATEGORY_SERVER)]
        public string IdentityProviderURL
        {
            get
            {
                return mIdentityProviderUrl;
            }
            set
            {
                mIdentityProviderUrl = value;
                // The token came from the previous identity provider, so it is discarded and a new
                // one is requested on the next OAuth call.
                ClearToken();
            }
        }

        [Category(CATEGORY_SERVER)]
        public string IdentityProviderProxy { get; set; }

        [Category(CATEGORY_SERVER)]
        [Description("The full URL to use for adding case")]
        public string FullURL
        {
            get
            {
                // Read once, because the getter may look up and cache a default server URL.
                var torrovioServerUrl = TorrovioServerURL;

                if (string.IsNullOrWhiteSpace(torrovioServerUrl))
                {
                    return null;
                }

                // Shows the same URL that AddCase posts to, except that AddCase also normalizes
                // the letter case of the API path.
                return RESTClient.UrlCombine(torrovioServerUrl, TORROVIO_ADD_CASE_ENDPOINT_PATH);
            }
        }

        [Category(CATEGORY_SERVER)]
        [Description("The username to use when connecting to Torrovio server")]
        public string Username
        {
            get
            {
                return mSecureUsername.FromSecureString();
            }
            set
            {
                mSecureUsername = value.ToSecureString();
            }
        }

        [Category(CATEGORY_SERVER)]
        [Description("The password to use when connecting to Torrovio server")]
        [PasswordPropertyText(true)]
        [Torrovio.RaltaRix.Sensitive]
        public string Password
        {
            get
            {
                return mSecurePassword.FromSecureString();
            }
            set
            {
                mSecurePassword = value.ToSecureString();
            }
        }

        [Category(CATEGORY_SERVER), Description("Only applies when Runtime is not started from Studio")]
        [Browsable(false)]
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public bool UseRobotManagerConnection
        {
            get
            {
                return mUseRobotManagerConnection;
            }
            set
            {
                mUseRobotManagerConnection = value;

                // Setting true also switches AuthenticationMode to RobotManager; setting false
                // leaves AuthenticationMode as it is, and AddCase still uses the connection
                // manager when either one selects it.
                if (mUseRobotManagerConnection)
                {
                    // New property used instead.
                    AuthenticationMode = CaseAuthenticationMode.RobotManager;
                }
            }
        }


        [Category(CATEGORY_SERVER), Description("Only applies when Runtime is not started from Studio")]
        public CaseAuthenticationMode AuthenticationMode { get; set; }

        /// <summary>
        /// Adds case to Torrovio.
        /// </summary>
        /// <param name="caseId"> The value in the 'ID' node in the response.</param>
        public bool AddCase(out string caseId)
        {
            // This is the only failure that throws; it happens before the try block, while every
            // later error is traced and turned into a false result.
            if (string.IsNullOrWhiteSpace(TorrovioServerURL))
            {
                throw new ApplicationException("Cannot add case. Property 'TorrovioServerURL' cannot be null or empty.");
            }

            caseId = null;

            var jsonMessage = JsonMessage;
            var url = RESTClient.UrlCombine(TorrovioServerURL, TORROVIO_ADD_CASE_ENDPOINT_PATH);
            url = Regex.Replace(url, TORROVIO_SERVER_API_PATH_REGEX, TORROVIO_SERVER_API_PATH_REGEX, RegexOptions.IgnoreCase);
            IHttpWebResponse response;
            HttpConfiguration httpConfiguration;

            try
            {
                if (UseRobotManagerConnection || AuthenticationMode == CaseAuthenticationMode.RobotManager)
                {
                    // Use RM's credentials and connection details.

                    if (RaltaRixServerHelper.StartedByStudio && !RaltaRix.EnvironmentProperties.DesignEnvironment)
                    {
                        // When Runtime is started from Studio outside the design environment,
                        // basic authentication is forced for the connection to RM.
                        httpConfiguration = RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHttpConfigurationForceBasic();
                    }
                    else
                    {
                        // Runs when the call comes from the designer, or when Runtime was not
                        // started by Studio.
                        httpConfiguration = RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHttpConfiguration();
                    }
                }
                else
                {
                    // Use user credentials.

                    Uri proxyUri = null;

                    // An explicit TorrovioServerProxy wins; otherwise the proxy of the enabled
                    // authentication server in the connection manager is used, and null means no
                    // proxy.
                    if (string.IsNullOrWhiteSpace(TorrovioServerProxy))
                    {
                        // No proxy URI is configured - use proxy from Connection Manager.
                        var serverType = RaltaRixServerHelper.GetEnabledAuthenticationServer();

                        if (serverType != null)
                        {
                            // Use proxy URI from Connection Manager, if any.
                            proxyUri = RaltaRixServerHelper.GetServerConfigurationItem(serverType.Value)?.ProxyUri;
                        }
                    }
                    else
                    {
                        // Proxy URI is configured - use it.
                        proxyUri = RESTClient.CreateUri(TorrovioServerProxy);
                    }

                    switch (AuthenticationMode)
                    {
                        case CaseAuthenticationMode.Basic:

                            if (mSecureUsername.IsNullOrEmpty())
                            {
                                // This and the other ApplicationExceptions inside the try block
                                // are caught below, so the caller gets false and a trace entry
                                // rather than an exception.
                                throw new ApplicationException("Username is required.");
                            }

                            if (mSecurePassword.IsNullOrEmpty())
                            {
                                throw new ApplicationException("Password is required.");
                            }

                            httpConfiguration = HttpConfigurationHelper.GetBasicHttpConfiguration(
                                mSecureUsername,
                                mSecurePassword,
                                proxyUri
                            );

                            break;

                        case CaseAuthenticationMode.OAuth:
                            // Get or renew OAuth token, as necessary.
                            if (!IsOAuthTokenValid())
                            {
                                var prUrl = TorrovioServerURL.Replace(TORROVIO_API_V1_PATH, string.Empty, StringComparison.OrdinalIgnoreCase);

                                var getTokenResult = RaltaRixServerHelper.ConnectionManagerService.RequestOAuthTokenViaSts(
                                    IdentityProviderURL,
                                    IdentityProviderProxy,
                                    prUrl,
                                    proxyUri?.OriginalString,
                                    null,
                                    out _,
                                    out _,
                                    out var newToken,
                                    out var newTokenExpiration
                                );

                                if (!getTokenResult)
                                {
                                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "Cannot add case. Failed to retrieve OAuth token.");
                                    // On failure the old token is already cleared by
                                    // IsOAuthTokenValid, so the next call asks for a new one
                                    // again.
                                    return false;
                                }

                                // The new token and its expiry are cached together, and later
                                // calls reuse them until IsOAuthTokenValid rejects them.
                                mToken = newToken;
                                mTokenExpiration = newTokenExpiration;
                            }

                            httpConfiguration = HttpConfigurationHelper.GetBearerHttpConfiguration(
                                mToken,
                                proxyUri
                            );

                            break;

                        default:
                            throw new ApplicationException($"Not supported authentication mode '{AuthenticationMode}'.");
                    }
                }

                // The POST runs inside the try block, so network exceptions are also reported as
                // false.
                response = RESTClient.ExecuteRequest(url, "POST", jsonMessage, httpConfiguration);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Failed adding case to '{url}'. Error: '{ex.Message}'");
                return false;
            }

            if (response == null)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Failed adding case to '{url}'. Server could not be reached.");
                return false;
            }

            if (!response.Success)
            {
                // Content may be null on a failed response, so it is read with a null-conditional.
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Failed adding case to '{url}'. Status Code: '{response.StatusCode}'. Message: '{response.Content?.ReadAsString()}'");
                return false;
            }

            try
            {
                var contentString = response.Content.ReadAsString();
                // A body that is not a JSON object makes Parse throw, which returns false; a JSON
                // object with no ID field yields true with a null caseId.
                caseId = JObject.Parse(contentString).GetValue(TORROVIO_ADD_CASE_RESPONSE_ID_FIELD)?.ToString();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.ROBOTICS, $"Failed parsing case ID from server response. Error: '{ex.Message}'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds case to Torrovio.
        /// </summary>
        public bool AddCase()
        {
            // For callers that only need to know whether the case was added.
            return AddCase(out _);
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public object GetPropertyValue(string propertyName, string source)
        {
            // The source argument is not used; an unknown name returns null.
            mPropertyItems.TryGetValue(propertyName, out string value);

            return value;
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // Values are kept as text, so a null stays null and is later left out of JsonMessage.
            mPropertyItems[propertyName] = newValue?.ToString();
            mRuleNames[propertyName] = source;
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public void RefreshDynamicMembers()
        {
            // Dynamic members are rebuilt only when the component is sited in design mode and not
            // in build mode, so runtime instances keep the members they were deserialized with.
            if (RaltaRix.Design.ComponentSite.InBuildMode(this))
            {
                return;
            }

            if (this.Site == null)
            {
                return;
            }

            var onDesignMode = this.Site.DesignMode;
            if (onDesignMode)
            {
                InitializeDynamicMembers();
            }
        }

        private void InitializeDynamicMembers()
        {
            // Each selected field becomes a string property named from its label, with the field's
            // rule name as the property's Source; the collection is then replaced as a whole.
            var dynamicProps = new List<DynamicPropertyInfo>();

            foreach (var field in Fields)
            {
                var propName = RoboticsApiHelper.FormatLabelAsPropertyName(field.Label);
                var propertyInfo = new DynamicPropertyInfo(propName, typeof(string), true, true, false);
                propertyInfo.Source = field.RuleName;
                dynamicProps.Add(propertyInfo);
            }
            mDynamicMembers.UpdateProperties(dynamicProps);
        }

        private bool IsOAuthTokenValid()
        {
            // Example: if the token expires at 12:00:30 and it is now 11:59:45 UTC, only 45
            // seconds remain, which is under 60, so the token is rejected.
            bool r_result = (mToken != null && mToken.Length > 0
                && mTokenExpiration.HasValue && mTokenExpiration > DateTime.UtcNow.Add(TimeSpan.FromSeconds(EARLY_EXPIRATION_SEC)));

            // If the token is going to expire, clear the current one.
            if (!r_result)
            {
                // A rejected token is cleared here, so the caller always goes on to request a new
                // one.
                ClearToken();
            }

            return r_result;
        }

        private void ClearToken()
        {
            // The secure string's contents are wiped before the reference is dropped.
            mToken?.Clear();
            mToken = null;
            mTokenExpiration = null;
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        [Browsable(false)]
        public bool InherentlySensitive => true;
    }
}
