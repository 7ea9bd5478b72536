/*
 * Contract for receiving events forwarded through a proxy, each delivered as
 * TargetEventOccurredEventArgs.
 */
namespace RaltaRix.Adapters.Events
{
    public interface IAdapterEventHandler
    {
        void HandleEventProxyEvent(TargetEventOccurredEventArgs eventArgs);
    }
}
