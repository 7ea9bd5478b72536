/*
 * Groups the runs recorded for one test case under that test case's identity.
 */
using RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace Torrovio.Testing.Models
{
    public class TestCaseResultSet
    {
        public IList<TestCaseRun> TestCaseResults { get; } = new List<TestCaseRun>();
        public ComponentIdentity TestCaseId { get; set; }

        public TestCaseResultSet(ComponentIdentity testCaseId)
        {
            // Null or empty identities are rejected, so every result set is created with a usable
            // test case id; the results list starts empty.
            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
            {
                throw new ArgumentNullException("testCaseId");
            }

            this.TestCaseId = testCaseId;
        }
    }
}
