/*
 * Reads string settings from an XML file, grouped by section, and returns them either as raw
 * strings or converted to a requested type. The first lookup parses the file once into a two-level
 * dictionary, section name then key, where both levels ignore case. Every later lookup reads only
 * that dictionary. A missing file, section or key gives null, or the type's default in the typed
 * lookups, instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Torrovio.Updater.Configuration
{
    /// <summary>
    /// Implementation of <see cref="IConfiguration"/> interface.
    /// </summary>
    /// <remarks>
    /// Uses <c>UpdaterConfig.xml</c> in the <c>Dalrera\Updater</c> folder under <c>CommonApplicationData</c> by default.
    /// For example: C:\ProgramData\Dalrera\Updater\UpdaterConfig.xml
    /// to look for configuration settings.
    /// </remarks>
    public class ConfigurationManager : IConfiguration
    {
        #region Constructor

        /// <summary>
        /// The path is the machine-wide common application data folder plus two fixed subfolders
        /// and the file name; the file is not checked until the first lookup.
        /// </summary>
        public ConfigurationManager()
        {
            string commonAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"Dalrera", "Updater");
            mConfigFile = Path.Combine(commonAppDataFolder, "UpdaterConfig.xml");
        }

        public ConfigurationManager(string configFile)
        {
            // An empty path is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(configFile))
            {
                throw new ArgumentNullException("configFile");
            }
            mConfigFile = configFile;
        }

        #endregion

        #region IConfiguration Members

        public string GetValue(string key)
        {
            return GetValue(DEFAULT_SECTION, key);
        }

        public string GetValue(string section, string key)
        {
            // Loads lazily. If loading throws, that first call passes the exception on, and later
            // calls read whatever was stored before the failure and return null for the rest.
            LoadValues();
            Dictionary<string, string> dictionary;
            if (!mSectionDictionary.TryGetValue(section, out dictionary))
            {
                return null;
            }

            // A stored value can itself be null when its add element had no value attribute, so a
            // null result does not prove the key is absent.
            if (dictionary != null && dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            return null;
        }

        public T GetValue<T>(string key)
        {
            return GetValue<T>(DEFAULT_SECTION, key);
        }

        public T GetValue<T>(string section, string key)
        {
            string sValue = GetValue(section, key);
            if (sValue == null)
            {
                T default_result = default(T);
                Trace.WriteLine(string.Format("Setting not found.  Section: {0} Key: {1}.  Defaulting to '{2}'", section, key, default_result));
                return default(T);
            }

            try
            {
                // Convert.ChangeType parses with the current culture. For example, "42" read as
                // int gives 42, while "abc" throws and lands in the catch, which returns 0.
                return (T)Convert.ChangeType(sValue, typeof(T));
            }
            catch (Exception exp)
            {
                T default_result = default(T);
                Trace.WriteLine(string.Format("Error converting setting value.  Section: {0} Key: {1}.  Defaulting to '{2}'. Message: {3}", section, key, default_result, exp.Message));
                return default(T);
            }
        }

        #endregion

        #region Private members

        private void LoadValues()
        {
            // mLoaded is set in the finally block, so the file is read at most once per instance,
            // even when reading fails, and later edits to the file are never seen.
            if (mLoaded) return;

            try
            {
                mSectionDictionary = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                if (!File.Exists(mConfigFile))
                {
                    Trace.WriteLine("Could not find Config File: '" + mConfigFile + "'");
                    return;
                }

                var document = new XmlDocument();
                document.Load(mConfigFile);
                // Picks up every add element at any depth. The name of each element's parent
                // becomes its section name, so an add under appSettings lands in the default
                // section.
                var nodes = document.SelectNodes("//../add");
                if (nodes == null)
                {
                    return;
                }

                foreach (XmlNode node in nodes)
                {
                    if (node.ParentNode == null)
                    {
                        Trace.WriteLine("'" + mConfigFile + "' has 'add' element without parent node. InnerXml: " + node.InnerXml);
                        continue;
                    }

                    string sectionName = node.ParentNode?.Name;

                    Dictionary<string, string> sectionEntries;
                    if (!mSectionDictionary.TryGetValue(sectionName, out sectionEntries))
                    {
                        sectionEntries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        mSectionDictionary.Add(sectionName, sectionEntries);
                    }

                    string key = node.Attributes["key"]?.Value?.Trim();
                    string value = node.Attributes["value"]?.Value?.Trim();
                    // Keys and values are trimmed. Entries with an empty key are dropped, and when
                    // a key repeats within one section the first one wins.
                    if (!String.IsNullOrEmpty(key) && !sectionEntries.ContainsKey(key))
                    {
                        sectionEntries.Add(key, value);
                    }
                }
            }
            finally
            {
                mLoaded = true;
            }
        }

        // Default config section
        private const string DEFAULT_SECTION = "appSettings";

        private readonly string mConfigFile;
        private bool mLoaded = false;
        private Dictionary<string, Dictionary<string, string>> mSectionDictionary;
        #endregion
    }
}
