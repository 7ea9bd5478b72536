using System;
using System.Runtime.InteropServices;
using System.Security;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for SecureString.
    /// </summary>
    public static class SecureStringExtension
    {
        /// <summary>
        /// The plain text of a SecureString; null gives null.
        /// </summary>
        public static string FromSecureString(this SecureString value)
        {
            if (value == null)
                return null;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static bool IsNullOrEmpty(this SecureString value)
        {
            return value == null || value.Length == 0;
        }
    }
}
