/*
 * Keeps stored automation test cases consistent with the automation they test. Initialize
 * subscribes to designer saves, member renames, environment changes and workspace close, and
 * Dispose removes those handlers. When an automation is saved, its entry point is compared with
 * the signature stored in its test-case set. On a difference, or after a recorded rename, every
 * test case is rebuilt: matching parameter data is kept, converted or recreated, outcome
 * conditions are rebound to the new fields, and old run results are cleared. Renames wait in a
 * per-automation map until a save consumes them or the workspace closes.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
namespace Torrovio.Testing.Design.Services
{
	[Service(typeof(ITestCaseChangeService), ServiceType.Serial, SupportedContainers.Studio)]
	public class TestCaseChangeService : ITestCaseChangeService, IDisposable, IStartupInitialization
	{
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly ITypeConversionService mTypeConversionService;
		private readonly ITestDataFactory mTestDataFactory;
		private readonly ITestExplorerService mTestExplorerService;
		private readonly ITestDataHelper mTestDataHelper;
		private readonly ILogger mLogger;
		private readonly ITestCaseManager mTestCaseManager;
		/// <summary>
		/// Per automation, maps a member's old name to its new name as reported by MemberRenamed. A
		/// non-empty entry forces the next save of that automation to repair its test cases even
		/// when the signature matches.
		/// </summary>
		private readonly Dictionary<ComponentIdentity, Dictionary<string, string>> mAutomationToParamNameMap = new Dictionary<ComponentIdentity, Dictionary<string, string>>();

		/// <summary>
		/// Not readonly because Dispose sets these to null after removing the handlers, which makes
		/// a second Dispose do nothing.
		/// </summary>
		private IDesignerIndexService mDesignerIndexService;

		private IMemberChangeService mMemberChangeService;

		private IEnvironmentOverrideService mEnvironmentOverrideService;

		private IWorkspaceIndexService mWorkspaceIndexService;

		private ITestCaseAutomationResultsLoader mTestCaseAutomationResultsLoader;

		public TestCaseChangeService(IDesignerIndexService designerIndexService, IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary, ITypeConversionService typeConversionService, ITestDataHelper testDataHelper, ITestDataFactory testDataFactory, ITestExplorerService testExplorerService, ILogger logger, IMemberChangeService memberChangeService, IEnvironmentOverrideService environmentOverrideService, ITestCaseManager testCaseManager, IWorkspaceIndexService workspaceIndexService, ITestCaseAutomationResultsLoader testCaseAutomationResultsLoader)
		{
			mDesignerIndexService = designerIndexService;
			mComponentInfoService = componentInfoService;
			mComponentDictionary = componentDictionary;
			mTypeConversionService = typeConversionService;
			mTestDataHelper = testDataHelper;
			mTestDataFactory = testDataFactory;
			mTestExplorerService = testExplorerService;
			mLogger = logger;
			mMemberChangeService = memberChangeService;
			mEnvironmentOverrideService = environmentOverrideService;
			mTestCaseManager = testCaseManager;
			mWorkspaceIndexService = workspaceIndexService;
			mTestCaseAutomationResultsLoader = testCaseAutomationResultsLoader;
		}

		public event EventHandler<TestCaseChangedEventArgs> TestCaseChanged;
		public event EventHandler<ItemSelectionChangedEventArgs> AutomationSignatureChanged;

		/// <summary>
		/// Must run before any handler below can fire; the services are observed only after this
		/// call.
		/// </summary>
		public void Initialize()
		{
			mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
			mMemberChangeService.MemberRenamed += MemberChangeService_MemberRenamed;
			mEnvironmentOverrideService.EnvironmentsChanged += EnvironmentOverrideService_EnvironmentsChanged;
			mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
		}

		public void Dispose()
		{
			if (mDesignerIndexService != null)
			{
				mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
				mDesignerIndexService = null;
			}
			if (mMemberChangeService != null)
			{
				mMemberChangeService.MemberRenamed -= MemberChangeService_MemberRenamed;
				mMemberChangeService = null;
			}
			if (mEnvironmentOverrideService != null)
			{
				mEnvironmentOverrideService.EnvironmentsChanged -= EnvironmentOverrideService_EnvironmentsChanged;
				mEnvironmentOverrideService = null;
			}
			if (mWorkspaceIndexService != null)
			{
				mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
				mWorkspaceIndexService = null;
			}
		}

		private void DesignerIndexService_DesignerSaved(object sender, FileInformationEventArgs e)
		{
			// Only component designers matter. Non-automation components and automations with no
			// test cases also return early.
			if (e.FileInfo.Type != DesignerType.Component)
			{
				return;
			}
			ComponentIdentity automationId = new ComponentIdentity(e.FileInfo.Id);
			if (!mComponentInfoService.IsDesignComponentKind(automationId, DesignComponentKind.Automation))
			{
				return;
			}
			AutomationTestCaseSet testCaseSet = mTestExplorerService.GetTestCaseSet(automationId);
			if (testCaseSet == null || !testCaseSet.TestCases.Any())
			{
				return;
			}
			IAutomator designComponent = mComponentDictionary.GetDesignComponent<IAutomator>(automationId, true);
			object entryPointMethodInfo = designComponent.GetEntryPointMethodInfo();
			DynamicMethodInfo methodInfo = entryPointMethodInfo as DynamicMethodInfo;
			// If the entry point is no longer a DynamicMethodInfo, the whole test-case set is
			// deleted.
			if (methodInfo == null)
			{
				mTestExplorerService.DeleteTestCaseSet(automationId);
				return;
			}
			MethodPrototypeSlim methodPrototypeSlim = new MethodPrototypeSlim(methodInfo);
			// Nothing is repaired when the shape and the names both match and no rename is
			// pending. ParameterNamesMatch indexes the stored prototype by position, so it runs
			// only after Matches has returned true.
			if (methodPrototypeSlim.Matches(testCaseSet.Signature) && ParameterNamesMatch(methodInfo, testCaseSet.Signature) && (!mAutomationToParamNameMap.ContainsKey(automationId) || !mAutomationToParamNameMap[automationId].Any()))
			{
				return;
			}
			// The signature is replaced first and every test case is repaired. Only then does the
			// manager receive the updated set and listeners learn that the signature changed.
			testCaseSet.Signature = methodPrototypeSlim;
			testCaseSet.TestCases.ForEach(delegate(TestCase testCase)
			{
				RepairTestCase(testCase, automationId, methodInfo);
			});
			mTestCaseManager.UpdateSignature(automationId, testCaseSet);
			AutomationSignatureChanged?.Invoke(this, new ItemSelectionChangedEventArgs(automationId));
			// Pending renames for this automation are consumed here, so a later save with a
			// matching signature returns early again.
			if (mAutomationToParamNameMap.TryGetValue(automationId, out var value))
			{
				value.Clear();
			}
		}

		private void RepairTestCase(TestCase testCase, ComponentIdentity automationId, MethodInfo methodInfo)
		{
			// oldParams holds clones taken before the repair, including the return data, so
			// outcome conditions can later be checked against the previous field types.
			List<ParamTestData> repairedParams = new List<ParamTestData>();
			List<ParamTestData> oldParams = new List<ParamTestData>(testCase.ParamTestDataEntries.Select((ParamTestData p) => p.Clone()).Cast<ParamTestData>());
			if (testCase.ReturnTestData != null)
			{
				oldParams.Add((ParamTestData)testCase.ReturnTestData.Clone());
			}
			ParameterInfo[] parameters = methodInfo.GetParameters();
			// Parameters are rebuilt in the new method's order. A name with no stored entry gets
			// fresh factory data, a match that needs repair is converted, and an unchanged match
			// is reused as is.
			foreach (ParameterInfo parameterInfo in parameters)
			{
				DynamicParameterInfo paramInfo = (DynamicParameterInfo)parameterInfo;
				ParamTestData paramTestData = GetMatchingParamTestData(automationId, testCase, paramInfo, out var needsRepairing);
				ParamTestData repairedParam = ((paramTestData == null) ? mTestDataFactory.CreateParamTestData(paramInfo) : (needsRepairing ? RepairParamTestData(paramTestData, paramInfo) : paramTestData));
				repairedParams.Add(repairedParam);
			}
			testCase.ParamTestDataEntries.Clear();
			testCase.ParamTestDataEntries.AddRange(repairedParams);
			// Existing return data is converted; when there was none, return data is created only
			// for a non-void return type.
			if (testCase.ReturnTestData != null)
			{
				testCase.ReturnTestData = RepairReturnParamTestData(testCase.ReturnTestData, methodInfo);
			}
			else if (methodInfo.ReturnType != typeof(void))
			{
				testCase.ReturnTestData = mTestDataFactory.CreateReturnParamTestData(methodInfo.ReturnType);
			}
			mTestDataHelper.ResolveValueText(testCase);
			IEnumerable<ParamTestData> outputParams = repairedParams.Where((ParamTestData p) => !p.IsIn);
			foreach (OutcomeCondition condition in testCase.OutcomeConditions)
			{
				// Conditions with no field, and those on the Automation exception or Exit point
				// entries, are left untouched because they are not bound to a parameter.
				if (condition.Field == null || condition.Field.Name == "Automation exception" || condition.Field.Name == "Exit point")
				{
					continue;
				}
				// Result binds to the return data; any other name binds to the repaired output
				// parameter of that name, or to nothing.
				ParamTestData field = ((!(condition.Field.Name == "Result")) ? outputParams.FirstOrDefault((ParamTestData param) => condition.Field.Name == param.Name) : testCase.ReturnTestData);
				if (field != null)
				{
					condition.Field = field;
					ParamTestData oldField = oldParams.FirstOrDefault((ParamTestData p) => p.Name == condition.Field.Name);
					// The expected value survives only when an old field of that name existed and
					// its old type converts to the new one. For example, a field changed from int
					// to string keeps its value if CanConvert(int, string) holds and ConvertTo
					// succeeds; otherwise the value becomes null.
					if (oldField != null && mTypeConversionService.CanConvert(oldField.Type, condition.Field.Type))
					{
						try
						{
							condition.ExpectedValue = mTypeConversionService.ConvertTo(condition.ExpectedValue, condition.Field.Type);
							continue;
						}
						catch
						{
							mLogger.LogWarning<TestCaseChangeService>(StudioLoggerConsts.UNIT_TESTS, $"Error converting value from '{oldField.Type.FullName}' to '{condition.Field.Type.FullName}' for parameter: {condition.Field.Name}");
							condition.ExpectedValue = null;
							continue;
						}
					}
					condition.ExpectedValue = null;
				}
				else
				{
					// A condition whose field no longer exists is unbound and loses its expected
					// value.
					condition.Field = null;
					condition.ExpectedValue = null;
				}
			}
			// Run results recorded under the old parameters are cleared before listeners hear that
			// the test case changed.
			mTestCaseAutomationResultsLoader.Clear(testCase);
			TestCaseChanged?.Invoke(this, new TestCaseChangedEventArgs(automationId, testCase.TestCaseId));
		}

		private ParamTestData GetMatchingParamTestData(ComponentIdentity automationId, BaseTestData testData, DynamicParameterInfo paramInfo, out bool needsRepairing)
		{
			// Matches by name only; SingleOrDefault throws if two entries share the name.
			// needsRepairing is set when direction, type or position differ, or when a rename is
			// recorded under this entry's name for the automation.
			ParamTestData paramTestData = testData.ParamTestDataEntries.SingleOrDefault((ParamTestData p) => p.Name == paramInfo.Name);
			if (paramTestData != null)
			{
				needsRepairing = paramInfo.IsIn != paramTestData.IsIn || paramInfo.ParameterType != paramTestData.Type || paramInfo.Position != paramTestData.Position || (mAutomationToParamNameMap.ContainsKey(automationId) && mAutomationToParamNameMap[automationId].ContainsKey(paramTestData.Name));
				return paramTestData;
			}
			needsRepairing = false;
			return null;
		}

		/// <summary>
		/// If the old type cannot convert, or the conversion throws, a fresh factory entry replaces
		/// the old one and its value is lost. Otherwise the converted value is kept and every
		/// descriptive field is copied from the new parameter.
		/// </summary>
		private ParamTestData RepairParamTestData(ParamTestData paramTestData, DynamicParameterInfo parameterInfo)
		{
			if (!mTypeConversionService.CanConvert(paramTestData.Type, parameterInfo.ParameterType))
			{
				return mTestDataFactory.CreateParamTestData(parameterInfo);
			}
			try
			{
				paramTestData.Value = mTypeConversionService.ConvertTo(paramTestData.Value, parameterInfo.ParameterType);
			}
			catch
			{
				mLogger.LogWarning<TestCaseChangeService>(StudioLoggerConsts.UNIT_TESTS, $"Error converting value from '{paramTestData.Type.FullName}' to '{parameterInfo.ParameterType.FullName}' for parameter: {parameterInfo.AliasName}");
				return mTestDataFactory.CreateParamTestData(parameterInfo);
			}
			paramTestData.AliasName = parameterInfo.AliasName;
			paramTestData.Name = parameterInfo.Name;
			paramTestData.Position = parameterInfo.Position;
			paramTestData.Type = parameterInfo.ParameterType;
			paramTestData.TypeName = parameterInfo.ParameterType.FullName;
			paramTestData.IsIn = parameterInfo.IsIn;
			return paramTestData;
		}

		/// <summary>
		/// Unlike parameters, a failed conversion keeps the same entry with a null value, while an
		/// impossible conversion still yields a fresh factory entry. Whenever the entry is kept,
		/// its type is switched to the new return type.
		/// </summary>
		private ParamTestData RepairReturnParamTestData(ParamTestData paramTestData, MethodInfo methodInfo)
		{
			if (!mTypeConversionService.CanConvert(paramTestData.Type, methodInfo.ReturnType))
			{
				return mTestDataFactory.CreateReturnParamTestData(methodInfo.ReturnType);
			}
			try
			{
				paramTestData.Value = mTypeConversionService.ConvertTo(paramTestData.Value, methodInfo.ReturnType);
			}
			catch
			{
				paramTestData.Value = null;
				mLogger.LogWarning<TestCaseChangeService>(StudioLoggerConsts.UNIT_TESTS, $"Error converting value from '{paramTestData.Type.FullName}' to '{methodInfo.ReturnType.FullName}' for entry point result.");
			}
			paramTestData.Type = methodInfo.ReturnType;
			paramTestData.TypeName = methodInfo.ReturnType.FullName;
			return paramTestData;
		}

		/// <summary>
		/// True when every parameter of the new method has the same name as the prototype parameter
		/// at its position. Renaming the second parameter from a to b makes Parameters[1].Name
		/// differ and forces a repair.
		/// </summary>
		private bool ParameterNamesMatch(DynamicMethodInfo methodInfo, MethodPrototypeSlim prototype)
		{
			ParameterInfo[] parameters = methodInfo.GetParameters();
			foreach (ParameterInfo parameterInfo in parameters)
			{
				DynamicParameterInfo dynamicParameterInfo = (DynamicParameterInfo)parameterInfo;
				if (dynamicParameterInfo.Name != prototype.Parameters[dynamicParameterInfo.Position].Name)
				{
					return false;
				}
			}
			return true;
		}

		private void MemberChangeService_MemberRenamed(object sender, MemberRenameEventArgs e)
		{
			// Renames are recorded only for members whose parent the test explorer knows. For the
			// same member name, the last reported new name wins.
			if (mTestExplorerService.GetItem(e.InstanceUniqueId.ParentId) == null)
			{
				return;
			}
			if (!mAutomationToParamNameMap.ContainsKey(e.InstanceUniqueId.ParentId))
			{
				mAutomationToParamNameMap[e.InstanceUniqueId.ParentId] = new Dictionary<string, string>();
			}
			mAutomationToParamNameMap[e.InstanceUniqueId.ParentId][e.MemberInfo.Name] = e.NewName;
		}

		private void EnvironmentOverrideService_EnvironmentsChanged(object sender, EventArgs eventArgs)
		{
			// Passes the ids of all current environments to RemoveEnvironments on every change.
			IEnumerable<ComponentIdentity> ids = from env in mEnvironmentOverrideService.GetEnvironments()
				select env.Id;
			mTestExplorerService.RemoveEnvironments(ids);
		}

		private void WorkspaceIndexService_Closed(object sender, EventArgs e)
		{
			// Empties every inner map and then the outer one, so no rename from a closed workspace
			// can force a repair later.
			if (!mAutomationToParamNameMap.Any())
			{
				return;
			}
			foreach (KeyValuePair<ComponentIdentity, Dictionary<string, string>> item in mAutomationToParamNameMap)
			{
				if (item.Value.Any())
				{
					item.Value.Clear();
				}
			}
			mAutomationToParamNameMap.Clear();
		}
	}
}
