/*
 * Carries response text, serialized as responseData, and requested/applied model info.
 */
using Newtonsoft.Json;

namespace Torrovio.AI.Models
{
    public class AIResponseData
    {
        [JsonProperty("responseData")]
        public string ResponseData { get; set; }

        public  GenAIModelInfo GenAIModel { get; set; }
    }
}
