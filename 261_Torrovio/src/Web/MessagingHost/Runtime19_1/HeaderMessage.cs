/*
 * Pairs header bytes with message bytes, storing both arrays by reference without copying; the
 * translation returns null instead of one of these to mean the message is dropped.
 */
namespace Torrovio.Web.MessagingHost.Runtime19_1
{
    internal class HeaderMessage
    {
        public byte[] Header;
        public byte[] Message;

        public HeaderMessage(byte[] header, byte[] message)
        {
            Header = header;
            Message = message;
        }
    }
}
