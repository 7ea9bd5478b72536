/*
 * Loads the machine-wide CommonConfig.xml once per process and turns it into read-only settings.
 * These cover where per-user configuration lives, the RobotManager and IdP server settings, and,
 * when the CredentialManager server is enabled, the credential mapping file parsed into providers
 * and credentials. GetCommonSingleton is the entry point, and the private constructor does all the
 * parsing. Server nodes are first flattened into case-insensitive attribute dictionaries by
 * GetAttributesCaseInsensitive and then read one section at a time. Each section sits in its own
 * try/catch, so a bad section only logs and leaves its property null or defaulted. UserPath defers
 * folder resolution to ResolveFolderLocation on every read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace RaltaRix.Security.Configuration
{
	/// <summary>
	/// Instances exist only through GetCommonSingleton, and all get-only properties are fixed once
	/// the constructor returns. RobotWorkgroup, RobotIndex and CustomProviderName are never
	/// assigned here and are left for callers to set.
	/// </summary>
	public class CredentialManagerConfigHelper
	{
		#region Static Variables

		/// <summary>
		/// Guards creation of mSingleton so that concurrent first calls build only one instance.
		/// </summary>
		private static readonly object mLock = new object();
		private static CredentialManagerConfigHelper mSingleton;

		#endregion
		
		#region Variables

		private readonly ISecureDataStoreLogger mLogger;
		/// <summary>
		/// Ends the constructor holding one of three things: a rooted existing folder, a folder
		/// taken from an environment variable, or a special-folder name. When nothing matched it
		/// holds ApplicationData. UserPath resolves it again on each read.
		/// </summary>
		private readonly string mUserPathVar;

		#endregion

		#region Constructors

		#region Private Constructors

		/// <summary>
		/// Throws on a null logger or a missing CommonConfig.xml, and these escape to
		/// GetCommonSingleton. Every failure after the XML is loaded is logged and replaced by a
		/// default.
		/// </summary>
		private CredentialManagerConfigHelper(ISecureDataStoreLogger logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			mLogger = logger;

			// AllUsersPath is always CommonApplicationData plus CONFIG_FOLDER_NAME, whatever the
			// ConfigurationLocation setting says.
			AllUsersPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CONFIG_FOLDER_NAME);
			string configFile = Path.Combine(AllUsersPath, COMMON_CONFIG_FILE);

			// Verify that the configuration file exists.
			if (!File.Exists(configFile))
			{
				throw new FileNotFoundException("Common configuration file is missing: " + configFile);
			}

			// XPathDocument throws on malformed XML before any try block is entered, so that error
			// also propagates to the caller.
			XPathDocument doc = new XPathDocument(configFile);
			XPathNavigator navigator = doc.CreateNavigator();

			try
			{
				// <ConfigurationLocation CommonApplicationData, CommonProgramFiles, ProgramFiles, etc./>
				XPathNavigator configurationLocationNav = navigator.SelectSingleNode(CONFIGURATION_LOCATION_NODE);

				// A missing ConfigurationLocation node makes SelectSingleNode return null and this
				// property access throw. The catch below turns that into the ApplicationData
				// default.
				mUserPathVar = configurationLocationNav.Value;

				// Resolution order is: an existing rooted folder is kept, then an environment
				// variable naming an existing folder, then a special-folder name. For example,
				// 'MY_CFG' set to an existing directory becomes that directory's path.
				if (!Path.IsPathRooted(mUserPathVar) || !Directory.Exists(mUserPathVar))
				{
					mLogger.TraceInfo("CredentialManagerConfigHelper - '" + mUserPathVar + "' is not a folder. Checking for an environment variable.");

					string configLocEnvVal = Environment.GetEnvironmentVariable(mUserPathVar);
					if (configLocEnvVal != null && Directory.Exists(configLocEnvVal))
					{
						mUserPathVar = configLocEnvVal;
					}
					else
					{
						mLogger.TraceInfo("CredentialManagerConfigHelper - '" + mUserPathVar + "' is not an environment variable pointing to a folder. Checking for a special folder name.");

						// This parse is case-sensitive, unlike the one in ResolveFolderLocation.
						// On success the name is kept unchanged for UserPath to resolve later.
						if (!Enum.TryParse(mUserPathVar, out Environment.SpecialFolder specialFolder))
						{
							specialFolder = Environment.SpecialFolder.ApplicationData;
							string specialFolderName = specialFolder.ToString();
							mLogger.TraceWarning($"{nameof(CredentialManagerConfigHelper)} - '{mUserPathVar}' is not a special folder. Will use default value '{specialFolderName}'.");
							mUserPathVar = specialFolderName;
						}
					}
				}

				mLogger.TraceInfo("CredentialManagerConfigHelper - Configuration location: " + mUserPathVar);
			}
			catch (Exception ex)
			{
				// The <ConfigurationLocation node will always exist. Something is wrong here.
				// Leave default.
				Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData;
				mUserPathVar = specialFolder.ToString();
				mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to read '{CONFIGURATION_LOCATION_NODE}' value. Will use default value '{mUserPathVar}'.");
				mLogger.TraceException(ex);
			}

			// Filled by the Server loop. Any dictionary still null makes the matching section
			// below throw into its own catch.
			string serverValueRobotManager = null;
			string serverValueIdp = null;
			Dictionary<string, string> dicValsRobotManager = null;
			Dictionary<string, string> dicValsCredManager = null;
			Dictionary<string, string> dicValsIdp = null;

			try
			{
				// Select nodes from Servers/Server.
				foreach (XPathNavigator serverNav in navigator.Select(SERVER_NODES))
				{
					// Convert the Server nodes attributes into a case insensitive Dictionary.
					Dictionary<string, string> dicVals = GetAttributesCaseInsensitive(serverNav, Path.GetFileName(configFile));

					// Nodes without a name attribute, or with an unrecognised name, are ignored.
					// If two nodes share a name, the later one overwrites the earlier.
					if (dicVals.ContainsKey(SERVER_NAME_ATTRIB))
					{
						if (SERVER_NAME_ROBOT_MANAGER.Equals(dicVals[SERVER_NAME_ATTRIB], StringComparison.OrdinalIgnoreCase))
						{
							// OuterXml is read after GetAttributesCaseInsensitive has run, which
							// is why that method moves the navigator back to the element.
							serverValueRobotManager = serverNav.OuterXml;
							dicValsRobotManager = dicVals;
						}
						else if (SERVER_NAME_CRED_MANAGER.Equals(dicVals[SERVER_NAME_ATTRIB], StringComparison.OrdinalIgnoreCase))
						{
							dicValsCredManager = dicVals;
						}
						else if (SERVER_NAME_IDP.Equals(dicVals[SERVER_NAME_ATTRIB], StringComparison.OrdinalIgnoreCase))
						{
							serverValueIdp = serverNav.OuterXml;
							dicValsIdp = dicVals;
						}
					}
				}
			}
			catch (Exception ex) // Exceptions below will be caught and identified.
			{
				mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse '{SERVER_NODES}' nodes from file '{configFile}'.");
				mLogger.TraceException(ex);
			}

			try
			{
				// Robot Manager
				if (dicValsRobotManager == null)
				{
					throw new Exception($"Server node '{SERVER_NAME_ROBOT_MANAGER}' does not exist.");
				}

				// Missing attributes become empty strings, so RobotManagerConfig never receives
				// null for these values.
				string robotName = dicValsRobotManager.TryGetValue(ROBOT_NAME_ATTRIB, out string robotName2) ? robotName2 : string.Empty;
				string serviceOperator = dicValsRobotManager.TryGetValue(RPA_SERVICE_OPERATOR_ATTRIB, out serviceOperator) ? serviceOperator : string.Empty;
				string baseUrl = dicValsRobotManager.TryGetValue(BASE_URL_ATTRIB, out baseUrl) ? baseUrl : string.Empty;
				string proxyAddress = dicValsRobotManager.TryGetValue(PROXY_ADDRESS_ATTRIB, out proxyAddress) ? proxyAddress : string.Empty;
				string authType = dicValsRobotManager.TryGetValue(AUTH_TYPE_ATTRIB, out authType) ? authType : string.Empty;
				string enabledStr = dicValsRobotManager.TryGetValue(ENABLED_ATTRIB, out enabledStr) ? enabledStr : string.Empty;
				string rpaEnabledStr = dicValsRobotManager.TryGetValue(RPA_ATTRIB, out rpaEnabledStr) ? rpaEnabledStr : string.Empty;
				string rpaSuppressNotificationsStr = dicValsRobotManager.TryGetValue(RPA_SUPPRESS_ATTRIB, out rpaSuppressNotificationsStr) ? rpaSuppressNotificationsStr : string.Empty;

				// A missing or invalid value such as 'yes' fails TryParse and leaves the flag
				// false after logging. 'True' and 'true' both parse.
				if (!bool.TryParse(enabledStr, out bool isEnabled))
				{
					mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse 'enabled' value for 'RobotManager'.");
				}

				if (!bool.TryParse(rpaEnabledStr, out bool isRPAEnabled))
				{
					mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse 'RPA' value for 'RobotManager'.");
				}

				if (!bool.TryParse(rpaSuppressNotificationsStr, out bool isSuppressNotificationsForRPA))
				{
					mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse 'suppressNotificationsForRPA' value for 'RobotManager'.");
				}

				// Defaults to 1 when the attribute is absent or not an integer; for example 'two'
				// gives 1. Values below 1, such as '0', are raised to 1 by the RobotManagerConfig
				// constructor.
				int maximumRobots = 1;

				if (dicValsRobotManager.ContainsKey(MAXIMUM_ROBOTS_ATTRIB))
				{
					if (!int.TryParse(dicValsRobotManager[MAXIMUM_ROBOTS_ATTRIB], out maximumRobots))
					{
						maximumRobots = 1;
						mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse '{MAXIMUM_ROBOTS_ATTRIB}' value for '{SERVER_NAME_ROBOT_MANAGER}'. Will use default value '{maximumRobots}'.");
					}
				}
				else
				{
					mLogger.TraceVerbose($"{nameof(CredentialManagerConfigHelper)} - '{MAXIMUM_ROBOTS_ATTRIB}' value for '{SERVER_NAME_ROBOT_MANAGER}' not found. Will use default value '{maximumRobots}'.");
				}

				RobotManagerServerConfig = new RobotManagerConfig(isEnabled, baseUrl, proxyAddress, robotName, serviceOperator, authType, isRPAEnabled, isSuppressNotificationsForRPA, maximumRobots, serverValueRobotManager);
			}
			catch (Exception ex)
			{
				mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse '{SERVER_NAME_ROBOT_MANAGER}' values.");
				mLogger.TraceException(ex);
			}

			try
			{
				// Credential Manager
				if (dicValsCredManager == null)
				{
					throw new Exception($"Server node '{SERVER_NAME_CRED_MANAGER}' does not exist.");
				}

				// If the node wasn't found just leave the value blank
				string enabledStr = dicValsCredManager.ContainsKey(ENABLED_ATTRIB) ? dicValsCredManager[ENABLED_ATTRIB] : string.Empty;

				// Determines if Credential Manager is enabled.
				if (!bool.TryParse(enabledStr, out bool isEnabled))
				{
					mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse 'enabled' value for '{SERVER_NAME_CRED_MANAGER}'.");
				}

				// Only an enabled CredentialManager loads the mapping file. Otherwise
				// MappingFileLocation, MappingFilePath and CredentialManagerConfig stay null and
				// only ProviderType is set.
				if (isEnabled)
				{
					MappingFileLocation = dicValsCredManager.ContainsKey(MAPPING_LOCATION_ATTRIB) ? dicValsCredManager[MAPPING_LOCATION_ATTRIB] : DEFAULT_MAPPING_LOCATION;
					ProviderType = dicValsCredManager.ContainsKey(PROVIDER_TYPE_ATTRIB) ? dicValsCredManager[PROVIDER_TYPE_ATTRIB] : DEFAULT_PROVIDER_TYPE;
					// Parses the location as a SpecialFolder name, ignoring case. A value that is
					// not one, a missing mapping file, or a load error throws into the catch. The
					// catch resets location and provider type to defaults but leaves
					// CredentialManagerConfig null.
					Environment.SpecialFolder sf = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), MappingFileLocation, true);
					// Example: 'CommonApplicationData' yields that folder, then
					// CONFIG_FOLDER_NAME, then CredentialManagerConfig.xml.
					MappingFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(sf), CONFIG_FOLDER_NAME), CREDENTIAL_MANAGER_CONFIG_FILE);

					if (!File.Exists(MappingFilePath))
					{
						throw new FileNotFoundException(MappingFilePath);
					}

					CredentialManagerConfig = LoadCredentialConfig();
				}
				else
				{
					ProviderType = DEFAULT_PROVIDER_TYPE;
				}
			}
			catch (Exception ex)
			{
				// Issue with information was found. Use the default provider type and credential mapping file.
				MappingFileLocation = DEFAULT_MAPPING_LOCATION;
				ProviderType = DEFAULT_PROVIDER_TYPE;
				mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse '{SERVER_NAME_CRED_MANAGER}' values. Use default mapping file location '{MappingFileLocation}' and default provider type '{ProviderType}'.");
				mLogger.TraceException(ex);
			}

			try
			{
				// IdP
				if (dicValsIdp == null)
				{
					throw new Exception($"Server node '{SERVER_NAME_IDP}' does not exist.");
				}

				// If the node wasn't found just leave the value blank.
				string enabledStr = dicValsIdp.TryGetValue(ENABLED_ATTRIB, out enabledStr) ? enabledStr : string.Empty;
				string baseUrl = dicValsIdp.TryGetValue(BASE_URL_ATTRIB, out baseUrl) ? baseUrl : string.Empty;
				string proxyAddress = dicValsIdp.TryGetValue(PROXY_ADDRESS_ATTRIB, out proxyAddress) ? proxyAddress : string.Empty;
				string providerType = dicValsIdp.TryGetValue(PROVIDER_TYPE_ATTRIB, out providerType) ? providerType : string.Empty;
				string technology = dicValsIdp.TryGetValue(TECHNOLOGY_ATTRIB, out technology) ? technology : string.Empty;
				string certificateName = dicValsIdp.TryGetValue(CERT_NAME_ATTRIB, out certificateName) ? certificateName : string.Empty;
				string certStoreName = dicValsIdp.TryGetValue(STORE_NAME_ATTRIB, out certStoreName) ? certStoreName : string.Empty;
				string certStoreLocation = dicValsIdp.TryGetValue(STORE_LOCATION_ATTRIB, out certStoreLocation) ? certStoreLocation : string.Empty;

				// Determine if IdP is enabled.
				if (!bool.TryParse(enabledStr, out bool isEnabled))
				{
					mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse 'enabled' value for '{SERVER_NAME_IDP}'.");
				}

				// Load the IdP information.
				IdpConfig = new IdpConfig(serverValueIdp, isEnabled, baseUrl, proxyAddress, providerType, technology, certificateName, certStoreName, certStoreLocation);
			}
			catch (Exception ex) // Exceptions below will be caught and identified.
			{
				mLogger.TraceError($"{nameof(CredentialManagerConfigHelper)} - Failed to parse '{SERVER_NAME_IDP}' values.");
				mLogger.TraceException(ex);
			}
		}

		/// <summary>
		/// Requires MappingFilePath to be set. Reads every Providers/Provider node under the root
		/// element, copying the 'name' attribute (in any case) to Provider.Name and every other
		/// attribute into the provider's indexer. XML load errors propagate to the constructor's
		/// CredentialManager catch.
		/// </summary>
		private CredentialManagerConfig LoadCredentialConfig()
		{
			CredentialManagerConfig config = new CredentialManagerConfig();

			XmlDocument document = new XmlDocument();
			document.Load(MappingFilePath);

			XmlNode root = document.DocumentElement;

			XmlNodeList providersNodeList = root.SelectNodes("Providers/Provider");
			if (providersNodeList == null)
			{
				return config;
			}

			foreach (XmlNode providerNode in providersNodeList)
			{
				Provider provider = new Provider();

				foreach (XmlAttribute xmlAttr in providerNode.Attributes)
				{
					if (xmlAttr.Name.Equals("name", StringComparison.InvariantCultureIgnoreCase))
					{
						provider.Name = xmlAttr.Value;
					}
					else
					{
						provider[xmlAttr.Name] = xmlAttr.Value;
					}
				}

				// Only a provider named exactly 'Custom' (case-sensitive) reads CustomProvider
				// children; all others read Credentials/Credential. Each child becomes a
				// Credential, with its name attribute separated from the rest.
				XmlNodeList credentialNodeList = provider.Name == "Custom" ? providerNode.SelectNodes("CustomProvider") : providerNode.SelectNodes("Credentials/Credential");
				if (credentialNodeList != null)
				{
					foreach (XmlNode credentialNode in credentialNodeList)
					{
						Credential credential = new Credential();

						foreach (XmlAttribute xmlAttr in credentialNode.Attributes)
						{
							if (xmlAttr.Name.Equals("name", StringComparison.InvariantCultureIgnoreCase))
							{
								credential.Name = xmlAttr.Value;
							}
							else
							{
								credential.Attributes.Add(xmlAttr.Name, xmlAttr.Value);
							}
						}

						provider.Credentials.Add(credential);
					}
					config.Providers.Add(provider);
				}
			}

			return config;
		}

		/// <summary>
		/// Gets the attributes from a navigator with their Keys treated as case insensitive.
		/// </summary>
		/// <param name="navigator">The xml navigator to get attributes from.</param>
		/// <param name="docName">The name of the xml document.</param>
		/// <returns>A dictionary of attribute values.</returns>
		private Dictionary<string, string> GetAttributesCaseInsensitive(XPathNavigator navigator, string docName)
		{
			if (navigator == null)
			{
				throw new ArgumentNullException(nameof(navigator));
			}

			// Return a case insensitive dictionary of values.
			Dictionary<string, string> retVal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			if (!navigator.HasAttributes)
			{
				return retVal;
			}

			string currentNodeName = navigator.Name;
			// Walks the attributes in document order. Keys match ignoring case, so 'Enabled' after
			// 'enabled' counts as a duplicate and only the first value is kept. The line position
			// is logged when the navigator supports IXmlLineInfo.
			if (navigator.MoveToFirstAttribute())
			{
				retVal.Add(navigator.Name, navigator.Value);

				while (navigator.MoveToNextAttribute())
				{
					// If the current attribute name has already been used, write a warning.
					if (retVal.ContainsKey(navigator.Name))
					{
						IXmlLineInfo xmlLineInfo = navigator as IXmlLineInfo;
						mLogger.TraceWarning($"{nameof(CredentialManagerConfigHelper)} - File '{docName}', Line '{xmlLineInfo?.LineNumber}', Position '{xmlLineInfo?.LinePosition}'. Duplicate attribute '{navigator.Name}' found on node '{currentNodeName}'. Will use first value '{retVal[navigator.Name]}'.");
					}
					else
					{
						retVal.Add(navigator.Name, navigator.Value);
					}
				}
			}

			// Moves the navigator from the attribute axis back to the element so the caller can
			// keep using it, for example for OuterXml. The early return above never leaves the
			// element.
			navigator.MoveToParent();

			return retVal;
		}

		#endregion

		#endregion

		#region Static Methods

		/// <summary>
		/// Gets the singleton instance of this object.
		/// </summary>
		public static CredentialManagerConfigHelper GetCommonSingleton(ISecureDataStoreLogger logger = null)
		{
			// The logger is used only by the call that actually constructs, and later arguments
			// are ignored. If construction throws, mSingleton stays null and the next call tries
			// again.
			lock (mLock)
			{
				if (mSingleton == null)
				{
					mSingleton = new CredentialManagerConfigHelper(logger);
				}
			}

			return mSingleton;
		}

		/// <summary>
		/// Turns a ConfigurationLocation value into a folder, and whitespace arguments throw
		/// ArgumentNullException. %VAR% references are expanded first. A rooted result must exist
		/// and is returned with a trailing separator, without the subdirectory. Otherwise the value
		/// is tried as a special-folder name ignoring case, then as an environment variable name.
		/// That base folder must exist, and the subdirectory is then appended and created if
		/// absent.
		/// </summary>
		public static string ResolveFolderLocation(string settingValue, string configurationSubdirectory)
		{
			if (string.IsNullOrWhiteSpace(settingValue))
			{
				throw new ArgumentNullException(nameof(settingValue));
			}

			if (string.IsNullOrWhiteSpace(configurationSubdirectory))
			{
				throw new ArgumentNullException(nameof(configurationSubdirectory));
			}

			settingValue = Environment.ExpandEnvironmentVariables(settingValue);

			// XML value is an absolute path, non special folders.
			if (Path.IsPathRooted(settingValue))
			{
				if (!Directory.Exists(settingValue))
				{
					throw new DirectoryNotFoundException($"'{CONFIGURATION_LOCATION_NODE}' value '{settingValue}' directory does not exist.");
				}

				return AddPathSlash(settingValue);
			}

			string location;

			// Try to use XML value as a special folder.
			if (Enum.TryParse(settingValue, true, out Environment.SpecialFolder commonAppData))
			{
				location = Environment.GetFolderPath(commonAppData);

				// GetFolderPath returns an empty string for a special folder unavailable on this
				// system, and that is reported as an error here.
				if (string.IsNullOrWhiteSpace(location))
				{
					throw new Exception($"'{CONFIGURATION_LOCATION_NODE}' value '{settingValue}' special folder cannot be accessed.");
				}
			}
			else
			{
				// Try to use XML value as an environment variable.
				location = Environment.GetEnvironmentVariable(settingValue);
				if (string.IsNullOrWhiteSpace(location))
				{
					throw new Exception($"'{CONFIGURATION_LOCATION_NODE}' value '{settingValue}' environment variable does not exist.");
				}
			}

			// The slash only affects the existence check, since Path.Combine below joins correctly
			// with or without it.
			location = AddPathSlash(location);

			if (!Directory.Exists(location))
			{
				throw new DirectoryNotFoundException($"'{CONFIGURATION_LOCATION_NODE}' value '{settingValue}' is parsed to '{location}'. Directory does not exist.");
			}

			// CommonAppData/Dalrera
			location = Path.Combine(location, configurationSubdirectory);
			if (!Directory.Exists(location))
			{
				Directory.CreateDirectory(location);
			}

			return location;
		}

		/// <summary>
		/// Appends the platform separator once; null or empty input is returned unchanged.
		/// </summary>
		private static string AddPathSlash(string path)
		{
			if (!String.IsNullOrEmpty(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path += Path.DirectorySeparatorChar;
			}

			return path;
		}
		#endregion

		#region Public Members

		/// <summary>
		/// Assigned only when CredentialManager is enabled and its location parses. It can stay set
		/// even if the file check then fails.
		/// </summary>
		public string MappingFilePath { get; }
		public string MappingFileLocation { get; }
		public string ProviderType { get; }
		public RobotManagerConfig RobotManagerServerConfig { get; }
		public IdpConfig IdpConfig { get; }
		public CredentialManagerConfig CredentialManagerConfig { get; }
		public string AllUsersPath { get; }
		/// <summary>
		/// Never assigned in this class and starts empty.
		/// </summary>
		public string RobotWorkgroup { get; set; } = String.Empty;
		public string RobotIndex { get; set; } = String.Empty;
		/// <summary>
		/// Never assigned in this class, so it stays null until a caller sets it.
		/// </summary>
		public string CustomProviderName { get; set; }

		/// <summary>
		/// Gets the path of the configuration folder either in the ApplicationData folder 
		/// or the CommonApplicationData folder, whichever is selected in the configuration.
		/// </summary>
		public string UserPath
		{
			// Resolves again on every access and can throw, since ResolveFolderLocation checks,
			// and may create, folders each time.
			get
			{
				return ResolveFolderLocation(mUserPathVar, CONFIG_FOLDER_NAME);
			}
		}

		#endregion

		#region Const Values

		/// <summary>
		/// Shared folder name used for AllUsersPath, the mapping file folder and the UserPath
		/// subdirectory.
		/// </summary>
		internal const string CONFIG_FOLDER_NAME = "Dalrera";
		internal const string CREDENTIAL_MANAGER_CONFIG_FILE = "CredentialManagerConfig.xml";

		// Specific values that need to be defined returned from a detection are not defined in consts. They
		// will be defined in each module on load as the logic to define the specific values is known.
		private const string COMMON_CONFIG_FILE = "CommonConfig.xml"; // All users location.

		// Configuration nodes.
		private const string SERVER_NODES = "manifest/ServerConfiguration/Servers/Server";
		private const string CONFIGURATION_LOCATION_NODE = "manifest/ConfigurationLocation";

		// Case insensitive values used below to look for.

		// Server attributes.
		private const string SERVER_NAME_ATTRIB = "name";
		/// <summary>
		/// Attribute names are matched ignoring case through the dictionary from
		/// GetAttributesCaseInsensitive, so the casing here need not match the file.
		/// </summary>
		private const string MAPPING_LOCATION_ATTRIB = "mappingFileLocation";
		private const string PROVIDER_TYPE_ATTRIB = "providerType";
		private const string ENABLED_ATTRIB = "enabled";
		private const string ROBOT_NAME_ATTRIB = "robotName";
		private const string MAXIMUM_ROBOTS_ATTRIB = "maximumRobots";
		private const string RPA_SERVICE_OPERATOR_ATTRIB = "RPAServiceOperator";
		private const string BASE_URL_ATTRIB = "baseURL";
		private const string PROXY_ADDRESS_ATTRIB = "proxyAddress";
		private const string RPA_SUPPRESS_ATTRIB = "suppressNotificationsForRPA";
		private const string AUTH_TYPE_ATTRIB = "authenticationType";
		private const string RPA_ATTRIB = "RPA";
		private const string TECHNOLOGY_ATTRIB = "technology";
		private const string CERT_NAME_ATTRIB = "certificateName";
		private const string STORE_NAME_ATTRIB = "certificateStoreName";
		private const string STORE_LOCATION_ATTRIB = "certificateStoreLocation";

		// 'Name' values of servers.
		private const string SERVER_NAME_ROBOT_MANAGER = "RobotManager";
		private const string SERVER_NAME_CRED_MANAGER = "CredentialManager";
		private const string SERVER_NAME_IDP = "IdP";

		// Default locations.
		private const string DEFAULT_PROVIDER_TYPE = "DPAPI";
		/// <summary>
		/// Spells a SpecialFolder member name, the form the mapping-location parse expects.
		/// </summary>
		private const string DEFAULT_MAPPING_LOCATION = "CommonApplicationData";

		#endregion
	}
}
