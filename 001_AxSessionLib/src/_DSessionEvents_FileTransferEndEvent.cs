/*
 * Pairs fileName with a short result, both stored unchanged by the constructor, which also accepts
 * a null name.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferEndEvent
    {
        public string fileName;
        public short result;

        public _DSessionEvents_FileTransferEndEvent(string fileName, short result)
        {
            this.fileName = fileName;
            this.result = result;
        }
    }
}
