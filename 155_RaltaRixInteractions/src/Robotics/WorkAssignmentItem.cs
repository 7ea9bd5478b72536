/*
 * Json.NET model of an assignment within a case, with its type, urgency and available actions.
 * Actions has only a getter over a list created empty, so the deserializer fills that existing
 * list instead of replacing it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class WorkAssignmentItem
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }


        [JsonProperty("pxObjClass")]
        public string ClassName { get; set; }
        
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("urgency")]
        public int Urgency { get; set; }

        [JsonProperty("actions")]
        public List<WorkAction> Actions
        {
            get { return mActions; }
        }
        private readonly List<WorkAction> mActions = new List<WorkAction>();
    }
}
