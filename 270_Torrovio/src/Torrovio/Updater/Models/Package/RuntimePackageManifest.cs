using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace Torrovio.Updater.Models.Package
{
    [DebuggerDisplay("{PackageName}, {RuntimeVersion}")]
    internal class RuntimePackageManifest : CommonPackageManifest
    {
        public RuntimePackageManifest()
        {

        }

        /// <summary>
        /// Parses the manifest file of the passed package.
        /// </summary>
        /// <param name="packageFile">The file location of the artifact to parse.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ApplicationException"></exception>
        public RuntimePackageManifest(string packageFile)
        {
            if (string.IsNullOrWhiteSpace(packageFile))
            {
                throw new ArgumentNullException(nameof(packageFile));
            }

            var metadataFile = Path.ChangeExtension(packageFile, ".manifest");

            if (!File.Exists(metadataFile))
            {
                throw new ApplicationException("Manifest file does not exist: '" + metadataFile + "'");
            }

            var doc = new System.Xml.XmlDocument();
            doc.Load(metadataFile);

            InitializeManifest(packageFile, doc);
        }

        /// <summary>
        /// Process specified xml as package manifest.
        /// </summary>
        /// <param name="packageFile">File path to the package whose manifest is being processed.</param>
        /// <param name="xml">The xml string to use as manifest.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public RuntimePackageManifest(string packageFile, string xml)
        {
            if (string.IsNullOrWhiteSpace(packageFile))
            {
                throw new ArgumentNullException(nameof(packageFile));
            }

            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);

            InitializeManifest(packageFile, doc);
        }

        private void InitializeManifest(string packageFile, System.Xml.XmlDocument doc)
        {
            var project = doc.SelectSingleNode("//CompositeStudioProject");

            if (project == null)
            {
                throw new ApplicationException("Could not resolve project node");
            }

            var versionAttribute = project.Attributes!["version"];

            if (versionAttribute == null)
            {
                throw new ApplicationException("version not specified in manifest");
            }

            var sVersion = versionAttribute.Value;

            var nameAttribute = project.Attributes["name"];

            if (nameAttribute == null)
            {
                throw new ApplicationException("name not specified in manifest");
            }

            var sName = nameAttribute.Value;

            PackageName = sName;
            PackageLocation = packageFile;
            RuntimeVersion = new Version(sVersion);
        }
    }
}
