/*
 * Builds the JSON body of a robot heartbeat with Newtonsoft attributes: the case type and process
 * ID are fixed values that are always written, while readiness, automation waiting and metrics
 * come from settable properties. Message fields are left out when null, and package details are
 * never written directly but only through the computed content object.
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    public class RobotHeartbeatRequest
    {
        [JsonProperty("caseTypeID")]
        public string CaseTypeId => "Torrovio-Robot-Heartbeat";

        [JsonProperty("processID")]
        public string ProcessId => "pyStartCase";

        [JsonProperty("application_status")]
        public bool IsRobotReady { get; set; }

        [JsonProperty("wait_for_automations")]
        public bool WaitForAutomations { get; set; }

        [JsonProperty("metrics")]
        public RobotMetrics RobotMetrics { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("messageType", NullValueHandling = NullValueHandling.Ignore)]
        public string MessageType { get; set; }

        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public object Content
        {
            get
            {
                // Returns null for a null, empty or whitespace PackageId, so
                // NullValueHandling.Ignore drops "content" from the JSON entirely.
                if (string.IsNullOrWhiteSpace(PackageId))
                    return null;

                // For example, PackageId "A" with PackageVersion "2" gives "A!2"; a null version
                // gives "A!" because concatenation treats null as empty.
                string packageName = PackageId + "!" + PackageVersion;
                return new
                {
                    RobotPackageName = packageName,
                    Configuration = ConfigurationId
                };
            }
        }

        [JsonIgnore] public string PackageId { get; set; }
        [JsonIgnore] public string PackageVersion { get; set; }
        [JsonIgnore] public string ConfigurationId { get; set; }
    }
}
