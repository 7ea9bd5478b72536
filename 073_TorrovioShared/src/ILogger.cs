/*
 * Contract for a named logger that is initialized, writes messages at five levels and is disposed
 * when finished. Each level has the same six overloads: category with message, a generic form, a
 * subcategory form, and those three again with an exception. The IsXEnabled properties can be
 * checked before an expensive message is built. LogLevels maps log names to their levels. AddLog,
 * RemoveLog and AddLogFormatter change which outputs exist and how lines are formatted.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface ILogger : IDisposable
    {
        bool Initialized { get; }

        string Name { get; }

        string ConfigFileName { get; }

        string LogFileName { get; }

        string ProductName { get; }

        bool AsyncOutput { get; }

        bool Primary { get; }

        void Initialize();
        void ReloadLogLevels();

        bool IsDebugEnabled { get; }
        bool IsInformationEnabled { get; }
        bool IsWarningEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsDiagnosticsEnabled { get; }

        /// <summary>
        /// Read-only dictionary: callers can look up a level by log name but cannot change it
        /// through this property.
        /// </summary>
        IReadOnlyDictionary<string, LogLevel> LogLevels { get; }

        bool IsEnabled { get; }

        void LogDebug(string category, string message);
        /// <summary>
        /// The type argument T is the only difference from the non-generic overload, since no value
        /// of type T is passed.
        /// </summary>
        void LogDebug<T>(string category, string message);
        void LogDebug(string category, string subcategory, string message);

        void LogDebug(string category, Exception exception, string message);
        void LogDebug<T>(string category, Exception exception, string message);
        void LogDebug(string category, string subcategory, Exception exception, string message);

        void LogInformation(string category, string message);
        void LogInformation<T>(string category, string message);
        void LogInformation(string category, string subcategory, string message);

        void LogInformation(string category, Exception exception, string message);
        void LogInformation<T>(string category, Exception exception, string message);
        void LogInformation(string category, string subcategory, Exception exception, string message);

        void LogWarning(string category, string message);
        void LogWarning<T>(string category, string message);
        void LogWarning(string category, string subcategory, string message);

        void LogWarning(string category, Exception exception, string message);
        void LogWarning<T>(string category, Exception exception, string message);
        void LogWarning(string category, string subcategory, Exception exception, string message);

        void LogError(string category, string message);
        void LogError<T>(string category, string message);
        void LogError(string category, string subcategory, string message);

        void LogError(string category, Exception exception, string message);
        void LogError<T>(string category, Exception exception, string message);
        void LogError(string category, string subcategory, Exception exception, string message);

        void LogDiagnostics(string category, string message);
        void LogDiagnostics<T>(string category, string message);
        void LogDiagnostics(string category, string subcategory, string message);

        void LogDiagnostics(string category, Exception exception, string message);
        void LogDiagnostics<T>(string category, Exception exception, string message);
        void LogDiagnostics(string category, string subcategory, Exception exception, string message);

        void AddLog(string name);
        void AddLog(string name, string path);
        void AddLog(string name, string path, LogLevel level);

        void RemoveLog(string name);

        /// <summary>
        /// The formatter is a function from a LogLevel and a string to a string.
        /// </summary>
        void AddLogFormatter(Func<LogLevel, string, string> formatter);
    }

    /// <summary>
    /// Off is 0, so a LogLevel field that is never assigned reads as Off. All through Error run
    /// from 1 to 5 in the order written, which puts All numerically below Debug.
    /// </summary>
    public enum LogLevel
    {
        Off,
        All,
        Debug,
        Info,
        Warn,
        Error
    }
}
