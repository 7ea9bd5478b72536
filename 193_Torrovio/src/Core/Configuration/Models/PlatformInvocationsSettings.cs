/*
 * Holds the messaging-service switch for platform invocations as text.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class PlatformInvocationsSettings
    {
        public string UseMessagingService { get; set; }
    }
}
