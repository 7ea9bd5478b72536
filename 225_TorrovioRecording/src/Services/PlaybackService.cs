/*
 * Replays recorded steps against live components and runs the test dialogs around a replay.
 * PlayStep resolves the step's control and routes it by member usage to method invocation,
 * property set or property get. PlayManualStep instead invokes a method on a service resolved from
 * the DI provider. CollectInputParameters asks for parameter and variable values in a TestWindow
 * and stores them in a shared dictionary that the input resolvers read; get-value steps also write
 * their outputs there, so it must be filled before steps that read those inputs are played.
 * ShowOutputParameters reads Get Text outputs and shows them in a ResultsWindow.
 */
using System.ComponentModel;
using System.Reflection;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using IPauseService = Torrovio.Core.Services.IPauseService;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.UI.Views;
using Torrovio.Shared;
using Torrovio.Studio.Runtime.Services;
using Torrovio.Studio.Runtime.UI.Windows;

using RaltaRix.Adapters;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;

namespace Torrovio.Recording.Services
{
	/// <summary>
	/// Registered as the internal IPlaybackService implementation, available in both the Recording
	/// and Studio containers.
	/// </summary>
	[Service(typeof(IPlaybackService), ServiceType.Internal, SupportedContainers.Recording | SupportedContainers.Studio)]
	public class PlaybackService : IPlaybackService
	{
		#region Private Fields

		/// <summary>
		/// Prefix for log and exception messages, so they name this class.
		/// </summary>
		private const string CLASS_NAME = nameof(PlaybackService);

		//Dependency Injection
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly IValueManager mValueManager;
		private readonly IControlAccessMonitor mControlAccessMonitor;
		private readonly ILogger mLogger;
		private readonly IHighlightStepService mHighlightStepService;
		private readonly ITypeConversionService mTypeConversionService;
		private readonly IRecordingSettingsService mRecordingSettingsService;
		private readonly IWindowManagementService mWindowManagementService;
		private readonly ITestInputStore mTestInputStore;
		private readonly IDialogService mDialogService;
		private readonly IPauseService mPauseService;

		private readonly IParameterInfoService mParameterInfoService;
		private readonly IDIProvider mDIProvider;

		/// <summary>
		/// Pause taken after every played step inside finally blocks, so it also runs when the step
		/// throws; 800 unless SetStepLag changes it, in whatever unit IPauseService.Sleep takes.
		/// </summary>
		private int mExitStepLag = 800;

		// Collected Input Values
		private readonly Dictionary<string, object> mInputValues = new Dictionary<string, object>();

		#endregion // Private Fields

		/// <summary>
		/// All dependencies are stored as given; none are checked for null here.
		/// </summary>
		public PlaybackService(IComponentDictionaryService componentDictionary, IValueManager valueManager,
			IControlAccessMonitor controlAccessMonitor, ILogger logger, IHighlightStepService highlightStepService,
			ITypeConversionService typeConversionService, IRecordingSettingsService recordingSettingsService,
			IWindowManagementService windowManagementService, ITestInputStore testInputStore,
			IDialogService dialogService, IPauseService pauseService, IParameterInfoService parameterInfoService,
			IDIProvider dIProvider)
		{
			mComponentDictionary = componentDictionary;
			mValueManager = valueManager;
			mControlAccessMonitor = controlAccessMonitor;
			mLogger = logger;
			mHighlightStepService = highlightStepService;
			mTypeConversionService = typeConversionService;
			mRecordingSettingsService = recordingSettingsService;
			mWindowManagementService = windowManagementService;
			mTestInputStore = testInputStore;
			mDialogService = dialogService;
			mPauseService = pauseService;

			mParameterInfoService = parameterInfoService;
			mDIProvider = dIProvider;
		}

		#region Public Methods


