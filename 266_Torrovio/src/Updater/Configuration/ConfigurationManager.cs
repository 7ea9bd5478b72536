/*
 * Reads key/value settings from an XML file once, on the first lookup, and answers every later
 * lookup from memory. Each add element's key and value attributes are filed under the name of that
 * element's parent, in two levels of case-insensitive dictionaries. The typed overloads sit on the
 * string ones and convert with Convert.ChangeType, falling back to default(T) with a trace
 * message. Overloads without a section read appSettings.
 */
using System.Diagnostics;
using System.Xml;

namespace Torrovio.Updater.Configuration;

/// <summary>
/// Reads the center config file in for all session specific configurations
/// </summary>
internal class ConfigurationManager : IConfiguration
{
    #region Fields

    private const string DEFAULT_SECTION = "appSettings";

    /// <summary>
    /// Maps section name to (key to value), with both levels ignoring case. It stays null until the
    /// first LoadValues call creates it.
    /// </summary>
    private Dictionary<string, Dictionary<string, string?>>? mSectionDictionary;

    private readonly string mConfigFile;

    /// <summary>
    /// Set in the finally block of LoadValues, so the file is read at most once, even when it is
    /// missing or fails to parse.
    /// </summary>
    private bool mLoaded;

    #endregion Fields

    #region Constructors

    public ConfigurationManager()
    {
        // The default file is UpdaterConfig.xml in a fixed two-level folder under the machine-wide
        // common application data folder.
        var appData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Dalrera", "Updater");

        mConfigFile = Path.Combine(appData, "UpdaterConfig.xml");
    }

    public ConfigurationManager(string configFile)
    {
        if (string.IsNullOrEmpty(configFile)) { throw new ArgumentNullException(nameof(configFile)); }
        mConfigFile = configFile;
    }

    #endregion Constructors

    #region IConfiguration Members

    public string? GetValue(string key)
    {
        return GetValue(DEFAULT_SECTION, key);
    }

    public string? GetValue(string section, string key)
    {
        LoadValues();
        if (!mSectionDictionary!.TryGetValue(section, out var value))
        {
            return null;
        }
        // A key listed without a value attribute is stored with a null value, so it reads the same
        // as a missing key.
        if (value != null && value.ContainsKey(key))
        {
            return mSectionDictionary[section][key];
        }
        return null;
    }

    public T? GetValue<T>(string key)
    {
        return GetValue<T>(DEFAULT_SECTION, key);
    }

    public T? GetValue<T>(string section, string key)
    {
        string? val = GetValue(section, key);
        if (val == null)
        {
            T? defVal = default;
            Trace.WriteLine($"Setting not found.  Section: {section} Key: {key}.  Defaulting to '{defVal}'");
            return defVal;
        }

        try
        {
            // Example: "30" with T int returns 30, while "abc" throws FormatException, which is
            // caught and yields 0.
            return (T?)Convert.ChangeType(val, typeof(T));
        }
        catch (Exception ex)
        {
            T? defVal = default;
            Trace.WriteLine($"Error converting setting value.  Section: {section} Key: {key}.  Defaulting to '{defVal}'. Message: {ex.Message}");
            return defVal;
        }
    }

    #endregion IConfiguration Members

    #region Private Methods

    private void LoadValues()
    {
        if (mLoaded) { return; }

        try
        {
            mSectionDictionary = new Dictionary<string, Dictionary<string, string?>>(StringComparer.OrdinalIgnoreCase);

            if (!File.Exists(mConfigFile))
            {
                Trace.WriteLine("Could not find Config File: '" + mConfigFile + "'");
                return;
            }

            XmlDocument doc = new();
            // If Load throws, the exception reaches this first caller. Because mLoaded is still
            // set, later lookups find an empty dictionary.
            doc.Load(mConfigFile);

            // Selects every add element regardless of depth, and the section becomes the name of
            // its immediate parent element.
            XmlNodeList? list = doc.SelectNodes("//../add");
            if (list == null) { return; }

            foreach (XmlNode item in list)
            {
                if (item.ParentNode == null)
                {
                    Trace.WriteLine("'" + mConfigFile + "' has 'add' element without parent node. InnerXml: " + item.InnerXml);
                    continue;
                }
                var sectionName = item.ParentNode?.Name;
                if (!mSectionDictionary.TryGetValue(sectionName!, out var sectionValue))
                {
                    sectionValue = new(StringComparer.OrdinalIgnoreCase);
                    mSectionDictionary.Add(sectionName!, sectionValue);
                }

                var key = item.Attributes?["key"]?.Value?.Trim();
                var value = item.Attributes?["value"]?.Value?.Trim();

                // Keys and values are trimmed. An empty key is skipped, and a repeated key in the
                // same section keeps its first value.
                if (!string.IsNullOrEmpty(key) && !sectionValue.ContainsKey(key))
                {
                    sectionValue.Add(key, value);
                }
            }
        }
        finally
        {
            mLoaded = true;
        }
    }

    #endregion Private Methods
}
