/*
 * Holds one configuration file from JSON, its file name and text content.
 */
using Newtonsoft.Json;

namespace RaltaRix.Server.Client.Entities
{
    public class PackageConfigurationFile
    {
        #region Constructors

        public PackageConfigurationFile()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        #endregion
    }
}
