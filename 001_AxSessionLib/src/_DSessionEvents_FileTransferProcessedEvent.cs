/*
 * Reports bytesProcessed as a 32-bit int, so a count above int.MaxValue cannot be carried.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferProcessedEvent
    {
        public int bytesProcessed;

        public _DSessionEvents_FileTransferProcessedEvent(int bytesProcessed)
        {
            this.bytesProcessed = bytesProcessed;
        }
    }
}
