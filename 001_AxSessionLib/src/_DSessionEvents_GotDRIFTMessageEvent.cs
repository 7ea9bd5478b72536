/*
 * Holds two shorts, message and response. The constructor stores them in its argument order, so
 * swapped arguments still compile.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotDRIFTMessageEvent
    {
        public short message;
        public short response;

        public _DSessionEvents_GotDRIFTMessageEvent(short message, short response)
        {
            this.message = message;
            this.response = response;
        }
    }
}
