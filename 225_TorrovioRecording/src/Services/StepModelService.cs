/*
 * Builds and edits the model behind one recorded step. Initialize binds a Step, works out its
 * control type and the member actions it can run, and picks the first action when none is chosen.
 * SetMemberInfo rebuilds the step's input and output slots for a chosen member. UpdateStep and
 * UpdateManualStep check an edited form, write the name, inputs and outputs back, and pass the
 * step to the step-info service. Manual steps take their type from the first manual-step model and
 * treat every parameter as a static value; other steps find their control in the component
 * dictionary and keep slot 0 for the primary input. Every public member except the constructor
 * reads the bound step, so Initialize must run first, and each call replaces the step for all
 * later calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

using Torrovio.Controls.Variables;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Models;
using Torrovio.Container.Design.Services;

using Torrovio.Core.ComponentServices;

using IComponent = System.ComponentModel.IComponent;
using Torrovio.Core.Services;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Recording.Services
{
    [Torrovio.RaltaRix.Service(typeof(IStepModelService), Torrovio.RaltaRix.ServiceType.Singleton)]
    public class StepModelService : IStepModelService
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly ITypeConversionService mTypeConversionService;
        private readonly IParameterInfoService mParameterInfoService;
        private readonly IVariableInfoService mVariableInfoService;
        private readonly IStepInfoService mStepInfoService;
        private readonly RaltaRix.Design.INamingRulesService mNamingRulesService;
        private readonly IPriorityMemberFinder mPriorityMemberFinder;
        private readonly ITypeResolutionService mTypeResolutionService;
        /// <summary>
        /// Parameter helper kept for the service's lifetime; it lists a member's parameters and
        /// tells whether the member takes any.
        /// </summary>
        private readonly MemberParameterInfo mMemberParameterInfo = new MemberParameterInfo();

        /// <summary>
        /// The step being edited. Only Initialize sets it, and the other members read and change it
        /// in place.
        /// </summary>
        private Step mStep;

        public StepModelService(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionaryService,
            ITypeConversionService typeConversionService, IParameterInfoService parameterInfoService, IVariableInfoService variableInfoService,
            IStepInfoService stepInfoService, RaltaRix.Design.INamingRulesService namingRulesService, IPriorityMemberFinder priorityMemberFinder,
            ITypeResolutionService typeResolutionService)
        {
            mComponentInfoService = componentInfoService;
            mComponentDictionaryService = componentDictionaryService;
            mTypeConversionService = typeConversionService;
            mParameterInfoService = parameterInfoService;
            mVariableInfoService = variableInfoService;
            mStepInfoService = stepInfoService;
            mNamingRulesService = namingRulesService;
            mPriorityMemberFinder = priorityMemberFinder;
            mTypeResolutionService = typeResolutionService;
        }

        /// <summary>
        /// Null is rejected before anything is stored. The control type is worked out first because
        /// the manual-step branch reads ControlType.TypeName to find its actions.
        /// </summary>
        public void Initialize(Step step)
        {
            if (step == null) { throw new ArgumentNullException(nameof(step)); }
            mStep = step;

            InitializeControlType();
            if (mStep is ManualStep)
            {
                InitializeManualStepActions();
            }
            else
            {
                InitializeActions();
            }
        }

        public TypeDisplayNameModel ControlType { get; private set; }
        public ICollection<MemberData> Actions { get; private set; }
        public bool IsActionTarget { get; private set; }

        /// <summary>
        /// Static, Parameter and Variable can switch among each other, and they add Control only
        /// when the primary input already has a selected target. Control can switch to Parameter or
        /// Static but not to Variable. For example, Variable with no target gives Parameter, Static
        /// and Variable; with a target it also gives Control. Any other current type offers only
        /// None.
        /// </summary>
        public ICollection<InputTypes> GetValidInputTypes(InputTypes currentType)
        {
            List<InputTypes> inputTypes = null;

            switch (currentType)
            {
            case InputTypes.Static:
            case InputTypes.Parameter:
            case InputTypes.Variable:
                inputTypes = new List<InputTypes> { InputTypes.Parameter, InputTypes.Static, InputTypes.Variable };
                if (mStep.PrimaryInput.SelectedTarget != null)
                {
                    inputTypes.Add(InputTypes.Control);
                }
                break;

            case InputTypes.Control:
                inputTypes = new List<InputTypes> { InputTypes.Parameter, InputTypes.Static, InputTypes.Control };
                break;

            default:
                inputTypes = new List<InputTypes> { InputTypes.None };
                break;
            }

            return inputTypes;
        }

        /// <summary>
        /// Only a property read gives a value to store, so only PropertyGet offers Parameter or
        /// Variable. A null action or any other usage yields just None.
        /// </summary>
        public ICollection<OutputTypes> GetValidOutputTypes(MemberData action)
        {
            if (action != null && action.MemberUsage == MemberUsage.PropertyGet)
            {
                return new List<OutputTypes> { OutputTypes.Parameter, OutputTypes.Variable };
            }

            return new List<OutputTypes> { OutputTypes.None };
        }

        /// <summary>
        /// Manual steps store results from methods instead, so here only MemberUsage.Method offers
        /// Parameter or Variable.
        /// </summary>
        public ICollection<OutputTypes> GetValidManualStepOutputTypes(MemberData action)
        {
            if (action != null && action.MemberUsage == MemberUsage.Method)
            {
                return new List<OutputTypes> { OutputTypes.Parameter, OutputTypes.Variable };
            }

            return new List<OutputTypes> { OutputTypes.None };
        }

        /// <summary>
        /// Renames the control, switches the member if it changed, checks the input and output
        /// choices against that member, and then rewrites the primary input, the extra static
        /// inputs and the output before saving the step.
        /// </summary>
        public void UpdateStep(string name, MemberData memberData, InputTypes primaryInputType, string entryPointParameter, string controlParameter, Torrovio.Studio.Shared.IMethodDescriptor methodDescriptor, OutputTypes outputType, string exitPointParameter, string variable, global::RaltaRix.Design.ComponentIdentity automationId)
        {
            if (string.IsNullOrEmpty(name) || !mNamingRulesService.IsValidName(name)) { throw new ApplicationException("Invalid characters in name"); }

            // The rename goes through the component's site, so it applies to the designer
            // component itself. An unknown control id throws instead of renaming.
            if (name != mStep.ControlName)
            {
                if (!mComponentDictionaryService.TryGet(mStep.ControlId, out IComponent component))
                {
                    throw new InvalidOperationException(string.Format("Control '{0}' was not found", mStep.ControlId));
                }

                component.Site.Name = name;
            }

            // This is a reference comparison. A different member rebuilds the input and output
            // slots through SetMemberInfo before the checks below run, so those checks see the new
            // member's parameters.
            if (memberData != mStep.MemberData)
            {
                SetMemberInfo(memberData);
            }

            // Together, these two checks make None valid exactly when the member takes no
            // parameters.
            if (primaryInputType == InputTypes.None && mMemberParameterInfo.HasParameters(memberData))
            {
                throw new InvalidOperationException("Changing value source to None is not allowed when action requires parameters");
            }
            if (primaryInputType != InputTypes.None && !mMemberParameterInfo.HasParameters(memberData))
            {
                throw new InvalidOperationException("Changing value source from None is not allowed when action requires no parameters");
            }

            // The entry-point alias must match an existing input parameter; a null or unknown
            // alias fails here.
            if (primaryInputType == InputTypes.Parameter && !mParameterInfoService.GetInputParameters().Any(p => p.Alias == entryPointParameter))
            {
                throw new InvalidOperationException("Input parameter name is required");
            }

            if (primaryInputType == InputTypes.Control && mStep.PrimaryInput.SelectedTarget == null)
            {
                throw new NotImplementedException("Changing value source to application control is not supported at this time.");
            }

            // The XOR passes only when the two sides agree. PropertyGet with Parameter passes, and
            // Method with None passes. PropertyGet with None, or Method with Variable, throws.
            if (((outputType != OutputTypes.None) ^ (memberData.MemberUsage == MemberUsage.PropertyGet)))
            {
                throw new InvalidOperationException("Output type must not be None if and only if MemberUsage is PropertyGet.");
            }

            if (primaryInputType != mStep.PrimaryInput.InputType)
            {
                mStep.PrimaryInput.InputType = primaryInputType;
            }
            // Control and None change nothing past InputType. The Static value comes from
            // descriptor index 0 and is compared by reference before it is assigned.
            switch (primaryInputType)
            {
            case InputTypes.Static:
                object inputValue = methodDescriptor.GetValue(0);
                if (inputValue != mStep.PrimaryInput.InputValue)
                {
                    mStep.PrimaryInput.InputValue = inputValue;
                }
                break;

            case InputTypes.Variable:
                mStep.PrimaryInput.VariableInputInfo = mVariableInfoService.GetVariableInfoFromName(variable);
                break;

            case InputTypes.Parameter:
                // The alias is resolved again only when it differs from the step's current input
                // description.
                if (entryPointParameter != mStep.InputDescription)
                {
                    mStep.PrimaryInput.ParameterInfo = mParameterInfoService.GetEntryPointParameterInfoFromAlias(entryPointParameter);
                }
                break;
            }

            // The new list keeps the primary input in slot 0, then adds one static slot for each
            // remaining parameter starting at index 1.
            List<ParameterInfo> parameters = mMemberParameterInfo.GetParameters(memberData);
            List<InputInfo> inputInfos = new List<InputInfo>();
            inputInfos.Add(mStep.PrimaryInput);

            for (int i = 1; i < parameters.Count; i++)
            {
                InputInfo inputInfo = new InputInfo { InputType = InputTypes.Static };
                // Converters are consulted only when the descriptor has at least as many
                // properties as the member has parameters. With 3 parameters and 3 properties,
                // indexes 1 and 2 take a converter default if one exists, and otherwise the
                // descriptor value.
                if (methodDescriptor.GetProperties().Count >= parameters.Count)
                {
                    global::RaltaRix.Design.IDefaultValueConverter defaultValueConverter = methodDescriptor.GetProperties()[i]?.Converter as global::RaltaRix.Design.IDefaultValueConverter;
                    if (defaultValueConverter != null)
                    {
                        inputInfo.InputValue = defaultValueConverter.GetDefault(parameters[i].Name);
                    }
                    else
                    {
                        inputInfo.InputValue = methodDescriptor.GetValue(i);
                    }
                }
                else
                {
                    inputInfo.InputValue = methodDescriptor.GetValue(i);
                }
                inputInfos.Add(inputInfo);
            }

            // Both inputs and outputs are replaced outright, so earlier output bindings are
            // dropped unless the switch below sets them again.
            mStep.InputInfo = inputInfos.ToArray();
            mStep.OutputInfo = new OutputInfo { OutputType = outputType };

            switch (outputType)
            {
            case OutputTypes.Parameter:
                mStep.OutputInfo.ParameterInfo = mParameterInfoService.GetExitPointParameterInfoFromAlias(exitPointParameter);
                break;

            case OutputTypes.Variable:
                mStep.OutputInfo.VariableInfo = mVariableInfoService.GetVariableInfoFromName(variable);
                break;
            }

            mStepInfoService.SetInfo(mStep, false);
        }

        /// <summary>
        /// Manual variant: the name, member and descriptor are required, and a Parameter or
        /// Variable output needs a non-blank name. No primary-input checks apply.
        /// </summary>
        public void UpdateManualStep(string name, MemberData memberData, Torrovio.Studio.Shared.IMethodDescriptor methodDescriptor, OutputTypes outputType, string outputParameter, string variable)
        {
            if (string.IsNullOrWhiteSpace(name) || !mNamingRulesService.IsValidName(name)) { throw new ApplicationException("Invalid characters in name"); }
            if (memberData == null) { throw new ArgumentNullException(nameof(memberData)); }
            if (methodDescriptor == null) { throw new ArgumentNullException(nameof(methodDescriptor)); }

            if (outputType == OutputTypes.Parameter && string.IsNullOrWhiteSpace(outputParameter))
            {
                throw new ApplicationException("Output parameter name is required");
            }
            if (outputType == OutputTypes.Variable && string.IsNullOrWhiteSpace(variable))
            {
                throw new ApplicationException("Variable name is required");
            }

            if (memberData != mStep.MemberData)
            {
                SetMemberInfo(memberData);
            }

            // Every parameter, index 0 included, becomes a static slot filled from the descriptor
            // value at the same index.
            List<ParameterInfo> parameters = mMemberParameterInfo.GetParameters(memberData);
            List<InputInfo> inputInfos = new List<InputInfo>();

            int parameterCount = parameters.Count;
            for (int i = 0; i < parameterCount; i++)
            {
                inputInfos.Add(new InputInfo());
                inputInfos[i].InputType = InputTypes.Static;
                inputInfos[i].InputValue = methodDescriptor.GetValue(i);
            }

            mStep.InputInfo = inputInfos.ToArray();
            mStep.OutputInfo = new OutputInfo { OutputType = outputType };

            switch (outputType)
            {
                case OutputTypes.Parameter:
                    mStep.OutputInfo.ParameterInfo = mParameterInfoService.GetExitPointParameterInfoFromAlias(outputParameter);
                    break;
                case OutputTypes.Variable:
                    mStep.OutputInfo.VariableInfo = mVariableInfoService.GetVariableInfoFromName(variable);
                    break;
            }

            mStepInfoService.SetInfo(mStep, false);
        }

        /// <summary>
        /// MemberData must be assigned first, because both initializers read it. The step is saved
        /// after the slots are rebuilt.
        /// </summary>
        public void SetMemberInfo(MemberData memberData)
        {
            mStep.MemberData = memberData;
            InitializeInputParameters();
            InitializeOutputParameters();

            mStepInfoService.SetInfo(mStep, false);
        }

        /// <summary>
        /// For a manual step, a RecordingManualStepParameter attribute on the method supplies the
        /// default, but only for the parameter whose name it gives. Everything else falls back to
        /// the default of the parameter's type.
        /// </summary>
        public object GetDefaultValue(ParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
            {
                throw new ArgumentNullException(nameof(parameterInfo));
            }

            if (mStep is ManualStep)
            {
                MethodInfo methodInfo = mStep.MemberData.MemberInfo as MethodInfo;
                Torrovio.RaltaRix.RecordingManualStepParameterAttribute manualstepattribute = methodInfo?.GetCustomAttribute<Torrovio.RaltaRix.RecordingManualStepParameterAttribute>();
                if (manualstepattribute != null && manualstepattribute.ParamName == parameterInfo.Name)
                {
                    return manualstepattribute.ParamDefaultValue;
                }
            }

            return parameterInfo.ParameterType.GetDefaultValue();
        }

        /// <summary>
        /// Sets ControlType from the resolved manual-step type or from the component behind the
        /// step's control id.
        /// </summary>
        private void InitializeControlType()
        {
            TypeDisplayNameModel controlTypeModel = new TypeDisplayNameModel();

            if (mStep is ManualStep)
            {
                IReadOnlyCollection<ManualStepModel> manualStepsData = mPriorityMemberFinder.GetManualStepMemberData();
                // A null collection returns before ControlType is assigned. ControlType then keeps
                // its earlier value, which is null on a fresh service, and
                // InitializeManualStepActions leaves Actions as they were.
                if (manualStepsData == null)
                {
                    return;
                }

                // Only the first model's FullName is used. An empty collection leaves an empty
                // TypeDisplayNameModel.
                string typeName = manualStepsData.FirstOrDefault()?.FullName;
                if (!string.IsNullOrWhiteSpace(typeName))
                {
                    Type targetType = mTypeResolutionService.GetType(typeName);
                    // The type is used only if it resolves and both its short and full names are
                    // non-blank.
                    if (targetType != null && !string.IsNullOrWhiteSpace(targetType.Name) && !string.IsNullOrWhiteSpace(targetType.FullName))
                    {
                        controlTypeModel.TypeName = targetType.FullName;			
                        controlTypeModel.DisplayName = targetType.Name;
                    }
                }
            }
            else
            {
                // A control id missing from the dictionary gets the placeholder "input" as both
                // display and type name.
                if (!mComponentDictionaryService.TryGet(mStep.ControlId, out IComponent component))
                {
                    controlTypeModel.DisplayName = "input";
                    controlTypeModel.TypeName = "input";
                }
                else
                {
                    controlTypeModel.DisplayName = mComponentInfoService.GetComponentType(component).Name;
                    controlTypeModel.TypeName = mComponentInfoService.GetComponentType(component).FullName;
                }
            }

            ControlType = controlTypeModel;
        }

        /// <summary>
        /// Lists the target component's members in the application's priority order. An unknown
        /// control yields an empty list and leaves IsActionTarget untouched.
        /// </summary>
        private void InitializeActions()
        {
            if (!mComponentDictionaryService.TryGet(mStep.ControlId, out IComponent target))
            {
                Actions = new List<MemberData>();
                return;
            }

            // The members are copied into a new list, so Actions can change without touching the
            // collection the application returned.
            IReadOnlyCollection<MemberData> memberDatas = mStep.Application.GetMemberDataByPriority(target);
            List<MemberData> members = new List<MemberData>();
            members.AddRange(memberDatas);
            Actions = members;

            // A step with no member takes the highest-priority action, which also rebuilds its
            // slots and saves it.
            if (mStep.MemberData == null && Actions.Count > 0)
            {
                SetMemberInfo(Actions.First());
            }

            IsActionTarget = mStep.Application.GetIsActionTarget(target);
        }

        /// <summary>
        /// Manual steps look up actions by the resolved control type instead of by a component
        /// instance.
        /// </summary>
        private void InitializeManualStepActions()
        {
            if (ControlType?.TypeName == null)
            {
                return;
            }

            IReadOnlyCollection<MemberData> memberDatas = mPriorityMemberFinder.GetMemberDataByPriority(mTypeResolutionService.GetType(ControlType.TypeName));
            List<MemberData> members = new List<MemberData>();
            members.AddRange(memberDatas);
            Actions = members;

            if (mStep.MemberData == null && Actions.Count > 0)
            {
                SetMemberInfo(Actions.First());
            }
        }

        /// <summary>
        /// Keeps the existing input slots and only adds or refreshes what the current member needs.
        /// Slots past the new parameter count are kept.
        /// </summary>
        private void InitializeInputParameters()
        {
            List<InputInfo> inputInfos = mStep.InputInfo != null && mStep.InputInfo.Length > 0 ? mStep.InputInfo.ToList() : new List<InputInfo>();
            List<ParameterInfo> memberInputs = mMemberParameterInfo.GetParameters(mStep.MemberData);

            // Modify InputInfo as required
            if (memberInputs.Count == 0)
            {
                // A member without parameters gets a single None slot, but only when the step has
                // no slots at all.
                if (inputInfos.Count == 0)
                {
                    inputInfos.Add(new InputInfo { InputType = InputTypes.None });
                }
            }
            else
            {
                int memberInputCount = memberInputs.Count;
                for (int i = 0; i < memberInputCount; i++)
                {
                    // Out parameters of manual steps get no slot of their own. A later parameter's
                    // padding still fills that index, so slot positions stay aligned with
                    // parameter positions.
                    if (!(mStep is ManualStep) || !memberInputs[i].IsOut)
                    {
                        ParameterInfo currentInput = memberInputs[i];

                        while (inputInfos.Count < (i + 1))
                        {
                            // New slot 0 of a non-manual step is bound to the control; every other
                            // new slot starts as Static.
                            InputTypes type = i == 0 && !(mStep is ManualStep) ? InputTypes.Control : InputTypes.Static;
                            inputInfos.Add(new InputInfo { InputType = type });
                        }

                        InputInfo inputInfo = inputInfos[i];
                        // Only None and Static slots receive values. Control, Parameter and
                        // Variable slots keep their bindings.
                        switch (inputInfo.InputType)
                        {
                        case InputTypes.None:
                        case InputTypes.Static:
                            inputInfo.InputType = InputTypes.Static;
                            object defaultValue = GetDefaultValue(currentInput);

                            // treat null values for string type as string.Empty
                            if (defaultValue == null && memberInputs[i].ParameterType == typeof(string))
                            {
                                defaultValue = string.Empty;
                            }

                            // A stored value is replaced only when it is null or the conversion
                            // service says it can't convert to the parameter type. For example,
                            // moving from a string parameter to a bool parameter keeps the old
                            // value only if string-to-bool conversion is reported as possible. The
                            // replacement prefers the parameter's declared default.
                            if (inputInfo.InputValue == null || !mTypeConversionService.CanConvert(inputInfo.InputValue.GetType(), currentInput.ParameterType))
                            {
                                inputInfo.InputValue = currentInput.HasDefaultValue ? currentInput.DefaultValue : defaultValue;
                            }

                            break;
                        }
                    }
                }
            }

            mStep.InputInfo = inputInfos.ToArray();
        }

        /// <summary>
        /// Non-manual steps offer an output only for PropertyGet, so MemberData must already be
        /// set. Manual steps keep None when they have no prior output.
        /// </summary>
        private void InitializeOutputParameters()
        {
            OutputInfo outputInfo = new OutputInfo();

            if (!(mStep is ManualStep))
            {
                if (mStep.MemberData.MemberUsage != MemberUsage.PropertyGet)
                {
                    outputInfo.OutputType = OutputTypes.None;
                }
                else
                {
                    // The property-read case keeps an existing output or defaults to Parameter.
                    outputInfo = UpdateOutputType(outputInfo);
                }
            }
            else if (mStep.OutputInfo == null)
            {
                // A manual step whose earlier output was None is routed to UpdateOutputType and
                // comes back as Parameter.
                outputInfo.OutputType = OutputTypes.None;
            }
            else
            {
                outputInfo = UpdateOutputType(outputInfo);
            }

            mStep.OutputInfo = outputInfo;
        }
        /// <summary>
        /// An existing non-None output is returned as the same object, so its bindings survive.
        /// Otherwise the fresh object passed in is set to Parameter.
        /// </summary>
        private OutputInfo UpdateOutputType(OutputInfo outputInfo)
        {
            if (mStep.OutputInfo != null && mStep.OutputInfo.OutputType != OutputTypes.None)
            {
                outputInfo = mStep.OutputInfo;
            }
            else
            {
                outputInfo.OutputType = OutputTypes.Parameter;
            }
            return outputInfo;
        }
    }
}
