using Torrovio.Testing.Models;
using RaltaRix.Design;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods for loading and saving test case run results.
    /// </summary>
    public interface ITestCaseResultLoader
    {
        /// <summary>
        /// Gets the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <returns>The test case run results for the given automation.</returns>
        AutomationTestResultSet GetAutomationTestResultSet(ComponentIdentity automationId);

        /// <summary>
        /// Updates the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="testResultSet">The test run result set.</param>
        void UpdateAutomationTestResultSet(ComponentIdentity automationId, AutomationTestResultSet testResultSet);

        /// <summary>
        /// Deletes the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        void DeleteAutomationTestResultSet(ComponentIdentity automationId);
    }
}
