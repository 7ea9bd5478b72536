/*
 * Describes publishing to the robot manager: an @enabled flag, an SSO user ID rule and three
 * statistics sections. Only RobotActivityLog gets a default, so HealthStatistics and
 * UsageStatistics are null on a new instance unless a caller sets them.
 */
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class PublishToRobotManagerSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("SsoUserIdRule")]
        public string SsoUserIdRule { get; set; }
        
        [JsonProperty("HealthStatistics")]
        public HealthStatisticsSettings HealthStatistics { get; set; }
        
        [JsonProperty("UsageStatistics")]
        public UsageStatisticsSettings UsageStatistics { get; set; }
        
        [JsonProperty("RobotActivityLog")]
        public RobotActivityLogSettings RobotActivityLog { get; set; } = new RobotActivityLogSettings();
    }
}
