/*
 * Builds a package manifest for a runtime package from its XML manifest, which is either read from
 * a file beside the package or passed in as a string. Both constructors load the XML with no
 * resolver and hand it to InitializeManifest. That method reads the version and name attributes of
 * the first CompositeStudioProject element and records the package path. The parameterless
 * constructor leaves every property unset, for use by deserialization.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace Torrovio.Updater.Models.Package
{
	/// <summary>
	/// Package manifest used to serialize a runtime package (*.runtime) on disk
	/// </summary>
	[DebuggerDisplay("{PackageName}, {RuntimeVersion}")]
	internal class RuntimePackageManifest : CommonPackageManifest
	{
		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public RuntimePackageManifest()
		{ }
		/// <summary>
		/// Constructor based on *.runtime file (<code>manifest</code>).
		/// </summary>
		/// <param name="packageFile">*.runtime file name</param>
		/// <exception cref="ArgumentNullException">
		/// packageFile is null.
		/// </exception>
		/// <exception cref="ApplicationException">
		/// manifest file does not exist or is invalid.
		/// </exception>
		public RuntimePackageManifest(string packageFile)
		{
			if (string.IsNullOrWhiteSpace(packageFile))
			{
				throw new ArgumentNullException("packageFile");
			}
			// Example: "C:\dl\Studio.runtime" becomes "C:\dl\Studio.manifest"; the manifest must
			// sit next to the package and share its base name.
			string manifestFile = Path.ChangeExtension(packageFile, ".manifest");
			if (!File.Exists(manifestFile))
			{
				throw new ApplicationException("Manifest file does not exist: '" + manifestFile + "'");
			}

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(manifestFile);
			InitializeManifest(packageFile, doc);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="packageFile">path of expanded runtime zip file</param>
		/// <param name="xml">contents of a runtime manifest</param>
		public RuntimePackageManifest(string packageFile, string xml)
		{
			// Whitespace-only values count as missing for both arguments.
			if (string.IsNullOrWhiteSpace(packageFile))
			{
				throw new ArgumentNullException("packageFile");
			}
			if (string.IsNullOrWhiteSpace(xml))
			{
				throw new ArgumentNullException("xml");
			}

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			// The package path is stored as given; this overload never checks that it exists.
			InitializeManifest(packageFile, doc);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// initializes the package manifest from an xml representation of the runtime file's manifest
		/// </summary>
		/// <param name="doc"></param>
		private void InitializeManifest(string packageFile, XmlDocument doc)
		{
			// The // search finds the element at any depth and uses the first match.
			XmlNode project = doc.SelectSingleNode("//CompositeStudioProject");
			if (project == null)
			{
				throw new ApplicationException("Could not resolve project node");
			}

			XmlAttribute attr = project.Attributes["version"];
			if (attr == null)
			{
				throw new ApplicationException("version not specified in manifest");
			}
			string sVersion = attr.Value;

			attr = project.Attributes["name"];
			if (attr == null)
			{
				throw new ApplicationException("name not specified in manifest");
			}
			string projectName = attr.Value;

			PackageName = projectName;
			PackageLocation = packageFile;
			// The version is parsed last, after both attributes are known to be present. A value
			// such as "4.29.1" gives Version 4.29.1. A malformed value makes the Version
			// constructor throw its own exception rather than ApplicationException, and by then
			// PackageName and PackageLocation are already set.
			RuntimeVersion = new Version(sVersion);
		}
		#endregion
	}
}
