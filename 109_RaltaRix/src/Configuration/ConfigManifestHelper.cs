/*
 * Wraps one configuration manifest and hands out one shared instance per configuration source:
 * ambient, common, runtime and analytics. Each instance is built lazily under a single shared
 * lock, with its own ServiceContainer holding a persistence service and a manifest service. Saving
 * parks the caller's node in mSaveNode and calls SaveState with this object as the
 * ICustomSerialization; the manifest then calls back into Serialize, which copies that node out.
 * Loading works the same way in reverse: LoadState calls Deserialize, which stores a cloned
 * navigator in mLoadNavigator for the caller to read and then clear. The runtime and analytics
 * getters return null when their manifest could not be loaded.
 */
namespace RaltaRix.Configuration;

using System;
using System.ComponentModel.Design;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

public class ConfigManifestHelper : ICustomSerialization
{
	#region Fields
	/// <summary>
	/// Instance for the ambient source. GetSingleton replaces it whenever it is asked for a
	/// non-empty path different from the one this instance was built with.
	/// </summary>
	private static ConfigManifestHelper mSingleton;
	private static ConfigManifestHelper mCommonSingleton;
	private static ConfigManifestHelper mRuntimeSingleton;
	private static ConfigManifestHelper mAnalyticsSingleton;
	/// <summary>
	/// One lock is shared by all four getters and by ClearSingleton, so building or clearing one
	/// instance blocks the others.
	/// </summary>
	private static object mSingletonLock = new();
	private IManifest mManifest;
	/// <summary>
	/// Filled only by Deserialize during a LoadState call. GetConfigRedirect clears it afterwards
	/// so a later read cannot see stale state.
	/// </summary>
	private XPathNavigator mLoadNavigator;
	/// <summary>
	/// Holds the caller's node only while Save is running; Serialize reads it during the SaveState
	/// callback.
	/// </summary>
	private XmlNode mSaveNode; 
	private bool mInitialized;
    private string mSpecificConfigManifestPath = string.Empty;
    private readonly Version EMPTY_VERSION = new Version(0, 0, 0, 0);
	private ConfigurationSettingsSource mConfigSource;
    const string CONFIG_REDIRECT_NODE = "ConfigRedirect";
    const string CONFIG_REDIRECT_CONFIG_SECTION_NODE = "ConfigSection";
    const string CONFIG_REDIRECT_CONFIG_SECTION_FROM_ATTRIB = "from";
    const string CONFIG_REDIRECT_CONFIG_SECTION_TO_ATTRIB = "to";
    const string CONFIG_REDIRECT_CONFIG_SECTION_VERSION_ATTRIB = "productVersion";
    /// <summary>
    /// Splits a productVersion value such as "2.0-2.5" at its first dash. A value with no dash is
    /// never treated as a match.
    /// </summary>
    const string CONFIG_REDIRECT_CONFIG_SECTION_VERSION_RANGE_SEP = "-";
    const string CONFIG_REDIRECTED_TO = "Configuration section {0} is redirected to {1}.";
    const string CONFIG_REDIRECT_NOT_AVAILABLE = "There is no configuration redirect for {0} section.";
    const string CONFIG_REDIRECT_INVALID_VERSION = "{0} is not a valid configuration redirect version.";

    #endregion 

