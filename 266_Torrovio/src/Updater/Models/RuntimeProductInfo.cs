/*
 * Plain property bag for a product's name, version bounds and package manifest type and name;
 * nothing here fills or checks them.
 */
namespace Torrovio.Updater.Models;

internal class RuntimeProductInfo
{
    public string? ProductName { get; set; }
    public Version? HighestVersion { get; set; }
    public Version? LowestVersion { get; set; }

    public Type? PackageManifestType { get; set; }
    public string? PackageManifestName { get; set; }
}
