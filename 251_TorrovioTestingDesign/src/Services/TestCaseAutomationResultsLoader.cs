/*
 * Keeps each test case's LastRunAutomationResults in step with test runs. The constructor
 * subscribes to the runtime service, so a run start clears the previous results and a run
 * completion loads the new ones. Load turns an AutomationResult into a name-to-value dictionary
 * holding output parameter values, a Result entry, and either the exception type or the exit
 * point.
 */
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.Testing.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
namespace Torrovio.Testing.Design.Services
{
	
	[Service(typeof(ITestCaseAutomationResultsLoader), ServiceType.Parallel, SupportedContainers.Studio)]
	public class TestCaseAutomationResultsLoader : ITestCaseAutomationResultsLoader
	{
		private readonly ITestExplorerService mTestExplorerService;
		private readonly ITestDataHelper mTestDataHelper;
		private readonly ITestExplorerRuntimeService mTestExplorerRuntimeService;

		public TestCaseAutomationResultsLoader(ITestExplorerService testExplorerService, ITestDataHelper testDataHelper, ITestExplorerRuntimeService testExplorerRuntimeService)
		{
			mTestExplorerService = testExplorerService;
			mTestDataHelper = testDataHelper;
			mTestExplorerRuntimeService = testExplorerRuntimeService;
			mTestExplorerRuntimeService.TestCaseRunStarted += TestExplorerRuntimeService_TestCaseRunStarted;
			mTestExplorerRuntimeService.TestCaseRunCompleted += TestExplorerRuntimeService_TestCaseRunCompleted;
		}

		public void Load(ComponentIdentity testCaseId, AutomationResult automationResult)
		{
			if (ComponentIdentity.IsNullOrEmpty(testCaseId))
			{
				throw new ArgumentNullException("testCaseId");
			}
			Testing.Models.TestCase testCase = mTestExplorerService.GetTestCase(testCaseId);
			if (testCase != null && automationResult != null)
			{
				// A fresh dictionary is created on every load, so keys from earlier runs never
				// carry over.
				testCase.LastRunAutomationResults = new Dictionary<string, object>();
				testCase.ParamTestDataEntries.Where((ParamTestData param) => !param.IsIn).ForEach(delegate(ParamTestData param)
				{
					// An output value is copied only when its name is not yet present and its
					// Position indexes into ParameterValues. With three values, positions 0 to 2
					// are copied (3 - 1 >= 2) and position 3 is skipped.
					if (!testCase.LastRunAutomationResults.Keys.Contains(param.Name) && automationResult.ParameterValues != null && automationResult.ParameterValues.Count() - 1 >= param.Position)
					{
						testCase.LastRunAutomationResults.Add(param.Name, automationResult.ParameterValues[param.Position]);
					}
				});
				testCase.LastRunAutomationResults.Add("Result", automationResult.Result);
				if (automationResult.ThrewException)
				{
					// Records the full type name of the inner exception obtained from the helper,
					// not the exception object itself.
					testCase.LastRunAutomationResults.Add("Automation exception", mTestDataHelper.GetAutomationInnerException(automationResult.ExceptionThrown).GetType().FullName);
				}
				else
				{
					testCase.LastRunAutomationResults.Add("Exit point", automationResult.ExitPointExecuted);
				}
			}
		}

		public void Clear(Testing.Models.TestCase testCase)
		{
			if (testCase == null)
			{
				throw new ArgumentNullException("testCase");
			}
			testCase.LastRunAutomationResults?.Clear();
		}

		private void TestExplorerRuntimeService_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
		{
			Load(e.TestCaseRun.TestCaseId, e.TestCaseRun.AutomationResult);
		}

		private void TestExplorerRuntimeService_TestCaseRunStarted(object sender, TestCaseEventArgs e)
		{
			Clear(e.TestCase);
		}
	}
}
