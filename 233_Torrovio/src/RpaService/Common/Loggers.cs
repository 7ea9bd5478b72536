/*
 * Routes service log messages to one ILogger and tags each with a component name taken from the
 * process name. Initialize must run before Info, Warn, Error or Debug, because each of them calls
 * mLogger directly and would throw a NullReferenceException while it is unset. FormatMessage
 * builds a pipe-separated line on its own and does not use mLogger.
 */
using Torrovio.Shared;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Torrovio.RpaService.Common
{
    public static class Loggers
    {
        /// <summary>
        /// Format: Level | Timestamp | Thread ID | ApartmentState | Component | Message
        /// </summary>
        private const string MESSAGE_FORMAT = "{0}\t| {1} | {2} | {3} | {4} | {5} \r\n";
        /// <summary>
        /// 12-hour clock with AM/PM, formatted with the invariant culture so the text is the same
        /// whatever the machine locale.
        /// </summary>
        private const string TIME_FORMAT = "MM/dd/yyyy hh:mm:ss.fff tt";
        /// <summary>
        /// Pad widths that line up the thread columns; longer values are not cut, since PadRight
        /// only pads.
        /// </summary>
        private const int MAX_CURRENT_THREAD_LENGTH = 6;
        private const int MAX_CURRENT_THREADSTATE_LENGTH = 5;

        /// <summary>
        /// Cached after the first read of ComponentName; the cache is not locked, so concurrent
        /// first reads can each compute the same value.
        /// </summary>
        private static string mComponentName;

        private static ILogger mLogger;

        public static string ComponentName
        {
            get
            {
                if (mComponentName != null) 
                    return mComponentName;
                
                mComponentName = Process.GetCurrentProcess().ProcessName;
                // The dots in the pattern are regex wildcards, so any character matches there. The
                // prefix is removed ignoring case, then GetFileNameWithoutExtension drops the last
                // dotted part, e.g. "Torrovio.RpaService.Host.Worker" gives "Host.Worker" and then
                // "Host".
                mComponentName = Regex.Replace(mComponentName, @"Torrovio.RpaService.", string.Empty, RegexOptions.IgnoreCase);
                mComponentName = Path.GetFileNameWithoutExtension(mComponentName);
                return mComponentName;
            }
        }

        /// <summary>
        /// Initializes the logger to use.
        /// </summary>
        /// <param name="logger">The logger to use.</param>
        public static void Initialize(ILogger logger)
        {
            mLogger = logger;
        }

        public static string FormatMessage(LogLevel level, string message)
        {
            var now = DateTime.Now;
            var timestamp = now.ToString(TIME_FORMAT, CultureInfo.InvariantCulture);

            var threadId = Thread.CurrentThread.ManagedThreadId.ToString().PadRight(MAX_CURRENT_THREAD_LENGTH);
            var state = Thread.CurrentThread.GetApartmentState().ToString().PadRight(MAX_CURRENT_THREADSTATE_LENGTH);

            return string.Format(MESSAGE_FORMAT, level, timestamp, threadId, state, ComponentName, message);
        }

        public static void Info(string message)
        {
            mLogger.LogInformation(ComponentName, message);
        }

        public static void Warn(string message)
        {
            mLogger.LogWarning(ComponentName, message);
        }

        public static void Error(string message, Exception ex = null)
        {
            // When an exception is given, the overload that takes it is used instead of the
            // message-only call.
            if (ex != null)
            {
                mLogger.LogError(ComponentName, ex, message);
                return;
            }
            
            mLogger.LogError(ComponentName, message);
        }

        /// <summary>
        /// Uses the exception's own message as the log text, so a null exception throws here.
        /// </summary>
        public static void Error(Exception ex)
        {
            mLogger.LogError(ComponentName, ex, ex.Message);
        }

        public static void Debug(string message)
        {
            mLogger.LogDebug(ComponentName, message);
        }
    }
}
