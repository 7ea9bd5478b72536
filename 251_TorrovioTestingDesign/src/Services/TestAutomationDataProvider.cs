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
			if (!(entryPoint == null))
			{
				object[] array = new object[entryPoint.GetParameters().Length];
				global::System.Collections.Generic.IEnumerable<ParamTestData> enumerable = mTestDataFactory.CreateTestData(automationId, array, null, out var _, entryPoint);
				((RangeObservableCollection<ParamTestData>)Model.InputParameters).AddRange(enumerable.Where((ParamTestData td) => td.IsIn));
				((RangeObservableCollection<ParamTestData>)Model.OutputParameters).AddRange(enumerable.Where((ParamTestData td) => !td.IsIn));
			}
		}
	}
}
