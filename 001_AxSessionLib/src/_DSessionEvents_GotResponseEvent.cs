/*
 * Bundles four response values into public fields. responseTime is an int, but rType, blkNmbr and
 * blkSize are all short, so swapping any two of those three still compiles without notice.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotResponseEvent
    {
        public short rType;
        public short blkNmbr;
        public int responseTime;
        public short blkSize;

        public _DSessionEvents_GotResponseEvent(short rType, short blkNmbr, int responseTime, short blkSize)
        {
            this.rType = rType;
            this.blkNmbr = blkNmbr;
            this.responseTime = responseTime;
            this.blkSize = blkSize;
        }
    }
}
