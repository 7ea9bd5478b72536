/*
 * Pairs fileName with an int fileSize, which limits sizes to the int range. Both values are stored
 * unchanged.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_FileTransferStartEvent
    {
        public string fileName;
        public int fileSize;

        public _DSessionEvents_FileTransferStartEvent(string fileName, int fileSize)
        {
            this.fileName = fileName;
            this.fileSize = fileSize;
        }
    }
}
