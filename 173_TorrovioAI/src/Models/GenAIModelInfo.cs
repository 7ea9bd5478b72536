/*
 * Requested versus applied model names, serialized under JSON keys Requested and Applied.
 */
using Newtonsoft.Json;

namespace Torrovio.AI.Models
{
    public class GenAIModelInfo
    {
        [JsonProperty("Requested")]
        public string RequestedModel { get; set; }

        [JsonProperty("Applied")]
        public string AppliedModel { get; set; }
    }
}
