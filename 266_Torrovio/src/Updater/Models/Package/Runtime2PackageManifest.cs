/*
 * Manifest variant whose JSON uses Id for ProjectId and Name for the inherited PackageName, and
 * whose ProjectType declares Runtime as its default.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package;
internal class Runtime2PackageManifest : CommonPackageManifest
{
    [JsonProperty("Id")]
    public string ProjectId { get; set; }
    [JsonProperty("Name")]
    public override string PackageName { get; set; }
    [JsonProperty("ProjectType")]
    [DefaultValue(Runtime2ProjectType.Runtime)]
    public Runtime2ProjectType ProjectType { get; set; }

}
