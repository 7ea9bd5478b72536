using RaltaRix.Design;
using System;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The result of one legacy test automation.
    /// </summary>
    public class LegacyTestCaseResult
    {
        public ComponentIdentity AutomationId { get; set; }
        public string Name { get; set; }
        public bool Executed { get; set; }
        public TimeSpan ExecutionTime { get; set; }
        public bool KnownIssue { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public TestResult TestResult { get; set; }
    }
}
