using Newtonsoft.Json;

using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Torrovio.Updater.Models.Package
{
    public class Runtime2PackageManifest : CommonPackageManifest
    {
        [JsonProperty("Id")]
        public string? ProjectId { get; set; }

        [JsonProperty("Name")]
        override public string? PackageName { get; set; }

        [JsonProperty("ProjectType")]
        [DefaultValue(Runtime2ProjectType.Runtime)]
        public Runtime2ProjectType ProjectType { get; set; }
    }
}
