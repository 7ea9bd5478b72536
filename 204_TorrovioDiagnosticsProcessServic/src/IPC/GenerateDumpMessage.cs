/*
 * JSON message carrying two optional flags, ShouldDumpNow and ExitDebugger. Both are nullable so
 * that unset flags are left out of the serialized text, and FromJson rebuilds the message with
 * Json.NET.
 */
using Newtonsoft.Json;
namespace Torrovio.Diagnostics.ProcessService.IPC
{
    public class GenerateDumpMessage
    {
        // Should the dump be generated in next probe
        [JsonProperty("ShouldDumpNow", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShouldDumpNow { get; set; }

        // Should the injected debugger be disconnected
        [JsonProperty("ExitDebugger", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ExitDebugger { get; set; }

        // Create from JSON representation
        public static GenerateDumpMessage FromJson(string json) => JsonConvert.DeserializeObject<GenerateDumpMessage>(json);
    }
}
