/*
 * Sends each log call to two sinks, the shared diagnostic ILogger and the IConsoleWriter, and
 * gates each sink by its own TraceLevel: LogLevel decides whether the logger receives a message,
 * and ConsoleLevel decides whether it is printed. The two gates are checked independently, so a
 * message can reach both sinks, one of them or neither. With the defaults (Verbose and Info),
 * debug output goes only to the logger. The shorter overloads forward to the category overloads,
 * passing either an empty category or the type name. On the console, a category is printed
 * left-aligned in a 20-character column in front of the message.
 */
#region Using Directives

using System;
using System.Diagnostics;

using Torrovio.RaltaRix;

using Torrovio.Shared;

#endregion

namespace Torrovio.Tools.Services
{
    /// <summary>
    /// Implements a logger that writes to the diagnostic log and to the console.
    /// </summary>
    [Service(typeof(IConsoleLogger), ServiceType.Unique, SupportedContainers.RaltaRix)]
    public class ConsoleLogger : IConsoleLogger
    {
        /// <summary>
        /// The negative width in the interpolation alignment pads the category on the right to 20
        /// characters, so "Build" is followed by 15 spaces and then the message. A category of 20
        /// characters or more is not cut, so the message follows it with no space in between.
        /// </summary>
        private        const int    MESSAGE_ALIGNMENT = -20;
        /// <summary>
        /// Receives every message that the LogLevel gate lets through, with the category and
        /// subcategory exactly as the caller gave them. The console padding built here never
        /// reaches it.
        /// </summary>
        private readonly       ILogger           mLogger;
        /// <summary>
        /// Receives only the formatted console lines. That includes the empty and divider lines,
        /// which skip both level checks.
        /// </summary>
        private readonly       IConsoleWriter    mConsoleWriter;

        /// <summary>
        /// The level of logging.
        /// </summary>
        public TraceLevel LogLevel { get; set; } = TraceLevel.Verbose;

        /// <summary>
        /// Gates console output separately from LogLevel. It defaults to Info, so LogDebug calls
        /// print nothing until it is set to Verbose.
        /// </summary>
        public TraceLevel ConsoleLevel { get; set; } = TraceLevel.Info;

        /// <summary>
        /// Both sinks are stored as given and used on every later call.
        /// </summary>
        public ConsoleLogger(ILogger logger, IConsoleWriter consoleWriter)
        {
            mLogger           =   logger;
            mConsoleWriter    =   consoleWriter;
        }

        /// <summary>
        /// The checks follow the TraceLevel order Off &lt; Error &lt; Warning &lt; Info &lt;
        /// Verbose: a kind of message is enabled when the level is at or above it. Debug needs
        /// exactly Verbose, and errors pass at every level except Off.
        /// </summary>
        public bool IsLogDebugEnabled()
        {
            return LogLevel == TraceLevel.Verbose;
        }

        public bool IsLogErrorEnabled()
        {
            return LogLevel != TraceLevel.Off;
        }

        public bool IsLogInformationEnabled()
        {
            return (LogLevel == TraceLevel.Verbose || LogLevel == TraceLevel.Info);
        }

        public bool IsLogWarningEnabled()
        {
            return (LogLevel == TraceLevel.Verbose || LogLevel == TraceLevel.Info || LogLevel == TraceLevel.Warning);
        }

        /// <summary>
        /// Applies the same tests as the Log checks, but to ConsoleLevel. With the default Info,
        /// information, warnings and errors print, and debug output does not.
        /// </summary>
        public bool IsConsoleInformationEnabled()
        {
            return (ConsoleLevel == TraceLevel.Verbose || ConsoleLevel == TraceLevel.Info);
        }

        public bool IsConsoleDebugEnabled()
        {
            return ConsoleLevel == TraceLevel.Verbose;
        }

        public bool IsConsoleWarningEnabled()
        {
            return (ConsoleLevel == TraceLevel.Verbose || ConsoleLevel == TraceLevel.Info || ConsoleLevel == TraceLevel.Warning);
        }

