/*
 * Project-level test run that adds the project path, the test environment and per-automation
 * results to the inherited group counts.
 */
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    public class ProjectTestRun : TestRunGroup
    {
        public string ProjectPath { get; set; }
        public TestEnvironment TestEnvironment { get; set; }
        public List<AutomationTestRun> AutomationTestResults { get; } = new List<AutomationTestRun>();
    }
}
