/*
 * Json.NET model for one assignment in a case list response. JsonProperty renames the JSON keys,
 * so "ID" fills AssignmentId and "caseID" fills CaseId.
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    /// <summary>
    /// This model class is used to deserialize the response from Torrovio API call to "D_DXAPICaseList" data page.
    /// </summary>
    public class WorkAssignment
    {
        [JsonProperty("caseID")]
        public string CaseId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }


        [JsonProperty("ID")]
        public string AssignmentId { get; set; }

        [JsonProperty("pyAutomationID")]
        public string AutomationId { get; set; }
    }
}
