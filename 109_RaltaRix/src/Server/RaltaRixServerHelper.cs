/*
 * Static facade over ServerConfigurationItemManager that answers which server authenticates the
 * user, how it does so, and under what identity. Initialize must run first: it hands the service
 * provider to the manager and stores it for later service lookups, and
 * GetEnabledAuthenticationServer throws until then. Most methods pass straight through to the
 * manager. The properties cache their first answer in static fields, and only the authentication
 * type cache is dropped, when UpdateServerConfigurationItem applies new items.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Server.Configuration;
using RaltaRix.Utils.Extensions;
using Torrovio.Authentication.Configurations;
using Torrovio.RaltaRix.Configuration;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace RaltaRix.Server
{
    public static class RaltaRixServerHelper
    {
        /// <summary>
        /// Chooses how GetCurrentUserPrincipalName builds the user identity. The value is parsed
        /// case-insensitively from the configured SsoUserIdRule text, so the member names are the
        /// accepted spellings.
        /// </summary>
        enum UserIdRule
        {
            PartialUpn = 0,    // userPrincipalName={UserName}@{UserDomain}
            /// <summary>
            /// Read from the directory through UserPrincipal.Current; also the fallback when the
            /// configured rule is missing or cannot be parsed.
            /// </summary>
            FullUpn,
            UserName         // userPrincipalName={UserName}
        }

        /// <summary>
        /// Sets up the shared state that every other member depends on. A null provider is rejected
        /// even on repeat calls, but once initialized any later call is ignored, so the first
        /// provider stays in use for the rest of the process.
        /// </summary>
        public static void Initialize(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }
            if (mInitialized) return;
            ServerConfigurationItemManager.Initialize(serviceProvider);
            mServiceProvider = serviceProvider;
            mInitialized = true;
        }

        /// <summary>
        /// Resolves the connection manager service once from the provider stored by Initialize, so
        /// Initialize must have run first; later calls keep the first instance.
        /// </summary>
        public static void CreateConnectionManagerService()
        {
            if (ConnectionManagerService != null) return;
            ConnectionManagerService = mServiceProvider.GetService<IConnectionManagerService>(true);
        }

        /// <summary>
        /// Returns the item only when one exists for the type and its Enabled flag is set,
        /// otherwise null; callers treat null as the server being switched off.
        /// </summary>
        public static ServerConfigurationItem GetEnabledServerItem(ServerType serverType)
        {
            var serverItem = ServerConfigurationItemManager.GetServerConfigurationItem(serverType);
            return (serverItem != null && serverItem.Enabled) ? serverItem : null;
        }

        /// <summary>
        /// Picks the server used for authentication. A candidate must have an item and be both
        /// configured and enabled. The dev server is considered only in the design environment, and
        /// there it wins over RobotManager. Returns null when neither qualifies.
        /// </summary>
        public static ServerType? GetEnabledAuthenticationServer()
        {
            if (!mInitialized)
            {
                throw new ApplicationException("RaltaRixServerHelper not initialized.");
            }

            // In the design environment RPA has priority over CWA.
            if (EnvironmentProperties.DesignEnvironment
                && ServerConfigurationItemManager.GetServerConfigurationItem(ServerType.TorrovioDevServer) is not null
                && ServerConfigurationItemManager.IsConfigured(ServerType.TorrovioDevServer)
                && ServerConfigurationItemManager.IsEnabled(ServerType.TorrovioDevServer))
            {
                return ServerType.TorrovioDevServer;
            }

            if (ServerConfigurationItemManager.GetServerConfigurationItem(ServerType.RobotManager) is not null
                && ServerConfigurationItemManager.IsConfigured(ServerType.RobotManager)
                && ServerConfigurationItemManager.IsEnabled(ServerType.RobotManager))
            {
                return ServerType.RobotManager;
            }

            // Null here makes CanConnect false, makes GetAuthenticationServerUrl return an empty
            // string, and makes the AuthenticationType property report None.
            return null;
        }

        /// <summary>
        /// Returns an empty string, not null, when there is no authentication server; otherwise
        /// returns the BaseUrl as stored in that server's item.
        /// </summary>
        public static string GetAuthenticationServerUrl()
        {
            var authServerType = GetEnabledAuthenticationServer();
            if (authServerType == null) return string.Empty;
            return GetServerBaseUrl(authServerType.Value);
        }

        /// <summary>
        /// Null when there is no authentication server or when its item has no proxy.
        /// </summary>
        public static Uri GetAuthenticationServerProxy()
        {
            var authServerType = GetEnabledAuthenticationServer();
            if (authServerType == null) return null;
            return GetServerProxyUri(authServerType.Value);
        }

        public static string GetServerBaseUrl(ServerType serverType)
        {
            var serverItem = ServerConfigurationItemManager.GetServerConfigurationItem(serverType);
            if (serverItem == null)
                return string.Empty;
            return serverItem.BaseUrl;
        }

        public static Uri GetServerProxyUri(ServerType serverType)
        {
            var serverItem = ServerConfigurationItemManager.GetServerConfigurationItem(serverType);
            return serverItem?.ProxyUri;
        }

        public static bool IsServerEnabled(ServerType serverType)
        {
            return ServerConfigurationItemManager.IsEnabled(serverType);
        }

        public static ServerConfigurationItem GetServerConfigurationItem(ServerType serverType)
        {
            return ServerConfigurationItemManager.GetServerConfigurationItem(serverType);
        }

        /// <summary>
        /// Only the authentication type cache is cleared; robot name, workgroup, notification
        /// suppression and user principal name keep the values they cached earlier.
        /// </summary>
        public static void UpdateServerConfigurationItem(IEnumerable<ServerConfigurationItem> items)
        {
            ServerConfigurationItemManager.UpdateServerConfigurationItem(items);

            // If new configuration comes by calling ApplySettings, reset the cache.
            mAuthenticationType = null;
        }

        public static void SetServerItemAuthenticationType(ServerConfigurationItem item, string authType)
        {
            ServerConfigurationItemManager.SetAuthenticationType(item, authType);
        }

        public static void SetServerItemProviderType(ServerConfigurationItem item, string providerType)
        {
            ServerConfigurationItemManager.SetProviderType(item, providerType);
        }

        public static void SetServerItemCertificateInfo(ServerConfigurationItem item, string certificateName, string storeName, string storeLocation)
        {
            ServerConfigurationItemManager.SetCertificateInfo(item, certificateName, storeName, storeLocation);
        }

        /// <summary>
        /// Reads the IdP provider and technology strings from the item and parses each
        /// case-insensitively. A blank value leaves that half null, and an unrecognized value
        /// throws NotSupportedException. Only when both are blank are the Sts and WsTrustFeb2005
        /// defaults filled in; for example, provider 'sts' with no technology returns (Sts, null).
        /// </summary>
        public static (IdpProvider?, IdpTechnology?) GetServerItemIdpProviderInfo(ServerConfigurationItem idpServerItem)
        {
            if (idpServerItem == null)
            {
                throw new ArgumentNullException(nameof(idpServerItem));
            }

            var providerType = ServerConfigurationItemManager.GetProviderType(idpServerItem);
            var technologyType = ServerConfigurationItemManager.GetTechnology(idpServerItem);

            IdpProvider? provider = null;
            IdpTechnology? technology = null;

            if (!string.IsNullOrWhiteSpace(providerType))
            {
                if (!Enum.TryParse(providerType, true, out IdpProvider typeSource))
                {
                    throw new NotSupportedException($"Invalid IdP provider type '{providerType}'.");
                }

                provider = typeSource;
            }

            if (!string.IsNullOrWhiteSpace(technologyType))
            {
                if (!Enum.TryParse(technologyType, true, out IdpTechnology typeSource))
                {
                    throw new NotSupportedException($"Invalid IdP technology '{technologyType}'.");
                }

                technology = typeSource;
            }

            // In platforms and RSU older than 24.2, ProviderType and Technology attributes are not available so we need to default
            // the values (since these OA's will support ADFS and SAML)
            if (provider == null && technology == null)
            {
                provider = IdpProvider.Sts;
                technology = IdpTechnology.WsTrustFeb2005;
            }

            return (provider, technology);
        }

        public static void SetServerItemTechnology(ServerConfigurationItem item, string technologyType)
        {
            ServerConfigurationItemManager.SetTechnology(item, technologyType);
        }

        public static (string, string, string) GetServerItemCertificateInfo(ServerConfigurationItem item)
        {
            return ServerConfigurationItemManager.GetCertificateInfo(item);
        }

        /// <summary>
        /// Derives the type in priority order: a missing or disabled authentication item gives
        /// None, any enabled IdP item gives Idp, and otherwise the stored type string is parsed
        /// case-insensitively. Only Basic and Kerberos pass through. An unparsable string, or any
        /// other member such as None or Idp stored in the item, falls back to Basic.
        /// </summary>
        public static AuthenticationType GetAuthenticationType(ServerConfigurationItem authServerItem, ServerConfigurationItem idpServerItem)
        {
            if (authServerItem == null || !authServerItem.Enabled)
            {
                return AuthenticationType.None;
            }

            //Only Primary Authentication can use CWA as target!!!
            //Make sure there is no regression on Primary Authentication, Even with CWA as remote login target.
            if (idpServerItem != null && idpServerItem.Enabled)
            {
                return AuthenticationType.Idp;
            }

            var authStr = ServerConfigurationItemManager.GetAuthenticationType(authServerItem);
            if (!Enum.TryParse(authStr, true, out AuthenticationType type))
            {
                return AuthenticationType.Basic;
            }
            switch (type)
            {
                case AuthenticationType.Basic:
                    return AuthenticationType.Basic;
                case AuthenticationType.Kerberos:
                    return AuthenticationType.Kerberos;
                default:
                    return AuthenticationType.Basic;
            }
        }

        public static void EnforceHttpsScheme(ServerConfigurationItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if ((item.Name != ServerType.TorrovioDevServer && item.Name != ServerType.RobotManager)
                || string.IsNullOrWhiteSpace(item.BaseUrl))
            {
                return;
            }

            // Add scheme if missing.
            if (!item.BaseUrl.Contains(Uri.SchemeDelimiter))
            {
                item.BaseUrl = $"{Uri.UriSchemeHttps}{Uri.SchemeDelimiter}{item.BaseUrl}";
                Diagnostic.TraceVerbose(TraceCategory.CONFIGURATION, $"Server '{item.Name}' base URL had no scheme. Changed to use HTTPS.");
            }

            if (!Uri.TryCreate(item.BaseUrl, UriKind.Absolute, out Uri baseUri))
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, $"Server '{item.Name}' has invalid base URL.");
                return;
            }

            // Enforce HTTPS.
            if (string.Equals(baseUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            else if (!string.Equals(baseUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, $"Server '{item.Name}' base URL is using unsupported scheme '{baseUri.Scheme}'.");
                return;
            }

            // Change HTTP to HTTPS.
            var httpsUriBuilder = new UriBuilder(baseUri)
            {
                Scheme = Uri.UriSchemeHttps,
                Port = baseUri.IsDefaultPort ? -1 : baseUri.Port
            };
            item.BaseUrl = httpsUriBuilder.Uri.ToString();
            Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, $"Server '{item.Name}' base URL was not using HTTPS. Changed to use HTTPS.");
        }

        /// <summary>
        /// Determines whether the user can connect to server(s).
        /// </summary>
        public static bool CanConnect
        {
            // A process started by Studio never connects, whatever the configuration says.
            get
            {
                if (StartedByStudio)
                {
                    return false;
                }
                var authServerType = GetEnabledAuthenticationServer();
                if (authServerType == null
                    || !ServerConfigurationItemManager.IsConfigured(authServerType.Value)
                    || !ServerConfigurationItemManager.IsEnabled(authServerType.Value))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Set by the host; while true, CanConnect always returns false.
        /// </summary>
        public static bool StartedByStudio { get; set; } = false;

        /// <summary>
        /// Null until CreateConnectionManagerService has run.
        /// </summary>
        public static IConnectionManagerService ConnectionManagerService { get; private set; }

        /// <summary>
        /// Gets user principal name if connected and SSO is used.
        /// </summary>
        public static string CurrentUserPrincipalName
        {
            get
            {
                // The flag is set even when the lookup returned null, so a failed or empty lookup
                // is not retried. Callers always get a string, which is empty in that case.
                if (mCurrentUpnInitialized)
                {
                    return mCurrentUpn ?? string.Empty;
                }
                mCurrentUpn = GetCurrentUserPrincipalName();
                mCurrentUpnInitialized = true;

                return mCurrentUpn ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets authentication type.
        /// </summary>
        public static AuthenticationType AuthenticationType
        {
            get
            {
                // Computed once from the current authentication server and the enabled IdP item,
                // then cached until UpdateServerConfigurationItem clears it.
                if (mAuthenticationType != null)
                {
                    return (AuthenticationType)mAuthenticationType;
                }

                var authEnabledServerType = GetEnabledAuthenticationServer();
                var authServerItem = authEnabledServerType == null ? null : GetServerConfigurationItem(authEnabledServerType.Value);
                // Passing null for a disabled or missing IdP item lets GetAuthenticationType fall
                // through to the stored type.
                var idpServerItem = GetEnabledServerItem(ServerType.IdP);

                mAuthenticationType = GetAuthenticationType(authServerItem, idpServerItem);

                return (AuthenticationType)mAuthenticationType;
            }
        }

        /// <summary>
        /// Determines whether RPA is enabled.
        /// </summary>
        public static bool IsRpaEnabled
        {
            get
            {
                // Always false in the design environment. Elsewhere, RobotManager must be
                // configured, enabled and have RPA switched on in its configuration.
                if (EnvironmentProperties.DesignEnvironment)
                {
                    return false;
                }
                else
                {
                    // Check if server is configured and enabled as well as RPA Enabled
                    return ServerConfigurationItemManager.IsConfigured(ServerType.RobotManager)
                        && ServerConfigurationItemManager.IsEnabled(ServerType.RobotManager)
                        && ServerConfigurationItemManager.IsRpaEnabled(ServerType.RobotManager);
                }
            }
        }

        /// <summary>
        /// Gets unique RPA Robot name
        /// </summary>
        public static string RobotName
        {
            get
            {
                // Null means the name has not been read yet. The first get caches the formatted
                // name from the RobotManager configuration, and a set replaces it, so assigning
                // null makes the next get read the configuration again.
                if (mRobotName != null) return mRobotName;

                mRobotName = ServerConfigurationItemManager.GetFormattedRobotName(ServerType.RobotManager);
                return mRobotName;
            }
            set
            {
                mRobotName = value;
            }
        }

        /// <summary>
        /// Gets unique RPA Robot workgroup
        /// </summary>
        public static string RobotWorkgroup
        {
            get
            {
                // Follows the same lazy pattern as RobotName, reading the workgroup from the
                // RobotManager configuration.
                if (mRobotWorkgroup != null) return mRobotWorkgroup;

                mRobotWorkgroup = ServerConfigurationItemManager.GetWorkgroup(ServerType.RobotManager);
                return mRobotWorkgroup;
            }
            set
            {
                mRobotWorkgroup = value;
            }
        }

        /// <summary>
        /// Determines if RPA Unattedned notifications should be suppressed.
        /// </summary>
        public static bool IsRpaNotificationsSuppressed
        {
            get
            {
                if (mSuppressUnattendedDialog != null)
                {
                    return (bool)mSuppressUnattendedDialog;
                }
                // Outside RPA mode, false is cached without reading the configuration, and it
                // stays cached even if RPA is enabled later.
                if (EnvironmentProperties.DesignEnvironment || !IsRpaEnabled)
                {
                    mSuppressUnattendedDialog = false;
                    return (bool)mSuppressUnattendedDialog;
                }
                // The configured value is read once, and the choice is traced so the log shows
                // which mode applies.
                mSuppressUnattendedDialog = ServerConfigurationItemManager.IsRpaNotificationsSuppressed(ServerType.RobotManager);
                RaltaRix.Diagnostics.Diagnostic.TraceInfo(TraceCategory.CONFIGURATION, "In RPA mode, notifications will " + (((bool)mSuppressUnattendedDialog) ? string.Empty : "not ") + "be suppressed.");
                return (bool)mSuppressUnattendedDialog;
            }
        }

        /// <summary>
        /// Builds the identity string according to the configured UserIdRule. Returns null when no
        /// authentication server is enabled; errors during the identity lookup itself are traced
        /// and also yield null.
        /// </summary>
        private static string GetCurrentUserPrincipalName()
        {
            RaltaRix.Diagnostics.Diagnostic.TraceInfo(TraceCategory.OSS, "Retrieving user principle name for the account.");

            if (GetEnabledAuthenticationServer() == null)
            {
                return null;
            }

            //If we didn't already read the IdentityRule, go ahead and do it.
            if (mUserIdRule == null)
            {
                // The rule is read from the runtime configuration on first use only, then kept in
                // mUserIdRule for the rest of the process.
                var runConfigSvc = mServiceProvider.GetService<IRuntimeConfigService>(true);
                var ssoUserIdRule = runConfigSvc.GetRuntimeConfigModel().PublishToRobotManager.SsoUserIdRule;

                try
                {
                    // A null or unknown string throws and is caught below. A number such as '5'
                    // parses into an undefined rule and reaches the default case of the switch.
                    mUserIdRule = (UserIdRule)Enum.Parse(typeof(UserIdRule), ssoUserIdRule, true);
                    RaltaRix.Diagnostics.Diagnostic.TraceInfo(TraceCategory.OSS, $"Configured UserIdRule is {mUserIdRule}.");
                }
                catch
                {
                    mUserIdRule = UserIdRule.FullUpn;
                    RaltaRix.Diagnostics.Diagnostic.TraceInfo(TraceCategory.OSS, $"No valid SsoUserIdRule configured. Will use default '{mUserIdRule}'.");
                }
            }

            try
            {
                switch (mUserIdRule)
                {
                    case UserIdRule.PartialUpn:
                        {
                            // PartialUpn example: user name 'user' in domain 'CORP' gives
                            // 'user@CORP'.
                            return Environment.UserName + "@" + Environment.UserDomainName;
                        }

                    case UserIdRule.UserName:
                        {
                            return Environment.UserName;
                        }

                    case UserIdRule.FullUpn:
                        {
                            // May be null or empty when the directory gives no UPN; the caller
                            // then caches that result.
                            var upn = UserPrincipal.Current?.UserPrincipalName;
                            if (string.IsNullOrEmpty(upn))
                            {
                                RaltaRix.Diagnostics.Diagnostic.TraceInfo(TraceCategory.OSS, "Cannot retrieve full User Principal Name (UPN).");
                            }
                            return upn;
                        }

                    // Thrown for an undefined rule value and caught just below, so the method
                    // returns null.
                    default:
                        throw new InvalidDataException("No valid SsoUserIdRule configured");
                }
            }
            catch (Exception ex)
            {
                // Every failure in the switch, including the default case, is traced and published
                // rather than rethrown.
                RaltaRix.Diagnostics.Diagnostic.TraceError(TraceCategory.OSS, "Error while retrieving User Principal Name (UPN).");
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
            }
            return null;
        }

        /// <summary>
        /// Stored by Initialize and used for the connection manager and runtime configuration
        /// lookups.
        /// </summary>
        private static IServiceProvider mServiceProvider;
        private static bool mInitialized = false;
        /// <summary>
        /// Kept separate from mCurrentUpn so that a null UPN still counts as computed.
        /// </summary>
        private static bool mCurrentUpnInitialized;
        private static string mCurrentUpn;
        /// <summary>
        /// Null until GetCurrentUserPrincipalName first reads the rule.
        /// </summary>
        private static UserIdRule? mUserIdRule;
        private static string mRobotName;
        private static string mRobotWorkgroup;
        /// <summary>
        /// Null until IsRpaNotificationsSuppressed first runs.
        /// </summary>
        private static bool? mSuppressUnattendedDialog;
        /// <summary>
        /// Cleared by UpdateServerConfigurationItem; null means the value is recomputed on the next
        /// read.
        /// </summary>
        private static AuthenticationType? mAuthenticationType;
    }
}
