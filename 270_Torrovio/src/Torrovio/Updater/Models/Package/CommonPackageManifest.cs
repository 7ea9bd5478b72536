using Newtonsoft.Json;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Updater.Models.Package
{
    public class CommonPackageManifest
    {
        public virtual string? PackageName { get; set; }
        
        public virtual string? PackageLocation { get; set; }

        [JsonConverter(typeof(VersionJsonConverter))]
        public virtual Version? RuntimeVersion { get; set; }
        
        public virtual string? RuntimeProductName { get; set; }
        
        public virtual string? AssignmentJson { get; set; }
    }
}
