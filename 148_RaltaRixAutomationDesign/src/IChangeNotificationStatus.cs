/*
 * Exposes one read-only flag that subscribers can check before relying on automation change
 * events.
 */
namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Provides a mechanism for the event subscribers to know if there are any automation change events
    /// that are not currently being propogated. This is used to ensure automation events are flowing
    /// properly into the post designer. 
    /// </summary>
    public interface IChangeNotificationStatus
    {
        bool SuppressChangeEvents { get; }
    }
}
