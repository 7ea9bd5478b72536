/*
 * JSON message describing an exception reported by a process: whether it was first-chance, its
 * type, and its address as text. Null fields are omitted on serialization, and FromJson
 * deserializes it with Json.NET.
 */
using Newtonsoft.Json;
namespace Torrovio.Diagnostics.ProcessService.IPC
{
    public class ExceptionMessage
    {
        [JsonProperty("IsFirstChance", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFirstChance { get; set; }

        // Exception type returned from the process
        [JsonProperty("ExceptionType", NullValueHandling = NullValueHandling.Ignore)]
        public string ExceptionType { get; set; }

        // Address of the exception
        [JsonProperty("ExceptionAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string ExceptionAddress { get; set; }

        public static ExceptionMessage FromJson(string json) => JsonConvert.DeserializeObject<ExceptionMessage>(json);
    }
}
