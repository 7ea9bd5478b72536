/*
 * Contract for mapping between trace level strings and LogLevel values, in both directions.
 */
namespace Torrovio.Shared
{
    public interface ILoggerLogLevelConverter
    {
        LogLevel GetLogLevelFromTraceLevel(string traceLevel);
        string GetTraceLevelFromLogLevel(LogLevel logLevel);
    }
}
