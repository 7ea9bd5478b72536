/*
 * Contract for turning logging on or off, either for all logs or for a named file, and for
 * restoring it and listing log names. The per-file calls return a bool.
 */
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface ILoggerService
    {
        bool IsEnabled { get; }
        void LoggingOn();
        void LoggingOn(LogLevel level);
        bool LoggingOn(string fileName, LogLevel level);
        void LoggingOff();
        bool LoggingOff(string fileName);
        void RestoreLogging();
        IEnumerable<string> GetLogNames();
    }
}
