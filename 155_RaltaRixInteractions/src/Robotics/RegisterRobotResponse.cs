/*
 * Response to robot registration, holding the values read from "ID" and "pxObjClass".
 */
using Newtonsoft.Json;

namespace RaltaRix.Interactions.Robotics
{
    public class RegisterRobotResponse
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("pxObjClass")]
        public string ClassName { get; set; }
    }
}
