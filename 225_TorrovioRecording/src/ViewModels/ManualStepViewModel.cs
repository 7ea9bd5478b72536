/*
 * Backs the editor for a single manual step. When an action is picked from the selection list, the
 * step's input and output info and the method descriptor are cleared, and the new action is
 * stored. Setting the action reloads its static parameters and raises change notifications for
 * every display property that depends on it. Testing validates the entries and needs a live
 * recording session. It builds a temporary ManualStep from the current values, collects its
 * inputs, pauses recording while it plays, then shows the outputs, and repeats while the user asks
 * to test again. Updating validates and passes the edited values to the step model service.
 */
namespace Torrovio.Recording.ViewModels
{
    using Torrovio.Core.Services;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Models;
    using Torrovio.Recording.Models;
    using Torrovio.Recording.Services;
    using Torrovio.Recording.Shared.Models;
    using Torrovio.Recording.Shared.Services;
    using Torrovio.Shared;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;

    [Service(typeof(ManualStepViewModel), ServiceType.ViewModel, SupportedContainers.Design | SupportedContainers.Container)]
    public class ManualStepViewModel : StepViewModel
    {
        private readonly IRecordingSession recordingSession;
        private readonly IStepInfoService stepInfoService;
        private readonly IStepModelService stepModelService;
        private readonly IParameterInfoService parameterInfoService;
        private readonly IVariableInfoService variableInfoService;
        private readonly IPlaybackService playbackService;

        // Used for getting the parameter info
        private readonly MemberParameterInfo memberParameterInfo = new MemberParameterInfo();

        /// <summary>
        /// Parameterless constructor for design-time use: it injects no services and only presets a
        /// name, with Parameter as both the value source and the value target.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ManualStepViewModel()
        {
            this.Name = "test";
            this.ValueSource = InputTypes.Parameter;
            this.ValueTarget = OutputTypes.Parameter;
        }

        /// <summary>
        /// Every service goes to the base class; the six fields keep only the services this class
        /// calls directly.
        /// </summary>
        public ManualStepViewModel(ICommandFactory commandFactory, IRecordingSession recordingSession, IDialogService dialogService, IWindowManagementService windowManagementService, IStepInfoService stepInfoService, IStepModelService stepModelService, IMethodDescriptorFactory methodDescriptorFactory, IParameterInfoService parameterInfoService, IVariableInfoService variableInfoService, ITypeConversionService typeConversionService, IMessageService messageService, IPlaybackService playbackService, ITypeExtensionService typeExtensionService, ILogger logger) : base(commandFactory, recordingSession, dialogService, windowManagementService, stepInfoService, stepModelService, methodDescriptorFactory, parameterInfoService, variableInfoService, typeConversionService, messageService, playbackService, typeExtensionService, logger)
        {
            this.recordingSession = recordingSession;
            this.stepInfoService = stepInfoService;
            this.stepModelService = stepModelService;
            this.parameterInfoService = parameterInfoService;
            this.variableInfoService = variableInfoService;
            this.playbackService = playbackService;
        }

        /// <summary>
        /// The allowed output types depend on the current Action, which is why the Action setter
        /// raises a change for this property.
        /// </summary>
        public override ICollection<OutputTypes> ValueTargets
        {
            get
            {
                return this.stepModelService.GetValidManualStepOutputTypes(this.Action);
            }
        }

        public override MemberData Action
        {
            get
            {
                return this.mAction;
            }

            set
            {
                // The base setter must run first, because the getter reads mAction and
                // InitializeStaticParameters works from the new action; notifications are raised
                // afterwards, so bound views read the updated state.
                base.Action = value;
                this.InitializeStaticParameters(false);
                base.RaisePropertyChanged(nameof(this.Action));
                base.RaisePropertyChanged(nameof(this.ValueSources));
                base.RaisePropertyChanged(nameof(this.ValueTargets));
                base.RaisePropertyChanged(nameof(this.ValueSourceTypeVisibility));
                base.RaisePropertyChanged(nameof(this.ValueTargetTypeVisibility));
                base.RaisePropertyChanged(nameof(this.NewParameterSeparatorVisibility));
                base.RaisePropertyChanged(nameof(this.NonStaticOutputParameterLabelVisibility));
                base.RaisePropertyChanged(nameof(this.NonStaticOutputParameterLabel));
                base.RaisePropertyChanged(nameof(this.ValueTarget));
                base.RaisePropertyChanged(nameof(this.ExitPointParameterVisibility));
                base.RaisePropertyChanged(nameof(this.VariableVisibility));
                base.RaisePropertyChanged(nameof(this.ValueSource));
                base.RaisePropertyChanged(nameof(this.ControlParameterVisibility));
                base.RaisePropertyChanged(nameof(this.EntryPointParameterVisibility));
            }
        }

