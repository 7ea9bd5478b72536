/*
 * File logging contract in which each level method takes a LogCategories value defaulting to
 * Default and a logToConsole flag defaulting to false. The last two methods have the signatures of
 * WPF dispatcher and AppDomain unhandled-exception handlers.
 */
using System.Windows.Threading;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Singleton logger service based on log4netUtility utility.
/// </summary>
public interface IFileLoggerService
{
    void Info(string message, LogCategories category = LogCategories.Default, bool logToConsole = false);
    void Warn(string message, LogCategories category = LogCategories.Default, bool logToConsole = false);
    void Error(string message, Exception? exception = null, LogCategories category = LogCategories.Default, bool logToConsole = false);
    /// <summary>
    /// Error(ex) binds here, because an Exception argument cannot convert to the string first
    /// parameter of the other overload.
    /// </summary>
    void Error(Exception ex, LogCategories category = LogCategories.Default, bool logToConsole = false);
    void Debug(string message, LogCategories category = LogCategories.Default, bool logToConsole = false);
    void FatalException(Exception ex);
    void FatalError(string msg);
    void ApplicationUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e);
    void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e);
}
