/*
 * Converts between marshalled structures and byte arrays. The array is pinned so that its address
 * stays fixed while the marshaller copies the structure's unmanaged layout into it or out of it.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Connectors.Citrix.Tcp
{
	/// <summary>
	/// Summary description for BinaryDataHelper.
	/// </summary>
	public class BinaryDataHelper
	{
		/// <summary>
		/// The buffer length is always Marshal.SizeOf(obj). When bCopy is false, the caller gets a
		/// zero-filled buffer of that size with none of the object's data.
		/// </summary>
		public static byte[] GetBufferForObject( object obj, bool bCopy )
		{
			// determine the size of the buffer. Uses reflection to get info on struct
			int size = Marshal.SizeOf( obj );
	
			// create a buffer of appropriate size
			byte[] buf = new byte[size];

			if(bCopy)
			{
				// copy the raw bytes out into the byte array
				GCHandle h			= GCHandle.Alloc(buf, GCHandleType.Pinned);
				IntPtr  ptr			= h.AddrOfPinnedObject();
				Marshal.StructureToPtr(obj, ptr, false);
				h.Free();
			}

			return buf;
		}

		/// <summary>
		/// This PtrToStructure overload fills an existing instance in place, so obj must be a class
		/// with a marshalling layout, not a boxed struct.
		/// </summary>
		public static void CopyDataToObject(object obj, byte[] buf)
		{
			// copy individual bytes from Data to Object
			GCHandle h = GCHandle.Alloc(buf, GCHandleType.Pinned);
			IntPtr p = h.AddrOfPinnedObject();
			Marshal.PtrToStructure(p, obj);
			h.Free();
		}

	}
}
