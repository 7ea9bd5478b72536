/*
 * Holds the fields every package manifest shares; members are virtual so subclasses can remap
 * their JSON names.
 */
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package;

internal class CommonPackageManifest
{
    public virtual string PackageName { get; set; }
    public virtual string PackageLocation { get; set; }
    [JsonConverter(typeof(VersionJsonConverter))]
    public virtual Version RuntimeVersion { get; set; }
    public virtual string RuntimeProductName { get; set; }
    public virtual string AssignmentJson { get; set; }
}
