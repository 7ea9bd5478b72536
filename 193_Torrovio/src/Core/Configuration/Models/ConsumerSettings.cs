/*
 * Binds one event consumer entry: its @-prefixed keys map onto strings such as batch size and
 * retry timing, while CacheProvider binds by its property name. CacheProvider has no default, so
 * it stays null when that section is absent, even in the Consumer instance that
 * RuntimeConfigurationSettings creates by default.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class ConsumerSettings
    {
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("@assembly")]
        public string Assembly { get; set; }
        
        [JsonProperty("@type")]
        public string Type { get; set; }
        
        [JsonProperty("@batchSize")]
        public string BatchSize { get; set; }
        
        [JsonProperty("@sendFailuresBeforeWaiting")]
        public string SendFailuresBeforeWaiting { get; set; }
        
        [JsonProperty("@waitForRetryTime")]
        public string WaitForRetryTime { get; set; }
        
        [JsonProperty("@eventSources")]
        public string EventSources { get; set; }
        
        [JsonProperty("@serializationVersion")]
        public string SerializationVersion { get; set; }
        
        public ConsumerCacheProviderSettings CacheProvider { get; set; }
    }
}
