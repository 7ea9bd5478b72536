/*
 * Builds a manifest from package XML, taken either from a sibling .manifest file or from an
 * embedded XML string. PackageName, PackageLocation and RuntimeVersion are filled from the
 * attributes of the CompositeStudioProject element.
 */
using System.IO;
using System.Xml;

namespace Torrovio.Updater.Models.Package;

[System.Diagnostics.DebuggerDisplay("{PackageName}, {RuntimeVersion}")]
internal class RuntimePackageManifest : CommonPackageManifest
{
    #region Propert(ies)/Field(s)

    /// <summary>
    /// Leaves every property at its default; only the two other constructors read XML.
    /// </summary>
    public RuntimePackageManifest()
    { }


    public RuntimePackageManifest(string packageFile)
    {
        if (string.IsNullOrWhiteSpace(packageFile))
        {
            throw new ArgumentNullException(nameof(packageFile));
        }

        // Example: C:\pkg\App.zip looks for C:\pkg\App.manifest. Only the manifest's existence is
        // checked, not the package file's.
        var manifestFile = Path.ChangeExtension(packageFile, ".manifest");

        if (!File.Exists(manifestFile))
        {
            throw new ApplicationException("Manifest file does not exist: '" + manifestFile + "'");
        }

        XmlDocument doc = new();
        doc.Load(manifestFile);
        InitializeManifest(packageFile, doc);
    }

    //inner/embedded manifest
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

        XmlDocument doc = new();
        doc.LoadXml(xml);
        InitializeManifest(packageFile, doc);
    }

    #endregion
    #region Private Method(s)

    private void InitializeManifest(string packageFile, XmlDocument doc)
    {
        // Uses the first CompositeStudioProject element anywhere in the document, and throws when
        // there is none.
        XmlNode root = doc.SelectSingleNode("//CompositeStudioProject")!;
        if (root == null)
        {
            throw new ApplicationException("Could not resolve project node");
        }
        XmlAttribute? attr = root.Attributes!["version"];
        if (attr == null)
        {
            throw new ApplicationException("version not specified in manifest");
        }
        var version = attr.Value;

        attr = root.Attributes!["name"];
        if (attr == null)
        {
            throw new ApplicationException("name not specified in manifest");
        }
        var projectName = attr.Value;

        // RuntimeProductName and AssignmentJson are left untouched here.
        PackageName = projectName;
        PackageLocation = packageFile;
        // The version attribute needs at least two parts: "2.1" parses, while "2" or "abc" makes
        // the Version constructor throw.
        RuntimeVersion = new(version);
    }

    #endregion
}