		/// <summary>
		/// Validates the step, then resolves its control by ControlId. The member info is cast to
		/// MethodInfo or PropertyInfo to match MemberUsage, and the matching private player does
		/// the work.
		/// </summary>
		public void PlayStep(Step step)
		{
			if (step == null)
			{
				throw new ArgumentNullException(nameof(step));
			}

			if (step.Application == null)
			{
				throw new ArgumentException($"Step does not have {nameof(step.Application)} assigned.", nameof(step));
			}

			if (step.MemberData == null)
			{
				throw new ArgumentException($"Step does not have {nameof(step.MemberData)} assigned.", nameof(step));
			}

			if (step.InputInfo == null)
			{
				throw new ArgumentException($"Step does not have {nameof(step.InputInfo)} assigned.", nameof(step));
			}

			// Try to get the control and play through
			if (!mComponentDictionary.TryGet(step.ControlId, out IComponent targetControl))
			{
				// An unresolved control is only logged, so the caller sees no exception and the
				// step simply does nothing.
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
					$"Unable to playback step.  Could not resolve control.  Id: {step.ControlId}");
				return;
			}

			// Check the member type usages
			switch (step.MemberData.MemberUsage)
			{
				case MemberUsage.Method:
					PlayMethodStep(step, step.MemberData.MemberInfo as MethodInfo, targetControl);
					break;
				case MemberUsage.PropertySet:
					PlaySetValueStep(step, step.MemberData.MemberInfo as PropertyInfo, targetControl);
					break;
				case MemberUsage.PropertyGet:
					PlayGetValueStep(step, step.MemberData.MemberInfo as PropertyInfo, targetControl);
					break;
				// Any other usage plays nothing.
				default:
					break;
			}
		}

		/// <summary>
		/// Returns true when playback may continue: either no step needs a parameter or variable
		/// input, or the TestWindow result is successful. Returns false when it is not. The
		/// previous input values are always cleared first, even when no dialog is shown.
		/// </summary>
		public bool CollectInputParameters(IEnumerable<Step> steps, ComponentIdentity automationId,
			IDIContainer recordingContainer)
		{
			if (steps == null)
			{
				throw new ArgumentNullException(nameof(steps));
			}

			if (ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException(nameof(automationId));
			}

			if (recordingContainer == null)
			{
				throw new ArgumentNullException(nameof(recordingContainer));
			}

			// Clear our collected input values
			mInputValues.Clear();

			// Find our input parameter infos that are in our steps
			List<object> param = new List<object>();
			// With more than one step, variable inputs are not asked for; they are only counted so
			// the dialog title leaves those steps out. A single step asks for its variable too.
			bool showChangeTestOption = steps.Count() > 1;
			int testOptionCounter = 0;
			foreach (Step step in steps)
			{
				switch (step.PrimaryInput.InputType)
				{
					case InputTypes.Parameter:
						if (!param.Contains(step.PrimaryInput.ParameterInfo))
						{
							param.Add(step.PrimaryInput.ParameterInfo);
						}
						break;
					case InputTypes.Variable:
						if (!showChangeTestOption && !param.Contains(step.PrimaryInput.VariableInputInfo))
						{
							param.Add(step.PrimaryInput.VariableInputInfo);
						}
						else if (showChangeTestOption)
						{
							// Counted once per step, even when several steps use the same
							// variable.
							testOptionCounter = testOptionCounter + 1;
						}
						break;
				}
			}

			// If we don't have any parameter infos, return true so we continue playback
			if (param.Count == 0)
			{
				return true;
			}

			// Get the automator design component
			IAutomator automator = mComponentDictionary.Get<IAutomator>(automationId, true);

			// Example: four steps, one with a variable input and three with parameter inputs
			// naming two different parameters, gives param.Count 2 and the title "Testing 3 steps"
			// (4 - 1); if the three share one parameter, param.Count is 1 and the title is
			// "Testing 1 step".
			string methodName = param.Count == 1 ?
				"Testing 1 step" :
				$"Testing {steps.Count() - testOptionCounter} steps";

			// Create our new method info to pass into the test window
			List<DynamicParameterInfo> dynamicParameterInfos = new List<DynamicParameterInfo>();
			// Later code reads values by each parameter's position in dynamicParameterInfos, so
			// the order set here fixes that mapping.
			int index = 0;
			foreach (object param1 in param)
			{
				// Need to handle duplicates because we will get the same parameter for many steps...
				if (param1 is InputParameterInfo paramInfo && !dynamicParameterInfos.Any(p => p.AliasName == paramInfo.Name))
				{
					// A parameter's second name comes from IParameterInfoService, looked up from
					// its name.
					dynamicParameterInfos.Add(new DynamicParameterInfo(paramInfo.Name, mParameterInfoService.GetEntryPointParameterAliasFromName(paramInfo.Name), paramInfo.Type, true, false, index++, false));
				}
				else if (param1 is VariableInfo variableInfo && !dynamicParameterInfos.Any(p => p.AliasName == variableInfo.Name))
				{
					// A variable uses its own name for both names.
					dynamicParameterInfos.Add(new DynamicParameterInfo(variableInfo.Name, variableInfo.Name, variableInfo.Type, true, false, index++, false));
				}
			}

			
			DynamicMethodInfo methodInfo =
				new DynamicMethodInfo(
					methodName,
					dynamicParameterInfos.ToArray(),
					typeof(void),
					MemberVisibilityLevel.Public);

			// Get our default input values
			object[] values = mTestInputStore.GetDefaultInputValues(methodInfo, out _);

			Dictionary<string, object> dialogParams = new Dictionary<string, object>()
			{
				{"ShowInTaskbar", true},
			};

			// Arguments handed to the TestWindow, in this order: the automator, the synthetic
			// method, the default values array and false. The same values array is read after the
			// dialog closes, so the stored values are taken from it.
			object[] parameters = [automator, methodInfo, values, false];

			// Invoke the dialog
			TestDialogResult dialogResult;
			// The owner is the top-most StepView window; the dialog is built in the recording
			// container.
			dialogResult =
				mDialogService.ShowDialog<TestWindow, TestDialogResult>(
					mWindowManagementService.GetTopMostWindow<StepView>(),
					recordingContainer,
					parameters,
					dialogParams);

			// Check our dialog result
			if (!dialogResult.IsSuccess)
			{
				// mInputValues stays empty after the earlier clear.
				return false;
			}

			// Collect our input values here
			foreach (DynamicParameterInfo p in dynamicParameterInfos)
			{	
				// For each dialog parameter, the first collected info whose name equals p.Name
				// supplies the key, and the value at the parameter's position in values is stored
				// under it; a parameter with no match is skipped.
				string name = null;
				int paramIndex = dynamicParameterInfos.IndexOf(p);
				foreach (object parameter in param)
				{
					if (!IsMatch(parameter, p.Name, out name))
					{
						continue;
					}
					
					break;
				}

				if (paramIndex >= 0 && !string.IsNullOrWhiteSpace(name))
				{
					mInputValues.Add(name, values[paramIndex++]);
				}
			}

			return true;
		}

