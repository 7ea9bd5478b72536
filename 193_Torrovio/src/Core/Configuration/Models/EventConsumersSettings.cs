/*
 * Wraps the single Consumer entry of the event consumers section.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class EventConsumersSettings
    {
        public ConsumerSettings Consumer { get; set; }
    }
}
