/*
 * Data holder for one published version of a package, mapped to snake_case JSON keys by
 * Newtonsoft.Json attributes. It shares property names with PackageAsset, but here Description
 * reads the comment key and PackageVersion reads the version key.
 */
using System;

namespace RaltaRix.Server
{
    public class PackageAssetVersion
    {
        [Newtonsoft.Json.JsonProperty("package_name")]
        public string PackageName { get; set; }
        [Newtonsoft.Json.JsonProperty("package_type")]
        public string PackageType { get; set; }
        [Newtonsoft.Json.JsonProperty("package_id")]
        public string PackageId { get; set; }
        [Newtonsoft.Json.JsonProperty("comment")]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty("version", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PackageVersion { get; set; }
        [Newtonsoft.Json.JsonProperty("robotic_studio_version", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RuntimeVersion { get; set; }
        /// <summary>
        /// PublishedOn is a non-nullable DateTime, so a record without create_date_time leaves it
        /// at DateTime.MinValue.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("create_date_time")]
        public DateTime PublishedOn { get; set; }
        [Newtonsoft.Json.JsonProperty("create_operator_name")]
        public string PublishedBy { get; set; }
    }
}
