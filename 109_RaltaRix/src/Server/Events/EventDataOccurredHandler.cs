/*
 * Callback signature for handlers notified of event data, receiving the sender and an
 * EventDataArgs.
 */
namespace RaltaRix.Server.Events
{
	public delegate void EventDataOccurredHandler(object sender, EventDataArgs args);
}
