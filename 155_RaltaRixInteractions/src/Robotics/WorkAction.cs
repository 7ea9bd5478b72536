/*
 * Json.NET model for a work action; JsonProperty maps the JSON keys "ID", "name" and "pxObjClass"
 * onto its properties.
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    public class WorkAction
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pxObjClass")]
        public string ClassName { get; set; }
    }
}
