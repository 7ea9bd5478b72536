using System;
using Newtonsoft.Json;
using RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The run of one test case (or of one legacy test automation).
    /// </summary>
    public class TestCaseRun : BaseTestRun
    {
        public ComponentIdentity AutomationId { get; set; }
        public ComponentIdentity TestCaseId { get; set; }
        public TestResult TestResult { get; set; }
        public string Message { get; set; }
        public bool Executed { get; set; }
        public bool KnownIssue { get; set; }
        public bool DebuggerAttached { get; set; }
        public DateTime TestCaseModifiedTime { get; set; }
        public DateTime AutomationModifiedTime { get; set; }
        [JsonIgnore]
        public AutomationResult AutomationResult { get; set; }
    }
}
