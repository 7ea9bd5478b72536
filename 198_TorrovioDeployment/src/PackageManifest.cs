/*
 * Package-level metadata that PackageCreator fills from DeploymentInfo, extends with one
 * FileManifest per added file, and serializes as JSON into a part named by FileName.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torrovio.Deployment;

public class PackageManifest {
    public static string FileName { get; } = "_package_.manifest";
    public string? Id { get; set; }
    public string? Name { get; set; }

    [JsonConverter(typeof(VersionConverter))]
    public Version? Version { get; set; }
    public Version? BasedOnVersion { get; set; }
    public PackageType PackageType { get; set; }
    [JsonConverter(typeof(VersionConverter))]
    public Version? RuntimeVersion { get; set; }
    public string? RuntimeProductName { get; set; }
    [JsonConverter(typeof(VersionConverter))]
    public Version? ProjectUpgradeVersion { get; set; }
    [JsonConverter(typeof(VersionConverter))]
    public Version? XmlTransformationVersion { get; set; }
    public SuppressErrorBehavior SuppressErrorBehavior { get; set; }
    public List<Version> VersionHistory { get; set; } = [];
    /// <summary>
    /// Files has no setter, so entries can only be added to the existing list.
    /// </summary>
    public List<FileManifest> Files { get; } = [];
}
