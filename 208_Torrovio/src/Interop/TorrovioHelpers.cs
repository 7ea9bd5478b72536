/*
 * Converts between objects and raw byte buffers so data can cross the IPC boundary. The structure
 * helpers pin a managed byte array with a GCHandle and use Marshal either to lay a structure into
 * it or to read structures back out, then free the handle; every size comes from Marshal.SizeOf.
 * The serialization pair uses BinaryFormatter instead. Each of those two methods first calls a
 * one-time routine that sets the AppContext switch, and a static flag records that the routine has
 * run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace Torrovio.Interop
{
    public class TorrovioHelpers
    {
        /// Return the buffer passed to IPCClient's 3rd parameter so that 
        /// we can pass that data to the receiver.  
        /// 
        /// This function is not supposed to be used internally to this 
        /// class.
        public static byte[] GetBufferForObject(object obj, bool bCopy)
        {
            // The buffer is sized to the unmanaged layout of obj, not its managed size; with bCopy
            // false it comes back zero-filled and can serve as a correctly sized receive buffer.
            byte[] data = new byte[Marshal.SizeOf(obj)];

            if (bCopy)
            {
                GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);

                IntPtr pptr = gch.AddrOfPinnedObject();

                // fDeleteOld is false because the target array holds no earlier unmanaged
                // structure to release.
                Marshal.StructureToPtr(obj, pptr, false);

                gch.Free();
            }

            return data;
        }

        /// Return the buffer based on the supplied 3rd parameter so that 
        /// we can pass that data to the receiver.  
        /// 
        /// This function is not supposed to be used internally to this 
        /// class.
        public static void GetBufferForObject(object obj, byte[]destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            int bufferSize = Marshal.SizeOf(obj);
            // A larger destination is accepted; only the first bufferSize bytes are written and
            // the rest stay as they were.
            if (destination.Length < bufferSize)
            {
                throw new ArgumentException(
                    string.Format("Destination buffer too small.  Size={0}, should be {1}",
                    destination.Length, bufferSize));
            }
            GCHandle gch = GCHandle.Alloc(destination, GCHandleType.Pinned);

            IntPtr pptr = gch.AddrOfPinnedObject();

            Marshal.StructureToPtr(obj, pptr, false);

            gch.Free();
        }

        /// This function is used to convert the received buffer into 
        /// an array of elements of the received type.
        public static Array CopyDataToArray(Type elementType, byte[] buf)
        {
            GCHandle stealthHandle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            IntPtr buffer = stealthHandle.AddrOfPinnedObject();

            ArrayList list = new ArrayList();
            // The loop stops before a partial trailing element: a 10-byte buffer of 4-byte
            // elements yields 2 elements and ignores the last 2 bytes, and an empty buffer yields
            // an empty array.
            for (int offset = 0; offset + Marshal.SizeOf(elementType) <= buf.Length; offset += Marshal.SizeOf(elementType))
            {
                // The pinned address is widened through ToInt64 so the offset arithmetic also
                // holds in 64-bit processes.
                System.IntPtr cur = new System.IntPtr(buffer.ToInt64() + offset);
                list.Add(Marshal.PtrToStructure(cur, elementType));
            }

            stealthHandle.Free();

            // ToArray(elementType) builds an array typed to the element type, so callers can cast
            // the result to elementType[].
            return list.ToArray(elementType);
        }

        /// This function is used to convert the received buffer into 
        /// the supplied type.
        public static object CopyDataToObject(Type objectType, byte[] buf)
        {
            GCHandle stealthHandle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            IntPtr buffer = stealthHandle.AddrOfPinnedObject();

            // Only the first SizeOf(objectType) bytes are read, so buf is expected to be at least
            // that long.
            object structure = Marshal.PtrToStructure(buffer, objectType);

            stealthHandle.Free();
            return structure;
        }

        // Allow the use of the BinaryFormatter for array serialization (see ObjectToByteArray and BytearrayToObject)
        // under .NET Framework 4.8.1 and newer versions.  
        private static void AllowBinaryFormatter()
        {
            if (__s_completedAllowFormatter__)
                return;

            // System.AppContext and its SetSwitch method are looked up by reflection; when either
            // is missing, the switch is skipped and the flag is still set.
            Type t = Type.GetType("System.AppContext");
            if (t != null)
            {
                MethodInfo mi = t.GetMethod("SetSwitch", BindingFlags.Static|BindingFlags.Public);
                if (mi != null)
                {
                    Object[] args = new Object[] { "System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true };
                    mi.Invoke(null, args);
                }
            }
            // The flag is set whether or not the switch was found, so later calls return at once.
            __s_completedAllowFormatter__ = true;
        }

        public static byte[] ObjectToByteArray(object obj)
        {
            AllowBinaryFormatter();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                binaryFormatter.Serialize(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }

        public static object ByteArrayToObject(byte[] arrBytes)
        {
            AllowBinaryFormatter();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                memoryStream.Write(arrBytes, 0, arrBytes.Length);
                // The stream is rewound after the write; otherwise Deserialize would start reading
                // at its end.
                memoryStream.Seek(0, SeekOrigin.Begin);
                return binaryFormatter.Deserialize(memoryStream);
            }
        }

        private static bool __s_completedAllowFormatter__ = false;
    }
}
