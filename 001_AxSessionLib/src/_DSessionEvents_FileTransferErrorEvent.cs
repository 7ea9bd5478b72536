/*
 * Carries one errMessage string, which the constructor stores as given, null included.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferErrorEvent
    {
        public string errMessage;

        public _DSessionEvents_FileTransferErrorEvent(string errMessage)
        {
            this.errMessage = errMessage;
        }
    }
}
