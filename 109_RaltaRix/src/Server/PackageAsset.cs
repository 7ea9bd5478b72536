/*
 * Data holder that Newtonsoft.Json fills from, or writes to, snake_case JSON package records. Each
 * property maps to the key named in its attribute, and the two version keys are left out of
 * written JSON when they are null.
 */
using Newtonsoft.Json;

namespace RaltaRix.Server
{
    public class PackageAsset
    {
        [JsonProperty("package_id")]
        public string PackageId { get; set; }
        [JsonProperty("package_name")]
        public string PackageName { get; set; }
        [JsonProperty("package_type")]
        public string PackageType { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("latest_approved_version", NullValueHandling = NullValueHandling.Ignore)]
        public string PackageVersion { get; set; }
        [JsonProperty("robotic_studio_version", NullValueHandling = NullValueHandling.Ignore)]
        public string RuntimeVersion { get; set; }
    }
}
