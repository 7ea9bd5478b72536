using Torrovio.Testing.Models;
using RaltaRix.Design;
using System;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods that are used to manipulating the test results.
    /// </summary>
    public interface ITestCaseResultManager
    {
        /// <summary>
        /// Gets the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <returns>The test result set.</returns>
        AutomationTestResultSet GetAutomationTestResultSet(ComponentIdentity automationId);

        /// <summary>
        /// get test case result set for given automation id and test case id
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <returns>The result set.</returns>
        TestCaseResultSet GetTestCaseResultSet(ComponentIdentity automationId, ComponentIdentity testCaseId);

        /// <summary>
        /// delete test case result set for given automation id and test case id
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        void DeleteTestCaseResultSet(ComponentIdentity automationId, ComponentIdentity testCaseId);

        /// <summary>
        /// Adds the test case result set for given automation id and test case id
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <param name="testCaseResult">The test case result.</param>
        bool AddTestCaseResult(ComponentIdentity automationId, ComponentIdentity testCaseId, TestCaseRun testCaseResult);

        /// <summary>
        /// update test case modified time for given automation id and test case id
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <param name="testCaseResult">The test case result.</param>
        bool UpdateTestCaseModifiedTime(ComponentIdentity automationId, ComponentIdentity testCaseId, TestCaseRun testCaseResult);

        /// <summary>
        /// update automation modified time for given automation id and test case id
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="automationModifiedTime">The automation modified time.</param>
        bool UpdateAutomationModifiedTime(ComponentIdentity automationId, DateTime automationModifiedTime);
    }
}
