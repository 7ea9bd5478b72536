/*
 * Holds fTPCommand and fTPResult as public mutable fields. The constructor stores both arguments
 * unchanged and does not check either for null.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferCmdDoneEvent
    {
        public int fTPCommand;
        public string fTPResult;

        public _DSessionEvents_FileTransferCmdDoneEvent(int fTPCommand, string fTPResult)
        {
            this.fTPCommand = fTPCommand;
            this.fTPResult = fTPResult;
        }
    }
}