        protected internal override void ShowActionExecute(object parameter)
        {
            // Clearing the old input, output and descriptor stops values from the previously
            // chosen action carrying over to the new one.
            this.Step.InputInfo = null;
            this.Step.OutputInfo = null;
            this.MethodDescriptor = null;
            // The parameter must be a SelectionChangedEventArgs with at least one added item, and
            // its text is matched against DisplayName. If nothing matches, FirstOrDefault yields
            // null, and null is passed to both SetMemberInfo and Action.
            string description = ((SelectionChangedEventArgs)parameter).AddedItems[0].ToString();
            this.stepModelService.SetMemberInfo(this.Actions.FirstOrDefault(i => i.DisplayName == description));
            this.Action = this.Actions.FirstOrDefault(i => i.DisplayName == description);
            this.ClearErrors();
        }

        protected internal override void TestExecute(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }

            // Playback needs a running application, so without a session the test stops and an
            // error is shown against the test command.
            if (this.recordingSession.CurrentState == RecordingState.NoActiveSession)
            {
                this.RaiseError(nameof(this.TestCommand), "To test recorded steps, an application must be running. Use the Actions menu to Restart the application.");
                return;
            }

            // A throwaway step with id 0 is built from the editor's current values, so testing
            // does not change the step being edited.
            ManualStep step = new ManualStep(0);
            step.Application = this.Step.Application;
            step.ControlId = this.Step.ControlId;
            step.MemberData = this.Action;
            step.OutputInfo = this.Step.OutputInfo;
            // Inputs are rebuilt from the descriptor, so the test uses whatever static values are
            // currently entered rather than the step's saved input info.
            step.InputInfo = this.GetInputInfoForAction(this.Action)?.ToArray();

            this.stepInfoService.SetInfo(step, false);

            var steps = new List<ManualStep>() { step };

            // False means the user cancelled the input prompt; nothing has been paused yet, so
            // returning here needs no cleanup.
            if (!this.playbackService.CollectInputParameters(steps, this.recordingSession.AutomationId, this.mRecordingContainer))
            {
                // User cancelled out of the input parameters popup
                return;
            }

            // The state is captured before pausing, so the finally block resumes only a session
            // that this call paused.
            var oldState = this.recordingSession.CurrentState;

            try
            {
                if (oldState == RecordingState.Recording)
                {
                    this.recordingSession.Pause();
                }

                this.playbackService.PlayManualStep(step);

                OutputInfo outputInfo = new OutputInfo
                {
                    OutputType = this.ValueTarget
                };

                // Get Output Parameters and Return value
                switch (outputInfo.OutputType)
                {
                    // With no output target, nothing is shown after playback; the finally block
                    // still resumes recording.
                    case OutputTypes.None:
                        return;
                    case OutputTypes.Parameter:
                        outputInfo.ParameterInfo = this.parameterInfoService.GetExitPointParameterInfoFromAlias(this.ExitPointParameter);
                        break;
                    case OutputTypes.Variable:
                        outputInfo.VariableInfo = this.variableInfoService.GetVariableInfoFromName(this.Variable);
                        break;
                }

                step.OutputInfo = outputInfo;
                this.stepInfoService.SetInfo(step, false);
                this.playbackService.ShowOutputParameters(new ManualStep[] { step }, this.recordingSession.AutomationId, this.mRecordingContainer, out TestResult testResult);

                // Testing again re-enters TestExecute before this call's finally block runs, so
                // each repeat validates and collects inputs again, and the outer resume happens
                // after the nested calls return.
                if (testResult?.TestAgain == true)
                {
                    this.TestExecute(parameter);
                }
            }
            finally
            {
                if (oldState == RecordingState.Recording)
                {
                    this.recordingSession.Resume();
                }
            }
        }

        protected internal override void UpdateExecute(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }

            try
            {
                // Any exception from the update is shown as an error and the window stays open;
                // Result and CloseWindow are set only on success.
                this.stepModelService.UpdateManualStep(this.Name, this.Action, this.MethodDescriptor, this.ValueTarget, this.ExitPointParameter, this.Variable);

                this.Result = true;
                this.CloseWindow = true;
            }
            catch(Exception exc)
            {
                RaiseError(exc.Message);
                return;
            }
        }

        protected internal override List<InputInfo> GetInputInfoForAction(MemberData action)
        {
            List<InputInfo> list = new List<InputInfo>();
            // An action with no parameters gets a single None entry, so the list is never empty.
            List<ParameterInfo> parameters = this.memberParameterInfo.GetParameters(action);

            if (parameters.Count == 0)
            {
                list.Add(new InputInfo { InputType = InputTypes.None });
            }
            else
            {
                // Each parameter becomes a Static input whose value is read from MethodDescriptor
                // at the same position; for example, two parameters give entries holding
                // GetValue(0) and GetValue(1). This path requires MethodDescriptor to be set.
                for (int idx = 0; idx < parameters.Count; idx++)
                {
                    list.Add(new InputInfo());
                    list[idx].InputType = InputTypes.Static;
                    list[idx].InputValue = this.MethodDescriptor.GetValue(idx);
                }
            }

            return list;
        }

        protected internal override bool HasOutput(MemberData memberData)
        {
            // The action counts as having output only when at least one of its parameters is an
            // out parameter.
            return this.memberParameterInfo.GetParameters(memberData).Any(p => p.IsOut == true);
        }

        protected internal override bool ShouldHideFirstParam(int idx)
        {
            // Manual steps show every parameter, so the first parameter is never hidden.
            return false;
        }
    }
}
