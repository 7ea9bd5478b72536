using RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The run results of the test cases of one automation, stored as one resource of the automation.
    /// </summary>
    public class AutomationTestResultSet
    {
        public ComponentIdentity AutomationId { get; set; }
        public IList<TestCaseResultSet> TestCaseResultSet { get; } = new List<TestCaseResultSet>();

        public AutomationTestResultSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            this.AutomationId = automationId;
        }
    }
}
