using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
	#region class DotNetTranslator ---------//

	/// <summary>
	/// One translator entry from the configuration file. Version starts empty so that a translator
	/// never initialized still passes the version check in IsMatch.
	/// </summary>
	public sealed class DotNetTranslator
	{
		#region Constructors and Destructors --------//

		public DotNetTranslator()
		{
			mVersion = string.Empty;
		}

		#endregion

		#region Public...

		/// <summary>
		/// Initialize a DotNetTranslator from an XML node in the configuration file.
		/// </summary>
		/// <param name="translatorNode">The XML node for a DotNetTranslator entry in the configuration file.</param>
		/// <returns>Returns true if the translator was properly initialized, otherwise false.</returns>
		public bool Initialize(XmlNode translatorNode)
		{
			if (translatorNode == null)
			{
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical,
					string.Format($"DotNetTranslator.Initialize: Null translator XML node argument provided"));
				return false;
			}

			// Required attributes are read in this order, and the first missing one stops
			// initialization. Later fields then stay unset, so an instance that returned false is
			// not added to the list.
			if (!GetRequiredAttribute(translatorNode, "TargetAssembly", out mTargetAssembly))
				return false;

			if (!GetRequiredAttribute(translatorNode, "TranslatorClassName", out mTranslatorClassName))
				return false;

			if (!GetRequiredAttribute(translatorNode, "TranslatorDll", out mTranslatorDll))
				return false;

			// Optional attributes are never null here: a missing attribute yields an empty string.
			mMinVersion = GetOptionalAttribute(translatorNode, "MinVersion");
			mMaxVersion = GetOptionalAttribute(translatorNode, "MaxVersion");
			mVersion = GetOptionalAttribute(translatorNode, "Version");
			mDotNetVersion = GetOptionalAttribute(translatorNode, "DotNetVersion");

			return true;
		}

		public bool IsEqual(DotNetTranslator dotNetTranslator)
		{
			// Target assembly names are compared case-sensitively, so "Foo" and "foo" count as
			// different translators.
			if (string.Compare(mTargetAssembly, dotNetTranslator.TargetAssembly) != 0)
				return false;

			// Version can be null which has to be special-cased because you can't use
			// Equals on a null reference.
			if (string.IsNullOrEmpty(Version))
				return string.IsNullOrEmpty(dotNetTranslator.Version);
			
			return string.Equals(Version, dotNetTranslator.Version);
		}

		#endregion

		#region Properties...

		public string TargetAssembly
		{
			get { return mTargetAssembly; }
			set { mTargetAssembly = value; }
		}

		public string TranslatorClassName
		{
			get { return mTranslatorClassName; }
			set { mTranslatorClassName = value; }
		}

		public string TranslatorDll
		{
			get { return mTranslatorDll; }
			set { mTranslatorDll = value; }
		}

		public string MinVersion
		{
			get { return mMinVersion; }
			set { mMinVersion = value; }
		}

		public string MaxVersion
		{
			get { return mMaxVersion; }
			set { mMaxVersion = value; }
		}

		public string Version
		{
			get { return mVersion; }
			set { mVersion = value; }
		}

		public string DotNetVersion
		{
			get { return mDotNetVersion; }
			set { mDotNetVersion = value; }
		}

		#endregion

		#region Internal...

		/// <summary>
		/// Returns true if this DotNetTranslator matches the specified Assembly.
		/// </summary>
		/// <param name="targetAssembly">An Assembly to determine if this translator targets.</param>
		/// <returns>Returns true if this DotNetTranslator matches the specified Assembly.</returns>
		public bool IsMatch(Assembly targetAssembly)
		{
			// Check the version if one was specified for this translator
			AssemblyName assemblyName = targetAssembly.GetName();
			// An empty Version accepts any assembly version. A malformed Version string makes the
			// System.Version constructor throw.
			if (Version != string.Empty)
			{
				System.Version requiredVersion = new System.Version(Version);

				// If version is explicitly specified, it must match.
				if (!assemblyName.Version.Equals(requiredVersion))
				{
					return false;
				}
			}

			// Check the assembly name
			string name = assemblyName.Name;
			// An exact name match is tried first. Otherwise each '*' becomes ".*", the rest of
			// TargetAssembly matches literally, and the pattern must match the whole name, so
			// "Grid*" does not match "MyGridView".
			if (!name.Equals(TargetAssembly))
			{
				System.Text.RegularExpressions.Regex exp = new System.Text.RegularExpressions.Regex(
					"^" + System.Text.RegularExpressions.Regex.Escape(TargetAssembly).Replace("\\*", ".*") + "$");

				// Try using regular expression shorthand
				if (exp.IsMatch(name))
				{
					return true;
				}

				return false;
			}

			return true;
		}

		#endregion

		#region Private... --------------------//

		/// <summary>
		/// Validates the existence of a required XML attribute.
		/// </summary>
		/// <param name="translatorNode">The DotNetTranslator XML node.</param>
		/// <param name="name">The XML attribute name.</param>
		/// <param name="value">The XML attribute value.</param>
		/// <returns>Returns true if the attribute contains a value, otherwise false.</returns>
		bool GetRequiredAttribute(XmlNode translatorNode, string name, out string value)
		{
			value = string.Empty;
			if (translatorNode != null && translatorNode.Attributes != null)
			{
				XmlNode node = translatorNode.Attributes.GetNamedItem(name);
				value = node?.Value ?? string.Empty;
				// A value of only whitespace counts as missing.
				if (!string.IsNullOrEmpty(value) && value.Trim() != string.Empty)
				{
					return true;
				}
			}
			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical,
				string.Format($"DotNetTranslator.GetRequiredAttribute: Required DotNetTranslator attribute {name} does not contain a value"));
			return false;
		}

		/// <summary>
		/// Gets a value from an optional XML attribute.
		/// </summary>
		/// <param name="translatorNode">The DotNetTranslator XML node.</param>
		/// <param name="name">The XML attribute name.</param>
		/// <returns>Returns the string value for the X attribute, otherwise the empty string.</returns>
		string GetOptionalAttribute(XmlNode translatorNode, string name)
		{
			if (translatorNode != null && translatorNode.Attributes != null)
			{
				XmlNode node = translatorNode.Attributes.GetNamedItem(name);
				if (node != null)
				{
					// An attribute that is present but empty returns here, without the
					// informational trace.
					return node.Value ?? string.Empty;
				}
			}
			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Informational,
				string.Format($"DotNetTranslator.GetOptionalAttribute: Optional DotNetTranslator attribute {name} does not contain a value"));

			return string.Empty;
		}

		private string mTargetAssembly;
		private string mTranslatorClassName;
		private string mTranslatorDll;
		private string mDotNetVersion;
		private string mMinVersion;
		private string mMaxVersion;
		private string mVersion;

		#endregion
	}

	#endregion

	#region class DotNetBrokerConfig ---------//

	public sealed class DotNetBrokerConfig
	{
		#region Public...

		/// <summary>
		/// Parse the configuration file and build a list of TranslatorInfo objects.
		/// </summary>
		/// <param name="path">The file path to the configuration file.</param>
		/// <param name="config">The local name of the configuration file.</param>
		/// <returns>Returns a List of DotNetTranslator objects, each one defining a .Net translator configuration entry.</returns>
		public static List<DotNetTranslator> GetTranslators(string path, string config)
		{
			string		methodName	= "DotNetBrokerConfig.GetTranslators";
			// This is only the initial list size. More entries than this are still accepted.
			const int	capacity	= 20;
			List<DotNetTranslator> translatorConfigList = new List<DotNetTranslator>(capacity);

			// get path via runtime engine
			string brokerFilePath = RpcInterop.GetFileLocationTFM(config, "net35");
			if (string.IsNullOrEmpty(brokerFilePath))
			{
				// use the local directory			
				brokerFilePath = Path.Combine(path, config);				
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Warning, methodName + ": File resolution did not find " + config + ".  Trying " + brokerFilePath);
				if (!File.Exists(brokerFilePath))
				{
					ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Config file not found");
					// A missing file yields an empty list, never null.
					return translatorConfigList;
				}
			}
			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Warning, methodName + ": Found config file at " + brokerFilePath);

			try
			{
				XmlDocument mBrokerConfig = new XmlDocument();
				// With no resolver, Load does not fetch external DTDs or entities referenced by
				// the file.
				mBrokerConfig.XmlResolver = null;
				mBrokerConfig.Load(brokerFilePath);

				XmlNode translatorConfig = mBrokerConfig.SelectSingleNode("/DotNetBrokerConfig/DotNetTranslators");
				if (translatorConfig != null)
				{
					XmlNodeList translatorNodes = translatorConfig.SelectNodes("DotNetTranslator");
					if (translatorNodes != null)
					{
						foreach (XmlNode translatorNode in translatorNodes)
						{
							DotNetTranslator dotNetTranslator = new DotNetTranslator();
							// Entries that fail Initialize are skipped and the remaining entries
							// are still read.
							if (dotNetTranslator.Initialize(translatorNode))
							{
								translatorConfigList.Add(dotNetTranslator);
							}
						}
					}
				}
			}
			catch (System.Exception exception)
			{
				// A load or parse failure returns whatever was collected before it. This is empty
				// when Load itself throws.
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Unable to load or parse config file " + brokerFilePath);
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, exception.ToString());
			}

			return translatorConfigList;
		}

		#endregion
	}

	#endregion
}
