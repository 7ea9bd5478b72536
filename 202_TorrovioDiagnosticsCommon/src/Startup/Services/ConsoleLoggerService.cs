/*
 * Writes log messages to standard output, one line per call. Warnings and errors get a level
 * prefix, while Info writes the text unchanged.
 */
using System;

namespace Torrovio.Diagnostics.Common.Startup.Services
{
    public class ConsoleLoggerService : IConsoleLoggerService
    {
        public void Info(String message)
        {
            ConsoleWriter(message);
        }
        public void Warn(String message)
        {
            ConsoleWriter("WARN: " + message);
        }
        /// <summary>
        /// With an exception, its message and stack trace follow on separate lines. Inner
        /// exceptions are not written.
        /// </summary>
        public void Error(String message, Exception ex = null)
        {
            ConsoleWriter("ERROR: " + message);
            if (ex != null)
            {
                ConsoleWriter("Exception message: " + ex.Message);
                ConsoleWriter("StackTrace:");
                ConsoleWriter(ex.StackTrace);
                return;
            }
            return;
        }
        public void WriteEmptyLine()
        {
            ConsoleWriter(string.Empty);
        }

        #region Private member function

        /// <summary>
        /// Every method writes through here, so it is the single place where output is sent.
        /// </summary>
        private void ConsoleWriter(string message)
        {
            Console.WriteLine(message);
        }

        #endregion
    }
}
