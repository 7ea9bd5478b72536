/*
 * Turns a SecureString back into a plain managed string, and tests a SecureString for null or
 * empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torrovio.Authentication.Utils
{
    internal static class SecureStringExtensions
    {
        internal static string ToStringExtension(this SecureString thisSecureString)
        {
            if (thisSecureString == null)
            {
                return null;
            }

            // An empty value returns early without allocating an unmanaged buffer.
            if (thisSecureString.Length == 0)
            {
                return string.Empty;
            }

            var intPointer = IntPtr.Zero;
            try
            {
                // The text is copied into an unmanaged Unicode buffer and read into a managed
                // string. The finally block then zeroes and frees that buffer whether or not the
                // read succeeded.
                intPointer = Marshal.SecureStringToGlobalAllocUnicode(thisSecureString);
                return Marshal.PtrToStringUni(intPointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(intPointer);
            }
        }

        internal static bool IsNullOrEmpty(this SecureString thisSecureString)
        {
            return thisSecureString is null || thisSecureString.Length == 0;
        }
    }
}
