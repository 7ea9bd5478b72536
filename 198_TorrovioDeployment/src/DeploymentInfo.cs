/*
 * Carries the identity, type, versions and error-suppression setting of one deployment.
 * PackageCreator.Initialize copies these values into the PackageManifest it writes, and Path is
 * the base folder used to derive each file's relative path.
 */
namespace Torrovio.Deployment;

public class DeploymentInfo {
    public string? Path { get; set; }
    public string? Id { get; set; }
    public string? Name { get; set; }
    public PackageType PackageType { get; set; }
    public Version? DeploymentVersion { get; set; }
    public Version? BasedOnVersion { get; set; }
    public List<Version> VersionHistory { get; set; } = [];
    public Version? RuntimeVersion { get; set; }
    public string? RuntimeProductName { get; set; }
    public Version? ProjectUpgradeVersion { get; set; }
    public Version? XmlTransformationVersion { get; set; }
    public SuppressErrorBehavior SuppressErrorBehavior { get; set; }
}
