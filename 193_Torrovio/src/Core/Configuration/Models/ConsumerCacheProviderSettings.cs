/*
 * Maps the consumer cache provider section onto string properties; every key starts with @, the
 * form Newtonsoft gives XML attributes. Flags, wait times, the throttle time and the size stay raw
 * text: nothing here parses or checks them, so callers must convert them and handle missing
 * values.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class ConsumerCacheProviderSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("@assembly")]
        public string Assembly { get; set; }
        
        [JsonProperty("@type")]
        public string Type { get; set; }
        
        [JsonProperty("@encrypt")]
        public string Encrypt { get; set; }
        
        [JsonProperty("@waitWhenEmpty")]
        public string WaitWhenEmpty { get; set; }
        
        [JsonProperty("@waitOnError")]
        public string WaitOnError { get; set; }
        
        [JsonProperty("@throttleTime")]
        public string ThrottleTime { get; set; }
        
        [JsonProperty("@dbLocation")]
        public string DbLocation { get; set; }
        
        [JsonProperty("@dbName")]
        public string DbName { get; set; }
        
        [JsonProperty("@maxSize")]
        public string MaxSize { get; set; }
    }
}
