/*
 * A two-step message hook: ParseMessage turns a window message into an object, possibly while
 * queueing, and ProcessDequeuedMessage later handles that object; both may update an IdleChange by
 * reference.
 */
namespace RaltaRix.Adapters.Windows
{
    public interface ICustomMessageHandler
    {
        object ParseMessage(ref System.Windows.Forms.Message message, bool queueing, ref IdleChange change);

        void ProcessDequeuedMessage(object messageData, ref IdleChange change);
    }

    public delegate void CustomIpcMessageEventHandler(object sender, CustomIpcMessageEventArgs args);

    public delegate void CustomMessageEventHandler(object sender, ref System.Windows.Forms.Message m);    
}
