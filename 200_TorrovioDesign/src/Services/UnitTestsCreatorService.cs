using System;
using System.Linq;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Design.Services;

/// <summary>
/// Adds a unit test (a test case of the test explorer) to an automation; made from a run's result, its inputs are the
/// run's parameter values and its outcome conditions expect what the run gave back.
/// </summary>
[Service(typeof(IUnitTestsCreatorService), ServiceType.Singleton, SupportedContainers.Studio)]
public class UnitTestsCreatorService : IUnitTestsCreatorService
{
    protected internal const string DEFAULT_BASE_NAME = "Testcase";
    protected internal const string TESTCASE_ALREADY_EXISTS_FORMAT = "Test case name '{0}' already exists.";
    protected internal const string AUTOMATION_NOT_IN_TEST_EXPLORER = "The automation is not in the test explorer.";

    private readonly ITestExplorerService mTestExplorerService;
    private readonly ITestExplorerItemCreator mTestExplorerItemCreator;
    private readonly ITestExplorerIndexService mTestExplorerIndexService;
    private readonly ITestDataFactory mTestDataFactory;
    private readonly IWorkspaceUnitTestsService mWorkspaceUnitTestsService;
    private readonly IMessageService mMessageService;
    private readonly IUIThreadInvoker mUIThreadInvoker;

    public UnitTestsCreatorService(ITestExplorerService testExplorerService, ITestExplorerItemCreator testExplorerItemCreator,
        ITestExplorerIndexService testExplorerIndexService, ITestDataFactory testDataFactory,
        IWorkspaceUnitTestsService workspaceUnitTestsService, IMessageService messageService, IUIThreadInvoker uiThreadInvoker)
    {
        mTestExplorerService = testExplorerService;
        mTestExplorerItemCreator = testExplorerItemCreator;
        mTestExplorerIndexService = testExplorerIndexService;
        mTestDataFactory = testDataFactory;
        mWorkspaceUnitTestsService = workspaceUnitTestsService;
        mMessageService = messageService;
        mUIThreadInvoker = uiThreadInvoker;
    }

    public bool CreateUnitTest(ComponentIdentity automationId, string testCaseName)
    {
        return CreateUnitTest(automationId, testCaseName, null);
    }

    public bool CreateUnitTest(ComponentIdentity automationId, string testCaseName, AutomationResult automationResult)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        // A blank name takes the first free default: Testcase1, Testcase2, ...
        var name = testCaseName;
        for (int i = 1; string.IsNullOrWhiteSpace(name); i++)
        {
            var candidate = DEFAULT_BASE_NAME + i;
            if (!mTestExplorerItemCreator.TestCaseExists(automationId, candidate))
            {
                name = candidate;
            }
        }

        if (mTestExplorerItemCreator.TestCaseExists(automationId, name))
        {
            mMessageService.ShowError(string.Format(TESTCASE_ALREADY_EXISTS_FORMAT, name));
            return false;
        }

        if (mTestExplorerService.GetItem(automationId) is not AutomationItemModel automationModel)
        {
            mMessageService.ShowError(AUTOMATION_NOT_IN_TEST_EXPLORER);
            return false;
        }

        var testCase = new TestCase
        {
            TestCaseId = ComponentIdentity.Generate("TestCase"),
            TestCaseName = name,
            AutomationId = automationId,
            IncludeInBatchExecution = true
        };

        if (automationResult != null)
        {
            var parameters = mTestDataFactory.CreateTestData(automationId, automationResult.ParameterValues ?? new object[0],
                automationResult.Result, out var returnTestData, automationResult.ThrewException).ToList();
            testCase.ParamTestDataEntries.AddRange(parameters);
            testCase.ReturnTestData = returnTestData;
            testCase.OutcomeConditions.AddRange(mTestDataFactory.CreateOutcomeConditions(automationResult,
                parameters.Where(p => !p.IsIn), returnTestData));
        }

        mUIThreadInvoker.Invoke(() => mTestExplorerService.AddTestCaseItem(automationModel, testCase));
        mTestExplorerIndexService.NotifyTestCaseAdded(automationId, testCase);
        mWorkspaceUnitTestsService.OpenUnitTests();
        mTestExplorerIndexService.NotifySelectionChanged(testCase.TestCaseId);
        return true;
    }
}
