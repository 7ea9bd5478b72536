

namespace Torrovio.Core.Services
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Torrovio.Core.Models;

    public interface ILogParser
    {
        IEnumerable<LogLineModel> ParseLog(string logFileName, TraceLevel logLevel, out string header);
    }
}
