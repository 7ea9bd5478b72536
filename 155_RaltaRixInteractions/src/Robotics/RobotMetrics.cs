/*
 * Holds the readiness metrics written as the "metrics" object of a heartbeat request, under
 * snake_case JSON names. Every value, including timestamps and counts, is a string, so the caller
 * chooses its format.
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    public class RobotMetrics
    {
        [JsonProperty("not_ready_start_datetime")]
        public string NotReadyStartDateTime { get; set; }
        [JsonProperty("not_ready_end_datetime")]
        public string NotReadyEndDateTime { get; set; }
        [JsonProperty("minutes_not_ready")]
        public string MinutesNotReady { get; set; }
        [JsonProperty("consecutive_failures")]
        public string ConsecutiveFailures { get; set; }
        [JsonProperty("average_memory_usage")]
        public string AverageMemoryUsage { get; set; }
        [JsonProperty("memory_trend")]
        public string MemoryTrend { get; set; }
    }
}
