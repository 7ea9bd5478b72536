using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    public class AutomationTestCaseSet
    {
        public ComponentIdentity AutomationId { get; set; }
        public MethodPrototypeSlim Signature { get; set; }
        public ComponentIdentity SetupAutomationId { get; set; }
        public ComponentIdentity CleanupAutomationId { get; set; }
        public ComponentIdentity TestCaseSetupAutomationId { get; set; }
        public ComponentIdentity TestCaseCleanupAutomationId { get; set; }
        public List<TestCase> TestCases { get; } = new List<TestCase>();
    }
}
