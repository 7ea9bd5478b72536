using System;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestCaseLoader), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
    public class TestCaseLoader : ITestCaseLoader
    {
        private readonly ITestDataHelper mTestDataHelper;
        private readonly ITestDataResourceHelper mTestDataResourceHelper;
        private readonly ITypeResolutionService mTypeResolutionService;

        public TestCaseLoader(ITestDataHelper testDataHelper, ITestDataResourceHelper testDataResourceHelper, ITypeResolutionService typeResolutionService)
        {
            mTestDataHelper = testDataHelper;
            mTestDataResourceHelper = testDataResourceHelper;
            mTypeResolutionService = typeResolutionService;
        }

        /// <summary>
        /// Gets the test case set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <returns>The automation test case set.</returns>
        public AutomationTestCaseSet GetTestCaseSet(ComponentIdentity automationId)
        {
            // Both a null identity and an empty identity are rejected with ArgumentNullException;
            // the same check opens every public method here.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // resourceManager may be null here. The null-conditional on the next line then makes
            // result null, and the method returns null instead of throwing.
            IResourceManager resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_CASE_RESOURCE_NAME, false);
            AutomationTestCaseSet result = resourceManager?.Get<AutomationTestCaseSet>(TestingConsts.TEST_CASE_RESOURCE_NAME);

            if (result == null)
            {
                return null;
            }

            // Unobfuscate sensitive data
            foreach (TestCase testCase in result.TestCases)
            {
                // An entry counts as sensitive when its TypeName resolves to SensitiveData or a
                // subtype. GetType with false does not throw on an unknown name and returns null,
                // and IsAssignableFrom(null) is false, so such an entry keeps its stored text.
                // Entries with a null ValueText are skipped. The entry Name is passed along with
                // the value.
                testCase.ParamTestDataEntries.Where(p => p.ValueText != null && typeof(SensitiveData).IsAssignableFrom(mTypeResolutionService.GetType(p.TypeName, false))).ForEach(p => { p.ValueText = mTestDataHelper.UnobfuscateValue(p.ValueText, p.Name); });
            }

            // Clone the result.
            return mTestDataHelper.Clone(result);
        }

        /// <summary>
        /// Updates the test case set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        /// <param name="testCaseSet">The test case set to update.</param>
        public void UpdateTestCaseSet(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (testCaseSet == null)
            {
                throw new ArgumentNullException(nameof(testCaseSet));
            }

            IResourceManager resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_CASE_RESOURCE_NAME, true);

            AutomationTestCaseSet clonedTestCaseSet = mTestDataHelper.Clone(testCaseSet);

            foreach (TestCase testCase in clonedTestCaseSet.TestCases)
            {
                // Sensitivity is checked on p.Type here, whereas the read path resolves p.TypeName
                // by name.
                testCase.ParamTestDataEntries.Where(p => p.ValueText != null && typeof(SensitiveData).IsAssignableFrom(p.Type)).ForEach(p => { p.ValueText = mTestDataHelper.ObfuscateValue(p.ValueText, p.Name); });
            }

            // The object is stored under the same resource name it is read from, and Save then
            // persists it. Without Save, the added object would not be persisted.
            resourceManager.AddObject(TestingConsts.TEST_CASE_RESOURCE_NAME, clonedTestCaseSet);
            resourceManager.Save();
        }

        /// <summary>
        /// Deletes the test case set.
        /// </summary>
        /// <param name="automationId">The automation id.</param>
        public void DeleteTestCaseSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            IResourceManager resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_CASE_RESOURCE_NAME, true);
            // Clear runs before DeleteResourceFile, so the manager holds no stale set once the
            // file is gone.
            resourceManager.Clear();
            mTestDataResourceHelper.DeleteResourceFile(automationId, TestingConsts.TEST_CASE_RESOURCE_NAME);
        }
    }
}
