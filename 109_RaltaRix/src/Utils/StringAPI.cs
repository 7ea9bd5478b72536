using System;
using System.Globalization;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Text of messages, values and exceptions for logs and reports.
    /// </summary>
    public class StringAPI
    {
        /// <summary>
        /// The format filled with the arguments; without arguments the text as it is, without text an empty string.
        /// </summary>
        public static string Str(string fmt, params object[] args)
        {
            if (fmt == null)
                return string.Empty;
            if (args == null || args.Length == 0)
                return fmt;
            return string.Format(CultureInfo.CurrentCulture, fmt, args);
        }

        /// <summary>
        /// The value as text (culture-invariant); null gives an empty string.
        /// </summary>
        public static string Str(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// The exception's full text (type, message, stack and inner exceptions).
        /// </summary>
        public static string Str(Exception x)
        {
            return x == null ? string.Empty : x.ToString();
        }

        /// <summary>
        /// The message (see <see cref="Str(string, object[])"/>) followed on the next line by the exception's text.
        /// </summary>
        public static string Str(Exception x, string fmt, params object[] args)
        {
            string message = Str(fmt, args);
            string exception = Str(x);
            if (message.Length == 0)
                return exception;
            if (exception.Length == 0)
                return message;
            return message + Environment.NewLine + exception;
        }
    }
}
