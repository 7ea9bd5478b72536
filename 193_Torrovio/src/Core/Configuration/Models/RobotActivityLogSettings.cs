/*
 * Holds the robot activity log flag and its events-to-log value as raw strings.
 */
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class RobotActivityLogSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("@eventsToLog")]
        public string EventsToLog { get; set; }
    }
}