        public bool IsConsoleErrorEnabled()
        {
            return ConsoleLevel != TraceLevel.Off;
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational message to be written out.</param>
        public void LogInformation(string message)
        {
            // With an empty category, the logger gets an empty category and the console prints the
            // bare message with no padding column.
            LogInformation(string.Empty, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        public void LogInformation<T>(string message)
        {
            // Goes through the non-generic category overload with the type name as the category,
            // so the logger's generic LogInformation<T> is not called on this path. For a type
            // Foo, the console line starts with "Foo" padded to 20 characters.
            LogInformation(typeof(T).Name, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogInformation(string category, string message)
        {
            // The logger check and the console check are independent. For example, LogLevel Off
            // with ConsoleLevel Info still prints the line.
            if (IsLogInformationEnabled())
            {
                mLogger.LogInformation(category, message);
            }

            if (IsConsoleInformationEnabled())
            {
                // The category column is added only when there is a category. With category "Sync"
                // and message "Done", the line is "Sync", then 16 spaces, then "Done".
                string realMessage = string.IsNullOrEmpty(category) ? message : $"{category,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogInformation<T>(string category, string message)
        {
            if (IsLogInformationEnabled())
            {
                // The caller's category goes to the logger together with T. The console line
                // below, however, is prefixed with T's name, so the category argument never
                // appears on the console.
                mLogger.LogInformation<T>(category, message);
            }

            if (IsConsoleInformationEnabled())
            {
                string logCategory = typeof(T).Name;
                string realMessage = string.IsNullOrEmpty(logCategory) ? message : $"{logCategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="subcategory">The sub-category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogInformation(string category, string subcategory, string message)
        {
            if (IsLogInformationEnabled())
            {
                mLogger.LogInformation(category, subcategory, message);
            }

            if (IsConsoleInformationEnabled())
            {
                // The logger receives both category and subcategory, but the console column shows
                // only the subcategory. When the subcategory is empty, the bare message is printed
                // whatever the category is.
                string realMessage = string.IsNullOrEmpty(subcategory) ? message : $"{subcategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        public void LogWarning(string message)
        {
            LogWarning(string.Empty, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        public void LogWarning<T>(string message)
        {
            LogWarning(typeof(T).Name, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogWarning(string category, string message)
        {
            // Warnings pass at Warning, Info and Verbose; at Error or Off this sink drops them.
            if (IsLogWarningEnabled())
            {
                mLogger.LogWarning(category, message);
            }

            if (IsConsoleWarningEnabled())
            {
                string realMessage = string.IsNullOrEmpty(category) ? message : $"{category,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogWarning<T>(string category, string message)
        {
            if (IsLogWarningEnabled())
            {
                mLogger.LogWarning<T>(category, message);
            }

            if (IsConsoleWarningEnabled())
            {
                // As with information messages, the console prefix is T's name, and the category
                // argument reaches only the logger.
                string logCategory = typeof(T).Name;

                string realMessage = string.IsNullOrEmpty(logCategory) ? message : $"{logCategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        public void LogError(string message)
        {
            // Like the other single-argument overloads, this passes no category, so the console
            // shows the message alone.
            LogError(string.Empty, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        public void LogError<T>(string message)
        {
            LogError(typeof(T).Name, message);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        public void LogError(Exception exception, string message)
        {
            // Forwards to the category overload, which throws ArgumentNullException for a null
            // exception before either sink is written.
            LogError(string.Empty, exception, message);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        public void LogError<T>(Exception exception, string message)
        {
            LogError(typeof(T).Name, exception, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogError(string category, string message)
        {
            if (IsLogErrorEnabled())
            {
                mLogger.LogError(category, message);
            }

            if (IsConsoleErrorEnabled())
            {
                string realMessage = string.IsNullOrEmpty(category) ? message : $"{category,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="subcategory">The sub-category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogError(string category, string subcategory, string message)
        {
            if (IsLogErrorEnabled())
            {
                mLogger.LogError(category, subcategory, message);
            }

            if (IsConsoleErrorEnabled())
            {
                // The console column shows the subcategory; the category is passed only to the
                // logger.
                string realMessage = string.IsNullOrEmpty(subcategory) ? message : $"{subcategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        public void LogError(string category, Exception exception, string message)
        {
            // The check comes first, so a null exception fails the whole call and nothing is
            // logged or printed, even though exception.Message is read only on the console path.
            if (exception == null) throw new ArgumentNullException("exception");

            if (IsLogErrorEnabled())
            {
                mLogger.LogError(category, exception, message);
            }

            if (IsConsoleErrorEnabled())
            {
                // Only exception.Message is appended; the exception's type, inner exceptions and
                // stack trace go only to the logger. Example: category "Sync", message "Upload
                // failed." and exception message "Timeout" give "Sync" padded to 20, then "Upload
                // failed. Error: 'Timeout'".
                string realMessage = string.IsNullOrEmpty(category) ? message + " Error: '" + exception.Message + "'"
                : $"{category,MESSAGE_ALIGNMENT}{message} Error: '{exception.Message}'";
                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogError<T>(string category, string message)
        {
            if (IsLogErrorEnabled())
            {
                mLogger.LogError<T>(category, message);
            }

            if (IsConsoleErrorEnabled())
            {
                // The category argument is passed only to the logger; the console uses T's name.
                string logCategory     =   typeof(T).Name;

                string realMessage     =   string.IsNullOrEmpty(logCategory) ? message : $"{logCategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The error message.</param>
        public void LogError<T>(string category, Exception exception, string message)
        {
            // Same null guard as the non-generic overload: when it throws, both sinks are skipped.
            if (exception == null) throw new ArgumentNullException("exception");

            if (IsLogErrorEnabled())
            {
                mLogger.LogError<T>(category, exception, message);
            }

            if (IsConsoleErrorEnabled())
            {
                string logCategory     =   typeof(T).Name;

                // Builds the same line as the non-generic exception overload, with T's name in
                // place of the category.
                string realMessage = string.IsNullOrEmpty(logCategory) ? message + " Error: '" + exception.Message + "'"
                : $"{logCategory,MESSAGE_ALIGNMENT}{message} Error: '{exception.Message}'";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="message">The informational trace message.</param>
        public void LogDebug(string message)
        {
            LogDebug(string.Empty, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="message">The informational trace message.</param>
        public void LogDebug<T>(string message)
        {
            LogDebug(typeof(T).Name, message);
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogDebug(string category, string message)
        {
            // Debug output needs LogLevel Verbose to reach the logger and ConsoleLevel Verbose to
            // reach the console. With the defaults, only the logger receives it.
            if (IsLogDebugEnabled())
            {
                mLogger.LogDebug(category, message);
            }

            if (IsConsoleDebugEnabled())
            {
                string realMessage = string.IsNullOrEmpty(category) ? message : $"{category,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes the specified trace information.
        /// </summary>
        /// <typeparam name="T">The type to log information for.</typeparam>
        /// <param name="category">The category to log information for.</param>
        /// <param name="message">The informational trace message.</param>
        public void LogDebug<T>(string category, string message)
        {
            if (IsLogDebugEnabled())
            {
                mLogger.LogDebug<T>(category, message);
            }

            if (IsConsoleDebugEnabled())
            {
                // As with the other generic overloads, the category argument is not shown on the
                // console.
                string logCategory     =   typeof(T).Name;
                string realMessage     =   string.IsNullOrEmpty(logCategory) ? message : $"{logCategory,MESSAGE_ALIGNMENT}{message}";

                mConsoleWriter.WriteLine(realMessage);
            }
        }

        /// <summary>
        /// Writes straight to the console writer without checking either level. The blank line
        /// therefore appears even when ConsoleLevel is Off, and nothing goes to the logger.
        /// </summary>
        public void AddEmptyLine()
        {
            mConsoleWriter.WriteLine(string.Empty);
        }

        /// <summary>
        /// Like AddEmptyLine, this ignores both levels. The fixed row of dashes also raises the
        /// writer's LineWritten event.
        /// </summary>
        public void AddDividerLine()
        {
            mConsoleWriter.WriteLine("-------------------------------------");
        }
    }
}
