/*
 * Builds a TestAutomationDataModel that lists the inputs and outputs of an automation's entry
 * point. Each Initialize call replaces Model. It asks ITestAutomationInformationService for the
 * entry-point method, has ITestDataFactory produce test data for it, and splits that data by IsIn
 * into input and output lists. Model is null until Initialize has run.
 */
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Collections;
using System;
using System.Linq;
namespace Torrovio.Testing.Design.Services
{
	
	[Service(typeof(ITestAutomationDataProvider), ServiceType.Parallel, SupportedContainers.Studio)]
	public class TestAutomationDataProvider : ITestAutomationDataProvider
	{
		private readonly ITestAutomationInformationService mTestAutomationInformationService;
		private readonly ITestDataFactory mTestDataFactory;

		public Models.TestAutomationDataModel Model
		{
			get;
			private set;
		}

		public TestAutomationDataProvider(ITestAutomationInformationService testAutomationInformationService, ITestDataFactory testDataFactory)
		{
			mTestAutomationInformationService = testAutomationInformationService;
			mTestDataFactory = testDataFactory;
		}

		public void Initialize(global::RaltaRix.Design.ComponentIdentity automationId)
		{
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException("automationId");
			}
			Model = new Models.TestAutomationDataModel(automationId);
			global::System.Reflection.MethodInfo entryPoint = mTestAutomationInformationService.GetEntryPoint(automationId);
			// With no entry point, the new model is kept but nothing is added to its parameter
			// lists.
			if (!(entryPoint == null))
			{
				// One slot per entry-point parameter, all left null, so a method with three
				// parameters is passed an array of three nulls.
				object[] parameterValues = new object[entryPoint.GetParameters().Length];
				global::System.Collections.Generic.IEnumerable<ParamTestData> testData = mTestDataFactory.CreateTestData(automationId, parameterValues, null, out var _, entryPoint);
				Model.InputParameters.AddRange(testData.Where((ParamTestData td) => td.IsIn));
				Model.OutputParameters.AddRange(testData.Where((ParamTestData td) => !td.IsIn));
			}
		}
	}
}
