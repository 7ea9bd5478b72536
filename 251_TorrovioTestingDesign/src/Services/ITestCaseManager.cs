using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Models;
using System.Collections.Generic;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to manage test cases.
    /// </summary>
    public interface ITestCaseManager
    {
        /// <summary>
        /// Instructs to update the test case setup info for a given automation.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="setupAutomationId">Setup automation id. Use ComponentIdentity.Empty to remove already set setup automation.</param>
        /// <param name="teardownAutomationId">Teardown automation id. Use ComponentIdentity.Empty to remove already set teardown automation.</param>
        void UpdateTestCaseSetupInfo(ComponentIdentity automationId, ComponentIdentity setupAutomationId, ComponentIdentity teardownAutomationId);

        /// <summary>
        /// Instructs to save a given test case for an automation.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testCase">The test case to save.</param>
        bool SaveTestCase(ComponentIdentity automationId, TestCase testCase);

        /// <summary>
        /// Instructs to save the given test automation and its test cases.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testCaseSet">The test cases to save.</param>
        void SaveAutomation(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet);

        /// <summary>
        /// Instructs to remove the test case associated with the given automation.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testCaseId">The test case id.</param>
        void RemoveTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId);

        /// <summary>
        /// Gets the test cases for given automation.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <returns>A test cases.</returns>
        AutomationTestCaseSet GetTestCaseSet(ComponentIdentity automationId);

        /// <summary>
        /// Gets the test case.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testCaseId">The test case id.</param>
        /// <returns>A test case.</returns>
        TestCase GetTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId);

        /// <summary>
        /// Updates the test case status.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <param name="executionStatus">The execution status.</param>
        void UpdateTestCaseStatus(ComponentIdentity automationId, ComponentIdentity testCaseId, ExecutionStatus executionStatus);

        /// <summary>
        /// Save the collection of test cases along with automation id,name and path.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCases">Collection of test cases</param>
        /// <returns>
        /// <c>true</c> if saved else <c>false</c>
        /// </returns>
        bool SaveTestCaseSet(ComponentIdentity automationId, IEnumerable<TestCase> testCases);

        /// <summary>
        /// Updates Signature for TestCaseSet
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testCaseSet">The test case set.</param>
        void UpdateSignature(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet);
    }
}
