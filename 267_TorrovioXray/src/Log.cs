/*
 * Thin wrappers that escape curly braces in a message and pass it to the Diagnostic trace at a
 * chosen level. Critical shares the error level and Event shares the verbose level, since neither
 * has a trace call of its own.
 */
namespace Torrovio.Xray
{
    using RaltaRix.Diagnostics;

    /// <summary>
    /// Summary description for XrayLog.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// Writes an individual line to the trace log at an verbose level.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Verbose(string msg)
        {
            // Every level escapes its message first, so callers may pass text containing braces.
            msg = SafeFormatString(msg);
            Diagnostic.TraceVerbose(msg);
        }

        /// <summary>
        /// Writes an individual line to the trace log at an information level.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Info(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceInfo(msg);
        }

        /// <summary>
        /// Writes an individual line to the trace log at a warning level.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Warning(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceWarning(msg);
        }

        /// <summary>
        /// Writes an individual line to the trace log at an error level.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Error(string msg)
        {
            msg = SafeFormatString(msg);
            Diagnostic.TraceError(msg);
        }

        /// <summary>
        /// Writes an individual line to the trace log at an critical level.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Critical(string msg)
        {
            msg = SafeFormatString(msg);
            // Critical messages go to the same error trace as Error.
            Diagnostic.TraceError(msg);
        }

        /// <summary>
        /// Writes an individual line to the trace log at an event level.
        /// An event is used for telemetry and should not be used to log a bug.
        /// </summary>
        /// <param name="msg">"Message to write to the log."</param>
        public static void Event(string msg)
        {
            msg = SafeFormatString(msg);
            // Events are written at verbose level, like Verbose.
            Diagnostic.TraceVerbose(msg);
        }

        /// <summary>
        /// Escape string as necessary such that String memebers, such as Format(), etc, properly.
        /// </summary>
        /// <param name="unsafeString">"String to check."</param>
        /// <returns>"A safe output string"</returns>
        private static string SafeFormatString(string unsafeString)
        {
            if (!string.IsNullOrEmpty(unsafeString))
            {
                // Doubles each brace, for example a{b} becomes a{{b}}, so a composite-format step
                // renders the braces literally instead of reading them as placeholders.
                return unsafeString.Replace("{", "{{").Replace("}", "}}");
            }

            // Null and empty strings are returned unchanged.
            return unsafeString;
        }
    }
}
