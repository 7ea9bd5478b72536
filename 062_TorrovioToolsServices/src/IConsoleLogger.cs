/*
 * Declares a logger that feeds two outputs, a diagnostic log and the console, and filters each one
 * by its own TraceLevel: LogLevel for the log and ConsoleLevel for the console. The Is...Enabled
 * queries let callers skip building a message that neither output would accept. Each severity has
 * plain, category, subcategory, generic-type and exception overloads, and the implementation
 * shown, ConsoleLogger, funnels the shorter ones into the category forms. AddEmptyLine and
 * AddDividerLine shape console output only and are not filtered by either level.
 */
#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace Torrovio.Tools.Services
{
    /// <summary>
    /// The definition of a service that can be used to log messages for diagnostics.
    /// </summary>
    public interface IConsoleLogger
    {
        #region Public Properties

        /// <summary>
        /// The level of logging.
        /// </summary>
        TraceLevel LogLevel { get; set; }

        /// <summary>
        /// The level of console logging.
        /// </summary>
        TraceLevel ConsoleLevel { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// True unless LogLevel is Off. In ConsoleLogger, every other level lets errors into the
        /// diagnostic log, so this is the widest of the Log checks.
        /// </summary>
        bool IsLogErrorEnabled();

        /// <summary>
        /// The console counterpart of IsLogErrorEnabled, tested against ConsoleLevel. Errors print
        /// at every console level except Off.
        /// </summary>
        bool IsConsoleErrorEnabled();

        /// <summary>
        /// True only at Verbose, the highest TraceLevel. Any lower LogLevel keeps debug messages
        /// out of the diagnostic log, which makes this the narrowest check.
        /// </summary>
        bool IsLogDebugEnabled();

        /// <summary>
        /// Tests whether ConsoleLevel is Verbose. ConsoleLogger starts at Info, so this stays false
        /// until a caller raises the console level.
        /// </summary>
        bool IsConsoleDebugEnabled();

        /// <summary>
        /// True at Info or Verbose. Warning, Error and Off keep informational messages out of the
        /// diagnostic log.
        /// </summary>
        bool IsLogInformationEnabled();

        /// <summary>
        /// Applies the same rule as IsLogInformationEnabled to ConsoleLevel, so it is true with
        /// ConsoleLogger's default of Info.
        /// </summary>
        bool IsConsoleInformationEnabled();

        /// <summary>
        /// True at Warning, Info or Verbose, which is every level above Error. Callers can check it
        /// before formatting a costly warning message.
        /// </summary>
        bool IsLogWarningEnabled();

        /// <summary>
        /// Warnings print to the console unless ConsoleLevel is Error or Off.
        /// </summary>
        bool IsConsoleWarningEnabled();

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        void LogInformation(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogInformation(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="subcategory">The sub-category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogInformation(string category, string subcategory, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        void LogInformation<T>(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogInformation<T>(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        void LogWarning(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogWarning(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        void LogWarning<T>(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogWarning<T>(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        void LogError(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogError(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="subcategory">The sub-category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogError(string category, string subcategory, string message);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        void LogError(Exception exception, string message);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        void LogError(string category, Exception exception, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        void LogError<T>(string message);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        void LogError<T>(Exception exception, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogError<T>(string category, string message);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        void LogError<T>(string category, Exception exception, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        void LogDebug(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogDebug(string category, string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        void LogDebug<T>(string message);

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        void LogDebug<T>(string category, string message);

        /// <summary>
        /// Writes a blank line to the console only, regardless of either level; the diagnostic log
        /// never receives it.
        /// </summary>
        void AddEmptyLine();

        /// <summary>
        /// Writes a fixed divider line to the console only. Like AddEmptyLine, it is not filtered
        /// by ConsoleLevel and never reaches the diagnostic log.
        /// </summary>
        void AddDividerLine();

        #endregion Public Methods
    }
}
