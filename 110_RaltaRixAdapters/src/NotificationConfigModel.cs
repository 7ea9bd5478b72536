/*
 * Per-user configuration for notifications, stored under the "Notification" key. It holds only
 * whether adapter exceptions are suppressed.
 */
using Torrovio.Shared;

namespace RaltaRix.Adapters
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.LocalUserAppData)]
    public class NotificationConfigModel
    {
        public const string NOTIFICATION_CONFIG = "Notification";

        public bool SuppressAdapterExceptions { get; set; }
    }
}
