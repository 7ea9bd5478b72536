/*
 * Translates between numeric trace-level strings and LogLevel values in both directions. The
 * strings "0" to "4" map to Off, Error, Warn, Info and Debug. Anything else, including null or
 * "debug", becomes All, which maps back to "5".
 */
namespace Torrovio.Shared.Logger
{
    public class FileLoggerLogLevelConverter : ILoggerLogLevelConverter
    {
        public LogLevel GetLogLevelFromTraceLevel(string traceLevel)
        {
            switch (traceLevel)
            {
                case "0":
                    return LogLevel.Off;
                case "1":
                    return LogLevel.Error;
                case "2":
                    return LogLevel.Warn;
                case "3":
                    return LogLevel.Info;
                case "4":
                    return LogLevel.Debug;
                default:
                    return LogLevel.All;
            }
        }

        public string GetTraceLevelFromLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Off:
                    return "0";
                case LogLevel.Error:
                    return "1";
                case LogLevel.Warn:
                    return "2";
                case LogLevel.Info:
                    return "3";
                case LogLevel.Debug:
                    return "4";
                default:
                    // All and any other unlisted level come out as "5", so an unknown input such
                    // as "7" turns into All and then into "5".
                    return "5";
            }
        }
    }
}
