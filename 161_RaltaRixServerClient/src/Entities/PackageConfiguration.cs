/*
 * Holds a package configuration as read from JSON: its ID, name, owning package ID and version,
 * and the list of files it contains.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaltaRix.Server.Client.Entities
{
    public class PackageConfiguration
    {
        #region Constructors

        public PackageConfiguration()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("_id")] 
        public string Id { get; set; }

        /// <summary>
        /// Null if the JSON has no "files" entry, since there is no initializer.
        /// </summary>
        [JsonProperty("files")] 
        public List<PackageConfigurationFile> Files { get; set; }

        [JsonProperty("name")] 
        public string Name { get; set; }

        [JsonProperty("package_id")] 
        public string PackageId { get; set; }

        [JsonProperty("package_version")] 
        public string PackageVersion { get; set; }

        #endregion
    }
}
