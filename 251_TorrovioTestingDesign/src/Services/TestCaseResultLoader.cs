/*
 * Reads, writes and deletes the test result set of one automation, held in a resource that
 * ITestDataResourceHelper provides under TEST_RESULT_RESOURCE_NAME. Unlike the test case set, the
 * result set passes through with no cloning and no change to its values. Reads return null when no
 * resource manager is available, writes add and save, and deletes remove the resource file.
 */
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Testing.Models;
using System;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestCaseResultLoader), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
    public class TestCaseResultLoader : ITestCaseResultLoader
    {
        private readonly ITestDataResourceHelper mTestDataResourceHelper;

        public TestCaseResultLoader(ITestDataResourceHelper testDataResourceHelper)
        {
            mTestDataResourceHelper = testDataResourceHelper;
        }

        /// <summary>
        /// Gets the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <returns>The automation test result set.</returns>
        public AutomationTestResultSet GetAutomationTestResultSet(ComponentIdentity automationId)
        {
            // Null and empty identities both raise ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // With false as the third argument the manager may come back null; the
            // null-conditional then returns null, so callers must handle a missing result set.
            IResourceManager resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_RESULT_RESOURCE_NAME, false);
            return resourceManager?.Get<AutomationTestResultSet>(TestingConsts.TEST_RESULT_RESOURCE_NAME);
        }

        /// <summary>
        /// Updates the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testResultSet">The test result set to update.</param>
        public void UpdateAutomationTestResultSet(ComponentIdentity automationId, AutomationTestResultSet testResultSet)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Passing null is rejected here rather than being stored as an empty entry.
            if (testResultSet == null)
            {
                throw new ArgumentNullException(nameof(testResultSet));
            }
            IResourceManager resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_RESULT_RESOURCE_NAME, true);
            // The set is handed to the resource manager as given, not cloned. Save must follow
            // AddObject for the change to be persisted.
            resourceManager.AddObject(TestingConsts.TEST_RESULT_RESOURCE_NAME, testResultSet);
            resourceManager.Save();
        }

        /// <summary>
        /// Deletes the automation test result set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        public void DeleteAutomationTestResultSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }
            // Only the resource file is deleted; no resource manager is fetched or cleared in this
            // method.
            mTestDataResourceHelper.DeleteResourceFile(automationId, TestingConsts.TEST_RESULT_RESOURCE_NAME);
        }
    }
}
