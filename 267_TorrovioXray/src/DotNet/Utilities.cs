/*
 * Builds uniform method labels for log messages and writes an exception chain to the error log.
 */
using System;

namespace Torrovio.Xray.DotNet
{
    internal static class Utilities
    {
        private const string ClassName = "Utilities";

        /// <summary>
        /// For example, ("ControlIdentificationEngine", "AddControl") gives
        /// "ControlIdentificationEngine.AddControl [X-ray]".
        /// </summary>
        public static string GetMethodName(string className, string methodName)
        {
            return className + "." + methodName + " [X-ray]";
        }

        /// <summary>
        /// Logs each exception in the InnerException chain, numbered from 1, with its type, message
        /// and stack frames.
        /// </summary>
        public static void TraceException(Exception ex)
        {
            string currentMethodName = "Utilities.TraceException";
            int i = 1;
            Exception localexception = ex;
            while (null != localexception)
            {
                Log.Error("--------------------------------------------------");
                Log.Error(i + ".  Exception Information");
                Log.Error("Type:    " + localexception.GetType());
                Log.Error("Message: " + localexception.Message);
                Log.Error("Stack Trace:");
                // A null StackTrace becomes an empty string, which logs as a single blank indented
                // frame.
                string stackTrace = localexception.StackTrace ?? string.Empty;
                string[] stackFrames = stackTrace.Split('\n');
                foreach (string s in stackFrames)
                {
                    Log.Error("   " + s);
                }
                localexception = localexception.InnerException;
                i += 1;
            }
        }
    }
}
