/*
 * Loads the RPA service's settings from an XML file under the all-users folder and merges them
 * with the shared robot manager and IdP configuration into static properties that the rest of the
 * service reads. TryLoadConfigFiles is the entry point. It first reads the file's appSettings
 * key/value pairs into Settings and derives ServiceMode and ShutdownTimeout from them. Only then
 * does it read the shared robot manager configuration, because a BaseURL entry in Settings
 * overrides the shared base URL and proxy. Authentication starts as Basic and becomes Idp only for
 * one supported IdP pairing, and all state is static and overwritten in place by each load.
 */
using RaltaRix.Security;
using RaltaRix.Security.Configuration;
using Torrovio.Authentication.Configurations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Torrovio.RpaService.Common
{
    public static class AppSettings
    {
        private const string MAX_ROBOT_KEY = "MaximumRobots";
        private const string BASE_URL_KEY = "BaseURL";
        private const string PROXY_ADDRESS_KEY = "ProxyAddress";
        private const string MODE_KEY = "Mode";
        private const string SHUTDOWN_TIMEOUT_KEY = "ShutdownTimeout";
        private const string FILE_FOLDER_NAME = "RpaService";
        private const string CONFIG_FILE_NAME = "RpaService.config";
        private const string CONFIG_NODE = "configuration";
        private const string APP_SETTINGS_NODE = "appSettings";
        private const string KEY_ATTRIBUTE = "key";
        private const string VALUE_ATTRIBUTE = "value";
        /// <summary>
        /// Fallback in seconds, used whenever the mode is not Started or the ShutdownTimeout entry
        /// is missing or not an integer.
        /// </summary>
        private const int DEFAULT_SHUTDOWN_TIMEOUT_SECS = 30;

        /// <summary>
        /// Common Folder path
        /// </summary>
        public static string AllUsersPath
        {
            // Base folder under which LoadRpaServiceConfig looks for the RpaService subfolder and
            // its config file.
            get { return CredentialManagerConfigHelper.GetCommonSingleton(new SecureDataStoreLogger()).AllUsersPath; }
        }

        /// <summary>
        /// User Folder path
        /// </summary>
        public static string UserPath
        {
            get { return CredentialManagerConfigHelper.GetCommonSingleton(new SecureDataStoreLogger()).UserPath; }
        }

        /// <summary>
        /// Indicates if RPA is configured
        /// </summary>
        public static bool RobotManagerEnabled 
        { 
            get 
            {
                // Read from the shared configuration on every access rather than taken from the
                // load, and both the robot manager flag and its RPA flag must be set.
                var config = CredentialManagerConfigHelper.GetCommonSingleton().RobotManagerServerConfig;

                return config.Enabled && config.RPAIsEnabled;
            }
        }

        /// <summary>
        /// Maximum robot count
        /// </summary>
        public static int MaxRobots { get; private set; }

        /// <summary>
        /// Robot name
        /// </summary>
        public static string RobotName { get; private set; }

        /// <summary>
        /// Robot owner
        /// </summary>
        public static string RpaServiceOperator { get; private set; }

        /// <summary>
        /// Robot Manager Base URL
        /// </summary>
        public static string RobotManagerBaseUrl { get; private set; }

        /// <summary>
        /// Robot Manager Proxy
        /// </summary>
        public static string RobotManagerProxy { get; private set; }

        /// <summary>
        /// Service mode
        /// </summary>
        public static ServiceMode ServiceMode { get; private set; }

        /// <summary>
        /// Flag to indicate if no support for endpoints connectivity are available
        /// </summary>
        public static bool NoSupportForEndpointsAvailable { get; set; }

        /// <summary>
        /// Shutdown Timeout (in seconds)
        /// </summary>
        public static int ShutdownTimeout { get; private set; }

        /// <summary>
        /// Robot Manager authentication type
        /// </summary>
        public static AuthenticationType AuthenticationType { get; private set; }

        /// <summary>
        /// IDP provider
        /// </summary>
        public static IdpProvider? IdpProvider { get; private set; }

        /// <summary>
        /// IDP technology
        /// </summary>
        public static IdpTechnology? IdpTechnology { get; private set; }

        /// <summary>
        /// Collection of the appsetting entries in the service configuration
        /// </summary>
        public static Dictionary<String, String> Settings { get; } = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Validates and initialize robot manager configuration settings
        /// </summary>
        private static void LoadRobotManagerConfig()
        {
            // Values from here are only defaults, since entries already loaded into Settings can
            // override the URL and proxy, so this must run after LoadRpaServiceConfig.
            var config = CredentialManagerConfigHelper.GetCommonSingleton(new SecureDataStoreLogger()).RobotManagerServerConfig;

            if (config == null)
            {
                Loggers.Error("Robot Manager Configuration is invalid.");
                // On a missing configuration the robot manager properties keep whatever values
                // they already had, and no exception reaches the caller, so TryLoadConfigFiles
                // still returns true.
                return;
            }

            RobotManagerBaseUrl = config.BaseUrl;
            RobotManagerProxy = config.ProxyAddress;

            // A non-blank BaseURL in the service file wins over the shared value, and a blank or
            // whitespace value counts as absent. Key lookup ignores case because of the Settings
            // comparer.
            if (Settings.ContainsKey(BASE_URL_KEY) && !String.IsNullOrWhiteSpace(Settings[BASE_URL_KEY]))
            {
                RobotManagerBaseUrl = Settings[BASE_URL_KEY];
                Loggers.Debug($"RPA Service '{BASE_URL_KEY}': '{RobotManagerBaseUrl}' Source Config File: 'RpaService.config'");

                // Once the base URL comes from the file, the proxy also comes only from the file:
                // with no ProxyAddress entry it becomes empty rather than falling back to the
                // shared proxy.
                RobotManagerProxy = Settings.ContainsKey(PROXY_ADDRESS_KEY) ? Settings[PROXY_ADDRESS_KEY] : string.Empty;
                Loggers.Debug($"RPA Service '{PROXY_ADDRESS_KEY}': '{RobotManagerProxy}' Source Config File: 'RpaService.config'");
            }
            else
            {
                Loggers.Debug($"RPA Service '{BASE_URL_KEY}': '{RobotManagerBaseUrl}' Source Config File: 'CommonConfig.xml'");
                Loggers.Debug($"RPA Service '{PROXY_ADDRESS_KEY}': '{RobotManagerProxy}' Source Config File: 'CommonConfig.xml'");
            }

            RobotName = config.RPARobotName;
            RpaServiceOperator = config.RPAServiceOperator;

            MaxRobots = config.MaxRobots;
            Loggers.Debug($"RPA Service '{MAX_ROBOT_KEY}': '{MaxRobots}'");

            // Reset to Basic on every load so a later load without a usable IdP configuration
            // doesn't keep an earlier Idp choice.
            AuthenticationType = AuthenticationType.Basic;

            var idpConfig = CredentialManagerConfigHelper.GetCommonSingleton().IdpConfig;

            if (idpConfig == null || !idpConfig.Enabled)
            {
                Loggers.Info($"Idp is not configured. Authentication type: '{AuthenticationType}'");
                return;
            }

            // Parsing ignores case, and when it fails the property keeps its previous value, which
            // is null before any successful parse.
            if (Enum.TryParse(idpConfig.ProviderType, true, out IdpProvider provider))
            {
                IdpProvider = provider;
            }

            if (Enum.TryParse(idpConfig.Technology, true, out IdpTechnology technology))
            {
                IdpTechnology = technology;
            }

            // Only the Sts provider with Certificate technology switches authentication to Idp;
            // every other pairing, including values that failed to parse, leaves Basic in place.
            if (IdpProvider is Authentication.Configurations.IdpProvider.Sts && IdpTechnology is Authentication.Configurations.IdpTechnology.Certificate)
            {
                AuthenticationType = AuthenticationType.Idp;
                Loggers.Info($"Authentication type: '{AuthenticationType}', IdP provider: '{IdpProvider}', IdP technology: '{IdpTechnology}'");

                return;
            }

            Loggers.Info($"Idp configuration is not supported. Authentication type: '{AuthenticationType}'");
        }
      
        /// <summary>
        /// Validates and initialize the configuration settings
        /// </summary>
        /// <exception cref="Exception">Bubbles up when errors are encountered</exception>
        private static void LoadRpaServiceConfig()
        {
            // Declared outside the try so the catch can log it; it is still empty if building the
            // path itself failed.
            var path=String.Empty;

            try
            {
                path = Path.Combine(Path.Combine(AllUsersPath, FILE_FOLDER_NAME), CONFIG_FILE_NAME);
                // A missing or malformed file throws here and is logged and rethrown below.
                var file = XDocument.Load(path);

                var nav = file.CreateNavigator() as XPathNavigator;

                nav = SerializationHelper.SelectSingleNavigator(nav, CONFIG_NODE);

                var appSettings = SerializationHelper.SelectSingleNavigator(nav, APP_SETTINGS_NODE);

                // Fills Settings from the key and value attributes under appSettings, and the two
                // initializers below read from Settings, so they must follow this call.
                SerializationHelper.LoadKeyValues(appSettings, KEY_ATTRIBUTE, VALUE_ATTRIBUTE, Settings);

                InitializeServiceMode();
                // Must follow InitializeServiceMode because the timeout is honoured only in
                // Started mode.
                InitializeShutdownTimeout();

                Loggers.Info($"Successfully loaded configuration information from: '{path}'");
            }
            catch (Exception e)
            {
                Loggers.Error($"Failed to load configuration information from: '{path}'", e);
                // Rethrown so that TryLoadConfigFiles skips the robot manager load and reports
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Initialize ServiceMode setting from appsettings
        /// </summary>
        private static void InitializeServiceMode()
        {
            var stringServiceMode = Settings.ContainsKey(MODE_KEY) ? Settings[MODE_KEY] : string.Empty;

            // Matching ignores case, so 'started' gives Started. A missing key yields an empty
            // string, which fails to parse and selects Scheduled. Numeric strings also parse, even
            // if they name no defined member.
            if (!Enum.TryParse(stringServiceMode, true, out ServiceMode serviceModeParseResult))
            {
                ServiceMode = ServiceMode.Scheduled;
                Loggers.Warn($"App Setting key '{MODE_KEY}' value '{stringServiceMode}' is invalid. Use default Value: '{ServiceMode}'");
                return;
            }

            ServiceMode = serviceModeParseResult;
            Loggers.Debug($"RPA Service '{MODE_KEY}': '{ServiceMode}'");
        }

        /// <summary>
        /// Initialize the shutdown timeout setting from appsettings
        /// </summary>
        private static void InitializeShutdownTimeout()
        {
            // Any mode other than Started ignores the file's value; for example, Scheduled mode
            // with ShutdownTimeout 120 still yields 30.
            if (ServiceMode != ServiceMode.Started)
            {
                ShutdownTimeout = DEFAULT_SHUTDOWN_TIMEOUT_SECS;
                Loggers.Debug($"App Setting key '{SHUTDOWN_TIMEOUT_KEY}' will be ignored. Use default value: '{DEFAULT_SHUTDOWN_TIMEOUT_SECS}'");
                return;
            }


            var stringShutdownimeout = Settings.ContainsKey(SHUTDOWN_TIMEOUT_KEY) ? Settings[SHUTDOWN_TIMEOUT_KEY] : string.Empty;

            // For example, '45' gives 45, while 'abc' or a missing key gives 30. Zero and negative
            // values parse and are kept as given.
            if (!Int32.TryParse(stringShutdownimeout, out int parseResult))
            {
                ShutdownTimeout = DEFAULT_SHUTDOWN_TIMEOUT_SECS;
                Loggers.Warn($"App Setting key '{SHUTDOWN_TIMEOUT_KEY}' value '{stringShutdownimeout}' is invalid. Use default value: '{DEFAULT_SHUTDOWN_TIMEOUT_SECS}'");
                return;
            }

            ShutdownTimeout = parseResult;
            Loggers.Debug($"RPA Service '{SHUTDOWN_TIMEOUT_KEY}': '{ShutdownTimeout}'");
        }

        /// <summary>
        /// Returns false instead of throwing when either load fails. The service file is read first
        /// because its BaseURL entry overrides the shared configuration.
        /// </summary>
        public static bool TryLoadConfigFiles()
        {
            try
            {
                LoadRpaServiceConfig();
                LoadRobotManagerConfig();

                return true;
            }
            catch (Exception e)
            {
                Loggers.Error(e);

                return false;
            }
        }

        public static SecureString GenerateRobotPassword()
        {
            // Delegates to RobotManagerConfig, and no state from this class is involved.
            return RobotManagerConfig.GenerateRobotPassword();
        }

        public static (string CertificateName, string CertificateStoreName, string CertificateStoreLocation) GetIdpCertificateInfo()
        {
            // Reads the IdP certificate details straight from the shared configuration on each
            // call, whether or not TryLoadConfigFiles succeeded.
            var config = CredentialManagerConfigHelper.GetCommonSingleton(new SecureDataStoreLogger()).IdpConfig;
            return (config.CertificateName, config.CertificateStoreName, config.CertificateStoreLocation);
        }
    }
}
