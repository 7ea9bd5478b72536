/*
 * Wraps a plain string into a read-only SecureString for the binding target, and turns a
 * SecureString back into a plain string on the way back. Any other input yields null.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Data;

namespace Torrovio.Core.UI.Converters
{
    public class StringToSecureStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string password)
            {
                var secureString = new SecureString();
                foreach (char c in password)
                    secureString.AppendChar(c);

                // Once read-only, further AppendChar calls on it throw.
                secureString.MakeReadOnly();
                return secureString;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SecureString secureString)
            {
                IntPtr bstr = IntPtr.Zero;
                try
                {
                    // The unmanaged copy of the characters is zeroed and freed in finally, even
                    // when reading it back into a string throws.
                    bstr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    var unsecured = Marshal.PtrToStringUni(bstr);
                    return System.Convert.ChangeType(unsecured, typeof(string));
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(bstr);
                }
            }
            return null;
        }
    }
}
