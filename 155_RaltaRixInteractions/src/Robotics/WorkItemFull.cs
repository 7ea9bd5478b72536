/*
 * Json.NET model of a full case, with its creator, update times, stage, status, urgency and
 * assignments; JsonProperty maps each JSON key onto a property.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    /// <summary>
    /// This model class is used to deserialize the response from Torrovio's Get /cases/{caseid} API.
    /// </summary>
    public class WorkItemFull
    {
        [JsonProperty("ID")]
        public string Id { get; set; }
        
        [JsonProperty("caseTypeId")]
        public string CaseTypeId { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// createTime and lastUpdateTime are parsed into non-nullable DateTime values, so a value
        /// the serializer cannot read as a date makes deserialization fail.
        /// </summary>
        [JsonProperty("createTime")]
        public DateTime CreatedTime { get; set; }

        [JsonProperty("lastUpdatedBy")]
        public string LastUpdatedBy { get; set; }

        [JsonProperty("lastUpdateTime")]
        public DateTime LastUpdatedTime { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pxObjClass")]
        public string ClassName { get; set; }

        [JsonProperty("stage")]
        public string Stage { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("urgency")]
        public int Urgency { get; set; }

        /// <summary>
        /// Get-only over a list created empty, so the serializer adds WorkAssignmentItem entries
        /// into that list; a case without assignments leaves it empty, never null.
        /// </summary>
        [JsonProperty("assignments")]
        public List<WorkAssignmentItem> Assignments
        {
            get { return mAssignments; }
        }
        private readonly List<WorkAssignmentItem> mAssignments = new List<WorkAssignmentItem>();
    }
}
