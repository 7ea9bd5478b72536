/*
 * Names of the connect and disconnect messages.
 */
namespace Torrovio.Shared.Remoting.Messages
{
    public static class MessageConstants
    {
        public static readonly string ConnectMessage = "Connect";
        public static readonly string DisconnectMessage = "Disconnect";
    }
}
