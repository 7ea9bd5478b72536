using System;
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// A project test run in the form of the legacy test runs: one result a test automation.
    /// </summary>
    public class LegacyTestSuiteRun
    {
        public string ProjectPath { get; set; }
        public TestEnvironment TestEnvironment { get; set; }
        public bool Success { get; set; }
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
        public int DidNotFinishCount { get; set; }
        public int KnownIssueCount { get; set; }
        public int ExceptionCount { get; set; }
        public int TotalTests { get; set; }
        public TimeSpan TotalTime { get; set; }
        public List<LegacyTestCaseResult> TestCaseResults { get; } = new List<LegacyTestCaseResult>();
    }
}
