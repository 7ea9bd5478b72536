/*
 * Computes the readable texts shown for a step: action, control, application, input and output
 * descriptions, plus whether the control is sensitive. SetInfo is the entry point. It dispatches
 * to helpers that find components through the component dictionary and name them through the
 * component info service. A failed lookup never throws: it logs an error unless logging is
 * suppressed and returns a string starting with "ERROR - ", which is stored as the description.
 * Some helpers also write back into the data they receive, caching a created control id on a
 * target or a resolved alias on a parameter, so SetInfo can change a step's input and output info.
 */
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Results are written onto the passed step; the service keeps no per-step state between calls.
    /// </summary>
    [Service(typeof(IStepInfoService))]
    public class StepInfoService : IStepInfoService
    {
        /// <summary>
        /// Turns a component identity into a component object; control, application, entry point,
        /// exit point and sensitivity lookups all start here.
        /// </summary>
        private readonly IComponentDictionaryService mCompDictionaryService;
        private readonly IApplicationIndexService mApplicationIndexService;
        private readonly IComponentInfoService mCompInfoService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Judges sensitivity for a resolved component; only recorded steps reach it, through
        /// IsSensitive.
        /// </summary>
        private readonly ISensitiveDataService mSensitiveDataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="StepInfoService"/> class.
        /// </summary>
        /// <param name="compDictionaryService">The comp dictionary service.</param>
        /// <param name="applicationIndexService">The application index service.</param>
        public StepInfoService(IComponentDictionaryService compDictionaryService, IApplicationIndexService applicationIndexService, IComponentInfoService compInfoService, ILogger logger, ISensitiveDataService sensitiveDataService)
        {
            mCompDictionaryService = compDictionaryService;
            mApplicationIndexService = applicationIndexService;
            mCompInfoService = compInfoService;
            mLogger = logger;
            mSensitiveDataService = sensitiveDataService;
        }

        #region Implementation of IStepInfoService

        /// <summary>
        /// Sets the step info by using the information from the specified <paramref name="step"/>.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        public void SetInfo(Step step, bool suppressLogging)
        {
            // Only a null step throws. Null member, input or output data inside the step produce
            // ERROR descriptions instead.
            if (step == null)
            {
                throw new System.ArgumentNullException(nameof(step));
            }

            // The output description is computed the same way for both step kinds.
            step.OutputDescription = GetOutputDescription(step.OutputInfo, suppressLogging);

            // Manual steps have no real control or application behind them, so their texts are
            // fixed or come from the member data, and no component lookups are made.
            if (step is ManualStep)
            {
                step.ActionDescription = string.Empty;
                step.ApplicationName = "Manual step";
                step.IsControlSensitive = false;

                // Null member data and a blank display name both give "(HIDDEN)". Otherwise the
                // display name becomes the control name, while the action description stays empty.
                if (string.IsNullOrWhiteSpace(step.MemberData?.DisplayName))
                {
                    step.ControlName = "(HIDDEN)";
                }
                else
                {
                    step.ControlName = step.MemberData.DisplayName;
                }
            }
            else
            {
                // Recorded steps resolve every part separately, so one failed lookup gives an
                // ERROR text in that field only, and the others are still filled.
                step.ActionDescription = GetActionDescription(step.MemberData, suppressLogging);
                step.ControlName = GetControlName(step.ControlId, suppressLogging);
                // Sensitivity must be set before the input branch below, because that branch reads
                // it.
                step.IsControlSensitive = IsSensitive(step.ControlId);
                step.ApplicationName = GetApplicationName(step.ControlId, suppressLogging);
            }

            // Only static input is masked. A sensitive control with a typed literal value shows
            // "(HIDDEN)", while input bound to a control, parameter or variable still shows its
            // reference. A null PrimaryInput fails the comparison and gets the normal description.
            // Manual steps never reach the mask, because their sensitivity was set to false above.
            if (step.IsControlSensitive && (step.PrimaryInput?.InputType == InputTypes.Static))
            {
                step.InputDescription = "(HIDDEN)";
            }
            else
            {
                step.InputDescription = GetInputDescription(step.InputInfo, suppressLogging);
            }
        }

        #endregion Implementation of IStepInfoService

        #region Helper methods

        /// <summary>
        /// Gets the description of the specified <paramref name="memberData"/> action.
        /// </summary>
        /// <param name="memberData">The member data.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        internal string GetActionDescription(MemberData memberData, bool suppressLogging)
        {
            // Null member data gives an ERROR text rather than an exception. Otherwise the display
            // name is returned as it is, even when empty.
            if (memberData == null)
            {
                var error = "No member defined.";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            return memberData.DisplayName;
        }

        /// <summary>
        /// Gets the control name associated with then specified <paramref name="controlId"/>.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        internal string GetControlName(ComponentIdentity controlId, bool suppressLogging)
        {
            // Resolution has two stages: identity to component, then component to name. Each stage
            // has its own message, so the log shows which stage failed.
            if (!mCompDictionaryService.TryGet(controlId, out var control))
            {
                var error = $"Could not find control.  Control Id: {controlId}";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            if (!mCompInfoService.TryGetName(control, out var controlName))
            {
                var error = $"Could not resolve control name.  Control Id: {controlId}";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            return controlName;
        }

        /// <summary>
        /// Gets the application name associated with the control with the specified <paramref name="controlId"/>.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        internal string GetApplicationName(ComponentIdentity controlId, bool suppressLogging)
        {
            // Maps the control id to its design component id and looks that up as the application.
            // It is then named with the same two-stage pattern as GetControlName, with separate
            // errors for each stage.
            var applicationId = mCompInfoService.GetDesignComponentId(controlId);
            if (!mCompDictionaryService.TryGet(applicationId, out var application))
            {
                var error = $"Could not resolve design component.  Control Id: {controlId}";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            if (!mCompInfoService.TryGetName(application, out var applicationName))
            {
                var error = $"Could not resolve application name.  Control Id: {controlId}";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            return applicationName;
        }

        /// <summary>
        /// Gets the input description associated with the specified <paramref name="inputInfo"/>.
        /// </summary>
        /// <param name="inputInfo">The input info.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        internal string GetInputDescription(InputInfo[] inputInfo, bool suppressLogging)
        {
            // Null, empty and any null element are all rejected up front, so the loop can use each
            // entry without checks. A single bad entry turns the whole description into one ERROR
            // text.
            if (inputInfo == null || inputInfo.Length == 0 || inputInfo.Any(i => i == null))
            {
                var error = "No input defined.";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            string inputInfoDescription = string.Empty;
            foreach (var info in inputInfo)
            {
                // The separator is added before an entry only once some text exists. Example:
                // [Static 5, None, Variable x] gives "(5)", then "(5), " plus nothing for None,
                // then "(5), , x". By contrast, [None, Static 5] gives just "(5)", because the
                // leading None leaves the text empty.
                if (inputInfoDescription != string.Empty)
                    inputInfoDescription += ", ";

                switch (info.InputType)
                {
                    case InputTypes.None:
                        inputInfoDescription += string.Empty;
                        break;
                    // A static value is shown in parentheses through its string form; a null value
                    // adds nothing, though a separator may already have been added.
                    case InputTypes.Static:
                        if (info.InputValue != null)
                            inputInfoDescription += $"({info.InputValue})";
                        break;
                    // A control input becomes "control (application)" and may cache a newly
                    // created control id on its target.
                    case InputTypes.Control:
                        inputInfoDescription += GetInputControlDescription(info.SelectedTarget, suppressLogging);
                        break;
                    case InputTypes.Parameter:
                        inputInfoDescription += GetInputParamDescription(info.ParameterInfo, suppressLogging);
                        break;
                    case InputTypes.Variable:
                        inputInfoDescription += GetVariableDescription(info.VariableInputInfo);
                        break;
                    // Input types not listed here add no text.
                    default:
                        break;
                }
            }

            return inputInfoDescription;
        }

        /// <summary>
        /// Gets the output description associated with the specified <paramref name="outputInfo"/>.
        /// </summary>
        /// <param name="outputInfo">The output info.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        internal string GetOutputDescription(OutputInfo outputInfo, bool suppressLogging)
        {
            // A single output uses the same pattern. None and unknown types give an empty string,
            // not an ERROR text.
            if (outputInfo == null)
            {
                var error = "No output defined.";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            var outputInfoDescription = string.Empty;
            switch (outputInfo.OutputType)
            {
                case OutputTypes.None:
                    outputInfoDescription += string.Empty;
                    break;
                case OutputTypes.Parameter:
                    outputInfoDescription += GetOutputParamDescription(outputInfo.ParameterInfo, suppressLogging);
                    break;
                case OutputTypes.Variable:
                    outputInfoDescription += GetVariableDescription(outputInfo.VariableInfo);
                    break;
                default:
                    break;
            }

            return outputInfoDescription;
        }

        /// <summary>
        /// A component missing from the dictionary counts as not sensitive, so input for an
        /// unresolved control is never masked in SetInfo.
        /// </summary>
        protected internal bool IsSensitive(ComponentIdentity componentIdentity)
        {
            if (!mCompDictionaryService.TryGet(componentIdentity, out var component))
            {
                return false;
            }
            return mSensitiveDataService.IsSensitive(component);
        }

        #endregion Helper methods

        #region Input helper methods

        /// <summary>
        /// Gets the input control description associated with the specified <paramref name="targetInfo"/>.
        /// </summary>
        /// <param name="targetInfo">The target info.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        private string GetInputControlDescription(TargetInfo targetInfo, bool suppressLogging)
        {
            // A control input with no selected target is an error, unlike missing parameter or
            // variable info, which gives an empty string.
            if (targetInfo == null)
            {
                var error = "Control Input does not have selected target.";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            // The target's application has to be registered in the application index. Its display
            // name is then resolved through GetApplicationName using the application's own id.
            if (!mApplicationIndexService.TryGetApplication(targetInfo.ApplicationId, out var application))
            {
                var error = $"Could not get application reference.  App Id: {targetInfo.Id}";
                if (!suppressLogging)
                {
                    mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                }

                return $"ERROR - {error}";
            }

            // A failed application-name lookup does not stop the method: the ERROR text is
            // embedded in the result below.
            var applicationName = GetApplicationName(application.Id, suppressLogging);

            var controlId = targetInfo.TargetComponentId;
            // When the target has no component id yet, the application creates a control from the
            // target instance and the id is stored back on targetInfo. Later descriptions of the
            // same target reuse that id instead of creating another control.
            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                controlId = application.CreateControl(targetInfo.TargetInstance);
                targetInfo.TargetComponentId = controlId;
            }

            var controlName = GetControlName(controlId, suppressLogging);

            // Example: control "Submit" in application "Orders" gives "Submit (Orders)". Either
            // part can be an ERROR text in its place.
            return $"{controlName} ({applicationName})";
        }

        /// <summary>
        /// Gets the input parameter description associated with the specified <paramref name="inputParamInfo"/>.
        /// </summary>
        /// <param name="inputParamInfo">The input parameter info.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        private string GetInputParamDescription(InputParameterInfo inputParamInfo, bool suppressLogging)
        {
            // Missing parameter info gives an empty text, not an error and no log entry.
            if (inputParamInfo == null)
            {
                return string.Empty;
            }

            // With an entry point set, the text is the alias of the matching input parameter on
            // that entry point. Without one, the plain parameter name is returned and Alias is
            // left untouched.
            if (!ComponentIdentity.IsNullOrEmpty(inputParamInfo.EntryPointId))
            {
                if (!mCompDictionaryService.TryGet(inputParamInfo.EntryPointId, out var entryPoint))
                {
                    var error = $"Could not find entrypoint.  EntryPoint Id: {inputParamInfo.EntryPointId}";
                    if (!suppressLogging)
                    {
                        mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                    }

                    return $"ERROR - {error}";
                }

                var paramHost = entryPoint as global::RaltaRix.Automation.IParamHost;
                if (paramHost == null)
                {
                    var error = $"Component is not a paramHost.  EntryPoint Id: {inputParamInfo.EntryPointId}";
                    if (!suppressLogging)
                    {
                        mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                    }

                    return $"ERROR - {error}";
                }

                // Only parameters flagged IsIn are considered, matched by exact, case-sensitive
                // name. With no match, FirstOrDefault yields null, which is both stored and
                // returned.
                var inputParams = paramHost.GetParameters().Where(param => param.IsIn);

                var paramAlias = inputParams.Where(info => info.Name == inputParamInfo.Name)
                                            .Select(param => param.AliasName)
                                            .FirstOrDefault();
                // The resolved alias is cached on the caller's parameter info, so describing a
                // step can change its data.
                inputParamInfo.Alias = paramAlias;
                return paramAlias;
            }

            return inputParamInfo.Name;
        }

        #endregion Input helper methods

        #region Output helper methods

        /// <summary>
        /// Gets the output parameter description associated with the specified <paramref name="outputParamInfo"/>.
        /// </summary>
        /// <param name="outputParamInfo">The output parameter info.</param>
        /// <param name="suppressLogging">Indicates whether to suppress logging.</param>
        /// <returns></returns>
        private string GetOutputParamDescription(OutputParameterInfo outputParamInfo, bool suppressLogging)
        {
            if (outputParamInfo == null)
            {
                return string.Empty;
            }

            // Mirrors the input-parameter case, but uses the exit point and its output parameters.
            if (!ComponentIdentity.IsNullOrEmpty(outputParamInfo.ExitPointId))
            {
                if (!mCompDictionaryService.TryGet(outputParamInfo.ExitPointId, out var exitPoint))
                {
                    var error = $"Could not find exitpoint.  ExitPoint Id: {outputParamInfo.ExitPointId}";
                    if (!suppressLogging)
                    {
                        mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                    }

                    return $"ERROR - {error}";
                }

                var paramHost = exitPoint as global::RaltaRix.Automation.IParamHost;
                if (paramHost == null)
                {
                    var error = $"Component is not a paramHost.  ExitPoint Id: {outputParamInfo.ExitPointId}";
                    if (!suppressLogging)
                    {
                        mLogger.LogError<StepInfoService>(StudioLoggerConsts.RECORDING, $"Recording - {error}");
                    }

                    return $"ERROR - {error}";
                }

                // Only parameters flagged IsOut are considered. Matching and the null result when
                // nothing matches work as in the input case.
                var inputParams = paramHost.GetParameters().Where(param => param.IsOut);

                var paramAlias = inputParams.Where(info => info.Name == outputParamInfo.Name)
                                            .Select(param => param.AliasName)
                                            .FirstOrDefault();
                // The alias is stored back on the output parameter info, overwriting any earlier
                // value, even with null.
                outputParamInfo.Alias = paramAlias;
                return paramAlias;
            }

            return outputParamInfo.Name;
        }

        #endregion Output helper methods

        #region Shared helper methods

        /// <summary>
        /// Gets the <paramref name="variableInfo"/> description.
        /// </summary>
        /// <param name="variableInfo">The variable info.</param>
        /// <returns></returns>
        private string GetVariableDescription(VariableInfo variableInfo)
        {
            // Used by both input and output variables. Null info gives an empty text, with no
            // ERROR and no logging.
            if (variableInfo == null)
            {
                return string.Empty;
            }

            return variableInfo.Name;
        }

        #endregion Shared helper methods
    }
}
