

namespace Torrovio.Core.Services
{
    public interface ILogParser
    {
        IEnumerable<LogLineModel> ParseLog(string logFileName, TraceLevel logLevel, out string header);
    }
}
