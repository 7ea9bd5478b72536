/*
 * Holds one shared memory page read by the monitor: its handle, page size, contents and integrity
 * pool, plus the time it was read and whether an alert has been shown for it.
 */
using Torrovio.Interop;
using System;

namespace SharedMemoryMonitor
{
    public class SharedMemoryPageInfo
    {
        #region Contructor

        public SharedMemoryPageInfo(long handle, int pageSize, byte[] contents, IntegrityPool integrityPool)
        {
            Handle = handle;
            PageSize = pageSize;
            Contents = contents;
            IntegrityPool = integrityPool;
            //store current timestamp
            MonitoredTimestamp = DateTime.Now;
            //createtime is ideally when a page has been locked but shared memory does not give us the lock time. Hence storing 
            //the time when data is read
            AlertShown = false;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Holds the array reference passed to the constructor, not a copy of it.
        /// </summary>
        public byte[] Contents { get; set; }
        public long Handle { get; set; }
        public int PageSize { get; set; }
        public IntegrityPool IntegrityPool { get; set; }

        /// <summary>
        /// Any extra, uninteresting fields should go below here for readability
        /// </summary>
        public DateTime MonitoredTimestamp { get; set; }
        /// <summary>
        /// Always false after construction; nothing in this class sets it to true.
        /// </summary>
        public bool AlertShown { get; set; }
        #endregion
    }
}
