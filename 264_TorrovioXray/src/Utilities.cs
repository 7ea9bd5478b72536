/*
 * Small helpers used across the X-ray code to build method labels and to log exceptions.
 */
using RaltaRix;
using System;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    static class Utilities
    {
        private const string ClassName = "Utilities";

        /// <summary>
        /// Example: ("TypeAttributeDictionary", "ChangeWeight") gives
        /// "TypeAttributeDictionary.ChangeWeight [X-ray]".
        /// </summary>
        public static string GetMethodName(string className, string methodName)
        {
            return $"{className}.{methodName} [X-ray]";
        }

        public static void TraceException(Exception ex)
        {
            string methodName = $"{ClassName}.{nameof(TraceException)}";
            // Logs the exception and then each inner exception in turn, numbered from 1, with the
            // stack trace split into indented lines; a null stack trace logs one empty line.
            int count = 1;
            Exception inner = ex;
            while (inner != null)
            {
                Log.Error("--------------------------------------------------");
                Log.Error($"{count}.  Exception Information");
                Log.Error($"Type:    {inner.GetType()}");
                Log.Error($"Message: {inner.Message}");
                Log.Error($"Stack Trace:");
                string stackTrace = inner.StackTrace ?? string.Empty;
                string[] lines = stackTrace.Split('\n');
                foreach (var line in lines)
                {
                    Log.Error($"   {line}");
                }

                inner = inner.InnerException;
                ++count;
            }
        }
    }
}
