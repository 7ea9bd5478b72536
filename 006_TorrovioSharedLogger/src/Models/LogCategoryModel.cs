/*
 * One log category entry. The name and logLevel pair is filled from JSON keys, while the
 * @-prefixed pair receives XML attributes after XML-to-JSON conversion.
 */
using Newtonsoft.Json;

namespace Torrovio.Shared.Logger.Models
{
    public class LogCategoryModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("logLevel")]
        public string LogLevel { get; set; }

        [JsonProperty("@name")]
        public string NameInXml { get; set; }

        [JsonProperty("@logLevel")]
        public string LogLevelInXml { get; set; }
    }
}
