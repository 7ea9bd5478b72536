/*
 * Collects a project's automation test case sets and legacy automation identities; both lists
 * start empty and are filled in place.
 */
using RaltaRix.Design;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Testing.Models
{
    public class ProjectTestInformation
    {
        public bool HasTests
        {
            // True if either list holds at least one entry.
            get { return AutomationTestCaseSets.Any() || LegacyTestAutomationIds.Any(); }
        }
        public List<AutomationTestCaseSet> AutomationTestCaseSets { get; } = new List<AutomationTestCaseSet>();
        public List<ComponentIdentity> LegacyTestAutomationIds { get; } = new List<ComponentIdentity>();
    }
}
