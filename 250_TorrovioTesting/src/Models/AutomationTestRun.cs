using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The runs of the test cases of one automation.
    /// </summary>
    public class AutomationTestRun : TestRunGroup
    {
        public ComponentIdentity AutomationId { get; set; }
        public string Name { get; set; }
        public List<TestCaseRun> TestCaseRuns { get; } = new List<TestCaseRun>();
    }
}
