/*
 * Takes a message string and returns a reply string.
 */
namespace Torrovio.Shared.Remoting.Client
{
    public interface IEventReceiver
    {
        string Receive(string messageData);
    }
}
