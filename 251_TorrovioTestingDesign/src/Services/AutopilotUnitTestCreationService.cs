/*
 * Turns a JSON set of test cases into unit test items under one automation. The JSON is
 * deserialized and narrowed to the selected names. Names that already exist are skipped, and each
 * remaining case is built through CreateTestCase. Every result is reported on the autopilot
 * controller, chained onto the first response it creates, while a progress indicator runs and is
 * always cleared at the end. If at least one case is created, a summary, opening the unit tests,
 * selecting the first new test case and saving the active designer are scheduled on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(IAutopilotUnitTestCreationService), ServiceType.Transient, SupportedContainers.Designer | SupportedContainers.Studio)]
    public class AutopilotUnitTestCreationService : IAutopilotUnitTestCreationService
    {
        private readonly ITestExplorerService mTestExplorerService;
        private readonly ITestExplorerItemCreator mTestExplorerItemCreator;
        private readonly ITestExplorerIndexService mTestExplorerIndexService;
        private readonly ISerializerService mSerializerService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly ITestDataHelper mTestDataHelper;
        private readonly IAutopilotController mAutopilotController;
        private readonly IWorkspaceUnitTestsService mWorkspaceUnitTestsService;
        private readonly IDesignerIndexService mDesignerIndexService;
        protected internal const string FAILED_TO_GENERATE_UNIT_TESTS = "Failed to generate unit tests.";
        protected internal const string UNIT_TEST_ALREADY_EXISTS_FORMAT = "Unit test named '{0}' generation was skipped because a unit test with the same name already exists.";
        protected internal const string GENERATING_UNIT_TESTS_PROGRESS_FORMAT = "Generating unit tests {0} of {1}";
        protected internal const string UNIT_TEST_GENERATED_FORMAT = "Unit test named '{0}' generated successfully.";
        protected internal const string FAILED_TO_GENERATE_UNIT_TEST_FORMAT = "Failed to generate unit test '{0}'.";
        /// <summary>
        /// {0} is the success count and {1} is "test" or "tests", so three successes give "3 Unit
        /// tests generated successfully."
        /// </summary>
        protected internal const string ALL_UNIT_TESTS_GENERATED_FORMAT = "{0} Unit {1} generated successfully.";
        /// <summary>
        /// {0} appears twice for the plural word, so 1 success out of 3 gives "Unit test generation
        /// complete. 1 of 3 Unit test generated successfully."
        /// </summary>
        protected internal const string PARTIAL_UNIT_TESTS_GENERATED_FORMAT = "Unit {0} generation complete. {1} of {2} Unit {0} generated successfully.";

        public AutopilotUnitTestCreationService(ITestExplorerService testExplorerService, ITestExplorerIndexService testExplorerIndexService, 
            ITestExplorerItemCreator testExplorerItemCreator, ISerializerService serializerService, IUIThreadInvoker uiThreadInvoker, 
            ITestDataHelper testDataHelper, IAutopilotController autopilotController, IWorkspaceUnitTestsService workspaceUnitTestsService,
            IDesignerIndexService designerIndexService)
        {
            mTestExplorerService = testExplorerService;
            mTestExplorerItemCreator = testExplorerItemCreator;
            mTestExplorerIndexService = testExplorerIndexService;
            mSerializerService = serializerService;
            mUiThreadInvoker = uiThreadInvoker;
            mTestDataHelper = testDataHelper;
            mAutopilotController = autopilotController;
            mWorkspaceUnitTestsService = workspaceUnitTestsService;
            mDesignerIndexService = designerIndexService;
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty identity, blank JSON or a null name list. An
        /// empty name list is accepted: total is then zero, nothing is created and no summary is
        /// scheduled.
        /// </summary>
        public void CreateTestCases(ComponentIdentity automationId, string testCasesJson, IEnumerable<string> testCaseNames, CancellationToken cancellationToken)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (string.IsNullOrWhiteSpace(testCasesJson))
            {
                throw new ArgumentNullException(nameof(testCasesJson));
            }

            if (testCaseNames == null)
            {
                throw new ArgumentNullException(nameof(testCaseNames));
            }

            AutomationTestCaseSet testCaseSet = mSerializerService.Deserialize<AutomationTestCaseSet>(testCasesJson);
            // The null-conditionals cover a deserializer result of null and a set without
            // TestCases. Both cases, and an empty list, report a single failure and return without
            // throwing.
            List<TestCase> testCases = testCaseSet?.TestCases?.ToList();
            if (testCases == null || !testCases.Any())
            {
                mAutopilotController.AddResponse(FAILED_TO_GENERATE_UNIT_TESTS);
                return;
            }

            // Matching ignores case, so a selected "Login" picks a case named "login". Selected
            // names that are not in the JSON are dropped without any message.
            HashSet<string> selectedTestCaseNames = new HashSet<string>(testCaseNames, StringComparer.OrdinalIgnoreCase);
            List<TestCase> testCasesToGenerate = testCases.Where(tc => selectedTestCaseNames.Contains(tc.TestCaseName)).ToList();
            int total = testCasesToGenerate.Count;
            int successCount = 0;
            ComponentIdentity testCaseIdToSelect = null;
            // The first AddResponse returns a handle, and every later message is appended to it,
            // so all per-case lines and the summary share one response.
            AutopilotResponse responseTracker = null;
            
            try
            {
                for (int i = 0; i < total; i++)
                {
                    // Returning here still runs the finally that clears the indicator. The summary
                    // block after it is skipped, even for cases already created.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    TestCase testCase = testCasesToGenerate[i];
                    
                    // Skipped cases still count in total, so the summary becomes partial. For
                    // example, 3 selected with 1 existing and 2 created gives "2 of 3".
                    if (mTestExplorerItemCreator.TestCaseExists(automationId, testCase.TestCaseName))
                    {
                        string existsResponse = string.Format(UNIT_TEST_ALREADY_EXISTS_FORMAT, testCase.TestCaseName);
                        if (responseTracker == null)
                        {
                            responseTracker = mAutopilotController.AddResponse(existsResponse);
                        }
                        else
                        {
                            mAutopilotController.AddResponse(responseTracker, existsResponse);
                        }
                        
                        continue;
                    }

                    // The progress number is the 1-based position in the filtered list, so skipped
                    // cases leave gaps in the shown numbers.
                    mAutopilotController.ShowIndicator(string.Format(GENERATING_UNIT_TESTS_PROGRESS_FORMAT, i + 1, total));

                    var testCaseId = CreateTestCase(automationId, testCase);
                    string response;
                    if (!ComponentIdentity.IsNullOrEmpty(testCaseId))
                    {
                        successCount++;
                        // Only the first created test case is kept for selection later.
                        testCaseIdToSelect ??= testCaseId;
                        response = string.Format(UNIT_TEST_GENERATED_FORMAT, testCase.TestCaseName);
                    }
                    else
                    {
                        response = string.Format(FAILED_TO_GENERATE_UNIT_TEST_FORMAT, testCase.TestCaseName);
                    }
                    
                    if (responseTracker == null)
                    {
                        responseTracker = mAutopilotController.AddResponse(response);
                    }
                    else
                    {
                        mAutopilotController.AddResponse(responseTracker, response);
                    }
                }
            }
            finally
            {
                // Clears the indicator on every exit from the loop: completion, cancellation, or
                // an exception thrown by CreateTestCase.
                mAutopilotController.ClearIndicator();
            }

            if (successCount > 0)
            {
                // The closure runs later on the UI thread. responseTracker is non-null here,
                // because every success also added a response.
                int finalSuccessCount = successCount;
                ComponentIdentity finalTestCaseIdToSelect = testCaseIdToSelect;
                var finalResponseId = responseTracker; 
                mUiThreadInvoker.ScheduleInvoke(() =>
                {
                    // Full success uses the short message. Any skip or failure uses the partial
                    // message with successCount of total.
                    string finalResponse = (finalSuccessCount == total) 
                    ? string.Format(ALL_UNIT_TESTS_GENERATED_FORMAT, finalSuccessCount, finalSuccessCount == 1 ? "test" : "tests") 
                    : string.Format(PARTIAL_UNIT_TESTS_GENERATED_FORMAT, finalSuccessCount == 1 ? "test" : "tests", finalSuccessCount, total);
                    // The leading newline separates the summary from the per-case lines in the
                    // same response.
                    mAutopilotController.AddResponse(finalResponseId, "\n" + finalResponse);
            
                    mWorkspaceUnitTestsService.OpenUnitTests();
                    if (finalTestCaseIdToSelect != null)
                    {
                        mTestExplorerIndexService.NotifySelectionChanged(finalTestCaseIdToSelect);
                    }
                    
                    var designer = mDesignerIndexService.GetActiveDesigner();
                    var designerInstanceId = designer?.Id;
                    // The save happens only when an active designer exists and has a non-blank Id.
                    if (!string.IsNullOrWhiteSpace(designerInstanceId))
                    {
                        mDesignerIndexService.SaveDesigner(designerInstanceId);
                    }
                });
            }
        }

        /// <summary>
        /// Returns null when testCase is null or when the automation id does not resolve to an
        /// AutomationItemModel. Otherwise it stamps the passed object in place with a new identity,
        /// the owning automation, batch inclusion and NewlyGenerated status, and returns that new
        /// identity.
        /// </summary>
        private ComponentIdentity CreateTestCase(ComponentIdentity automationId, TestCase testCase)
        {
            if (testCase == null)
            {
                return null;
            }
            TestExplorerItemModel itemModel = mTestExplorerService.GetItem(automationId);
            AutomationItemModel automationModel = itemModel as AutomationItemModel;
            if (automationModel == null)
            {
                return null;
            }

            testCase.TestCaseId = ComponentIdentity.Generate("TestCase");
            testCase.AutomationId = automationId;
            testCase.IncludeInBatchExecution = true;
            testCase.AIGenerationStatus = AIGenerated.NewlyGenerated;

            // Values are resolved on the same object before it is handed to the explorer.
            mTestDataHelper.ResolveValues(testCase);
            // The add goes through the UI-thread invoker. The index notification then follows on
            // the calling thread.
            mUiThreadInvoker.Invoke(() => mTestExplorerService.AddTestCaseItem(automationModel, testCase, true));
            mTestExplorerIndexService.NotifyTestCaseAdded(automationId, testCase);

            return testCase.TestCaseId;
        }
    }
}
