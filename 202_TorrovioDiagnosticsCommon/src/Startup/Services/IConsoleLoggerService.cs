namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Defines methods for logging to the console.
/// </summary>
public interface IConsoleLoggerService
{
    /// <summary>
    /// Writes the specified informational message to the console.
    /// </summary>
    /// <param name="message">The informational message to write.</param>
    void Info(string message);

    /// <summary>
    /// Writes the specified warning message to the console.
    /// </summary>
    /// <param name="message">The warning message to write.</param>
    void Warn(string message);

    /// <summary>
    /// Writes the specified error message and optional exception to the console.
    /// </summary>
    /// <param name="message">The error message to write.</param>
    /// <param name="ex">The optional exception to write.</param>
    void Error(string message, Exception? ex = null);

    /// <summary>
    /// Writes an empty line to the console.
    /// </summary>
    void WriteEmptyLine();
}
