/*
 * Writes a message under a category at a TraceLevel; the four shorter methods fix the level to
 * verbose, info, warning or error.
 */
using System.Diagnostics;

namespace Torrovio.Controls.Services;

public interface ILogService
{
    void Log(string message, string category, TraceLevel traceLevel);

    void LogVerbose(string message, string category);

    void LogInfo(string message, string category);

    void LogWarning(string message, string category);

    void LogError(string message, string category);
}
