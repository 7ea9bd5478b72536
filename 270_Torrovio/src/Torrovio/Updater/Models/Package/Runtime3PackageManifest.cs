using Newtonsoft.Json;

using System.ComponentModel;

namespace Torrovio.Updater.Models.Package
{
    internal class Runtime3PackageManifest : CommonPackageManifest
    {
        [JsonProperty("Id")]
        public string? ProjectId { get; set; }

        [JsonProperty("Name")]
        override public string? PackageName { get; set; }

        [JsonProperty("ProjectType")]
        [DefaultValue(Runtime3ProjectType.Runtime)]
        public Runtime3ProjectType ProjectType { get; set; }
    }
}
