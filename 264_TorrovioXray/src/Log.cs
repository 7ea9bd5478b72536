using System;
using RaltaRix.Diagnostics;

namespace Torrovio.Xray
{
    /// <summary>
    /// Critical goes through TraceError like Error, and Event goes through TraceVerbose like
    /// Verbose.
    /// </summary>
    static class Log
    {
        public static void Verbose(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceVerbose(msg);
        }

        public static void Info(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceInfo(msg);
        }

        public static void Warning(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceWarning(msg);
        }

        public static void Error(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceError(msg);
        }

        public static void Critical(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceError(msg);
        }

        public static void Event(string msg)
        {
            msg = SafeFormatString(msg);          
            Diagnostic.TraceVerbose(msg);
        }

        /// <summary>
        /// Doubles braces: "{id}" becomes "{{id}}", which composite formatting reads back as the
        /// literal "{id}". Null and empty strings pass through unchanged.
        /// </summary>
        private static string SafeFormatString(string unsafeString)
        {
            return string.IsNullOrEmpty(unsafeString) ? unsafeString : unsafeString.Replace("{","{{").Replace("}", "}}");
        }
    }
}
