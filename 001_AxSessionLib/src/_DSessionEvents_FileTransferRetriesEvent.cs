/*
 * Holds a retries count as a short, stored unchanged by the constructor with no range check.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferRetriesEvent
    {
        public short retries;

        public _DSessionEvents_FileTransferRetriesEvent(short retries)
        {
            this.retries = retries;
        }
    }
}