		/// <summary>
		/// Only steps whose ActionDescription is "Get Text" and that have an output are checked,
		/// and their property is read straight from the live control. Returns false after showing a
		/// failed result when the output's type is neither SensitiveData nor the property's type.
		/// Returns false with no dialog when a control cannot be resolved.
		/// </summary>
		public bool ShowOutputParameters(IEnumerable<Step> steps, ComponentIdentity automationId,
			IDIContainer recordingContainer, out TestResult testResult)
		{
			if (steps == null)
			{
				throw new ArgumentNullException(nameof(steps));
			}

			if (ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException(nameof(automationId));
			}

			if (recordingContainer == null)
			{
				throw new ArgumentNullException(nameof(recordingContainer));
			}
			
			// Find our input and output parameter infos that are in our steps
			List<object> paramValues = new List<object>();
			List<IOutputTypeInfo> param = new List<IOutputTypeInfo>();
			// Stays null unless a results dialog is shown.
			testResult = null;
			foreach (Step step in steps)
			{
				Type outputParamType = null;
				OutputTypes usedParameter = step.OutputInfo.OutputType;
				// The action description is compared exactly and case-sensitively.
				if (step.ActionDescription == "Get Text" &&
				    step.OutputInfo.OutputType != OutputTypes.None)
				{
					if (usedParameter == OutputTypes.Parameter)
					{
						outputParamType = step.OutputInfo.ParameterInfo.Type;
						if (!param.Contains(step.OutputInfo.ParameterInfo))
						{
							param.Add(step.OutputInfo.ParameterInfo);
						}
					}
					else if (usedParameter == OutputTypes.Variable)
					{
						outputParamType = step.OutputInfo.VariableInfo.Type;
						if (!param.Contains(step.OutputInfo.VariableInfo))
						{
							param.Add(step.OutputInfo.VariableInfo);
						}
					}

					PropertyInfo member = step.MemberData.MemberInfo as PropertyInfo;
					// SensitiveData outputs are accepted for any property type; otherwise the
					// output type must equal the property type exactly. Example: a string output
					// on an int property fails here.
					if (outputParamType != typeof(SensitiveData) && outputParamType != member.PropertyType)
					{
						// Marks this step failed and shows the values read so far from earlier Get
						// Text steps.
						step.TestStatus = TestStatus.Failed;
						testResult = ShowOutputTestResults(steps.Count(), automationId, recordingContainer, param,
							paramValues, false);

						return false;
					}

					// Try to get the control and play through
					if (!mComponentDictionary.TryGet(step.ControlId, out IComponent targetControl))
					{
						mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
							$"Unable to playback step.  Could not resolve control.  Id: {step.ControlId}");
						return false;
					}

					// The value is read now from the control, not from mInputValues, so no prior
					// playback is needed.
					object value = mValueManager.GetPropertyValue(member, targetControl);
					paramValues.Add(value);
				}
			}

