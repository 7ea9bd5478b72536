using System;

using Torrovio.Interop;

namespace RaltaRix.Translators.Web.MessagingHost
{
    using TraceLevel = Torrovio.Interop.TraceLevel;

    /// <summary>
    /// Tracing of the 19.1 messaging host. Its stdout belongs to its parent, so without the trace service
    /// the traces go to stderr.
    /// </summary>
    public static class Tracing
    {
        public static void Trace(TraceLevel traceLevel, string methodName, string formatString, params object[] args)
        {
            string message = args != null && args.Length > 0 ? string.Format(formatString, args) : formatString;
            string traceString = string.IsNullOrEmpty(methodName) ? message : methodName + ": " + message;
            if (ScoutInterop.IsInitialized)
            {
                ScoutInterop.Trace(ScoutTraceCategory.TORROVIO_EXTENSION, traceLevel, "{0}", traceString);
            }
            else
            {
                Console.Error.WriteLine("[{0}]: {1}", traceLevel, traceString);
            }
        }

        public static void TraceError(string methodName, string formatString, params object[] args)
        {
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

        /// <summary>
        /// Traces the exception and its inner exceptions
        /// </summary>
        public static void TraceException(Exception ex)
        {
            if (ScoutInterop.IsInitialized)
            {
                ScoutInterop.TraceException(ScoutTraceCategory.TORROVIO_EXTENSION, ex);
            }
            else
            {
                for (Exception exception = ex; exception != null; exception = exception.InnerException)
                {
                    Console.Error.WriteLine("{0}: {1}{2}{3}", exception.GetType().Name, exception.Message, Environment.NewLine, exception.StackTrace);
                }
            }
        }
    }
}
