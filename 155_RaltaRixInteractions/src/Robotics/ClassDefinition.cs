/*
 * JSON shape holding a class name under "pxObjClass" and its fields under "pxResults".
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class ClassDefinition
    {
        [JsonProperty("pxObjClass")]
        public string ClassName { get; set; }

        [JsonProperty("pxResults")]
        public List<ClassField> Fields { get; set; }
    }
}
