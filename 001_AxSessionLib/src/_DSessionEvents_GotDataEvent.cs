/*
 * Holds a short ack and an int extraInfo, both stored unchanged by the constructor.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotDataEvent
    {
        public short ack;
        public int extraInfo;

        public _DSessionEvents_GotDataEvent(short ack, int extraInfo)
        {
            this.ack = ack;
            this.extraInfo = extraInfo;
        }
    }
}
