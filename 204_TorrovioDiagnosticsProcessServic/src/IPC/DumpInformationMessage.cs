/*
 * JSON message that reports whether a dump was collected and where it was stored. Null properties
 * are omitted when serializing, and FromJson rebuilds the message with Json.NET.
 */
using Newtonsoft.Json;

namespace Torrovio.Diagnostics.ProcessService.IPC
{
    public class DumpInformationMessage
    {
        [JsonProperty("IsDumpCollected", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDumpCollected { get; set; }

        // Where the dump is stored if collected
        [JsonProperty("FilePath", NullValueHandling = NullValueHandling.Ignore)]
        public string FilePath { get; set; }

        // Create the object from its json representation
        public static DumpInformationMessage FromJson(string json) => JsonConvert.DeserializeObject<DumpInformationMessage>(json);
    }
}
