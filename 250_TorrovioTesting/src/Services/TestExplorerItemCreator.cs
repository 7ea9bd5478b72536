using System;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Design.UI.Windows;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Makes a new test case of an automation shown in the test explorer: its name is asked for in the add
    /// test case window, its parameter entries come from the automation's entry point, and it is added to the
    /// explorer unsaved, as the autopilot adds the test cases it generates.
    /// </summary>
    [Service(typeof(ITestExplorerItemCreator), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestExplorerItemCreator : ITestExplorerItemCreator
    {
        private readonly ITestExplorerService mTestExplorerService;
        private readonly ITestExplorerIndexService mTestExplorerIndexService;
        private readonly ITestAutomationInformationService mTestAutomationInformationService;
        private readonly ITestDataFactory mTestDataFactory;
        private readonly IDialogService mDialogService;

        public TestExplorerItemCreator(ITestExplorerService testExplorerService, ITestExplorerIndexService testExplorerIndexService,
            ITestAutomationInformationService testAutomationInformationService, ITestDataFactory testDataFactory, IDialogService dialogService)
        {
            mTestExplorerService = testExplorerService;
            mTestExplorerIndexService = testExplorerIndexService;
            mTestAutomationInformationService = testAutomationInformationService;
            mTestDataFactory = testDataFactory;
            mDialogService = dialogService;
        }

        /// <summary>
        /// Names are compared ignoring case, among the test cases the explorer holds (unsaved ones included).
        /// </summary>
        public bool TestCaseExists(ComponentIdentity automationId, string testCaseName)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (string.IsNullOrWhiteSpace(testCaseName))
            {
                throw new ArgumentNullException(nameof(testCaseName));
            }

            var testCaseSet = mTestExplorerService.GetTestCaseSet(automationId);
            return testCaseSet != null && testCaseSet.TestCases.Any(t => string.Equals(t.TestCaseName, testCaseName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null when the automation is not in the explorer, has no entry point, or the user cancels.
        /// </summary>
        public TestCase CreateTestCase(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (!(mTestExplorerService.GetItem(automationId) is AutomationItemModel automationModel))
            {
                return null;
            }

            var entryPoint = mTestAutomationInformationService.GetEntryPoint(automationId);
            if (entryPoint == null)
            {
                return null;
            }

            // The window's view model takes the automation and a suggested name (none: it picks the first free default).
            var name = mDialogService.ShowDialog<AddTestCaseWindow, string>(new object[] { automationId, null });
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var testCase = new TestCase
            {
                TestCaseId = ComponentIdentity.Generate("TestCase"),
                TestCaseName = name,
                AutomationId = automationId,
                IncludeInBatchExecution = true
            };
            var paramTestData = mTestDataFactory.CreateTestData(automationId, new object[entryPoint.GetParameters().Length], null, out var returnTestData, entryPoint);
            testCase.ParamTestDataEntries.AddRange(paramTestData);
            testCase.ReturnTestData = returnTestData;

            mTestExplorerService.AddTestCaseItem(automationModel, testCase);
            mTestExplorerIndexService.NotifyTestCaseAdded(automationId, testCase);
            return testCase;
        }
    }
}
