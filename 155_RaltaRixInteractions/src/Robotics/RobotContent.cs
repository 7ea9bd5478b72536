/*
 * Robot settings read from JSON, mapping each "py" or "pz" field name to a property. Every value
 * stays a string exactly as received, including intervals, thresholds, flags and the reload time,
 * so whoever reads these must parse them and handle missing or malformed values. LoadTime is
 * filled from "pyReloadSettingsDateTime".
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    public class RobotContent
    {
        [JsonProperty("pyWorkPollingInterval")]
        public string WorkPollingInterval { get; set; }

        [JsonProperty("pyHeartbeatInterval")]
        public string HeartbeatInterval { get; set; }

        [JsonProperty("pyFailedAutomationsThresholdValue")]
        public string FailedAutomationsThresholdValue { get; set; }

        [JsonProperty("pyRuntimeEvaluationTimeInterval")]
        public string RuntimeEvaluationTimeInterval { get; set; }

        [JsonProperty("pyUserIdentifier")]
        public string UserIdentifier { get; set; }

        [JsonProperty("pyWorkGroup")]
        public string WorkGroup { get; set; }

        [JsonProperty("pyReloadSettingsDateTime")]
        public string LoadTime { get; set; }

        [JsonProperty("pyIsRobotAuditingEnabled")]
        public string IsRobotAuditingEnabled { get; set; }

        [JsonProperty("pyRobotNotReadyThreshold")]
        public string RobotNotReadyThreshold { get; set; }

        [JsonProperty("pyConsecutiveFailuresThresholdValue")]
        public string ConsecutiveFailuresThresholdValue { get; set; }

        [JsonProperty("pzExpectedWorkTimeSeconds")]
        public string ExpectedWorkTimeSeconds { get; set; }

        [JsonProperty("pyApplicationName")]
        public string ApplicationName { get; set; }
    }
}
