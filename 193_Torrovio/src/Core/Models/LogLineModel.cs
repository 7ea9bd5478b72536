/*
 * Holds one parsed log line: its line number, its level as TraceLevel and as text, timestamp,
 * thread details, category, service name and message.
 */
namespace Torrovio.Core.Models
{
    using System;
    using System.Diagnostics;

    public class LogLineModel
    {
        public int LineNumber { get; set; }
        public TraceLevel LogLevel { get; set; }
        public string LogLevelText { get; set; }
        public DateTime TimeStamp { get; set; }
        public int ThreadId { get; set; }
        public string ThreadModel { get; set; }
        public string Category { get; set; }
        public string ServiceName { get; set; }
        public string Message { get; set; }
    }
}
