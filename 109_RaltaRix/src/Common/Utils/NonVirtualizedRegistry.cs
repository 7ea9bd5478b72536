/*
 * Opens the root HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER key in an explicitly chosen 32-bit or
 * 64-bit registry view, so the same key is reached whether the calling process is 32-bit or
 * 64-bit. Each property opens a fresh handle with query access and hands it to a
 * NonVirtualizedRegistryKey. That key owns the handle and passes the same view flag when opening
 * subkeys.
 */
using System;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// Provides non-virtualized registry access.
    /// </summary>
    public class NonVirtualizedRegistry
    {
        #region Enums
        /// <summary>
        /// Type of base key predefined by Windows
        /// </summary>
        private enum PredefinedKey : uint
        {
            /// <summary>
            /// Values of the standard predefined HKEY handles, which RegOpenKeyEx accepts as base
            /// keys.
            /// </summary>
            HKCU = 0x80000001,
            HKLM = 0x80000002
        }
        #endregion

        #region Public static properties
        /// <summary>
        /// Gets a non-virtualized key for 32-bit OS access to key
        /// HKLM.
        /// </summary>
        public static NonVirtualizedRegistryKey LocalMachine32
        {
            get
            {
                // Each access opens a new handle, so the caller owns the returned key and should
                // dispose it.
                UIntPtr hRegistry = UIntPtr.Zero;
                UIntPtr hklm32 = new UIntPtr((uint)PredefinedKey.HKLM);
                // The result code is not checked; if the open fails, the handle stays zero and the
                // returned key throws ObjectDisposedException on first use.
                AdvApi.RegOpenKeyEx(hklm32, null, 0, NativeMethods.KEY_QUERY_VALUE | NativeMethods.KEY_WOW64_32KEY, ref hRegistry);
                return new NonVirtualizedRegistryKey(hRegistry, NativeMethods.KEY_WOW64_32KEY);
            }
        }

        /// <summary>
        /// Gets a non-virtualized key for 64-bit OS access to key
        /// HKLM.
        /// </summary>
        public static NonVirtualizedRegistryKey LocalMachine64
        {
            get
            {
                UIntPtr hRegistry = UIntPtr.Zero;
                UIntPtr hklm32 = new UIntPtr((uint)PredefinedKey.HKLM);
                // KEY_WOW64_64KEY selects the 64-bit view, even from a 32-bit process.
                AdvApi.RegOpenKeyEx(hklm32, null, 0, NativeMethods.KEY_QUERY_VALUE | NativeMethods.KEY_WOW64_64KEY, ref hRegistry);
                return new NonVirtualizedRegistryKey(hRegistry, NativeMethods.KEY_WOW64_64KEY);
            }
        }

        /// <summary>
        /// Gets a non-virtualized key for 32-bit OS access to key
        /// HKCU.
        /// </summary>
        public static NonVirtualizedRegistryKey CurrentUser32
        {
            get
            {
                UIntPtr hRegistry = UIntPtr.Zero;
                UIntPtr hkcu32 = new UIntPtr((uint)PredefinedKey.HKCU);
                // Same pattern for HKEY_CURRENT_USER in the 32-bit view.
                AdvApi.RegOpenKeyEx(hkcu32, null, 0, NativeMethods.KEY_QUERY_VALUE | NativeMethods.KEY_WOW64_32KEY, ref hRegistry);
                return new NonVirtualizedRegistryKey(hRegistry, NativeMethods.KEY_WOW64_32KEY);
            }
        }

        /// <summary>
        /// Gets a non-virtualized key for 64-bit OS access to key
        /// HKCU.
        /// </summary>
        public static NonVirtualizedRegistryKey CurrentUser64
        {
            get
            {
                UIntPtr hRegistry = UIntPtr.Zero;
                UIntPtr hkcu32 = new UIntPtr((uint)PredefinedKey.HKCU);
                // Same pattern for HKEY_CURRENT_USER in the 64-bit view.
                AdvApi.RegOpenKeyEx(hkcu32, null, 0, 
                    NativeMethods.KEY_QUERY_VALUE | NativeMethods.KEY_WOW64_64KEY, ref hRegistry);
                return new NonVirtualizedRegistryKey(hRegistry, NativeMethods.KEY_WOW64_64KEY);
            }
        }
        #endregion
    }
}
