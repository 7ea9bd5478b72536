/*
 * Couples an int errorID with its errorMsg text. The constructor stores both unchanged and does
 * not validate them.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotDRIFTErrorEvent
    {
        public int errorID;
        public string errorMsg;

        public _DSessionEvents_GotDRIFTErrorEvent(int errorID, string errorMsg)
        {
            this.errorID = errorID;
            this.errorMsg = errorMsg;
        }
    }
}
