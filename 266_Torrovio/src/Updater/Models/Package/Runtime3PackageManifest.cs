/*
 * Manifest variant whose JSON uses Id for ProjectId and Name for the inherited PackageName, and
 * whose ProjectType declares Runtime as its default.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package;
internal class Runtime3PackageManifest : CommonPackageManifest
{
    [JsonProperty("Id")]
    public string ProjectId { get; set; }
    [JsonProperty("Name")]
    public override string PackageName { get; set; }
    [JsonProperty("ProjectType")]
    [DefaultValue(Runtime3ProjectType.Runtime)]
    public Runtime3ProjectType ProjectType { get; set; }
}
