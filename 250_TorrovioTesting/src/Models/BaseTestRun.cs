using System;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// When a run started and how long it took.
    /// </summary>
    public abstract class BaseTestRun
    {
        public DateTime StartTime { get; set; }
        public TimeSpan ExecutionTime { get; set; }
    }
}
