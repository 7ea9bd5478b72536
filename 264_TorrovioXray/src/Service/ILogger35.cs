/*
 * Declares the logger used inside the service: an initialization pair and, for each of five
 * levels, an enabled check and six logging overloads. The overloads vary along three axes: with or
 * without an exception, a category alone or a category with a subcategory, and a generic form with
 * a type argument.
 */
using System;
using System.Diagnostics.Tracing;

namespace Torrovio.Xray.Service
{
    internal interface ILogger35
    {
        /// <summary>
        /// Initialized and Initialize come as a pair, so a caller can check the state before
        /// initializing.
        /// </summary>
        bool Initialized { get; }
        void Initialize();

        /// <summary>
        /// Callers can test a level here before building a costly message, since the Log methods
        /// take the finished string.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInformationEnabled { get; }
        bool IsWarningEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsDiagnosticsEnabled { get; }

        void LogDebug(string category, string message);
        /// <summary>
        /// The type argument has no matching parameter. Elsewhere in this code, a logger of the
        /// same shape is called as LogError&lt;RuntimeFileContentBridgeService&gt;(category,
        /// message), which names the calling class.
        /// </summary>
        void LogDebug<T>(string category, string message);
        void LogDebug(string category, string subcategory, string message);

        /// <summary>
        /// Exception overloads place the exception after the category and any subcategory, and
        /// before the message.
        /// </summary>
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
    }
}
