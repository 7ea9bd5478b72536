/*
 * Describes one shared memory table by index, page size, page count, locked page count and
 * integrity pool, all stored exactly as given to the constructor.
 */
using Torrovio.Interop;
using System;

namespace SharedMemoryMonitor
{
    public class SharedMemoryTableInfo
    {
        #region Contructor

        public SharedMemoryTableInfo(Int32 index, int pageSize, int pageCount, int lockedPages, IntegrityPool integrityPool)
        {
            Index = index;
            PageSize = pageSize;
            PageCount = pageCount;
            LockedPages = lockedPages;
            IntegrityPool = integrityPool;
        }

        #endregion


        #region Properties
        public Int32 Index { get; set; }
        /// <summary>
        /// Not checked against PageCount here, so any value the caller passes is kept.
        /// </summary>
        public Int32 LockedPages { get; set; }
        public Int32 PageCount { get; set; }
        public Int32 PageSize { get; set; }
        public IntegrityPool IntegrityPool { get; set; }

        #endregion


    }
}
