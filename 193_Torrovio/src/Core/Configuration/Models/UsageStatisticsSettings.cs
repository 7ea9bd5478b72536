/*
 * Holds the usage statistics enabled flag and publish interval, both as unparsed strings.
 */
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class UsageStatisticsSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("@publishInterval")]
        public string PublishInterval { get; set; }
    }
}
