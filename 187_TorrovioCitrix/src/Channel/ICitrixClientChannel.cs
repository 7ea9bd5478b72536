/*
 * Lets a client channel be bound to the listener of a context.
 */
namespace Torrovio.Citrix.Channel
{
    public interface ICitrixClientChannel
    {
        void SetupListener(string contextId);
    }
}
