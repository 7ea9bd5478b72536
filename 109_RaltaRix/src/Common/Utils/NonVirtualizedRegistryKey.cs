/*
 * Wraps a raw registry key handle that was opened in a fixed 32-bit or 64-bit view, and reads from
 * it with query-only access. Subkeys are opened with the same view flag, so walking down the tree
 * never switches views, and each opened subkey becomes a new wrapper that owns its own handle.
 * Values are read with the two-call RegQueryValueEx pattern and converted from their registry type
 * to a boxed .NET value. A zero handle marks the key as closed, and every read checks for it
 * first.
 */
using System;
using RaltaRix.Interop.External.Windows;
using Torrovio.Exceptions;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// Provides non-virtualized access to a registry key in 32-bit or 64-bit
    /// areas, from 32-bit or 64-bit code.
    /// </summary>
    public class NonVirtualizedRegistryKey : IDisposable
    {
        #region Fields
        /// <summary>
        /// Contains a handle to the underlying registry key.
        /// </summary>
        private UIntPtr mhRegistry;

        /// <summary>
        /// Contains the desired wow64 view. 
        /// </summary>
        private int mSam;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="hRegistry">Handle to the underlying registry key.</param>
        /// <param name="sam">Desired wow64 view.</param>
        internal NonVirtualizedRegistryKey(UIntPtr hRegistry, int sam)
        {
            mhRegistry = hRegistry;
            // The handle is owned from here on and closed by Dispose; sam is one of the KEY_WOW64
            // flags and is ORed into every later open.
            mSam = sam;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Closes the registry key and releases any resources held.
        /// </summary>
        public void Close()
        {
            // Same as Dispose; calling either more than once is harmless.
            Dispose();
        }

        /// <summary>
        /// Determines whether the given subkey exists.
        /// </summary>
        /// <param name="subKey">Subkey to look for.  May not be null.</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        /// <exception cref="System.ObjectDisposedException">The Close() method has been called.</exception>
        /// <remarks>The subkey is completely contained in the security context.</remarks>
        public bool SubKeyExists(string subKey)
        {
            CheckDisposed();

            UIntPtr hRegistry = UIntPtr.Zero;
            // Existence is tested by opening the subkey, so any failure to open, including denied
            // access, counts as not existing.
            int result = AdvApi.RegOpenKeyEx(mhRegistry, subKey, 0, NativeMethods.KEY_QUERY_VALUE | mSam, ref hRegistry);
            if (result == NativeMethods.ERROR_SUCCESS)
            {
                // The probe handle is closed at once so it is not kept open.
                AdvApi.RegCloseKey(hRegistry);
            }
            return (result == NativeMethods.ERROR_SUCCESS);
        }

        /// <summary>
        /// Opens the subkey with query permissions.
        /// </summary>
        /// <param name="subKey">Subkey to look for.  May not be null.</param>
        /// <returns>An instance of the subkey, or null if it does not exist.</returns>
        /// <exception cref="System.ObjectDisposedException">The Close() method has been called.</exception>
        /// <remarks>The subkey is completely contained in the security context.</remarks>
        public NonVirtualizedRegistryKey OpenSubKey(string subKey)
        {
            CheckDisposed();

            UIntPtr hRegistry = UIntPtr.Zero;
            int result = AdvApi.RegOpenKeyEx(mhRegistry, subKey, 0, NativeMethods.KEY_QUERY_VALUE | mSam, ref hRegistry);
            if (result == NativeMethods.ERROR_SUCCESS)
            {
                // The new wrapper owns the subkey handle and keeps this key's view.
                return new NonVirtualizedRegistryKey(hRegistry, mSam);
            }

            // Null is returned for any failure to open, not only for a missing key.
            return null;
        }

        /// <summary>
        /// Retrieves the value of the named value.
        /// </summary>
        /// <param name="name">Name of value.</param>
        /// <returns>The value of the named key converted to the appropriate type.</returns>
        public object GetValue(string name)
        {
            CheckDisposed();

            uint type = 0;
            uint szData = 0;
            IntPtr pData = IntPtr.Zero;
            // The first call passes no buffer, so it only reports the value's type and the byte
            // count needed; a missing value fails here and the method returns null.
            int result = AdvApi.RegQueryValueEx(mhRegistry, name, 0, out type, null, ref szData);
            if (result == NativeMethods.ERROR_SUCCESS)
            {
                // The buffer is sized to the reported count, and the second call fills it.
                pData = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)szData);
                result = AdvApi.RegQueryValueEx(mhRegistry, name, 0, out type, pData, ref szData);
                if (result != NativeMethods.ERROR_SUCCESS)
                {
                    // On a failed second read the buffer is freed and pData is reset, which sends
                    // the method to the null return below.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
                    pData = IntPtr.Zero;
                }
            }

            if (pData != IntPtr.Zero)
            {
                try
                {
                    // An unsupported registry type throws from here, and the finally still frees
                    // the buffer.
                    return UnmarshalValueForGetValue(type, pData);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the value of the named value of the given subkey.
        /// </summary>
        /// <param name="subKey">Name of the subkey to search - may not be null.</param>
        /// <param name="name">Name of value in subkey.  May not be null.</param>
        /// <returns>The value of the named key converted to the appropriate type.</returns>
        /// <exception cref="System.ObjectDisposedException">The Close() method has been called.</exception>
        /// <remarks>The subkey is completely contained in the security context.</remarks>
        public object GetValue(string subKey, string name)
        {
            // Opens the subkey, reads one value and closes the subkey again; a missing subkey or a
            // missing value both give null.
            NonVirtualizedRegistryKey key = OpenSubKey(subKey);
            if (key == null)
            {
                return null;
            }

            using (key)
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// Deallocate the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Exceptions from closing are swallowed and the handle is zeroed, so Dispose can run
            // more than once and any later read throws ObjectDisposedException.
            try
            {
                if (mhRegistry != UIntPtr.Zero)
                {
                    AdvApi.RegCloseKey(mhRegistry);
                }

                mhRegistry = UIntPtr.Zero;
            }
            catch
            {
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Checks to see if the object was diposed but used anyway.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Close() has been called.</exception>
        private void CheckDisposed()
        {
            // Zero means either that Dispose ran or that the original open failed; both are
            // treated as closed.
            if (mhRegistry == UIntPtr.Zero)
            {
                throw new ObjectDisposedException("Registry key");
            }
        }

        /// <summary>
        /// Converts values from the legacy representation into a value appropriate for GetValue().
        /// </summary>
        /// <param name="type">Type of value given by Win32 API.</param>
        /// <param name="value">Pointer to memory containing value.</param>
        /// <returns>Appropriately boxed value.</returns>
        /// <exception cref="BaseApplicationException">Value is not a supported value type.</exception>
        private object UnmarshalValueForGetValue(uint type, IntPtr value)
        {
            switch (type)
            {
                case NativeMethods.REG_DWORD:
                {
                    // REG_DWORD is read as a 4-byte signed integer, so values above int.MaxValue
                    // come back negative.
                    return System.Runtime.InteropServices.Marshal.ReadInt32(value);
                }

                case NativeMethods.REG_SZ:
                case NativeMethods.REG_EXPAND_SZ:
                case NativeMethods.REG_LINK:
                {
                    // String types are read as ANSI text up to the first zero byte.
                    return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(value);
                }

                case NativeMethods.REG_MULTI_SZ:
                {
                    int length = 0;
                    // Scans for the pair of consecutive zero bytes that ends the list. For the
                    // bytes a, NUL, b, NUL, NUL the loop stops at 3, giving the text a NUL b,
                    // which splits into a and b.
                    while (System.Runtime.InteropServices.Marshal.ReadByte(value, length) != 0 || System.Runtime.InteropServices.Marshal.ReadByte(value, length + 1) != 0)
                    {
                        length++;
                    }

                    string strValue = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(value, length);
                    return strValue.Split(new char[] { '\0' });
                }

                case NativeMethods.REG_QWORD:
                {
                    return System.Runtime.InteropServices.Marshal.ReadInt64(value);
                }

                default:
                {
                    // Any other type, REG_BINARY among them, is not converted.
                    throw new BaseApplicationException(String.Format("Registry value type {0} not supported", type));
                }
            }
        }

        /// <summary>
        /// Converts values into binary legacy representation.
        /// </summary>
        /// <param name="o">The value to marshal.</param>
        /// <param name="regType">Type of value.</param>
        /// <param name="marshaledValue">Raw value.</param>
        /// <param name="cbData">Size of raw value.</param>
        private void MarshalValueForSetValue(object o, out uint regType, out IntPtr marshaledValue, out int cbData)
        {
            // Every branch allocates the buffer with AllocHGlobal, and the caller must free it
            // with FreeHGlobal.
            if ((o is short) || (o is int) || (o is ushort) || (o is uint))
            {
                int numValue = (int)o;
                // The integer types up to 32 bits are stored as a 4-byte REG_DWORD.
                cbData = System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));
                marshaledValue = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                System.Runtime.InteropServices.Marshal.WriteInt32(marshaledValue, numValue);
                regType = NativeMethods.REG_DWORD;
            }
            else if ((o is long) || (o is ulong))
            {
                long numValue = (long)o;
                // 64-bit integers become an 8-byte REG_QWORD.
                cbData = System.Runtime.InteropServices.Marshal.SizeOf(typeof(long));
                marshaledValue = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                System.Runtime.InteropServices.Marshal.WriteInt64(marshaledValue, numValue);
                regType = NativeMethods.REG_QWORD;
            }
            else if (o is byte[])
            {
                byte[] rgData = (byte[])o;
                // Byte arrays are copied unchanged into a REG_BINARY buffer of the same length.
                cbData = rgData.Length;
                marshaledValue = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                System.Runtime.InteropServices.Marshal.Copy(rgData, 0, marshaledValue, cbData);
                regType = NativeMethods.REG_BINARY;
            }
            else
            {
                // Anything else is stored as text from ToString. The buffer holds the UTF-16
                // characters plus a two-byte terminator, so abc takes 8 bytes, while cbData holds
                // the character count, 3.
                string strValue = o.ToString();
                cbData = strValue.Length;
                marshaledValue = System.Runtime.InteropServices.Marshal.AllocHGlobal((cbData + 1) * 2);
                System.Runtime.InteropServices.Marshal.Copy(strValue.ToCharArray(), 0, marshaledValue, cbData);
                System.Runtime.InteropServices.Marshal.WriteInt16(marshaledValue, cbData * 2, 0);
                regType = NativeMethods.REG_SZ;
            }
        }
        #endregion
    }
}