    #region Construction
    /// <summary>
    /// Private, so instances come only from the static getters. It throws if the provider is null
    /// or has no IManifestService. On the Common and default paths, exceptions from GetManifest
    /// reach the caller. On the Runtime and Analytics paths they are swallowed and mInitialized
    /// stays false.
    /// </summary>
    private ConfigManifestHelper(IServiceProvider serviceProvider, ConfigurationSettingsSource configSource)
    {
        // Check arguments
        if (serviceProvider == null)
        {
            throw new ArgumentNullException(nameof(serviceProvider));
        }

        if (mInitialized)
        {
            return;
        }

        // Stored before the manifest is fetched, so Source is set even on the Runtime and
        // Analytics paths where loading fails.
        mConfigSource = configSource;
        // Get the service
        var manifestService = serviceProvider.GetService(typeof(IManifestService)) as IManifestService;
        if (manifestService == null)
        {
            throw new ServiceNotAvailableException(typeof(IManifestService));
        }

        if (configSource == ConfigurationSettingsSource.Common)
        {
            mManifest = manifestService.GetManifest(ManifestFile.Common);
            mInitialized = true;
        }
        else if (configSource == ConfigurationSettingsSource.Runtime)
        {
            try
            {
                mManifest = manifestService.GetManifest(ManifestFile.RuntimeConfig);
                mInitialized = true;
            }
            catch
            {
                mInitialized = false;
            }
        }
        else if (configSource == ConfigurationSettingsSource.Analytics)
        {
            try
            {
                mManifest = manifestService.GetManifest(ManifestFile.AnalyticsConfig);
                // The check runs without notifications. If the analytics file fails it,
                // ManifestFile.Config is used instead.
                if (!mManifest.VerifyFile(false))
                {
                    Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.OSS, $"DesktopAnalyticsConfig is unavailable or malformed. Falling back to the RuntimeConfig");
                    mManifest = manifestService.GetManifest(ManifestFile.Config);
                }
                mInitialized = true;
            }
            catch
            {
                // Any failure, including one while fetching the fallback manifest, leaves the
                // instance uninitialized, so GetAnalyticsSingleton returns null instead of
                // throwing.
                mInitialized = false;
                // Analytics is currently optional, so this exception is suppressed rather bubbled up
            }
        }
        else
        {
            // Ambient, and any source not handled above, reads ManifestFile.Config.
            mManifest = manifestService.GetManifest(ManifestFile.Config);
            mInitialized = true;
        }
    }

    /// <summary>
    /// The chained constructor loads the manifest first and the path is recorded afterwards. The
    /// path only reaches ManifestService through GetSingleton; this field is used to decide whether
    /// the singleton can be reused.
    /// </summary>
    private ConfigManifestHelper(IServiceProvider serviceProvider, ConfigurationSettingsSource configSource, string configFilePath) : this(serviceProvider, configSource)
    {
        mSpecificConfigManifestPath = configFilePath;
    }
    #endregion Construction

    #region Singletons Public Static Methods
    /// <summary>
    /// Get a singleton instance of this configuration manifest helper.
    /// </summary>
    /// <returns>A reference to a singleton ConfigManifestHelper object.</returns>
    public static ConfigManifestHelper GetSingleton()
    {
        // An empty path selects the default-manifest branch of the overload below.
        return GetSingleton(string.Empty);
    }

    /// <summary>
    /// Get a singleton instance of this configuration manifest helper.
    /// </summary>
    /// <returns>A reference to a singleton ConfigManifestHelper object.</returns>
    public static ConfigManifestHelper GetSingleton(string configFilePath)
    {
        // With no path, an existing instance is returned as it is, even one built earlier from a
        // specific path.
        if (string.IsNullOrEmpty(configFilePath))
        {
            if (mSingleton == null)
            {
                lock (mSingletonLock)
                {
                    if (mSingleton == null)
                    {
                        // Each instance gets a fresh container, so no two singletons share service
                        // objects.
                        var sp = new ServiceContainer();
                        sp.AddService(typeof(IPersistenceService), new PersistenceService(sp));
                        sp.AddService(typeof(IManifestService), new ManifestService(sp));
                        var configManifestHelper = new ConfigManifestHelper(sp, ConfigurationSettingsSource.Ambient);
                        if (mSingleton == null)
                        {
                            mSingleton = configManifestHelper;
                        }
                    }
                }
            }
        }
        else if (mSingleton == null || !mSingleton.SpecificConfigManifestPath.Equals(configFilePath))
        {
            lock (mSingletonLock)
            {
                if (mSingleton == null || !mSingleton.SpecificConfigManifestPath.Equals(configFilePath))
                {
                    var sp = new ServiceContainer();
                    sp.AddService(typeof(IPersistenceService), new PersistenceService(sp));
                    // The path goes to ManifestService so the manifest is read from that file
                    // rather than the default location.
                    sp.AddService(typeof(IManifestService), new ManifestService(sp, configFilePath));
                    var configManifestHelper = new ConfigManifestHelper(sp, ConfigurationSettingsSource.Ambient, configFilePath);

                    // each time a different config filepath is passed in, a new config helper is created
                    if (mSingleton == null || !mSingleton.SpecificConfigManifestPath.Equals(configFilePath))
                    {
                        // Callers still holding the previous instance keep using it; only later
                        // GetSingleton calls see this one.
                        mSingleton = configManifestHelper;
                    }

                    Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.CONFIGURATION, $"Loaded non-default configuration manifest {configFilePath}");
                }
            }
        }
        return mSingleton;
    }

    public static ConfigManifestHelper GetRuntimeSingleton()
    {
        if (mRuntimeSingleton == null)
        {
            lock (mSingletonLock)
            {
                if (mRuntimeSingleton == null)
                {
                    var sp = new ServiceContainer();
                    sp.AddService(typeof(IPersistenceService), new PersistenceService(sp));
                    sp.AddService(typeof(IManifestService), new ManifestService(sp));
                    var configManifestHelper = new ConfigManifestHelper(sp, ConfigurationSettingsSource.Runtime);
                    if (mRuntimeSingleton == null)
                    {
                        mRuntimeSingleton = configManifestHelper;
                    }
                }
            }
        }
        // A failed instance stays cached, so every later call returns null without trying again
        // until ClearSingleton(Runtime) is called.
        return mRuntimeSingleton.mInitialized ? mRuntimeSingleton : null;
    }

    public static ConfigManifestHelper GetCommonSingleton()
    {
        if (mCommonSingleton == null)
        {
            lock (mSingletonLock)
            {
                if (mCommonSingleton == null)
                {
                    var sp = new ServiceContainer();
                    sp.AddService(typeof(IPersistenceService), new PersistenceService(sp));
                    sp.AddService(typeof(IManifestService), new ManifestService(sp));
                    var configManifestHelper = new ConfigManifestHelper(sp, ConfigurationSettingsSource.Common);
                    if (mCommonSingleton == null)
                    {
                        mCommonSingleton = configManifestHelper;
                    }
                }
            }
        }
        // If the constructor throws here, nothing is cached and the next call tries again. The
        // exception reaches the caller.
        return mCommonSingleton;
    }

    public static ConfigManifestHelper GetAnalyticsSingleton()
    {
        if (mAnalyticsSingleton == null)
        {
            lock (mSingletonLock)
            {
                if (mAnalyticsSingleton == null)
                {
                    var sp = new ServiceContainer();
                    sp.AddService(typeof(IPersistenceService), new PersistenceService(sp));
                    sp.AddService(typeof(IManifestService), new ManifestService(sp));
                    var configManifestHelper = new ConfigManifestHelper(sp, ConfigurationSettingsSource.Analytics);
                    if (mAnalyticsSingleton == null)
                    {
                        mAnalyticsSingleton = configManifestHelper;
                    }
                }
            }
        }
        // Same caching rule as the runtime getter: a failed load keeps returning null until
        // ClearSingleton(Analytics) is called.
        return mAnalyticsSingleton.mInitialized ? mAnalyticsSingleton : null;
    }

    private static void SetAnalyticsSingleton(ConfigManifestHelper configManifestHelper)
    {
        mAnalyticsSingleton = configManifestHelper;
    }

    /// <summary>
    /// Builds a helper from a container the caller supplies, without caching it in any of the
    /// singleton fields.
    /// </summary>
    private static ConfigManifestHelper CreateConfigManifestHelperFrom(ServiceContainer serviceContainer, ConfigurationSettingsSource configSource)
    {
        return new ConfigManifestHelper(serviceContainer, configSource);
    }

    /// <summary>
    /// Drops the cached instance for one source under the shared lock, so the next getter call
    /// rebuilds it. Source values not listed in the switch are ignored.
    /// </summary>
    public static void ClearSingleton(ConfigurationSettingsSource source)
    {
        lock (mSingletonLock)
        {
            switch (source)
            {
                case ConfigurationSettingsSource.Ambient:
                    mSingleton = null!;
                    break;
                case ConfigurationSettingsSource.Common:
                    mCommonSingleton = null!;
                    break;
                case ConfigurationSettingsSource.Runtime:
                    mRuntimeSingleton = null!;
                    break;
                case ConfigurationSettingsSource.Analytics:
                    mAnalyticsSingleton = null!;
                    break;
                default:
                    break;
            }
        }
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Get the configuration settings source
    /// </summary>
    public ConfigurationSettingsSource Source
    {
        get
        {
            return mConfigSource;
        }
    }

    /// <summary>
    /// Empty for instances built from the default manifest. GetSingleton compares against it to
    /// decide whether to reuse the cached instance.
    /// </summary>
    public string SpecificConfigManifestPath => mSpecificConfigManifestPath;

    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// Verifies the signature of the config file to ensure it has not been modified manually.
    /// </summary>
    /// <param name="showNotifications">indicates whether to display a notification message if there is a problem verifying the config file.</param>
    /// <returns>True if there is no problem verifying the config file; False otherwise.</returns>
    public bool VerifyFile(bool showNotifications = true)
    {
        return mManifest.VerifyFile(showNotifications);
    }


    /// <summary>
    /// Returns a navigator over an empty document.
    /// </summary>
    /// <param name="nodeName">Config node</param>
    /// <returns>
    /// A navigator created from a new, empty XmlDocument.
    /// </returns>
    public XPathNavigator Load(string nodeName)
	{
        // nodeName and the manifest are not consulted; every call gets a navigator over a new
        // empty XmlDocument, which has no children.
        return new XmlDocument().CreateNavigator();
	}

	/// <summary>
	/// Replace a configuration setting node with this name
	/// </summary>
	/// <param name="nodeName">Config node</param>
	/// <param name="node">Value to save</param>
	public void Save(string nodeName, XmlNode node)
	{
		// Check args
		if (string.IsNullOrEmpty(nodeName))
		{
			throw new ArgumentNullException(nameof(nodeName));
		}

		if (node == null)
		{
			throw new ArgumentNullException(nameof(node));
		}

		// Check State
		if (mManifest == null)
		{
			throw new ApplicationException("Manifest is not initialized");
		}

		// The node is exposed to Serialize only for the length of the SaveState callback and is
		// released right after it.
		mSaveNode = node;
		mManifest.SaveState(nodeName, this);
		mSaveNode = null;
	}

    /// <summary>
    /// Returns the "to" attribute of the first ConfigSection whose "from" equals nodeName, ignoring
    /// case, and whose productVersion range includes the running product version. Both bounds are
    /// inclusive. For example, from="Logging" productVersion="2.0-2.5" to="Logging2" returns
    /// "Logging2" when the product version is 2.3. It returns null for 2.6, and also for 2.5.1,
    /// because Version orders 2.5 below 2.5.1.
    /// </summary>
    string GetConfigRedirect(string nodeName)
    {
        if (!mManifest.StateExists(CONFIG_REDIRECT_NODE))
        {
            return null;
        }

        // LoadState calls back into Deserialize, which is what fills mLoadNavigator.
        mManifest.LoadState(CONFIG_REDIRECT_NODE, this);
        if (mLoadNavigator != null && mLoadNavigator.HasChildren)
        {
            try
            {
                var sectionNavigators = SerializationHelper.SelectNavigators(mLoadNavigator, CONFIG_REDIRECT_CONFIG_SECTION_NODE);
                if (sectionNavigators != null)
                {
                    var productVersion = EnvironmentProperties.ProductVersion;
                    foreach (var navigator in sectionNavigators)
                    {
                        var from = SerializationHelper.GetAttributeValue(navigator, CONFIG_REDIRECT_CONFIG_SECTION_FROM_ATTRIB);
                        if (!string.IsNullOrEmpty(from) && from.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                        {
                            var version = SerializationHelper.GetAttributeValue(navigator, CONFIG_REDIRECT_CONFIG_SECTION_VERSION_ATTRIB);
                            // An entry without a productVersion attribute is skipped even when its
                            // "from" matches.
                            if (!string.IsNullOrEmpty(version))
                            {
                                var index = version.IndexOf(CONFIG_REDIRECT_CONFIG_SECTION_VERSION_RANGE_SEP);
                                if (index >= 0)
                                {
                                    var versionStart = ParseVersion(version[..index]);
                                    var versionEnd = ParseVersion(version[(index + 1)..]);
                                    if (productVersion >= versionStart && productVersion <= versionEnd)
                                    {
                                        var nodeTo = SerializationHelper.GetAttributeValue(navigator, CONFIG_REDIRECT_CONFIG_SECTION_TO_ATTRIB);
                                        Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.MANIFEST, string.Format(CONFIG_REDIRECTED_TO, nodeName, nodeTo));
                                        return nodeTo;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on the early return as well, so the navigator never outlives this call.
                mLoadNavigator = null;
            }
        }

        // Also reached when redirect state exists but no section matched the name and version.
        Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.MANIFEST, string.Format(CONFIG_REDIRECT_NOT_AVAILABLE, nodeName));
        return null;
    }

    /// <summary>
    /// Version needs two to four numeric parts. Text such as "3" or "3.x" throws, which is traced
    /// here and mapped to 0.0.0.0.
    /// </summary>
    Version ParseVersion(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return EMPTY_VERSION;
        }

        try
        {
            return new Version(version);
        }
        catch
        {
            Diagnostics.Diagnostic.TraceError(Diagnostics.TraceCategory.MANIFEST, string.Format(CONFIG_REDIRECT_INVALID_VERSION, version));
            return EMPTY_VERSION;
        }
    }
    #endregion Public Methods

    #region ICustomSerialization Members
    /// <summary>
    /// Deep-imports the saved node into the target document so it can be attached there. If the
    /// node is not an element, the "as" cast gives null.
    /// </summary>
    XmlElement ICustomSerialization.Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
	{
		// The command supports multiple serialize and supposedly deserialize
		// calls.  This makes the un-documented assumption that the source
		// state doesn't change between calls.
		var copy = document.ImportNode(mSaveNode, true);
		return copy as XmlElement;
	}

	void ICustomSerialization.Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
	{
		// The command supports multiple serialize and deserialize
		// calls.  This makes the un-documented assumption that the result state
		// doesn't change between calls.
		if (navigator != null)
		{
			// The clone gives this object its own cursor, independent of where the caller's
			// navigator moves next.
			mLoadNavigator = navigator.Clone();
		}
		else
		{
			mLoadNavigator = null;
		}
	}
	#endregion
}
