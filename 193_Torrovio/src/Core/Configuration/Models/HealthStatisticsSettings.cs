/*
 * Carries only the health statistics enabled flag, as raw text.
 */
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class HealthStatisticsSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
    }
}