			// With no Get Text output among the steps there is no dialog, and the result is true.
			if (param.Count > 0)
			{
				testResult = ShowOutputTestResults(steps.Count(), automationId, recordingContainer, param,
					paramValues, true);
			}

			return true;
		}

		/// <summary>
		/// Unlike PlayStep, no Application or control is needed: only method usages are played,
		/// against a service found from the member's declaring type.
		/// </summary>
		public void PlayManualStep(ManualStep manualStep)
		{
			if (manualStep == null)
			{
				throw new ArgumentNullException(nameof(manualStep));
			}

			if (manualStep.MemberData == null)
			{
				throw new ArgumentException($"{nameof(manualStep)} does not have {nameof(manualStep.MemberData)} assigned.", nameof(manualStep));
			}

			if (manualStep.InputInfo == null)
			{
				throw new ArgumentException($"{nameof(manualStep)} does not have {nameof(manualStep.InputInfo)} assigned.", nameof(manualStep));
			}

			// Check the member type usages
			switch (manualStep.MemberData.MemberUsage)
			{
				case MemberUsage.Method:
					PlayMethodForManualStep(manualStep, manualStep.MemberData.MemberInfo as MethodInfo, manualStep.MemberData.MemberInfo.DeclaringType);
					break;
				case MemberUsage.PropertySet:
				case MemberUsage.PropertyGet:
				// Property usages of manual steps play nothing.
				default:
					break;
			}
		}

		#endregion //Public Methods

		/// <summary>
		/// Replaces the pause taken after each step; steps played afterwards use the new value.
		/// </summary>
		internal protected void SetStepLag(int exitLag)
		{
			mExitStepLag = exitLag;
		}

		#region Private Methods

		/// <summary>
		/// None yields true with a null value, and Static yields the stored value. Parameter and
		/// variable inputs come from mInputValues and return false when nothing is stored under
		/// that name. Unknown input types throw.
		/// </summary>
		private bool TryGetInputValue(Step step, InputInfo inputInfo, out object value)
		{
			value = null;
			switch (inputInfo.InputType)
			{
				case InputTypes.None:
					return true;
				case InputTypes.Static:
					value = inputInfo.InputValue;
					return true;
				case InputTypes.Control:
					return TryGetControlInput(step, inputInfo, out value);
				case InputTypes.Parameter:
					return TryGetParameterInput(inputInfo, out value);
				case InputTypes.Variable:
					return TryGetVariableInput(inputInfo, out value);
				default:
					throw new NotImplementedException($"Do not yet support {nameof(inputInfo.InputType)}: {inputInfo.InputType}");
			}
		}

		/// <summary>
		/// Looks up the parameter's name in mInputValues, which CollectInputParameters or an
		/// earlier get-value step fills. A missing or null string comes back as empty, but the
		/// return value still reports whether the key existed.
		/// </summary>
		private bool TryGetParameterInput(InputInfo inputInfo, out object value)
		{
			value = null;
			if (inputInfo.ParameterInfo == null)
			{
				throw new ArgumentException($"{nameof(inputInfo)}.{nameof(inputInfo.ParameterInfo)} cannot be null");
			}

			bool success = mInputValues.TryGetValue(inputInfo.ParameterInfo.Name, out value);

			// Hack to make sure we don't shut down on null
			if (value == null && inputInfo.ParameterInfo.Type == typeof(string))
			{
				value = string.Empty;
			}

			return success;
		}

		/// <summary>
		/// Same lookup as TryGetParameterInput, keyed by the variable's name; a variable written by
		/// an earlier get-value step is found here.
		/// </summary>
		private bool TryGetVariableInput(InputInfo inputInfo, out object value)
		{
			value = null;
			if (inputInfo.VariableInputInfo == null)
			{
				throw new ArgumentException($"{nameof(inputInfo)}.{nameof(inputInfo.VariableInputInfo)} cannot be null");
			}

			bool success = mInputValues.TryGetValue(inputInfo.VariableInputInfo.Name, out value);

			// Hack to make sure we don't shut down on null
			if (value == null && inputInfo.VariableInputInfo.Type == typeof(string))
			{
				value = string.Empty;
			}

			return success;
		}

		/// <summary>
		/// Reads the current value of another control named by the input's selected target, using
		/// the member the step's application reports as that control's value member. Empty target
		/// ids, unresolved controls and missing members are logged and return false; a member that
		/// is neither property nor method throws.
		/// </summary>
		private bool TryGetControlInput(Step step, InputInfo inputInfo, out object value)
		{
			value = null;

			// Need to get a handle to the control that is our input
			ComponentIdentity inputControlId = inputInfo.SelectedTarget.TargetComponentId;
			if (ComponentIdentity.IsNullOrEmpty(inputControlId))
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - unable to resolve input control. " +
					$"StepControlId: {step.ControlId} StepControlName: {step.ControlName}");
				return false;
			}

			// Resolve our input control
			IComponent inputControl;
			if (!mComponentDictionary.TryGet(inputControlId, out inputControl))
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - could not find input control. " +
					$"InputControlId: {inputControlId} StepControlId: {step.ControlId} StepControlName: {step.ControlName}");
				return false;
			}

			// GetValueMember should get the default value member accounting for methods that return values, too
			MemberInfo memberInfo = step.Application.GetValueMember(inputControl);
			if (memberInfo == null)
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - could not find input member. " +
					$"InputControlId: {inputControlId} StepControlId: {step.ControlId} StepControlName: {step.ControlName}");
				return false;
			}

			PropertyInfo propInfo = memberInfo as PropertyInfo;
			if (propInfo != null)
			{
				value = mValueManager.GetPropertyValue(propInfo, inputControl);
				return true;
			}

			MethodInfo methodInfo = memberInfo as MethodInfo;
			if (methodInfo != null)
			{
				// Value methods are invoked with no arguments.
				value = mValueManager.InvokeMethod(methodInfo, inputControl, null);
				return true;
			}

			// If we get here, the member info is something freaky...
			throw new ApplicationException($"{CLASS_NAME} - invalid input {nameof(MemberInfo.MemberType)}: {memberInfo.MemberType}. " +
				$"MemberName: {memberInfo.Name}InputControlId: {inputControlId} StepControlId: {step.ControlId} StepControlName: {step.ControlName}");
		}

		/// <summary>
		/// The number of inputs whose type is not None must equal the method's parameter count, or
		/// the step is logged and skipped. Inputs are then read by position, InputInfo[i] feeding
		/// parameter i. Example: a method with two parameters and inputs [Static, Control, None]
		/// passes the count and uses the first two.
		/// </summary>
		private void PlayMethodStep(Step step, MethodInfo methodInfo, IComponent control)
		{
			// Validate the InputInfo object
			ParameterInfo[] parameterInfos = methodInfo.GetParameters();
			int paramLength = parameterInfos.Length;
			if (paramLength != step.InputInfo.Count(i => i.InputType != InputTypes.None))
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
					$"Incorrect number of parameters.  ControlId: {step.ControlId} Method: {methodInfo.Name}");
				return;
			}

			// Extract our input values
			List<object> args = new List<object>();
			for (int i = 0; i < paramLength; i++)
			{
				// Get our input value
				object value;
				// Any failed input aborts the whole step before the control is touched.
				if (!TryGetInputValue(step, step.InputInfo[i], out value))
				{
					mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - Error getting input value for invoking method. " +
						$"{nameof(InputInfo.InputType)} cannot be '{InputTypes.None}'. ControlName: {step.ControlName} " +
						$"ControlId: {step.ControlId} Property: {methodInfo.Name}");
					return;
				}

				// Convert to the parameter type
				if (value != null && !mTypeConversionService.CanConvert(value.GetType(), parameterInfos[i].ParameterType))
				{
					mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
						$"Cannot convert parameter {parameterInfos[i].Name} to {parameterInfos[i].ParameterType.Name}.  ControlId: {step.ControlId} Method: {methodInfo.Name}");
					return;
				}

				// Null is passed through unconverted; other values are converted to the parameter
				// type after CanConvert approved them.
				args.Add(value == null ? null : mTypeConversionService.ConvertTo(value, parameterInfos[i].ParameterType));
			} // for method parameter count

			// Highlight if we need to
			if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
			{
				// The highlight is set before focus and invocation and removed in the finally
				// block.
				mHighlightStepService.Highlight(step);
			}

			try
			{
				// Focus failures are logged but do not stop the invocation.
				step.Application.FocusControl(step.ControlId);
			}
			catch (Exception ex)
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, ex,
					$"{nameof(PlaybackService)}.{nameof(PlayMethodStep)} - Unable to set focus to selected control.");
			}

			// Invoke our method
			try
			{
				// An argument array is passed only when the method takes parameters; otherwise
				// null.
				if (parameterInfos.Length != 0)
				{
					mValueManager.InvokeMethod(methodInfo, control, args.ToArray());
				}
				else
				{
					mValueManager.InvokeMethod(methodInfo, control, null);
				}
			}
			finally
			{
				// The pause and highlight removal run even if the invocation throws; the exception
				// itself still propagates.
				mPauseService.Sleep(mExitStepLag);

				if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
				{
					mHighlightStepService.RemoveHighlight(step);
				}
			}
		}

		/// <summary>
		/// A None input throws inside the try, so the pause and highlight removal still run before
		/// the exception leaves. A value that cannot be read or converted is only logged, and the
		/// property is left unchanged.
		/// </summary>
		private void PlaySetValueStep(Step step, PropertyInfo propInfo, IComponent control)
		{
			// Highlight if we need to
			if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
			{
				mHighlightStepService.Highlight(step);
			}

			try
			{
				step.Application.FocusControl(step.ControlId);
			}
			catch (Exception ex)
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, ex,
					$"{nameof(PlaybackService)}.{nameof(PlaySetValueStep)} - Unable to set focus to selected control.");
			}

			try
			{
				if (step.PrimaryInput.InputType == InputTypes.None)
				{
					throw new ApplicationException($"Cannot playback set property step. " +
						$"{nameof(InputInfo.InputType)} cannot be '{InputTypes.None}'. ControlName: {step.ControlName} " +
						$"ControlId: {step.ControlId} Property: {propInfo.Name}");
				}

				// Get our value
				object value;
				if (TryGetInputValue(step, step.PrimaryInput, out value) &&
					mTypeConversionService.CanConvert(value.GetType(), propInfo.PropertyType))
				{
					// Convert our value
					object convertedValue = mTypeConversionService.ConvertTo(value, propInfo.PropertyType);

					// When the control wraps a target adapter, the access is reported to the
					// control access monitor with the converted value before the property is set.
					if (control is IControlBase adapter && adapter.TargetObject is ITargetBase targetAdapter)
					{
						TargetInfo targetInfo =
							new TargetInfo(
								targetAdapter.UniqueId,
								adapter.DesignComponent.UniqueId,
								propInfo.PropertyType,
								targetAdapter.GetType(),
								targetAdapter);
						mControlAccessMonitor.NotifyControlAccessed(targetInfo, convertedValue);
					}

					// Set the value here
					mValueManager.SetPropertyValue(propInfo, control, convertedValue);
				}
				else
				{
					mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - Error getting input value for setting property " +
						$"{nameof(InputInfo.InputType)} cannot be '{InputTypes.None}'. ControlName: {step.ControlName} " +
						$"ControlId: {step.ControlId} Property: {propInfo.Name}");
				}
			}
			finally
			{
				mPauseService.Sleep(mExitStepLag);

				if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
				{
					mHighlightStepService.RemoveHighlight(step);
				}
			}
		}

		/// <summary>
		/// Reads the property only when the step has an output and stores it in mInputValues under
		/// the output's parameter or variable name. Later steps that take that name as a parameter
		/// or variable input then read it through TryGetParameterInput or TryGetVariableInput.
		/// </summary>
		private void PlayGetValueStep(Step step, PropertyInfo propInfo, IComponent control)
		{
			// Highlight if we need to
			if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
			{
				mHighlightStepService.Highlight(step);
			}

			try
			{
				step.Application.FocusControl(step.ControlId);
			}
			catch (Exception ex)
			{
				mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, ex,
					$"{nameof(PlaybackService)}.{nameof(PlayGetValueStep)} - Unable to set focus to selected control.");
			}

			try
			{
				// Do we have an output type? If so, set it in our collection
				string outputValueName = step.OutputInfo.OutputType == OutputTypes.None ? null : TryGetOutputValueName(step.OutputInfo);
				if (!string.IsNullOrWhiteSpace(outputValueName))
				{
					object outputValue = mValueManager.GetPropertyValue(propInfo, control);

					// Indexer assignment, so repeated outputs to one name keep the last value.
					mInputValues[outputValueName] = outputValue;
				}
			}
			finally
			{
				mPauseService.Sleep(mExitStepLag);

				if (mRecordingSettingsService.Settings.FlashHighlightDuringTest)
				{
					mHighlightStepService.RemoveHighlight(step);
				}
			}
		}

		/// <summary>
		/// Maps an output to its key in mInputValues; output types other than Parameter and
		/// Variable throw.
		/// </summary>
		private string TryGetOutputValueName(OutputInfo outputInfo)
		{
			switch (outputInfo.OutputType)
			{
				case OutputTypes.Parameter:
					return outputInfo.ParameterInfo.Name;
				case OutputTypes.Variable:
					return outputInfo.VariableInfo.Name;
				default:
					throw new ApplicationException($"Unsupported {nameof(OutputInfo.OutputType)} value: {outputInfo.OutputType}");
			}
		}

		/// <summary>
		/// Builds a synthetic void method whose parameters are the collected outputs, in collection
		/// order. It wraps the read values in an AutomationResult and shows them in a ResultsWindow
		/// owned by the top-most StepView. A failure result carries an exception describing the
		/// type mismatch and -1 as its last argument.
		/// </summary>
		private TestResult ShowOutputTestResults(int stepsCount, ComponentIdentity automationId,
			IDIContainer recordingContainer, IEnumerable<IOutputTypeInfo> usedParameters,
			IEnumerable<object> paramValues,
			bool isSuccess)
		{
			// Get the automator design component
			IAutomator automator = mComponentDictionary.Get<IAutomator>(automationId, true);

			// Create our new method info to pass into the test window
			List<DynamicParameterInfo> dynamicParameterInfos = new List<DynamicParameterInfo>();
			int index = 0;
			foreach (IOutputTypeInfo outputTypeInfo in usedParameters)
			{
				dynamicParameterInfos.Add(new DynamicParameterInfo(outputTypeInfo.Alias, outputTypeInfo.Type, false, true, index++, false));
			}

			// Example: two distinct outputs across five steps title the window "Testing 5 steps";
			// one output gives "Testing 1 step" whatever the step count.
			string methodName = usedParameters.Count() == 1 ?
				"Testing 1 step" :
				$"Testing {stepsCount} steps";

			DynamicMethodInfo methodInfo =
				new DynamicMethodInfo(
					methodName,
					dynamicParameterInfos.ToArray(),
					typeof(void),
					MemberVisibilityLevel.Public);

			// Create our test result
			AutomationResult automationResult;

			if (isSuccess)
			{
				automationResult =
					new AutomationResult(
						automationId.ToString(),
						true,
						paramValues.ToArray(),
						string.Empty,
						null);
			}
			else
			{
				automationResult =
					new AutomationResult(
						automationId.ToString(),
						null,
						paramValues.ToArray(),
						string.Empty,
						new ApplicationException("Unable to playback step. Output type cannot be different from control type."),
						string.Empty,
						-1);
			}

			// Order the ResultsWindow receives: automator, method, result, then two false flags.
			object[] parameters = [automator, methodInfo, automationResult, false, false];

			Dictionary<string, object> dialogParams = new Dictionary<string, object>()
			{
				{"ShowInTaskbar", true},
			};

			// Invoke the dialog
			return
				mDialogService.ShowDialog<ResultsWindow, TestResult>(
					mWindowManagementService.GetTopMostWindow<StepView>(),
					recordingContainer,
					parameters,
					dialogParams);
		}

		/// <summary>
		/// True when the object is an InputParameterInfo or VariableInfo named exactly paramName;
		/// name is then that same name, else null.
		/// </summary>
		private bool IsMatch(object inputValue, string paramName, out string name)
		{
			name = null;
			if (inputValue is InputParameterInfo inputParameterInfo
				&& inputParameterInfo.Name == paramName)
			{
				name = inputParameterInfo.Name;
				return true;
			}

			if (inputValue is VariableInfo variableInfo
				&& variableInfo.Name == paramName)
			{
				name = variableInfo.Name;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same count and positional input rules as PlayMethodStep, but out parameters skip the
		/// convertibility check, and every value, null included, goes through ConvertTo. The method
		/// is invoked on the service registered for the declaring type's service interface; when
		/// the type is not recognised as a service, nothing is invoked but the pause is still
		/// taken. No highlight or focus is involved.
		/// </summary>
		private void PlayMethodForManualStep(Step step, MethodInfo methodInfo, Type type)
		{
			 // Validate the InputInfo object
			 ParameterInfo[] parameterInfos = methodInfo.GetParameters();
			 int paramLength = parameterInfos.Length;
			 if (paramLength != step.InputInfo.Count(i => i.InputType != InputTypes.None))
			 {
			 	mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
			 		$"Incorrect number of parameters. ControlId: {step.ControlId} Method: {methodInfo.Name}");
			 	return;
			 }
			
			 // Extract our input values
			 List<object> args = new List<object>();
			 for (int i = 0; i < paramLength; i++)
			 {
			 	// Get our input value
			 	object value;
			 	if (!TryGetInputValue(step, step.InputInfo[i], out value))
			 	{
			 		mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING, $"{CLASS_NAME} - Error getting input value for invoking method. " +
			 			$"{nameof(InputInfo.InputType)} cannot be '{InputTypes.None}'. ControlName: {step.ControlName} " +
			 			$"ControlId: {step.ControlId} Property: {methodInfo.Name}");
			 		return;
			 	}
			
			 	// Convert to the parameter type
			 	if (!parameterInfos[i].IsOut && value != null && !mTypeConversionService.CanConvert(value.GetType(), parameterInfos[i].ParameterType))
			 	{
			 		mLogger.LogError<PlaybackService>(StudioLoggerConsts.RECORDING,
			 			$"Cannot convert parameter {parameterInfos[i].Name} to {parameterInfos[i].ParameterType.Name}.  ControlId: {step.ControlId} Method: {methodInfo.Name}");
			 		return;
			 	}
			
			 	args.Add(mTypeConversionService.ConvertTo(value, parameterInfos[i].ParameterType));
			 } // for method parameter count
			
			 // Invoke our method
			 try
			 {
			 	if (ServiceTypeHelper.IsServiceType(type, out Type serviceInterface))
			 	{
			 		// The target instance comes from the DI provider, not from the component
			 		// dictionary.
			 		object service = mDIProvider.GetService(serviceInterface);
			 		mValueManager.InvokeMethod(methodInfo, service, parameterInfos.Length != 0 ? args.ToArray() : null);
			 	}
			 }
			 finally
			 {
			 	mPauseService.Sleep(mExitStepLag);
			 }
		}
		#endregion //Private Methods
	}
}
