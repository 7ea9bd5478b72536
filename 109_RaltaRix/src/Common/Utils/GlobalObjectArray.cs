/*
 * Shares a fixed-size array of marshalable structures between processes. The array lives in a
 * named memory-mapped region backed by the paging file and is guarded by a named system-wide
 * mutex. Each slot is a SlotHeader (in-use flag and owning process id) followed by one element,
 * laid out back to back, so every address comes from the base address, the slot index and the slot
 * stride. A process reserves a free slot with SetDataFirstAvailable, may then overwrite only the
 * slots it owns with SetData, and frees them with ReleaseElement; any process may read an occupied
 * slot with GetData. Every accessor takes the mutex itself, and all of them stop touching it once
 * Dispose has begun.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils;
using Torrovio.Exceptions;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// Common IPC support array that stores elements of a given type using shared memory.
    /// Slots in the array are "reserved".
    /// Elements can be acquired and released by any calling code, as long as it holds the
    /// mutex.
    /// </summary>
    public class GlobalObjectArray : IDisposable
    {
        #region Constants
        /// <summary>
        /// Specify the name of a system-wide mutex that allows the first GlobalObjectArray
        /// instance to initialize the memory mapped file.
        /// </summary>
        private const string MUTEX_NAME = "GlobalObjectArrayMutex";

        /// <summary>
        /// Specify the name of the system-wide memory mapped file that contains a global array.
        /// </summary>
        private const string MEMORY_MAPPED_FILE_NAME = "GlobalObjectArrayFile";

        #endregion

        #region Structures
        /// <summary>
        /// Defines the layout of a shared memory region.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SlotHeader
        {
            #region Public attributes
            /// <summary>
            /// Indicates whether a given slot is in use.
            /// </summary>
            public bool InUse;
            /// <summary>
            /// Indicates the ID of the RaltaRix instance that owns this slot.
            /// </summary>
            public int OwningProcessId;
            #endregion
        }

        #endregion

        #region Fields
        /// <summary>
        /// Type of element being stored in the array.  Required to create new instances of the element type
        /// when marshalling from memory-mapped file.
        /// </summary>
        private Type mElementType;

        /// <summary>
        /// Indicates the size of each element type in bytes.  Used to check for available capacity
        /// when adding a new element.
        /// </summary>
        private int mElementSize;

        /// <summary>
        /// Indicates the size of each slot's header in bytes.  Used to check for available capacity
        /// when adding a new element and in address calculations for any given slot.
        /// </summary>
        private int mSlotHeaderSize;

        /// <summary>
        /// Indicates the size of the array in elements.  After initialization, the value of this
        /// field must not change.
        /// </summary>
        private int mArrayLength;

        /// <summary>
        /// Provides exclusive access to the global array.
        /// </summary>
        private Mutex mLock;

        /// <summary>
        /// Contains a handle to the kernel file object that supports memory-mapped I/O. 
        /// </summary>
        private IntPtr mFileHandle;

        /// <summary>
        /// Points to the base address of the kernel file object that supports memory-mapped I/O.
        /// </summary>
        private IntPtr mMappedFileBaseAddress;

        /// <summary>
        /// Indicates whether this instance of GlobalObjectArray is in the process of being disposed of.
        /// </summary>
        private bool mDisposing = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GlobalObjectArray class.
        /// </summary>
        /// <param name="elementType">Type of element being stored in the array.</param>
        /// <param name="arrayLength">Number of elements to make room for in the array.</param>
        public GlobalObjectArray(Type elementType, int arrayLength)
        {
            // Every process that opens the array must pass the same element type and length,
            // because the mapping size and slot addresses are computed locally from these values.
            mElementType = elementType;
            mArrayLength = arrayLength;
            // Marshal.SizeOf gives the unmanaged size, so the element type must be a marshalable
            // structure; a bool in SlotHeader marshals as a 4-byte value by default, so the header
            // is 8 bytes.
            mElementSize = Marshal.SizeOf(elementType);
            mSlotHeaderSize = Marshal.SizeOf(typeof(SlotHeader));

            bool bCreated;
            // When this call creates the named mutex, the creating thread already holds it. When
            // the mutex already exists, the request for initial ownership is ignored, so the
            // thread must wait for it below before touching shared memory.
            mLock = new Mutex(true, GlobalObjectArray.MUTEX_NAME, out bCreated);

            if (!bCreated)
            {
                mLock.WaitOne();
            }

            // Everything from here to the end of the constructor runs while holding the mutex, and
            // the finally releases it even when mapping fails.
            try
            {
                //Create memory mapped file for the size that we need
                SECURITY_ATTRIBUTES securityAttributes = new SECURITY_ATTRIBUTES();
                securityAttributes.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
                securityAttributes.lpSecurityDescriptor = IntPtr.Zero;
                securityAttributes.bInheritHandle = 0;

                // The total size is the slot count times the stride; with an 8-byte header, a
                // 16-byte element and 10 slots this is 240 bytes. The product is computed in
                // 32-bit unsigned arithmetic, so it must fit in a uint.
                UIntPtr fileSize = new UIntPtr((uint)(mSlotHeaderSize + mElementSize) * (uint)mArrayLength);
                // INVALID_HANDLE_VALUE backs the mapping with the paging file instead of a disk
                // file; because the mapping is named, a second process calling this gets the
                // existing mapping instead of a new one.
                mFileHandle = KernelEx.CreateFileMapping(KernelEx.INVALID_HANDLE_VALUE, ref securityAttributes,
                    (uint)NativeMethods.PageProtection.PAGE_READWRITE, 0, (uint)fileSize.ToUInt32(), MEMORY_MAPPED_FILE_NAME);
                if (mFileHandle == IntPtr.Zero)
                {
                    throw new BaseApplicationException(String.Format("Unable to create or open file mapping with name {0}.  Error was {1}",
                        MEMORY_MAPPED_FILE_NAME, Marshal.GetLastWin32Error()));
                }

                //Get a pointer to where the memory-mapped file is located in our process
                mMappedFileBaseAddress = KernelEx.MapViewOfFile(mFileHandle, NativeMethods.SECTION_ALL_ACCESS, 0, 0, fileSize);
                
                if (mMappedFileBaseAddress == IntPtr.Zero)
                {
                    // The mapping handle is closed before throwing, since no object is returned
                    // and Dispose never runs for it.
                    KernelEx.CloseHandle(mFileHandle);
                    throw new BaseApplicationException(String.Format("Unable to map view of file.  Error was {0}", Marshal.GetLastWin32Error()));
                }

                //If we created it, set up the state of the shared memory
                if (bCreated)
                {
                    // Only the process that created the mutex clears the slot headers; later
                    // processes map the region as it is, including slots other processes already
                    // hold.
                    InitializeBuffer();
                }
            }
            finally
            {
                mLock.ReleaseMutex();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the length of the array.
        /// </summary>
        public int Length
        {
            get
            {
                return mArrayLength;
            }
        }

        /// <summary>
        /// Locks the array.  Must be called before any call to GetData or SetData, and the lock must be released
        /// with a subsequent call to Unlock().
        /// </summary>
        public void Lock()
        {
            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                // The mutex is reentrant for its owning thread, so GetData and the other accessors
                // can still take it inside a Lock/Unlock pair; each WaitOne needs its own
                // ReleaseMutex.
                mLock.WaitOne();
            }
        }

        /// <summary>
        /// Unlocks the array.
        /// </summary>
        public void Unlock()
        {
            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                // Must be called on the thread that called Lock, because only the owning thread
                // can release a Mutex.
                mLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Determines whether the slot at the given index is in use.
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <param name="owningProcessId">RaltaRix instance that owns this slot.</param>
        /// <returns>True if the slot is in use, false if available.</returns>
        /// <exception cref="IndexOutOfRangeException">The slot index is out of range.</exception>.
        public bool IsInUse(int index, out int owningProcessId)
        {
            // An index at or beyond the array length throws before the mutex is taken.
            if (index >= mArrayLength)
            {
                throw new IndexOutOfRangeException();
            }

            bool bInUse = false;
            owningProcessId = 0;

            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                // During disposal the mutex is skipped and the slot is reported as free with owner
                // 0.
                mLock.WaitOne();

                try
                {
                    bInUse = IsInUseInternal(index, out owningProcessId);
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }

            return bInUse;
        }

        /// <summary>
        /// Gets the data at the given index.
        /// </summary>
        /// <param name="index">Index of the data slot to fetch.</param>
        /// <param name="data">Reference to any object that can be converted to a marshal-by-value type.</param>
        /// <returns>True if the element was retrieved successfully, false if the index is already available.</returns>
        /// <remarks>Access to Read on any given index is allowed any process, and that process need not be the owning process,
        /// while calling Lock().</remarks>
        public bool GetData(int index, out object data)
        {
            bool bSuccess = false;
            data = null;

            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                mLock.WaitOne();

                try
                {
                    int owningProcessId;
                    // A free slot yields false and null data; the reading process need not own the
                    // slot.
                    if (IsInUseInternal(index, out owningProcessId))
                    {
                        bSuccess = true;
                        // PtrToStructure builds a new boxed element from the shared bytes, so
                        // later writes by other processes do not change the returned object.
                        data = Marshal.PtrToStructure(GetAddressOfSlotData(index), mElementType);
                    }
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Sets the data at the given index.  The slot must be owned by the calling process and have already
        /// been reserved with a call to SetDataFirstAvailable.
        /// </summary>
        /// <param name="index">Index of data slot to modify.</param>
        /// <param name="data">Reference to any object that can be converted to a marshal-by-value type.</param>
        /// <returns>True if the element at the given index can be modified, false if the element is not already in use
        /// and owned by the current process.</returns>
        public bool SetData(int index, object data)
        {
            bool bSuccess = false;

            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                mLock.WaitOne();

                try
                {
                    int owningProcessId;

                    // A write succeeds only for a slot already reserved by this process; a free
                    // slot or one owned by another process returns false and memory is left
                    // untouched.
                    if (IsInUseInternal(index, out owningProcessId)
                        && (owningProcessId == Process.GetCurrentProcess().Id))
                    {
                        bSuccess = true;
                        // fDeleteOld is false, so nothing previously stored in the slot is freed
                        // first; the new bytes simply overwrite the old ones.
                        Marshal.StructureToPtr(data, GetAddressOfSlotData(index), false);
                    }
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Finds the first available data slot and sets its data.  
        /// If all slots are filled, returns false.
        /// </summary>
        /// <param name="data">Reference to any object that can be converted to a marshal-by-value type.</param>
        /// <param name="index">Index of data slot that was available, if any.</param>
        /// <returns>True if the element was inserted successfully, false if elements are already in use in any array slot.</returns>
        public bool SetDataFirstAvailable(object data, out int index)
        {
            bool bSuccess = false;
            // The index stays 0 whenever the method returns false, and 0 is also a valid slot, so
            // callers must check the return value.
            index = 0;

            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                mLock.WaitOne();

                try
                {
                    //Search for the first available slot to insert into.
                    int availableIndex = -1;

                    // The scan prefers a slot this process already owns over a free one, so
                    // repeated calls from one process keep reusing the same slot. For example,
                    // with slot 0 free, slot 1 owned by another process and slot 2 owned by this
                    // one, the data goes to slot 2 and index is 2.
                    for (int i = 0; i < mArrayLength; i++)
                    {
                        int owningProcessId;

                        if (IsInUseInternal(i, out owningProcessId))
                        {
                            if (owningProcessId != Process.GetCurrentProcess().Id)
                            {
                                continue;
                            }
                            // Found a array slot in use but for the current process, so just do SetData on that index & return
                            bSuccess = true;
                            index = i;
                            // SetData takes the already-held mutex again, which the reentrant
                            // mutex allows; ownership was just confirmed, so this write succeeds.
                            SetData(i, data);
                            break;
                        }
                        else
                        {
                            // Found an empty array slot to initialize for persistence into
                            if (availableIndex == -1)
                            {
                                // Only the lowest free index is remembered, and it is used only if
                                // no owned slot turns up later in the scan.
                                availableIndex = i;
                            }
                        }
                    }

                    if (!bSuccess && (availableIndex != -1))
                    {
                        bSuccess = true;
                        index = availableIndex;
                        // The header must be written before SetData, which refuses slots that are
                        // not in use and owned by this process.
                        ReserveSlot(availableIndex);
                        SetData(availableIndex, data);
                    }
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Releases the element at the given index.  The slot must be owned by the calling process.
        /// </summary>
        /// <param name="index">Index of element to release.</param>
        public void ReleaseElement(int index)
        {
            //Don't hang on to the mutex if object is being disposed of
            if (!mDisposing)
            {
                mLock.WaitOne();

                try
                {
                    int owningProcessId;

                    if (IsInUseInternal(index, out owningProcessId)
                        && (owningProcessId == Process.GetCurrentProcess().Id))
                    {
                        // Only the header is cleared, and the element bytes stay until the next
                        // owner overwrites them; for a slot this process does not own the call
                        // does nothing.
                        SlotHeader header = new SlotHeader();
                        header.InUse = false;
                        header.OwningProcessId = 0;
                        Marshal.StructureToPtr(header, GetAddressOfSlot(index), false);
                    }
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Disposes of the GlobalObjectArray class.
        /// </summary>
        public void Dispose()
        {
            // Set first so that any accessor called from now on skips the mutex and returns its
            // default.
            mDisposing = true;

            if (mLock != null)
            {
                mLock.WaitOne();

                try
                {
                    if (mMappedFileBaseAddress != IntPtr.Zero)
                    {
                        // The view and the mapping handle are released together, and only when a
                        // view was mapped; the shared region remains while other processes still
                        // hold it open.
                        KernelEx.UnmapViewOfFile(mMappedFileBaseAddress);
                        KernelEx.CloseHandle(mFileHandle);
                    }
                }
                finally
                {
                    mLock.ReleaseMutex();
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Initializes the contents of the buffer, only done by the instance that creates the buffer.
        /// </summary>
        private void InitializeBuffer()
        {
            // Writes a free header with owner 0 into every slot; element bytes are not touched.
            for(int i = 0; i < mArrayLength; i++)
            {
                SlotHeader header = new SlotHeader();
                header.InUse = false;
                header.OwningProcessId = 0;
                Marshal.StructureToPtr(header, GetAddressOfSlot(i), false);
            }
        }

        /// <summary>
        /// Gets the address of a given slot in the array.
        /// </summary>
        /// <param name="index">Index of slot to get address of.</param>
        /// <returns>Address of slot at the given index.</returns>
        private IntPtr GetAddressOfSlot(int index)
        {
            // Slot i starts at i times the stride (header plus element); with an 8-byte header and
            // a 16-byte element, slot 2 starts at offset 48.
            return new IntPtr(mMappedFileBaseAddress.ToInt64() + (index * (mSlotHeaderSize + mElementSize)));
        }

        /// <summary>
        /// Gets the address of the data for a given slot.
        /// </summary>
        /// <param name="index">Index of slot to get data address of.</param>
        /// <returns>Address of the data in the slot at the given index.</returns>
        private IntPtr GetAddressOfSlotData(int index)
        {
            // The element follows its header, so the same slot 2 has its data at offset 56.
            return new IntPtr(mMappedFileBaseAddress.ToInt64() + mSlotHeaderSize + (index * (mSlotHeaderSize + mElementSize)));
        }

        /// <summary>
        /// Reserves a slot for use by the current process.
        /// </summary>
        /// <param name="index">Index of slot to reserve.</param>
        private void ReserveSlot(int index)
        {
            SlotHeader header = new SlotHeader();
            header.InUse = true;
            // Records this process's id so that SetData and ReleaseElement can later check
            // ownership.
            header.OwningProcessId = Process.GetCurrentProcess().Id;
            Marshal.StructureToPtr(header, GetAddressOfSlot(index), false);
        }

        /// <summary>
        /// Determines whether the slot at the given index is in use.  This version does not lock first.
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <param name="owningProcessId">RaltaRix instance that owns this slot.</param>
        /// <returns>True if the slot is in use, false if available.</returns>
        private bool IsInUseInternal(int index, out int owningProcessId)
        {
            bool bInUse = false;
            owningProcessId = 0;

            // Reads the header without taking the mutex, so callers must already hold it; a free
            // slot reports owner 0 whatever id is stored.
            SlotHeader header = (SlotHeader)Marshal.PtrToStructure(GetAddressOfSlot(index), typeof(SlotHeader));
            if (header.InUse)
            {
                bInUse = true;
                owningProcessId = header.OwningProcessId;
            }

            return bInUse;
        }
        #endregion
    }
}
