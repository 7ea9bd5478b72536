/*
 * Formats trace messages with an instance-name prefix and an optional method name, then routes
 * them to ScoutInterop once it is initialized, or to the console otherwise. All level-specific
 * helpers funnel into Trace, which formats first and then chooses the sink. TraceException follows
 * the same switch, walking the inner-exception chain itself when writing to the console. Only
 * messages sent through ScoutInterop are cut to 256 characters.
 */
using Torrovio.Interop;
using System;

namespace Torrovio.Web.MessagingHost
{
    public static class Tracing     
    {
        /// <summary>
        /// Tracing support for all trace levels 
        /// </summary>
        public static void Trace(TraceLevel traceLevel, string methodName, string formatString, params object[] args) 
        {
            // Formatting happens before the sink is chosen, so both outputs carry the same
            // instance and method prefix.
            string traceString = FormatMessage(methodName, formatString, args);
            if (ScoutInterop.IsInitialized)
            {
                // The finished text is passed as the single argument to a "{0}" format, so braces
                // inside it are not read as placeholders a second time.
                ScoutInterop.Trace(ScoutTraceCategory.TORROVIO_EXTENSION, traceLevel, "{0}", new object[] { LimitTracingTextLength(traceString) });
            }
            else
            {
                // The console path writes the full text without truncation, prefixed by the level
                // name in brackets.
                Console.WriteLine($"[{traceLevel}]: {traceString}");
            }
        }

        //--------------------------------------------------------------------------------------
        // Tracing support for different trace levels
        //--------------------------------------------------------------------------------------
        public static void TraceError(string formatString, params object[] args)
        {
            // Passing null as the method name makes FormatMessage leave out the method segment.
            Trace(TraceLevel.Error, null, formatString, args);
        }

        public static void TraceWarning(string formatString, params object[] args)
        {
            Trace(TraceLevel.Warning, null, formatString, args);
        }

        public static void TraceInfo(string formatString, params object[] args)
        {
            Trace(TraceLevel.Info, null, formatString, args);
        }

        public static void TraceVerbose(string formatString, params object[] args)
        {
            Trace(TraceLevel.Verbose, null, formatString, args);
        }

        //--------------------------------------------------------------------------------------
        // Tracing support for different trace levels
        //--------------------------------------------------------------------------------------

        public static void TraceError(string methodName, string formatString, params object[] args)
        {
            // By C# overload rules a call whose first two arguments are strings binds to these
            // overloads, so TraceError("x {0}", "y") treats "x {0}" as the method name.
            Trace(TraceLevel.Error, methodName, formatString, args);
        }

        public static void TraceWarning(string methodName, string formatString, params object[] args)
        {
            Trace(TraceLevel.Warning, methodName, formatString, args);
        }
        
        public static void TraceInfo(string methodName, string formatString, params object[] args)
        {
            Trace(TraceLevel.Info, methodName, formatString, args);
        }

        public static void TraceVerbose(string methodName, string formatString, params object[] args)
        {
            Trace(TraceLevel.Verbose, methodName, formatString, args);
        }

        //--------------------------------------------------------------------------------------
        /// <summary>
        /// Utility method to trace exception information and inner exceptions 
        /// </summary>
        /// <remarks>
        /// This has to be supported explicitly to trace the exception class names and string
        /// </remarks>
        /// <param name="ex">Exception to be traced</param>
        public static void TraceException(Exception ex)
        {
            if (ScoutInterop.IsInitialized)
            {
                // The interop path receives the exception object itself rather than formatted
                // text.
                ScoutInterop.TraceException(ScoutTraceCategory.TORROVIO_EXTENSION, ex);
            }
            else
            {
                Console.WriteLine("Exception occurred");
                var exception = ex;
                int level = 1;
                // Each level of the inner-exception chain is numbered from 1, so an exception with
                // one inner exception prints blocks 1 and 2.
                while (exception != null)
                {
                    Console.WriteLine($"---------------------------------------------------------------");
                    Console.WriteLine($"{level}) {exception.GetType().Name}: {exception.Message}");
                    Console.WriteLine($"{exception.StackTrace}");
                    exception = exception.InnerException;
                    ++level;
                }
            }
        }

        //--------------------------------------------------------------------------------------
        /// <summary>
        /// Truncates the message to at most 256 characters
        /// </summary>
        /// <param name="rawMessage">Message to limit</param>
        /// <returns>The possibly truncated message</returns>
        private static string LimitTracingTextLength(string rawMessage)
        {
            string message = rawMessage;
            // Example: a 300-character message becomes its first 253 characters plus "...",
            // exactly 256; a message of 256 or fewer characters is returned unchanged.
            if (message.Length > 256)
            {
                message = message.Substring(0, 253) + "...";
            }
            return message;
        }

        //--------------------------------------------------------------------------------------
        private static string FormatMessage(string methodName, string formatString, object[] args)
        {
            // The prefix is the host instance's InfixName, or the literal "MessagingHost" when
            // that is null or empty.
            string instanceName = MessagingHost.Instance.InfixName;
            if (string.IsNullOrEmpty(instanceName))
            {
                instanceName = nameof(MessagingHost);
            }

            // A null, empty or whitespace-only method name drops the method segment and its colon.
            if (!string.IsNullOrWhiteSpace(methodName))
            {
                // formatString follows string.Format rules, so literal braces in it must be
                // doubled even when no arguments are given.
                return $"[{instanceName}] {methodName}: {string.Format(formatString, args)}";
            }
            else
            {
                return $"[{instanceName}] {string.Format(formatString, args)}";
            }
        }
    }
}
