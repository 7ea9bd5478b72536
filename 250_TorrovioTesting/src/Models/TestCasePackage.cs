/*
 * Bundles the automation test case sets to run for one project id, together with a
 * SuppressProjectStarted flag.
 */
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    public class TestCasePackage
    {
        public string ProjectId { get; set; }
        public bool SuppressProjectStarted { get; set; }
        public List<AutomationTestCaseSet> AutomationTestCases { get; } = new List<AutomationTestCaseSet>();
    }
}
