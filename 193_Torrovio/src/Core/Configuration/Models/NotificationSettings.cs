/*
 * Holds the adapter-exception suppression flag as an unparsed string.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class NotificationSettings
    {
        public string SuppressAdapterExceptions { get; set; }
    }
}
