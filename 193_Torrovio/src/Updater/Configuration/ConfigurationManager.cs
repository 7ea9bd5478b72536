/*
 * Reads key/value settings from an XML file on the first lookup and serves all later lookups from
 * memory. Every add element is filed under the name of its parent element, which serves as the
 * section. The key-only overloads use the appSettings section. String lookups return null when the
 * section or key is missing. The generic overloads convert the string with Convert.ChangeType and
 * fall back to default(T), with a trace message, when the value is missing or the conversion
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Torrovio.Updater.Configuration
{
	/// <summary>
	/// Updater's configuration entry point.
	/// First time, it loads a configuration file and kept the values in
	/// memory.
	/// </summary>
	internal class ConfigurationManager : IConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the ConfigurationManager class using the default location for the configuration file
		/// </summary>
		public ConfigurationManager()
		{
			// The default file is UpdaterConfig.xml inside a fixed Updater subfolder of the
			// machine-wide common application data folder.
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "Updater");
			mConfigFile = Path.Combine(folder, "UpdaterConfig.xml");
		}

		/// <summary>
		/// Initializes a new instance of the ConfigurationManager class using a custom path
		/// </summary>
		/// <param name="configFile">The path of the configuration</param>
		public ConfigurationManager(string configFile)
		{
			if (string.IsNullOrEmpty(configFile))
			{
				throw new ArgumentNullException("configFile");
			}
			mConfigFile = configFile;
		}

		#region member variables
		private const string DEFAULT_SECTION = "appSettings";
		private readonly string mConfigFile;
		/// <summary>
		/// Set once loading has been attempted, whether or not it succeeded, so the file is read at
		/// most once per instance.
		/// </summary>
		private bool mLoaded;
		private Dictionary<string, Dictionary<string, string>> mSectionDictionary;
		#endregion


		#region IConfiguration Members
		public string GetValue(string key)
		{
			return GetValue(DEFAULT_SECTION, key);
		}
		public string GetValue(string section, string key)
		{
			// Loading is lazy; the first lookup on an instance pays for reading the file.
			LoadValues();
			if (!mSectionDictionary.TryGetValue(section, out Dictionary<string, string> dictionary))
			{
				return null;
			}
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
				T value = default(T);
				Trace.WriteLine($"Setting not found.  Section: {section} Key: {key}.  Defaulting to '{value}'");
				return value;
			}
			try
			{
				// Example: "30" with T=int gives 30; "abc" with T=int makes ChangeType throw, and
				// the catch returns 0.
				return (T)Convert.ChangeType(sValue, typeof(T));
			}
			catch (Exception ex)
			{
				T value = default(T);
				Trace.WriteLine($"Error converting setting value.  Section: {section} Key: {key}.  Defaulting to '{value}'. Message: {ex.Message}");
				return value;
			}
		}
		#endregion

		#region Private Methods
		private void LoadValues()
		{
			if (mLoaded)
			{
				return;
			}
			try
			{
				mSectionDictionary = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
				// A missing file leaves an empty dictionary, so every lookup then returns null or
				// default(T) instead of failing.
				if (!File.Exists(mConfigFile))
				{
					Trace.WriteLine("Could not find Config File: '" + mConfigFile + "'");
					return;
				}
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs and external entities referenced by the file are not
				// fetched while loading.
				doc.XmlResolver = null;
				doc.Load(mConfigFile);
				// "//.." selects the parent of every node, and "/add" then takes their add
				// children, so add elements are found at any depth.
				XmlNodeList nodes = doc.SelectNodes("//../add");
				if (nodes != null)
				{
					// we need sections, keys, values
					foreach (XmlNode node in nodes)
					{
						if (node.ParentNode == null)
						{
							Trace.WriteLine("'" + mConfigFile + "' has 'add' element without parent node. InnerXml: " + node.InnerXml);
							continue;
						}
						// get the section name
						string section = node.ParentNode?.Name;
						// A section is created the first time it appears; sections, and keys
						// within them, are compared case-insensitively.
						if (!mSectionDictionary.TryGetValue(section, out Dictionary<string, string> dictionary))
						{
							// create a new section
							dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
							mSectionDictionary.Add(section, dictionary);
						}
						// get key
						string key = node.Attributes["key"]?.Value?.Trim();
						// Values are trimmed. A missing value attribute stores null, which
						// GetValue cannot tell apart from a missing key.
						string value = node.Attributes["value"]?.Value?.Trim();

						// add the key and value
						if (!string.IsNullOrEmpty(key) && !dictionary.ContainsKey(key))
						{
							// An add element with no key is dropped, and for a key repeated within
							// the same section the first occurrence wins.
							dictionary.Add(key, value);
						}
					}
				}
			}
			finally
			{
				// This is in finally so that even a load that throws, for example on malformed
				// XML, is not retried. The exception still reaches the first caller, and later
				// calls see whatever was read before the failure.
				mLoaded = true;
			}
		}
		#endregion
	}
}
