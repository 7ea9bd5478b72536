/*
 * Reads and updates the application's XML configuration. The constructor loads CommonConfig.xml
 * from the common application data folder under BASE_FOLDER, then resolves its
 * /manifest/ConfigurationLocation value into ConfigurationLocation. Every later read or update
 * re-reads RobotDiagnostics.config from that location, or from the install folder when the file is
 * absent there. Section reads turn the name/value attributes of child elements into a dictionary
 * through the serialization service. Updates rewrite matching values in place and save only when
 * something changed. Construction throws when the common config is missing or its location cannot
 * be resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Torrovio.Diagnostics.Common.Startup.Services
{
    /// <summary>
    /// This service provides a way to retrieve the configuration.
    /// This class is required to avoid using references to System.Windows.Forms in service classes
    /// </summary>
    public class ConfigService : IConfigService
    {
        #region Constants
        /// <summary>
        /// Always use "Dalrera" folder name for ProgramData, regardless of product.
        /// The product is identified by the process name (e.g., Torrovio.Diagnostics.exe),
        /// not the folder where config files are stored.
        /// </summary>
        private const string BASE_FOLDER = "Dalrera";
        /// <summary>
        /// Prefix for log and exception messages, so errors name the method that raised them.
        /// </summary>
        private static readonly string CLASS_NAME = "ConfigService";
        /// <summary>
        /// Parent element for per-service settings, so service "X" lives at
        /// /configuration/serviceSettings/X.
        /// </summary>
        private const string SERVICES_SETTING_SECTION_NAME = "serviceSettings";
        /// <summary>
        /// Element name matched under a service section when updating its settings.
        /// </summary>
        private const string SERVICE_SETTING_TAG_NAME = "setting";
        #endregion

        #region Instance Variables.
        private readonly ISerializationService mSerializationService;
        private readonly IFileSystemService mFileSystemService;
        private readonly IPathService mPathService;
        private readonly IFileLoggerService mFileLoggerService;
        public const String APP_CONFIG_FILE = "RobotDiagnostics.config";
        public const String COMMON_CONFIG_FILE = "CommonConfig.xml";
        /// <summary>
        /// Attribute names read as dictionary key and value, e.g. &lt;setting name="A" value="1"
        /// /&gt; gives A -&gt; 1.
        /// </summary>
        readonly String KEY_ATTRIBUTE = "name";
        readonly String VALUE_ATTRIBUTE = "value";
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfigService(ISerializationService serializationService, IFileSystemService fileSystemService, IPathService pathService, IFileLoggerService fileLoggerService)
        {
            mSerializationService = serializationService;
            mFileSystemService = fileSystemService;
            mPathService = pathService;
            mFileLoggerService = fileLoggerService;

            // Load the common config.
            LoadCommonConfig();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor from the common config. GetRobotConfigFileLocation can later
        /// replace it with the install folder. It is empty when the configured value expands to an
        /// empty string.
        /// </summary>
        public string ConfigurationLocation { get; private set; }
        #endregion

        #region IConfigService Implementation
        public String ConfigurationFileName { get { return APP_CONFIG_FILE; } }

        /// <summary>
        /// Chooses which file Load reads; GetConfigPath maps each value to its path.
        /// </summary>
        private enum ConfigType
        {
            CommonConfig,
            RobotDiagnosticsConfig
        };

        /// <summary>
        /// Reads the entries under /configuration/appSettings/{sectionName}, e.g. "Logging" gives
        /// /configuration/appSettings/Logging. Unlike GetConfigSection, an unloadable file yields
        /// an empty dictionary rather than an exception.
        /// </summary>
        public Dictionary<String, String> GetAppSettingsSection(String sectionName)
        {
            // Create the output dictionary.
            var dictionary = new Dictionary<String, String>();
            var doc = Load(ConfigType.RobotDiagnosticsConfig);
            if (doc != null)
            {
                var value = "/configuration/appSettings/" + sectionName;
                var parentNavigator = doc.CreateNavigator();
                parentNavigator = mSerializationService.SelectSingleNavigator(parentNavigator, value);
                mSerializationService.LoadKeyValues(parentNavigator, KEY_ATTRIBUTE, VALUE_ATTRIBUTE, dictionary);
            }
            
            // Return the dictionary.
            return dictionary;
        }

        /// <summary>
        /// Retrieve the XML configuration section in the configuration file with the specified name.
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetConfigSection(string sectionName)
        {
            // An unreadable file is logged and thrown. Building the message looks the path up
            // again, which may move ConfigurationLocation to the install folder.
            var xmlDocument = Load(ConfigType.RobotDiagnosticsConfig);
            if (xmlDocument == null)
            {
                String error = $"{CLASS_NAME}.GetConfigSection: Failure to read config file at {GetRobotConfigFileLocation()}";
                mFileLoggerService.Error(error, null);
                throw new ApplicationException(error);
            }

            // sectionName may hold a nested path, as GetConfigServiceSettings passes
            // "serviceSettings/{service}".
            var xpath = "/configuration/" + sectionName;
            var parentNavigator = xmlDocument.CreateNavigator();
            parentNavigator = mSerializationService.SelectSingleNavigator(parentNavigator, xpath);

            var dictionary = new Dictionary<string, string>();
            mSerializationService.LoadKeyValues(parentNavigator, KEY_ATTRIBUTE, VALUE_ATTRIBUTE, dictionary);

            return dictionary;
        }

        public Dictionary<string, string> GetConfigServiceSettings(string serviceName)
        {
            // For serviceName "Camera" this reads /configuration/serviceSettings/Camera and
            // inherits GetConfigSection's throw on an unreadable file.
            return GetConfigSection(String.Concat(SERVICES_SETTING_SECTION_NAME, "/", serviceName));
        }

        /// <summary>
        /// Resolve a folder location.
        /// This method can throw an exception if the value passed in cannot be resolved.
        /// </summary>
        /// <param name="setting">Name of setting in the configuration file for use in exceptions</param>
        /// <param name="value">Setting to resolve (with an absolute path, a Windows Environment.SpecialFolder, or an environment variable)</param>
        /// <returns>The absolute path that represents the passed in value</returns>
        public String ResolveFolderLocation(String setting, String value)
        {
            // Stays empty, and is returned as is, when the expanded value is empty. A null value
            // makes ExpandEnvironmentVariables throw ArgumentNullException first.
            String folderLocation = string.Empty;

            // Expand environment variables.
            // This allows a value to include environment variables in a value, such as "%USERPROFILE%"
            value = Environment.ExpandEnvironmentVariables(value);

            // If a path was passed in, use it
            if (!string.IsNullOrEmpty(value))
            {
                // A rooted path is used exactly as given, without BASE_FOLDER appended, and must
                // already exist.
                if (Path.IsPathRooted(value))
                {
                    if (!mFileSystemService.DirectoryExists(value))
                    {
                        throw new ApplicationException("Invalid " + setting);
                    }
                    folderLocation = value;
                } else
                {
                    // This may be a Windows special folder such as Environment.SpecialFolder.MyDocuments
                    try
                    {
                        // Parsing ignores case, so "mydocuments" matches MyDocuments. A name that
                        // is not in the enum throws ArgumentException, which falls through to the
                        // environment-variable lookup.
                        Environment.SpecialFolder specialFolder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), value, true);
                        folderLocation = Environment.GetFolderPath(specialFolder);
                    }
                    catch (ArgumentException)
                    {
                        // This may be an environment variable
                        folderLocation = Environment.GetEnvironmentVariable(value);
                        // Here the value is taken as a bare variable name such as "APPDATA". A
                        // variable that is unset or empty rejects the setting.
                        if (String.IsNullOrEmpty(folderLocation))
                        {
                            throw new ApplicationException("Invalid " + setting);
                        }
                    }

                    // Add a slash to the end of the path because GetFolderPath() does not include it.
                    folderLocation = mFileSystemService.AddPathSlash(folderLocation);

                    // Only the special or variable folder is checked. The BASE_FOLDER subfolder
                    // appended next is not, e.g. "CommonApplicationData" resolves to the program
                    // data folder plus BASE_FOLDER, whether or not that subfolder exists.
                    if (!mFileSystemService.DirectoryExists(folderLocation))
                    {
                        throw new ApplicationException("Invalid " + setting);
                    }

                    // Rather than using the folder directly, use the common base folder name beneath it.
                    folderLocation = mPathService.CombinePath(folderLocation, BASE_FOLDER);
                }
            }

            return folderLocation;
        }

        /// <summary>
        /// Selects every /configuration/{sectionName}/{sectionKeyName} element. On each one, the
        /// first attribute whose value is a dictionary key has its following attribute set to that
        /// key's value. Returns true and saves only when at least one element changed. It throws
        /// when the file cannot load or no element matches.
        /// </summary>
        public bool UpdateRoboticsConfigurationSetting(string sectionName, string sectionKeyName, Dictionary<string, string> sectionSettingsNameValuePair)
        {
            String functionName = CLASS_NAME + ".UpdateRoboticsConfigurationSetting";

            var document = Load(ConfigType.RobotDiagnosticsConfig);
            if (document == null)
            {
                String error = $"{functionName}: {GetRobotConfigFileLocation()} config file failed to load";
                mFileLoggerService.Error(error, null);
                throw new ApplicationException(error);
            }

            // E.g. section "serviceSettings/Camera" with key "setting" selects
            // /configuration/serviceSettings/Camera/setting.
            XmlNodeList proxfNodes = document.SelectNodes("/configuration/" + sectionName + "/" + sectionKeyName);
            if (proxfNodes == null || proxfNodes.Count == 0)
            {
                String error = $"{functionName}: /configuration/{sectionName}/{sectionKeyName} section not found in {APP_CONFIG_FILE}";
                mFileLoggerService.Error(error, null);
                throw new ApplicationException(error);
            }

            // Iterate through each node and make a note of whether we actually made changes in the Robotics Settings.
            bool oRetVal = false;
            bool changesMadeToSetting = false;
            foreach (XmlNode proxfNode in proxfNodes)
            {
                // Elements without attributes are skipped rather than treated as errors.
                XmlAttributeCollection xmlAttributes = proxfNode?.Attributes;
                if (xmlAttributes == null)
                {
                    continue;
                }
                // Any attribute's value is compared, not only "name". Only the first match on each
                // element is applied, because of the break below.
                foreach (XmlAttribute xmlAttribute in xmlAttributes)
                {
                    // The first value under attributes should be name. For ex: <setting name="ProxyMode" value="1" />, should find "ProxyMode"
                    if (sectionSettingsNameValuePair.ContainsKey(xmlAttribute.Value))
                    {
                        XPathNavigator refNavigator = xmlAttribute.CreateNavigator();
                        // This depends on the value attribute following the matched one: with
                        // {"ProxyMode":"2"}, <setting name="ProxyMode" value="1" /> becomes
                        // value="2". If the matched attribute is last, MoveToNextAttribute returns
                        // false and SetValue writes onto the matched attribute itself.
                        refNavigator.MoveToNextAttribute();

                        // set the node value
                        refNavigator.SetValue(sectionSettingsNameValuePair[xmlAttribute.Value]);
                        changesMadeToSetting = true;
                        break;
                    }
                }
            }

            // If we made changes save the RobotDiagnostics config and indicate success.
            if (changesMadeToSetting)
            {
                oRetVal = true;
                // The save path is looked up again, using the same rule as the load. When nothing
                // matched, the file is left untouched and false is returned.
                document.Save(GetRobotConfigFileLocation());
            }

            return oRetVal;
        }

        public bool UpdateRoboticsConfigurationServiceSettings(string serviceName, Dictionary<string, string> serviceSettingsNameValuePair)
        {
            // For serviceName "Camera" this updates /configuration/serviceSettings/Camera/setting
            // elements.
            return UpdateRoboticsConfigurationSetting(String.Concat(SERVICES_SETTING_SECTION_NAME, "/", serviceName), SERVICE_SETTING_TAG_NAME, serviceSettingsNameValuePair);

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs from the constructor, so a missing or unparsable common config stops the service
        /// from being created.
        /// </summary>
        private void LoadCommonConfig()
        {
            var document = Load(ConfigType.CommonConfig);
            if (document != null)
            {
                SaveConfigurationLocation(document);
            } else
            {
                // CommonConfig.xml is required - no fallback to AppData
                // The config file must exist in ProgramData (Common Application Data) location
                throw new ApplicationException(
                    "Failed to load CommonConfig.xml. Ensure file exists in ProgramData and has valid content.");
            }
        }

        /// <summary>
        /// Load either the common config or the application config.
        /// </summary>
        /// <param name="configType"></param>
        /// <returns>XmlDocument that is loaded; if file not found, returns null</returns>
        private XmlDocument Load(ConfigType configType)
        {
            // An empty path means the file was not found, because GetCommonConfigFileLocation
            // returns empty for a missing file. CanReadFile also turns an unreadable file into a
            // null result.
            var path = GetConfigPath(configType);
            if (!String.IsNullOrEmpty(path) && mFileSystemService.CanReadFile(path))
            {
                String content;
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        content = reader.ReadToEnd();
                    }
                }
                if (content != null)
                {
                    XmlDocument document = new XmlDocument();

                    // Note: Have to disable out of band schema validation to avoid resource pack reference issues.
                    document.XmlResolver = null;
                    // Malformed XML throws from LoadXml and reaches the caller, so a null result
                    // signals only a missing or unreadable file.
                    document.LoadXml(content);
                    return document;
                }
            }
            return null;
        }

        private String GetConfigPath(ConfigType configType)
        {
            String functionName = CLASS_NAME + ".GetConfigPath";
            switch (configType)
            {
                case ConfigType.CommonConfig:
                    return GetCommonConfigFileLocation();
                case ConfigType.RobotDiagnosticsConfig:
                    return GetRobotConfigFileLocation();
                default:
                    // Unreachable for the two defined ConfigType values; it guards values cast
                    // from other integers.
                    throw new ArgumentException($"{functionName}: Unrecognized config file type: {configType}");
            }
        }

        private void SaveConfigurationLocation(XmlDocument xmlDocument)
        {
            var xpath = "/manifest/ConfigurationLocation";
            // Build a navigator for the XML
            XPathNavigator navigator = xmlDocument.CreateNavigator();
            navigator = mSerializationService.SelectSingleNavigator(navigator, xpath);
            // The element's text can be a rooted path, a SpecialFolder name or an environment
            // variable name, which ResolveFolderLocation tells apart.
            var configLocationValue = navigator.Value;
            ConfigurationLocation = ResolveFolderLocation("ConfigurationLocation", configLocationValue);
        }

        private String GetCommonConfigFileLocation()
        {
            // Always looks under the common application data folder, e.g.
            // {ProgramData}\{BASE_FOLDER}\CommonConfig.xml, and returns empty if the file is not
            // there.
            String ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            String CommonConfigPath = mPathService.CombinePath(ProgramDataPath, BASE_FOLDER, COMMON_CONFIG_FILE);
            if (mFileSystemService.FileExists(CommonConfigPath))
            {
                return CommonConfigPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Can change ConfigurationLocation as a side effect, so later reads and saves use
        /// whichever folder the last lookup chose.
        /// </summary>
        private String GetRobotConfigFileLocation()
        {
            // Look for the config file in the configured directory
            String RobotDiagnosticsConfigPath = mPathService.CombinePath(ConfigurationLocation, ConfigurationFileName);

            // If the RobotDiagnostics config file exists, we found it!
            if (mFileSystemService.FileExists(RobotDiagnosticsConfigPath))
            {
                return RobotDiagnosticsConfigPath;
            }
            else
            {
                // Fall back to the install folder.
                var assemblyLocation = mPathService.GetInstallFolder();
                if (String.IsNullOrEmpty(assemblyLocation))
                {
                    return string.Empty;
                }
                // The fallback is stored for later calls. The returned path is not checked for
                // existence; Load's CanReadFile decides whether it is usable.
                ConfigurationLocation = assemblyLocation;
                return mPathService.CombinePath(ConfigurationLocation, ConfigurationFileName);
            }
        }
        #endregion
    }
}
