/*
 * Plain configuration models: event consumers with batching, retry and cache-provider settings,
 * plus the notification and platform-invocation flags that RuntimeConfigModel nests.
 */
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Configuration
{
    public class EventConsumersModel
    {
        /// <summary>
        /// Consumers has no initializer, so a new EventConsumersModel holds null here.
        /// RuntimeConfigModel's default sets it to an empty list.
        /// </summary>
        public ICollection<ConsumerModel> Consumers { get; set; }
    }

    public class ConsumerModel
    {
        public bool Enabled { get; set; }
        public string Assembly { get; set; }
        public string Type { get; set; }
        public int BatchSize { get; set; }
        public int SendFailuresBeforeWaiting { get; set; }
        public int WaitForRetryTime { get; set; }
        /// <summary>
        /// EventSources starts as an empty list, so it is never null unless someone assigns null.
        /// CacheProvider, by contrast, stays null until set.
        /// </summary>
        public ICollection<EventSource> EventSources { get; set; } = new List<EventSource>();
        public string SerializationVersion { get; set; }
        public CacheProviderModel CacheProvider { get; set; }
    }

    public class CacheProviderModel
    {
        public bool Enabled { get; set; }
        public string Assembly { get; set; }
        public string Type { get; set; }
        public bool Encrypt { get; set; }
        public int WaitWhenEmpty { get; set; }
        public int WaitOnError { get; set; }
        public int ThrottleTime { get; set; }
        public string DbLocation { get; set; }
        public string DbName { get; set; }
        public int MaxSize { get; set; }
    }



    public class NotificationModel
    {
        public bool SuppressAdapterExceptions { get; set; }
    }

    public class PlatformInvocationsModel
    {

        public bool UseMessagingService { get; set; }
    }
}
