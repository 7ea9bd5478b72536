/*
 * Wraps a block of shared memory that a native interop layer manages, and provides a MemoryStream
 * that mirrors its contents into such a block. SharedMemory either opens an existing block from a
 * handle or allocates a new one for the current process or a given one. It then reads and writes
 * bytes, null-terminated strings and marshaled structures at the start of the block, checking each
 * write against the allocated size. SharedMemory.Initialize must run first, because every open,
 * allocation and access checks that the interop layer is initialized. Depending on FreeOnDispose
 * and FreeAllOnDispose, disposal frees the block once, frees it repeatedly, or leaves it alone.
 * SharedMemoryStream keeps its own managed buffer and copies it to or from the block on Flush,
 * Close and Refresh.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Torrovio.Common.Memory;
using Torrovio.Interop;

namespace Torrovio.Memory
{
	/// <summary>
	/// Class to encapuslate the windows shared memory
	/// </summary>
	public class SharedMemory : IMemory, IDisposable
	{
		/// <summary>
		/// Zero handle used as the sentinel for "no block"; Dispose and the allocation methods
		/// compare mHandle against it.
		/// </summary>
		public static readonly IntPtr INVALID_MEMORY = new IntPtr(0);
		public static readonly IpcHandle INVALID_MEMORY_IPC = new IpcHandle(0);

        private bool mAllocated;
        private int mSize;
        /// <summary>
        /// Defaults to true, so disposal frees the block unless a caller opts out.
        /// </summary>
        private bool mFreeOnDispose = true;
        private bool mFreeAllOnDispose;
        private IntPtr mPointer = IntPtr.Zero;
        /// <summary>
        /// Stays INVALID_MEMORY until an open or allocation succeeds, and is reset to it whenever
        /// the block is released.
        /// </summary>
        private IntPtr mHandle = INVALID_MEMORY;

		private bool mDisposed;

		#region Constructors
		/// <summary>
		/// Opens a block that already exists, so its size comes back from the interop call rather
		/// than from the caller. A zero handle and a handle of 1 are both rejected before any
		/// native call is made.
		/// </summary>
		public SharedMemory(IntPtr handle)
		{
			if(handle == INVALID_MEMORY)
			{
				throw new InvalidSharedMemoryHandleException();
			}
			if(handle == (IntPtr)1)
			{
				throw new System.ApplicationException("Invalid shared memory handle (1) received");
			}

			VerifyInitialized();

			mHandle = handle;
			UInt32 size = 0;
			// The size is filled in through the ref argument; a zero pointer means the open
			// failed.
			mPointer = SharedMemoryInterop.OpenSharedMemory(handle, ref size, 0, "SharedMemory(IntPtr)");

            // Convert.ToInt32 throws OverflowException if the reported size exceeds int.MaxValue.
            mSize = Convert.ToInt32(size);
            if (mPointer == IntPtr.Zero)
            {
                throw new InvalidSharedMemoryHandleException();
            }

            mAllocated = true;
		}

		public SharedMemory(IpcHandle handle) : this(handle.ToIntPtr())
		{
		}

		public SharedMemory(IpcPointer handle) : this(handle.ToIntPtr())
		{
		}

		/// <summary>
		/// Setting FreeAllOnDispose to true also turns FreeOnDispose on, so this wrapper releases
		/// the block completely when disposed.
		/// </summary>
		public SharedMemory(IntPtr handle, bool freeAllOnDispose) : this(handle)
		{
			FreeAllOnDispose = freeAllOnDispose;
		}

		public SharedMemory(IpcHandle handle, bool freeAllOnDispose) : this(handle.ToIntPtr(), freeAllOnDispose)
		{
		}

		public SharedMemory(IpcPointer handle, bool freeAllOnDispose) : this(handle.ToIntPtr(), freeAllOnDispose)
		{
		}

		/// <summary>
		/// If allocation or writing fails, the allocating constructors dispose themselves, so a
		/// block allocated before the failure is freed before the exception is rethrown.
		/// </summary>
		public SharedMemory(object structure)
		{
			try
			{
				AllocateAndWriteStructure(structure);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(string value) : this(value, true)
		{
		}

		public SharedMemory(string value, bool unicode)
		{
			try
			{
				if(unicode)
				{
					AllocateAndWriteStringUnicode(value);
				}
				else
				{
					AllocateAndWriteStringAnsi(value);
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(byte[] bytes)
		{
			try
			{
				AllocateAndWriteBytes(bytes);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(int size)
		{
			try
			{
				Allocate(size);
			}
			catch
			{
				Dispose();
				throw;
			}
		}
        
		#region Constructors with "process id" parameter
		/// <summary>
		/// These overloads allocate the block for the given process id instead of the current
		/// process; otherwise they size and fill it exactly like the overloads above.
		/// </summary>
		public SharedMemory(object structure, int pid)
		{
            
			try
			{
				AllocateAndWriteStructure(structure, pid);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(string value, int pid) : this(value, true, pid)
		{
		}
        
		public SharedMemory(string value, bool unicode, int pid)
		{
			try
			{
				if(unicode)
				{
					AllocateAndWriteStringUnicode(value, pid);
				}
				else
				{
					AllocateAndWriteStringAnsi(value, pid);
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(byte[] bytes, int pid)
		{
			try
			{
				AllocateAndWriteBytes(bytes, pid);
			}
			catch
			{
				Dispose();
				throw;
			}
		}
        
		public SharedMemory(UInt32 size, int pid)
		{
			try
			{
				Allocate(size, pid);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public SharedMemory(int size, int pid) : this((UInt32)size, pid)
		{
		}

		#endregion Constructors with "process id" parameter

		#endregion

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs only once, since mDisposed blocks repeat calls. The block is freed only when a
		/// handle is held and FreeOnDispose is set, but the fields are reset in either case, so a
		/// wrapper with FreeOnDispose false just drops its reference to the block.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(!mDisposed)
			{
				if(mHandle != SharedMemory.INVALID_MEMORY)
				{
					if(mFreeOnDispose)
					{
                        if (mFreeAllOnDispose)
                        {
                            DeallocateAll();
                        }
                        else
                        {
                            Deallocate();
                        }
					}

					mHandle		= SharedMemory.INVALID_MEMORY;
					mPointer	= IntPtr.Zero;
					mAllocated	= false;
					mSize		= 0;
				}

				mDisposed = true;
			}
		}
		#endregion

		public IntPtr Handle
		{
			get
			{
				return mHandle;
			}
		}

		public bool FreeOnDispose
		{
			get
			{
				return mFreeOnDispose;
			}
			set
			{
				mFreeOnDispose = value;
			}
		}

		public bool FreeAllOnDispose
		{
			get
			{
				return mFreeAllOnDispose;
			}
			set
			{
				if(value)
				{
					mFreeOnDispose = true;
				}

				mFreeAllOnDispose = value;
			}
		}

		/// <summary>
		/// Must be called before any SharedMemory is opened or allocated; otherwise
		/// VerifyInitialized throws SharedMemoryInitializationException.
		/// </summary>
		public static void Initialize(string searchPath)
		{
			SharedMemoryInterop.Initialize(searchPath);
		}

		#region Verify
		private static void VerifyInitialized()
		{
			if(!SharedMemoryInterop.IsSharedMemoryInitialized())
			{
                throw new SharedMemoryInitializationException("Shared memory has not been initialized", false);
			}
		}
		#endregion

		#region Interface
		public IntPtr Pointer
		{
			get
			{
				return mPointer;
			}
		}

		public int Size
		{
			get
			{
				return System.Convert.ToInt32(mSize);
			}
		}

        /// <summary>
        /// Stores the requested size first, then asks the interop layer for a block owned by the
        /// current process. The handle is written through out into mHandle, and if it is still
        /// invalid afterwards, SharedMemoryAllocationException is thrown.
        /// </summary>
        public void Allocate(int size)
		{
			VerifyInitialized();

            mSize = size;

			mHandle = INVALID_MEMORY;
			UInt32 currentProcessID = System.Convert.ToUInt32(System.Diagnostics.Process.GetCurrentProcess().Id);
            mPointer = SharedMemoryInterop.AllocateSharedMemory(out mHandle, System.Convert.ToUInt32(size), currentProcessID, 0, "SharedMemory.cs - Allocate(size)");
			if(mHandle != INVALID_MEMORY)
			{
				mAllocated = true;
			}
			else
			{
				throw new SharedMemoryAllocationException();
			}	
		}

		/// <summary>
		/// Works like Allocate(int), but the block is requested for pid. mSize is converted from
		/// the unsigned size, so a size above int.MaxValue throws OverflowException.
		/// </summary>
		private void Allocate(UInt32 size, int pid)
		{
			VerifyInitialized();

			mSize = System.Convert.ToInt32(size);

			mHandle = INVALID_MEMORY;
			mPointer = SharedMemoryInterop.AllocateSharedMemory(out mHandle, size, (uint)pid, 0, "SharedMemory.cs - Allocate(size, pid)");
			if(mHandle != INVALID_MEMORY)
			{
				mAllocated = true;
			}
			else
			{
				throw new SharedMemoryAllocationException();
			}	
		}

		public void AllocateAndWriteBytes(byte[] value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			// The block is sized to the array exactly, so the WriteBytes that follows fills it
			// completely.
			Allocate(value.Length);
			WriteBytes(value);
		}

		private void AllocateAndWriteBytes(byte[] value, int pid)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			Allocate(System.Convert.ToUInt32(value.Length), pid);
			WriteBytes(value);
		}

		public void AllocateAndWriteStringAnsi(string value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			
			// The extra byte leaves room for the null terminator: a string whose encoding takes 3
			// bytes gets a 4-byte block, and WriteStringAnsi fills exactly those 4 bytes.
			Allocate(System.Text.Encoding.Default.GetByteCount(value) + 1);
			WriteStringAnsi(value);
		}

		private void AllocateAndWriteStringAnsi(string value, int pid)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

            UInt32 size = System.Convert.ToUInt32(System.Text.Encoding.Default.GetByteCount(value) + 1);
            Allocate(size, pid);
			WriteStringAnsi(value);
		}

		public void AllocateAndWriteStringUnicode(string value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			// UTF-16 needs two bytes per char plus a two-byte null terminator, so "abc" needs 6 +
			// 2 = 8 bytes.
			int size = Encoding.Unicode.GetByteCount(value) + 2;
			Allocate(size);
			WriteStringUnicode(value);
		}

		private void AllocateAndWriteStringUnicode(string value, int pid)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			UInt32 size = System.Convert.ToUInt32(Encoding.Unicode.GetByteCount(value) + 2);
			Allocate(size, pid);
			WriteStringUnicode(value);
		}

		public void AllocateAndWriteStructure(object value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			// Arrays are sized element by element in MarshalArray rather than with Marshal.SizeOf
			// on the object; any other value must be a marshalable structure.
			if(value.GetType().IsArray)
			{
				MarshalArray(value);
			}
			else
			{
				int size = Marshal.SizeOf(value);
				Allocate(size);
				WriteStructure(value);
			}

		}

		private void AllocateAndWriteStructure(object value, int pid)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			if(value.GetType().IsArray)
			{
				MarshalArray(value, pid);
			}
			else
			{
				UInt32 size = System.Convert.ToUInt32(Marshal.SizeOf(value));
				Allocate(size, pid);
				WriteStructure(value);
			}
		}

		/// <summary>
		/// Overwrites the whole block with zeros by writing a new zero-filled array of mSize bytes;
		/// WriteBytes throws if nothing is allocated.
		/// </summary>
		public void Clear()
		{
			VerifyInitialized();
			byte[] value = new byte[mSize];
			WriteBytes(value);
		}

        /// <summary>
        /// Frees the block once if one is held. The fields are reset even when nothing was
        /// allocated, so a second call only resets them again.
        /// </summary>
        public void Deallocate()
        {
            VerifyInitialized();

            if (VerifyAllocated(false))
            {
                SharedMemoryInterop.FreeSharedMemory(mHandle);
            }
            mHandle = INVALID_MEMORY;
            mPointer = System.IntPtr.Zero;
            mAllocated = false;
            mSize = 0;
        }

        /// <summary>
        /// Calls FreeSharedMemory repeatedly until it returns zero or less, then resets the fields
        /// as Deallocate does. Dispose uses this when FreeAllOnDispose is set, and
        /// SharedMemoryStream calls it before disposing its block.
        /// </summary>
        public void DeallocateAll()
        {
            VerifyInitialized();

            if (VerifyAllocated(false))
            {
                int rc = 0;
                do
                {
                    rc = SharedMemoryInterop.FreeSharedMemory(mHandle);
                } while (rc > 0);
            }
            mHandle = INVALID_MEMORY;
            mPointer = System.IntPtr.Zero;
            mAllocated = false;
            mSize = 0;
        }

		/// <summary>
		/// Copies the whole block, all mSize bytes, into a new array.
		/// </summary>
		public byte[] ReadBytes()
		{
			byte[] buffer = new byte[mSize];

			VerifyInitialized();
			VerifyAllocated(true);
			Marshal.Copy(mPointer, buffer, 0, Convert.ToInt32(mSize));
			return buffer;
		}

		/// <summary>
		/// Copies only the first length bytes. A negative length or one above Size throws, and a
		/// length equal to Size reads the whole block.
		/// </summary>
		public byte[] ReadBytes(int length)
		{
			if(length < 0)
			{
				throw new ArgumentOutOfRangeException("length", length, "length cannot be less than 0");
			}

			VerifyInitialized();
			VerifySize(length);

			byte[] buffer = new byte[length];
			VerifyAllocated(true);
			Marshal.Copy(mPointer, buffer, 0, length);

			return buffer;
		}

		/// <summary>
		/// Reads from the start of the block up to the first null byte; the string write methods
		/// append that terminator.
		/// </summary>
		public string ReadStringAnsi()
		{
			string value = null;

			VerifyInitialized();
			VerifyAllocated(true);
			value = Marshal.PtrToStringAnsi(mPointer);

			return value;
		}

		/// <summary>
		/// Reads exactly length characters from the start of the block, including any null
		/// characters among them.
		/// </summary>
		public string ReadStringAnsi(int length)
		{
			string value = null;
			VerifyInitialized();
			VerifyAllocated(true);
			value = Marshal.PtrToStringAnsi(mPointer, length);

			return value;
		}

		public string ReadStringUnicode()
		{
			string value = null;

			VerifyInitialized();
			VerifyAllocated(true);
			value = Marshal.PtrToStringUni(mPointer);

			return value;
		}

		public string ReadStringUnicode(int length)
		{
			string value = null;

			VerifyInitialized();
			VerifyAllocated(true);
			value = Marshal.PtrToStringUni(mPointer, length);

			return value;
		}

		/// <summary>
		/// The block must hold data laid out for type; the marshaler rebuilds the structure from
		/// the start of the block.
		/// </summary>
		public object ReadStructure(Type type)
		{
			object value = null;

			VerifyInitialized();
			VerifyAllocated(true);
			value = Marshal.PtrToStructure(mPointer, type);
		
			return value;
		}

		/// <summary>
		/// Writes at the start of the block. An array longer than Size throws, while a shorter one
		/// leaves the remaining bytes unchanged.
		/// </summary>
		public void WriteBytes(byte[] value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			VerifyInitialized();
			VerifyAllocated(true);

			int size = value.Length;
			VerifySize(size);

			Marshal.Copy(value, 0, Pointer, size);
		}

		public void WriteStringAnsi(string value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			VerifyInitialized();
			VerifyAllocated(true);

			// The array is one byte longer than the encoded string and starts zero-filled, so its
			// last byte is the null terminator that ReadStringAnsi stops at.
			int size = System.Text.Encoding.Default.GetByteCount(value) + 1;
			VerifySize(size);

			byte[] bytes = new byte[size];
			System.Text.Encoding.Default.GetBytes(value, 0, value.Length, bytes, 0);
			Marshal.Copy(bytes, 0, Pointer, size);
		}

		public void WriteStringUnicode(string value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			VerifyInitialized();
			VerifyAllocated(true);


			// As in the ANSI case, the two extra zero bytes form the UTF-16 null terminator.
			int size = System.Text.Encoding.Unicode.GetByteCount(value) + 2;
			VerifySize(size);

			byte[] bytes = new byte[size];
			Encoding.Unicode.GetBytes(value, 0, value.Length, bytes, 0);
			Marshal.Copy(bytes, 0, Pointer, size);
		}

		public void WriteStructure(object value)
		{
			if(value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be null.");
			}

			VerifyInitialized();
			VerifyAllocated(true);

			int size = Marshal.SizeOf(value);
			VerifySize(size);

			// Writes at the start of the block, after VerifySize has checked the marshaled size of
			// value against Size.
			Marshal.StructureToPtr(value, mPointer, true);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// With throwException false this is a plain query, used by the deallocation methods. With
		/// true it throws SharedMemoryAllocationException unless a block is allocated.
		/// </summary>
		protected bool VerifyAllocated(bool throwException)
		{
			if(!throwException)
			{
				return mAllocated;
			}
			else
			{
				if(!mAllocated)
				{
					throw new SharedMemoryAllocationException("Memory has not been allocated.");
				}

				return true;
			}
		}

		/// <summary>
		/// A size equal to the allocation passes and only a larger one throws: with 8 bytes
		/// allocated, 8 is accepted and 9 is rejected.
		/// </summary>
		protected void VerifySize(int size)
		{
			if(size > mSize)
			{
				throw new SharedMemoryAllocationException(String.Format("Size {0} is too large.  Maximum allowed is {1} for this pool", size, mSize));
			}
		}

		/// <summary>
		/// Only arrays of value types are copied. The byte count is the marshaled element size
		/// times Length, so an int[3] gives 4 * 3 = 12 bytes. The array is pinned so its address
		/// stays fixed while its raw bytes are copied through a managed array into the block, and
		/// it is unpinned afterwards.
		/// </summary>
		private void MarshalArray(object value)
		{
			if(value.GetType().GetElementType().IsValueType)
			{
				int elementSize = Marshal.SizeOf(value.GetType().GetElementType());
				int length = (int)value.GetType().InvokeMember("Length", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, value, null);
				int size = elementSize * length;

				Allocate(size);

				GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
				IntPtr pointer  = handle.AddrOfPinnedObject();
				byte[] bytes = new byte[size];
				Marshal.Copy(pointer, bytes, 0, size);
				Marshal.Copy(bytes, 0, mPointer, size);
				handle.Free();
			}
			else
			{
				throw new ArgumentException(String.Format("Array of type {0} cannot be marshaled to Shared Memory.  Only value type arrays are supported", value.GetType().GetElementType()));
			}
		}

		/// <summary>
		/// Identical to MarshalArray(object), except that the block is allocated for pid.
		/// </summary>
		private void MarshalArray(object value, int pid)
		{
			if(value.GetType().GetElementType().IsValueType)
			{
				int elementSize = Marshal.SizeOf(value.GetType().GetElementType());
				int length = (int)value.GetType().InvokeMember("Length", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, value, null);
				int size = elementSize * length;

				Allocate(System.Convert.ToUInt32(size), pid);

				GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
				IntPtr pointer  = handle.AddrOfPinnedObject();
				byte[] bytes = new byte[size];
				Marshal.Copy(pointer, bytes, 0, size);
				Marshal.Copy(bytes, 0, mPointer, size);
				handle.Free();
			}
			else
			{
				throw new ArgumentException(String.Format("Array of type {0} cannot be marshaled to Shared Memory.  Only value type arrays are supported", value.GetType().GetElementType()));
			}
		}

		#endregion
	}
		#region MemStream
		/// <summary>
		/// MemoryStream whose contents are mirrored in a SharedMemory block. Writes go to the
		/// managed buffer; Flush and Close copy it to the block, Refresh copies the block back, and
		/// disposal frees the block completely.
		/// </summary>
		public class SharedMemoryStream : MemoryStream
	{
		public IntPtr Handle
		{
			get
			{
				if(mSharedMemory != null)
				{
					return mSharedMemory.Handle;
				}

				return IntPtr.Zero;
			}
		}
		public IntPtr BaseAddress
		{
			get
			{
				if(mSharedMemory != null)
				{
					return mSharedMemory.Pointer;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Opens the block behind handle and copies all of it into a new buffer. The returned
		/// stream keeps the block, so later Flush calls write back to it and disposal frees it.
		/// </summary>
		public static SharedMemoryStream NewSharedMemoryStream(IntPtr handle)
		{
			SharedMemory sm = new SharedMemory(handle);
			byte[] buffer = new byte[sm.Size];
			Marshal.Copy(sm.Pointer,buffer,0,sm.Size);
			SharedMemoryStream ms = new SharedMemoryStream(sm, buffer,0,sm.Size,true,true);
			return ms;
		}

		/// <summary>
		/// Produces a detached, read-only copy: the block's bytes are copied out, then every
		/// reference to the block is freed before the plain MemoryStream is returned.
		/// </summary>
		public static MemoryStream NewMemoryStream(IntPtr handle)
		{
			SharedMemory sm = new SharedMemory(handle);
			byte[] buffer = new byte[sm.Size];
			Marshal.Copy(sm.Pointer, buffer, 0, sm.Size);

			sm.DeallocateAll();
			sm.Dispose();
			MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length, false, true);
			return ms;
		}

		/// <summary>
		/// Returns null when the large allocation cannot be opened. Otherwise the size bytes are
		/// copied out first, because the view is freed and the allocation destroyed before the
		/// read-only stream is returned.
		/// </summary>
		public static MemoryStream NewBitmapMemoryStream(UInt32 size)
		{
			IntPtr pSize = IntPtr.Zero;
			IntPtr lahandle = IntPtr.Zero;

			// this creates a large shared memory allocation and maps the first view
            lahandle = SharedMemoryInterop.OpenLargeAllocation(ref pSize, (int)size);
            if (lahandle == IntPtr.Zero)
            {
                return null;
            }

			byte[] buffer = new byte[size];
			Marshal.Copy(lahandle,buffer,0, (int)size);
			MemoryStream ms = new MemoryStream(buffer, 0, (int)size, false, true);
			// frees the large memory allocation view don't forget this!!!
            SharedMemoryInterop.FreeLargeView(lahandle);
            // this will remove the memory allocation
            SharedMemoryInterop.DestroyLargeAllocation(pSize);

			return ms;
		}

		/// <summary>
		/// Wraps a block that is already open instead of allocating one; used by
		/// NewSharedMemoryStream.
		/// </summary>
		private SharedMemoryStream(SharedMemory sharedMemory, byte[] buffer, int index, int count, bool writable, bool visible) : base(buffer, index, count, writable, visible)
		{
			mSharedMemory = sharedMemory;
		}

		/// <summary>
		/// The public constructors allocate a new block and copy the stream's current contents into
		/// it.
		/// </summary>
		public SharedMemoryStream(int capacity) : base(capacity)
		{
			InitializeSharedMemory();
		}

		public SharedMemoryStream(byte[] buffer) : this(buffer, true)
		{
		}

		public SharedMemoryStream(byte[] buffer, bool writable) : this(buffer, 0, buffer.Length, writable, true)
		{
		}

		public SharedMemoryStream(byte[] buffer, int index, int count) : this(buffer, index, count, true, true)
		{
		}

		public SharedMemoryStream(byte[] buffer, int index, int count, bool writable) : this(buffer, index, count, writable, true)
		{
		}

		public SharedMemoryStream(byte[] buffer, int index, int count, bool writable, bool publiclyVisible) :
			base(buffer, index, count, writable, publiclyVisible)
		{
			InitializeSharedMemory();
		}

		~SharedMemoryStream()
		{
		}

		/// <summary>
		/// Decodes the entire underlying buffer as UTF-16, not just Length bytes, then drops every
		/// null character so trailing unused capacity disappears. GetBuffer throws if the stream
		/// was built with publiclyVisible false.
		/// </summary>
		public string MemoryToString()
		{
			string text;

			text = Encoding.Unicode.GetString(this.GetBuffer());
			text = text.Replace('\0'.ToString(), String.Empty);
			return text;
		}

		/// <summary>
		/// Allocates a block holding s as null-terminated UTF-16 and returns its handle. The
		/// wrapper is not disposed, so the block stays allocated for whoever receives the handle.
		/// </summary>
		public static IntPtr StringToMemory(string s)
		{
			SharedMemory sm = new SharedMemory(s);

			return sm.Handle;
		}

		/// <summary>
		/// Copies Length bytes from the block into the start of the underlying buffer, replacing
		/// any unflushed changes in that range.
		/// </summary>
		public void Refresh()
		{
			if(mSharedMemory != null)
			{	
				Marshal.Copy(mSharedMemory.Pointer, this.GetBuffer(), 0, (int)this.Length);
			}
		}	

		/// <summary>
		/// Copies the stream's contents to the block, cut to the block's size: a 100-byte stream
		/// over a 64-byte block writes only the first 64 bytes.
		/// </summary>
		public override void Flush()
		{
			if(mSharedMemory != null)
			{	
				Marshal.Copy(this.ToArray(), 0, mSharedMemory.Pointer, Math.Min((int)this.Length, mSharedMemory.Size));
			}
		}	

		/// <summary>
		/// Flushing must come before base.Close, because Close ends in Dispose(true), which frees
		/// the block.
		/// </summary>
		public override void Close()
		{
			Flush();
			base.Close();
		}

		/// <summary>
		/// Copies straight into the start of the block, bypassing the stream's own buffer and
		/// position.
		/// </summary>
		public void WriteBuffer(byte[] buffer, int offset, int count)
		{
			if(mSharedMemory != null)
			{	
				Marshal.Copy(buffer, offset, mSharedMemory.Pointer, count);
			}
		}

		public void ReadBuffer(byte[] buffer, int offset, int count)
		{
			if(mSharedMemory != null)
			{	
				Marshal.Copy(mSharedMemory.Pointer, buffer, offset, count);
			}
		}

		/// <summary>
		/// Writes through SharedMemory.WriteStringUnicode, so a string that needs more bytes than
		/// the block holds throws; the stream's own buffer is not touched.
		/// </summary>
		public void WriteString(string text)
		{
			if(mSharedMemory != null)
			{	
				mSharedMemory.WriteStringUnicode(text);
			}
		}

		/// <summary>
		/// Reads the block up to its first null character, independently of the stream's buffer.
		/// </summary>
		public string ReadString()
		{
			if(mSharedMemory != null)
			{	
				return Marshal.PtrToStringUni(mSharedMemory.Pointer);
			}
			return String.Empty;
		}

		/// <summary>
		/// Sizes the block as Position plus Capacity and copies the first Length bytes into it.
		/// Right after base construction Position is 0, so a stream built on a 10-byte buffer gets
		/// a 10-byte block holding those bytes, while SharedMemoryStream(capacity) gets an empty
		/// block of that capacity.
		/// </summary>
		private void InitializeSharedMemory()
		{
			int capacity = (int)(Position + this.Capacity);
			mSharedMemory = new SharedMemory(capacity);
			Marshal.Copy(this.ToArray(), 0, mSharedMemory.Pointer, (int)Length);
		}

		/// <summary>
		/// Releases every reference to the block with DeallocateAll before disposing the wrapper,
		/// then clears the field so Handle and BaseAddress report zero.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(mSharedMemory != null)
				{
					mSharedMemory.DeallocateAll();
					mSharedMemory.Dispose();
					mSharedMemory = null;
				}
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// Null after disposal; every member that touches the block checks it first.
		/// </summary>
		private SharedMemory mSharedMemory;
	}
		#endregion
}
