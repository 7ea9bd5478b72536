/*
 * Event handler signature that passes the sender and UndoTransactionEventArgs to subscribers.
 */
namespace RaltaRix.Adapters.Design
{
    public delegate void UndoTransactionEventHandler(object sender, UndoTransactionEventArgs args);
}
