/*
 * Backs the dialog that edits one recorded step: its name, its action (a method, property setter
 * or property getter of the target control), where its first input comes from and where its output
 * goes. InitializeDialog must run first. It stores the container and the step, prepares the step
 * model service and copies the step's current choices into fields. Changing Action or ValueSource
 * rebuilds a method descriptor, which holds the editable static parameter values shown in a
 * property grid. Update validates the form, writes the choices back through the step model service
 * and may then run Test. Test builds a temporary step, plays it while recording is paused and
 * shows its outputs.
 */
namespace Torrovio.Recording.ViewModels
{
    using Torrovio.Shared;
    using Torrovio.RaltaRix.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RaltaRix;
    using global::RaltaRix.Design;

    using Core.Shared.Services;
    using Core.Shared.ViewModels;
    using Core.Services;
    using Design;
    using Design.Services;
    using Studio.Shared.Extensions;
    using Models;
    using Recording.Shared.Models;
    using Recording.Shared.Services;
    using Services;
    using Shared;
    using Studio.Shared;
    using UI.Views;

    [Service(typeof(StepViewModel), ServiceType.Transient, SupportedContainers.Recording)]
    public class StepViewModel : ModelBindableBase, IDialogResultProvider<Boolean>, IDialogInitializer, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Injected services, assigned once in the constructor; the parameterless constructor
        /// leaves all of them null.
        /// </summary>
        private readonly IRecordingSession mRecordingSession;
        private readonly IDialogService mDialogService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IStepInfoService mStepInfoService;
        private readonly IStepModelService mStepModelService;
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        private readonly IParameterInfoService mParameterInfoService;
        private readonly IVariableInfoService mVariableInfoService;
        private readonly ITypeConversionService mTypeConversionService;
        private readonly IMessageService mMessageService;
        private readonly IPlaybackService mPlaybackService;
        private readonly ITypeExtensionService mTypeExtensionService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Backing field for CloseWindow; CancelExecute and UpdateExecute set it to true, together
        /// with Result, to end the dialog.
        /// </summary>
        private bool mCloseWindow;
        /// <summary>
        /// Set only by Dispose, so that a second Dispose call returns at once.
        /// </summary>
        private bool mDisposing;
        private string mName;
        private string mVariable;
        private string mEntryPointParameter;
        private string mExitPointParameter;
        private string mControlParameter;
        private OutputTypes mValueTarget;
        /// <summary>
        /// Created here and reused for every parameter lookup, so it is never null; it reads
        /// parameter lists from whichever MemberData it is given.
        /// </summary>
        private readonly MemberParameterInfo mMemberParameterInfo = new MemberParameterInfo();
        /// <summary>
        /// Holds the editable parameter values of the current action; InitializeStaticParameters
        /// sets it to null when the action is neither a method nor a property setter.
        /// </summary>
        private IMethodDescriptor mMethodDescriptor;
        private InputTypes mValueSource;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Set from the first dialog argument; passed on to the parameter dialogs and to the
        /// playback service when inputs are collected and outputs shown.
        /// </summary>
        protected IDIContainer mRecordingContainer;
        /// <summary>
        /// Backing field for Action; InitializeDialog writes it directly so the Action setter's
        /// resets of ValueSource and ValueTarget do not run during setup.
        /// </summary>
        protected MemberData mAction;

        #endregion


        /// <summary>
        /// Sets sample values only, and every service field stays null. With no action,
        /// InitializeStaticParameters (run by the ValueSource setter) just clears MethodDescriptor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public StepViewModel()
        {
            Name = "test";
            ValueSource = InputTypes.Parameter;
            ValueTarget = OutputTypes.Parameter;
        }

        #region Constructors

        /// <summary>
        /// Stores the services and builds the commands. Test depends on Update's can-execute rule,
        /// and the three selection commands share ShowXCanExecute.
        /// </summary>
        public StepViewModel(ICommandFactory commandFactory, IRecordingSession recordingSession,
            IDialogService dialogService,
            IWindowManagementService windowManagementService,
            IStepInfoService stepInfoService,
            IStepModelService stepModelService,
            IMethodDescriptorFactory methodDescriptorFactory,
            IParameterInfoService parameterInfoService,
            IVariableInfoService variableInfoService,
            ITypeConversionService typeConversionService,
            IMessageService messageService,
            IPlaybackService playbackService,
            ITypeExtensionService typeExtensionService,
            ILogger logger)
        {
            mRecordingSession = recordingSession;
            mDialogService = dialogService;
            mWindowManagementService = windowManagementService;
            mStepInfoService = stepInfoService;
            mStepModelService = stepModelService;
            mMethodDescriptorFactory = methodDescriptorFactory;
            mParameterInfoService = parameterInfoService;
            mVariableInfoService = variableInfoService;
            mTypeConversionService = typeConversionService;
            mMessageService = messageService;
            mPlaybackService = playbackService;
            mTypeExtensionService = typeExtensionService;
            mLogger = logger;

            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            UpdateCommand = commandFactory.CreateCommand(UpdateExecute, UpdateCanExecute);
            TestCommand = commandFactory.CreateCommand(TestExecute, TestCanExecute);
            ShowInputParamCommand = commandFactory.CreateCommand(ShowInputParamExecute);
            ShowOutputParamCommand = commandFactory.CreateCommand(ShowOutputParamExecute);
            ShowVariableCommand = commandFactory.CreateCommand(ShowVariableExecute);
            // These three commands are raised from combo box selection changes; ShowXCanExecute
            // makes sure an added item exists before their execute methods index AddedItems[0].
            ShowValueSourceCommand = commandFactory.CreateCommand(ShowValueSourceExecute, ShowXCanExecute);
            ShowValueTargetCommand = commandFactory.CreateCommand(ShowValueTargetExecute, ShowXCanExecute);
            ShowActionCommand = commandFactory.CreateCommand(ShowActionExecute, ShowXCanExecute);
        }
        #endregion

        #region Public Properties

        #region Implementation of IDialogResult<Boolean>

        /// <summary>
        /// False after Cancel and true after a successful Update; exposed through
        /// IDialogResultProvider&lt;Boolean&gt;. A failed update leaves it unchanged.
        /// </summary>
        public Boolean Result { get; protected internal set; }

        #endregion

        #region Implementation of IDialogInitializer

        /// <summary>
        /// Expects exactly three arguments, in order: an IDIContainer, a Models.Step and a bool for
        /// ExecuteOnSave. Any other shape throws ArgumentException. The step model service is
        /// initialized before anything reads ControlType or Actions. Source, target and action go
        /// straight into fields so their setters do not rebuild state, and the full list of change
        /// notifications at the end makes up for that.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            if (!(arguments is object[] args))
                throw new ArgumentException("Not an object[].", nameof(arguments));

            if (args.Length != 3)
                throw new ArgumentException("arguments does not have 3 values.", nameof(arguments));

            if (!(args[0] is IDIContainer recordingContainer))
                throw new ArgumentException("arguments[0] is not an IDIContainer.", nameof(arguments));

            // The container is stored before the step is checked, so it stays assigned even when a
            // later argument check throws.
            mRecordingContainer = recordingContainer;

            if (!(args[1] is Models.Step step))
                throw new ArgumentException("arguments[1] is not a Step.", nameof(arguments));

            Step = step;

            if (!(args[2] is bool executeOnSave))
                throw new ArgumentException("arguments[2] is not a bool.", nameof(arguments));

            ExecuteOnSave = executeOnSave;

            //intialize stuff for test screen
            mStepModelService.Initialize(Step);
            // The Name setter validates at once, but ValueSource and ValueTarget are not copied
            // yet. The Validate run by the last setter here, Variable, is the one that sees the
            // finished state.
            Name = Step.ControlName;
            mAction = Step.MemberData;
            // Both are written to fields, not properties, so that a Control source does not build
            // a temporary step and the descriptor is not rebuilt in carry-over mode.
            mValueSource = Step.PrimaryInput.InputType;
            mValueTarget = Step.OutputInfo.OutputType;
            // The stored input description is kept only for a Control source; any other source
            // starts with an empty string.
            ControlParameter = ValueSource == InputTypes.Control ? Step.InputDescription : string.Empty;
            // Runs after mAction and mValueSource are set, because it reads Action and
            // ValueSource. True means values are loaded from the step's stored inputs, not carried
            // over from a previous descriptor.
            InitializeStaticParameters(true);
            // The step keeps parameter names, while the form shows aliases; both entry and exit
            // values are mapped through the parameter info service.
            EntryPointParameter = mParameterInfoService.GetEntryPointParameterAliasFromName(Step.PrimaryInput.ParameterInfo?.Name);
            ExitPointParameter = mParameterInfoService.GetExitPointParameterAliasFromName(Step.OutputInfo.ParameterInfo?.Name);
            // Which stored variable is shown (input or output) depends on the action's member
            // usage; see GetVariableName.
            Variable = GetVariableName();

            // Every bound property is announced here because the values above were written to
            // fields and the lists now come from the newly initialized step model service.
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(ControlType));
            RaisePropertyChanged(nameof(Actions));
            RaisePropertyChanged(nameof(Action));
            RaisePropertyChanged(nameof(ExecuteOnSave));
            RaisePropertyChanged(nameof(ValueSources));
            RaisePropertyChanged(nameof(ValueSource));
            RaisePropertyChanged(nameof(ValueTargets));
            RaisePropertyChanged(nameof(ValueTarget));
            RaisePropertyChanged(nameof(ControlParameter));
            RaisePropertyChanged(nameof(EntryPointParameters));
            RaisePropertyChanged(nameof(EntryPointParameter));
            RaisePropertyChanged(nameof(ExitPointParameters));
            RaisePropertyChanged(nameof(ExitPointParameter));
            RaisePropertyChanged(nameof(Variables));
            RaisePropertyChanged(nameof(Variable));
            RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
            RaisePropertyChanged(nameof(ActionTypeVisibility));
            RaisePropertyChanged(nameof(ValueSourceTypeVisibility));
            RaisePropertyChanged(nameof(ValueTargetTypeVisibility));
            RaisePropertyChanged(nameof(NonStaticParameterLabelVisibility));
            RaisePropertyChanged(nameof(NonStaticParameterLabel));
            RaisePropertyChanged(nameof(NonStaticOutputParameterLabelVisibility));
            RaisePropertyChanged(nameof(ControlParameterVisibility));
            RaisePropertyChanged(nameof(EntryPointParameterVisibility));
            RaisePropertyChanged(nameof(ExitPointParameterVisibility));
            RaisePropertyChanged(nameof(VariableVisibility));
            RaisePropertyChanged(nameof(InputVariableVisibility));
            RaisePropertyChanged(nameof(NonStaticOutputParameterLabel));
        }

        #endregion

        /// <summary>
        /// Gets the step information.
        /// </summary>
        /// <value>The step information.</value>
        protected internal Models.Step Step { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [close window].
        /// </summary>
        /// <value><c>true</c> if [close window]; otherwise, <c>false</c>.</value>
        public Boolean CloseWindow
        {
            get => mCloseWindow;
            // Raises the change notification on every set, even when the value is the same.
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        /// <summary>
        /// Gets or sets the name of the step
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                RaisePropertyChanged(nameof(Name));
                // Validate clears all errors and reports only the first failing field, so each
                // edit refreshes the whole error state, not just this field's.
                Validate();
            }
        }

        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        /// <value>
        /// The type of the control.
        /// </value>
        public TypeDisplayNameModel ControlType => mStepModelService.ControlType;

        /// <summary>
        /// Gets the actions.
        /// </summary>
        /// <value>
        /// The actions.
        /// </value>
        public ICollection<MemberData> Actions => mStepModelService.Actions;

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public virtual MemberData Action
        {
            get => mAction;
            set
            {
                // Compares the old and new action. Example: switching from a property getter (no
                // parameters, has output) to a one-parameter method makes hadParameters false and
                // hasParameters true, so ValueSource becomes Static. It also makes hadOutput true
                // and hasOutput false, so ValueTarget becomes None.
                var hadParameters = mMemberParameterInfo.HasParameters(mAction);
                var hasParameters = mMemberParameterInfo.HasParameters(value);

                var hadOutput = HasOutput(mAction);
                var hasOutput = HasOutput(value);

                // Assigned before the ValueSource and ValueTarget setters run below, because
                // InitializeStaticParameters inside them reads Action.
                mAction = value;

                // When the presence of parameters changes, the ValueSource setter resets the
                // source and rebuilds the descriptor. When both actions have parameters, the
                // source is kept, but the parameter list may differ, so the descriptor is rebuilt
                // here instead.
                if (hadParameters != hasParameters)
                {
                    ValueSource = hasParameters ? InputTypes.Static : InputTypes.None;
                }
                else if (hasParameters)
                {
                    // False carries values over from the previous descriptor where the type
                    // conversion service allows it, and uses defaults otherwise.
                    InitializeStaticParameters(false);
                    RaisePropertyChanged(nameof(ValueSource));
                    RaisePropertyChanged(nameof(ControlParameterVisibility));
                    RaisePropertyChanged(nameof(NonStaticParameterLabelVisibility));
                    RaisePropertyChanged(nameof(NonStaticParameterLabel));
                    RaisePropertyChanged(nameof(EntryPointParameterVisibility));
                }

                if (hadOutput != hasOutput)
                {
                    // A newly chosen getter defaults its output to a parameter; an action without
                    // output sets None, which collapses the target controls.
                    ValueTarget = hasOutput ? OutputTypes.Parameter : OutputTypes.None;
                }
                else if (hasOutput)
                {
                    // The output target is kept, but the descriptor is rebuilt because, for manual
                    // steps, out parameters are hidden according to ValueTarget.
                    InitializeStaticParameters(false);
                    RaisePropertyChanged(nameof(ValueTarget));
                    RaisePropertyChanged(nameof(NonStaticOutputParameterLabelVisibility));
                    RaisePropertyChanged(nameof(ExitPointParameterVisibility));
                    RaisePropertyChanged(nameof(VariableVisibility));
                }

                // Raised after every change, because the valid sources and targets and several
                // visibilities depend on the action.
                RaisePropertyChanged(nameof(Action));
                RaisePropertyChanged(nameof(ValueSources));
                RaisePropertyChanged(nameof(ValueTargets));
                RaisePropertyChanged(nameof(ValueSourceTypeVisibility));
                RaisePropertyChanged(nameof(ValueTargetTypeVisibility));
                RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
                RaisePropertyChanged(nameof(InputVariableVisibility));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [execute on save].
        /// </summary>
        /// <value><c>true</c> if [execute on save]; otherwise, <c>false</c>.</value>
        public Boolean ExecuteOnSave { get; set; }

        /// <summary>
        /// Gets the value sources.
        /// </summary>
        /// <value>
        /// The value sources.
        /// </value>
        public ICollection<InputTypes> ValueSources => mStepModelService.GetValidInputTypes(ValueSource);

        /// <summary>
        /// Gets or sets the type of the value source.
        /// </summary>
        /// <value>
        /// The type of the value source.
        /// </value>
        public InputTypes ValueSource
        {
            get => mValueSource;
            set
            {
                // Stored before anything else so that InitializeStaticParameters and the
                // visibility properties read the new source.
                mValueSource = value;

                // For a Control source, a temporary step with id 0 is built. It copies the edited
                // step's application, control, stored member and primary input, but with InputType
                // Control. SetInfo then fills in its InputDescription, which becomes
                // ControlParameter. The copy uses Step.MemberData, not the action now selected.
                if (mValueSource == InputTypes.Control)
                {
                    var targetStep = new Models.Step(0)
                    {
                        Application = Step.Application,
                        ControlId = Step.ControlId,
                        MemberData = Step.MemberData,
                        InputInfo = new[]
                        {
                            new InputInfo
                            {
                                InputType = InputTypes.Control, ValueType = Step.PrimaryInput.ValueType, ParameterInfo = Step.PrimaryInput.ParameterInfo, InputValue = Step.PrimaryInput.InputValue, SelectedTarget = Step.PrimaryInput.SelectedTarget, MatchingTargets = Step.PrimaryInput.MatchingTargets
                            }
                        }
                    };

                    mStepInfoService.SetInfo(targetStep);
                    ControlParameter = targetStep.InputDescription;
                }

                if (mMemberParameterInfo != null)
                {
                    // Rebuilds the descriptor in carry-over mode; ShouldHideFirstParam depends on
                    // ValueSource, so the first parameter appears in the grid only for a Static
                    // source.
                    InitializeStaticParameters(false);
                }

                RaisePropertyChanged(nameof(ControlParameterVisibility));
                RaisePropertyChanged(nameof(NonStaticParameterLabelVisibility));
                RaisePropertyChanged(nameof(NonStaticParameterLabel));
                RaisePropertyChanged(nameof(EntryPointParameterVisibility));
                RaisePropertyChanged(nameof(ControlParameter));
                RaisePropertyChanged(nameof(ValueSource));
                RaisePropertyChanged(nameof(InputVariableVisibility));
                RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
            }
        }

        /// <summary>
        /// Gets the value targets.
        /// </summary>
        /// <value>
        /// The value targets.
        /// </value>
        public virtual ICollection<OutputTypes> ValueTargets => mStepModelService.GetValidOutputTypes(Action);

        /// <summary>
        /// Gets or sets the type of the value target.
        /// </summary>
        /// <value>
        /// The type of the value target.
        /// </value>
        public OutputTypes ValueTarget
        {
            get => mValueTarget;
            set
            {
                // Only notifications follow; the dependent visibilities are computed from
                // mValueTarget each time they are read.
                mValueTarget = value;

                RaisePropertyChanged(nameof(NonStaticOutputParameterLabelVisibility));
                RaisePropertyChanged(nameof(ExitPointParameterVisibility));
                RaisePropertyChanged(nameof(VariableVisibility));
                RaisePropertyChanged(nameof(ValueTarget));
                RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the control parameter.
        /// </summary>
        /// <value>
        /// The control parameter.
        /// </value>
        public string ControlParameter
        {
            get => mControlParameter;
            set
            {
                mControlParameter = value;
                RaisePropertyChanged(nameof(ControlParameter));
                // Validate also runs from this setter when the Control branch of ValueSource
                // assigns a description.
                Validate();
            }
        }

        /// <summary>
        /// Gets or sets the method descriptor.
        /// </summary>
        /// <value>
        /// The method descriptor.
        /// </value>
        public IMethodDescriptor MethodDescriptor
        {
            get => mMethodDescriptor;
            set
            {
                mMethodDescriptor = value;
                RaisePropertyChanged(nameof(MethodDescriptor));
                // PropertyGridVisibility depends on the descriptor's property count, so it is
                // announced together with the descriptor.
                RaisePropertyChanged(nameof(PropertyGridVisibility));
            }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public ICollection<string> EntryPointParameters => mParameterInfoService.GetInputParameters().Select(p => p.Alias).ToList();

        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public string EntryPointParameter
        {
            get => mEntryPointParameter;
            set
            {
                mEntryPointParameter = value;
                RaisePropertyChanged(nameof(EntryPointParameter));
                // Same pattern as the other text fields: store, notify, then revalidate the whole
                // form.
                Validate();
            }
        }

        /// <summary>
        /// Gets the exit point parameters.
        /// </summary>
        /// <value>
        /// The exit point parameters.
        /// </value>
        public ICollection<string> ExitPointParameters => mParameterInfoService.GetOutputParameters().Select(p => p.Alias).ToList();

        /// <summary>
        /// Gets or sets the exit point parameter.
        /// </summary>
        /// <value>
        /// The exit point parameter.
        /// </value>
        public string ExitPointParameter
        {
            get => mExitPointParameter;
            set
            {
                mExitPointParameter = value;
                RaisePropertyChanged(nameof(ExitPointParameter));
                // An empty alias fails validation only while ExitPointParameterVisibility is
                // Visible, that is, while ValueTarget is Parameter.
                Validate();
            }
        }

        /// <summary>
        /// Gets the variables.
        /// </summary>
        /// <value>
        /// The variables.
        /// </value>
        public ICollection<string> Variables => mVariableInfoService.GetVariables().Select(p => p.Name).ToList();

        /// <summary>
        /// Gets or sets the variable.
        /// </summary>
        /// <value>
        /// The variable.
        /// </value>
        public string Variable
        {
            get => mVariable;
            set
            {
                mVariable = value;
                RaisePropertyChanged(nameof(Variable));
                // One Variable value serves both as the input variable and the output variable;
                // Validate checks it when either one is visible.
                Validate();
            }
        }

        /// <summary>
        /// Gets the value source type visibility.
        /// </summary>
        /// <value>
        /// The value source type visibility.
        /// </value>
        public Visibility ValueSourceTypeVisibility => ValueSource == InputTypes.None ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets the action visibility.
        /// </summary>
        /// <value>
        /// The action visibility.
        /// </value>
        public Visibility ActionTypeVisibility => mStepModelService != null && !mStepModelService.IsActionTarget ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets the value target type visibility.
        /// </summary>
        /// <value>
        /// The value target type visibility.
        /// </value>
        public Visibility ValueTargetTypeVisibility => ValueTarget == OutputTypes.None ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets the non static parameter label visibility.
        /// </summary>
        /// <value>
        /// The non static parameter label visibility.
        /// </value>
        public Visibility NonStaticParameterLabelVisibility =>
            ValueSource == InputTypes.Control || ValueSource == InputTypes.Parameter || ValueSource == InputTypes.Variable ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets or sets the non static parameter label.
        /// </summary>
        /// <value>
        /// The non static parameter label.
        /// </value>
        public string NonStaticParameterLabel { get; set; }

        /// <summary>
        /// Gets the non static output parameter label.
        /// </summary>
        /// <value>
        /// The non static output parameter label.
        /// </value>
        public string NonStaticOutputParameterLabel { get; set; }

        /// <summary>
        /// Gets the non static parameter label visibility.
        /// </summary>
        /// <value>
        /// The non static parameter label visibility.
        /// </value>
        public Visibility NonStaticOutputParameterLabelVisibility => ValueTarget == OutputTypes.Parameter || ValueTarget == OutputTypes.Variable ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the control parameter visibility.
        /// </summary>
        /// <value>
        /// The control parameter visibility.
        /// </value>
        public Visibility ControlParameterVisibility => ValueSource == InputTypes.Control ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the control parameter visibility.
        /// </summary>
        /// <value>
        /// The control parameter visibility.
        /// </value>
        public Visibility EntryPointParameterVisibility => ValueSource == InputTypes.Parameter ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the control parameter visibility.
        /// </summary>
        /// <value>
        /// The control parameter visibility.
        /// </value>
        public Visibility ExitPointParameterVisibility => ValueTarget == OutputTypes.Parameter ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the input variable visibility.
        /// </summary>
        /// <value>
        /// The input variable visibility.
        /// </value>
        public Visibility InputVariableVisibility => ValueSource == InputTypes.Variable ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the out variable visibility.
        /// </summary>
        /// <value>
        /// The out variable visibility.
        /// </value>
        public Visibility VariableVisibility => ValueTarget == OutputTypes.Variable ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the new parameter separator visibility.
        /// </summary>
        /// <value>
        /// The new parameter separator visibility.
        /// </value>
        public Visibility NewParameterSeparatorVisibility
        {
            // Shows the separator when the visible selector has something to list. Example:
            // ValueSource Static, ValueTarget Variable with two variables gives Visible; with no
            // variables it gives Collapsed. Each check asks the services for a fresh list.
            get
            {
                if (ValueSource == InputTypes.Parameter && EntryPointParameters.Count > 0)
                    return Visibility.Visible;

                if (ValueTarget == OutputTypes.Parameter && ExitPointParameters.Count > 0)
                    return Visibility.Visible;

                if (ValueTarget == OutputTypes.Variable && Variables.Count > 0)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With no descriptor, the lifted comparison of null with 0 is false, so the grid
        /// collapses.
        /// </summary>
        public Visibility PropertyGridVisibility => MethodDescriptor?.GetProperties().Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Only records that disposal happened; a repeated call returns at the guard.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
                return;

            mDisposing = true;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the update command.
        /// </summary>
        /// <value>
        /// The update command.
        /// </value>
        public ICommand UpdateCommand { get; }

        /// <summary>
        /// Gets the test command.
        /// </summary>
        /// <value>
        /// The test command.
        /// </value>
        public ICommand TestCommand { get; }

        /// <summary>
        /// Gets the show input parameter command.
        /// </summary>
        /// <value>
        /// The show input parameter command.
        /// </value>
        public ICommand ShowInputParamCommand { get; }

        /// <summary>
        /// Gets the show output parameter command.
        /// </summary>
        /// <value>
        /// The show output parameter command.
        /// </value>
        public ICommand ShowOutputParamCommand { get; }

        /// <summary>
        /// Gets the show variable command.
        /// </summary>
        /// <value>
        /// The show variable command.
        /// </value>
        public ICommand ShowVariableCommand { get; }

        /// <summary>
        /// Gets the show value source command.
        /// </summary>
        /// <value>
        /// The show value source command.
        /// </value>
        public ICommand ShowValueSourceCommand { get; }

        /// <summary>
        /// Gets the show value target command.
        /// </summary>
        /// <value>
        /// The show value target command.
        /// </value>
        public ICommand ShowValueTargetCommand { get; }

        /// <summary>
        /// Gets the show action command.
        /// </summary>
        /// <value>
        /// The show action command.
        /// </value>
        public ICommand ShowActionCommand { get; }

        #endregion

        #region Protected Internal Methods

        /// <summary>
        /// Only a property getter counts as producing output; null gives false.
        /// </summary>
        protected internal virtual Boolean HasOutput(MemberData memberData)
        {
            return memberData != null && memberData.MemberUsage == MemberUsage.PropertyGet;
        }

        /// <summary>
        /// Closes without saving, leaving the step untouched.
        /// </summary>
        protected internal void CancelExecute(Object parameter)
        {
            Result = false;
            CloseWindow = true;
        }

        /// <summary>
        /// Testing needs an action, like Update, and is not offered while the first input comes
        /// from a control.
        /// </summary>
        protected internal Boolean TestCanExecute(Object parameter)
        {
            return UpdateCanExecute(parameter) && ValueSource != InputTypes.Control;
        }

        protected internal virtual void TestExecute(Object parameter)
        {
            // Invalid forms stop here; Validate has already raised the field error.
            if (!Validate())
                return;

            // A test needs a live session; the error is reported under the "TestCommand" key, not
            // under a field.
            if (mRecordingSession.CurrentState == RecordingState.NoActiveSession)
            {
                RaiseError("TestCommand", "To test recorded steps, an application must be running. Use the Actions menu to Restart the application.");
                return;
            }

            // Built from the editor's current choices, not the saved step, so unsaved edits can be
            // tried. Id 0 marks it as a throwaway step that is never stored.
            Models.Step targetStep = new Models.Step(0)
            {
                Application = Step.Application,
                ControlId = Step.ControlId,
                MemberData = Action,
                OutputInfo = Step.OutputInfo,
                InputInfo = GetInputInfoForAction(Action)?.ToArray()
            };
            // SetInfo runs before CollectInputParameters so the step carries its derived
            // information when inputs are gathered.
            mStepInfoService.SetInfo(targetStep);
            List<Models.Step> testSteps = new List<Models.Step> { targetStep };

            // A false result ends the test before recording is paused.
            if (!mPlaybackService.CollectInputParameters(testSteps, mRecordingSession.AutomationId, mRecordingContainer))
                return;

            // The starting state is captured so that only a session that was recording is paused
            // and later resumed by the finally block.
            var initialState = mRecordingSession.CurrentState;
            try
            {
                if (initialState == RecordingState.Recording)
                {
                    mRecordingSession.Pause();
                }

                // Replaces the OutputInfo copied from the saved step with one built from the
                // current ValueTarget, and resolves the exit alias or variable name.
                OutputInfo outInfo = new OutputInfo { OutputType = ValueTarget };

                if (outInfo.OutputType == OutputTypes.Parameter)
                {
                    outInfo.ParameterInfo = mParameterInfoService.GetExitPointParameterInfoFromAlias(ExitPointParameter);
                }
                else if (outInfo.OutputType == OutputTypes.Variable)
                {
                    outInfo.VariableInfo = mVariableInfoService.GetVariableInfoFromName(Variable);
                }

                targetStep.OutputInfo = outInfo;

                // Runs again because OutputInfo changed after the first SetInfo call.
                mStepInfoService.SetInfo(targetStep);
                mPlaybackService.PlayStep(targetStep);

                // With no output there is nothing to show; the finally block still resumes
                // recording.
                if (outInfo.OutputType == OutputTypes.None)
                    return;

                {
                    // If the output dialog asks to test again, TestExecute runs again from the
                    // start, with validation and input collection. The nested call reads the
                    // session state anew, so if Pause moved it away from Recording, only the outer
                    // call resumes.
                    mPlaybackService.ShowOutputParameters(new[] { targetStep }, mRecordingSession.AutomationId, mRecordingContainer, out var result);
    
                    if (result?.TestAgain == true)
                    {
                        TestExecute(parameter);
                    }
                }
            }
            finally
            {
                if (initialState == RecordingState.Recording)
                {
                    mRecordingSession.Resume();
                }
            }
        }

        /// <summary>
        /// Returns one InputInfo per parameter. The first takes its type from ValueSource, and the
        /// rest are static values from the descriptor. Example: a three-parameter method with a
        /// Parameter source gives [Parameter with info from the entry alias, Static GetValue(1),
        /// Static GetValue(2)]. A parameterless action gives a single entry of type None.
        /// </summary>
        protected internal virtual List<InputInfo> GetInputInfoForAction(MemberData action)
        {
            List<InputInfo> inputInfoList = new List<InputInfo>();
            List<ParameterInfo> parameters = mMemberParameterInfo.GetParameters(action);

            if (parameters.Count == 0)
            {
                inputInfoList.Add(new InputInfo { InputType = InputTypes.None });
            }
            else
            {
                // Only the first parameter can be fed from outside; a Static source reads its
                // value from descriptor index 0.
                inputInfoList.Add(new InputInfo { InputType = ValueSource });
                switch (inputInfoList[0].InputType)
                {
                    case InputTypes.Static:
                        inputInfoList[0].InputValue = MethodDescriptor.GetValue(0);
                        break;

                    case InputTypes.Parameter:
                        inputInfoList[0].ParameterInfo = mParameterInfoService.GetEntryPointParameterInfoFromAlias(EntryPointParameter);
                        break;

                    case InputTypes.Variable:
                        inputInfoList[0].VariableInputInfo = mVariableInfoService.GetVariableInfoFromName(Variable);
                        break;

                    case InputTypes.Control:
                        mMessageService.ShowMessage("TODO: test step with control input");
                        return inputInfoList;
                }

                // Starts at 1 and adds one entry per pass, so list index i, parameter i and
                // descriptor value i stay aligned.
                for (int i = 1; i < parameters.Count; i++)
                {
                    inputInfoList.Add(new InputInfo());
                    inputInfoList[i].InputType = InputTypes.Static;
                    inputInfoList[i].InputValue = MethodDescriptor.GetValue(i);
                }
            }
            return inputInfoList;
        }

        /// <summary>
        /// Saving needs an action, because UpdateStep and the log message both read Action.
        /// </summary>
        protected internal Boolean UpdateCanExecute(Object parameter)
        {
            return Action != null;
        }

        /// <summary>
        /// Validates, then passes every editor choice to UpdateStep together with the session's
        /// automation id. If ExecuteOnSave is set, the saved step is tested before the dialog
        /// closes. Any exception from saving or testing is logged and shown through RaiseError, and
        /// the dialog stays open with Result unchanged.
        /// </summary>
        protected internal virtual void UpdateExecute(Object parameter)
        {
            if (!Validate())
                return;

            try
            {
                // Action.DisplayName is safe to read here only because UpdateCanExecute requires a
                // non-null Action.
                mLogger.LogInformation<StepViewModel>(StudioLoggerConsts.RECORDING, $"Step created - editor invoked - saving step {Name}: {Action.DisplayName}.");

                mStepModelService.UpdateStep(Name, Action, ValueSource, EntryPointParameter, ControlParameter, MethodDescriptor, 
                    ValueTarget, ExitPointParameter, Variable, mRecordingSession.AutomationId);

                if (ExecuteOnSave)
                {
                    TestExecute(null);
                }
                // Set only after UpdateStep and the optional test return without throwing.
                Result = true;
                CloseWindow = true;

                mLogger.LogDebug<StepViewModel>(StudioLoggerConsts.RECORDING, "UpdateExecute - step saved.");
            }
            catch (Exception e)
            {
                mLogger.LogError<StepViewModel>(StudioLoggerConsts.RECORDING, e, "UpdateExecute - exception while saving step.");

                RaiseError(e.Message);
            }
        }

        /// <summary>
        /// Opens the parameter dialog over the top-most StepView for an input parameter, passing
        /// whether the step is control sensitive. A null result means nothing was chosen and the
        /// form stays as it was.
        /// </summary>
        protected internal void ShowInputParamExecute(Object parameter)
        {
            var kwargs = new Dictionary<string, object>();

            string inputParam = mDialogService.ShowDialog<ParameterView, string>(
                mWindowManagementService.GetTopMostWindow<StepView>(), mRecordingContainer, new object[] { ParameterKind.Input, Step.IsControlSensitive }, kwargs);

            if (inputParam != null)
            {
                EntryPointParameter = inputParam;
                // The alias list is re-read from the service so the returned value can appear in
                // the combo box.
                RaisePropertyChanged(nameof(EntryPointParameters));
                RaisePropertyChanged(nameof(EntryPointParameter));
                RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
            }
        }

        /// <summary>
        /// Same flow as ShowInputParamExecute, but asks for an output parameter and updates
        /// ExitPointParameter.
        /// </summary>
        protected internal void ShowOutputParamExecute(Object parameter)
        {
            var kwargs = new Dictionary<string, object>();

            string outputParam = mDialogService.ShowDialog<ParameterView, string>(
                mWindowManagementService.GetTopMostWindow<StepView>(), mRecordingContainer, new object[] { ParameterKind.Output, Step.IsControlSensitive }, kwargs);

            if (outputParam != null)
            {
                ExitPointParameter = outputParam;
                RaisePropertyChanged(nameof(ExitPointParameters));
                RaisePropertyChanged(nameof(ExitPointParameter));
                RaisePropertyChanged(nameof(NewParameterSeparatorVisibility));
            }
        }

        /// <summary>
        /// Same flow again for a variable; the chosen name fills the single Variable field used for
        /// both input and output.
        /// </summary>
        protected internal void ShowVariableExecute(Object parameter)
        {
            var kwargs = new Dictionary<string, object>();
            string outputVariable = mDialogService.ShowDialog<ParameterView, string>(
                mWindowManagementService.GetTopMostWindow<StepView>(), mRecordingContainer, new object[] { ParameterKind.Variable, Step.IsControlSensitive }, kwargs);

            if (outputVariable != null)
            {
                Variable = outputVariable;
                RaisePropertyChanged(nameof(Variables));
                RaisePropertyChanged(nameof(Variable));
            }
        }

        /// <summary>
        /// True only for a SelectionChangedEventArgs with at least one added item; null or any
        /// other parameter type gives false.
        /// </summary>
        protected internal Boolean ShowXCanExecute(Object parameter)
        {
            SelectionChangedEventArgs args = parameter as SelectionChangedEventArgs;
            return args != null && args.AddedItems != null && args.AddedItems.Count > 0;
        }

        protected internal void ShowValueSourceExecute(Object parameter)
        {
            // The cast and index rely on ShouldXCanExecute having approved this parameter; the
            // item text is mapped back to the enum member with that description.
            string desc = ((SelectionChangedEventArgs)parameter).AddedItems[0].ToString();

            ValueSource = EnumExtensions.GetEnumValueFromDescription<InputTypes>(typeof(InputTypes), desc);

            //because control text param retains its value when no longer needed
            ClearErrors();
        }

        protected internal void ShowValueTargetExecute(Object parameter)
        {
            // Same mapping as for the value source, into OutputTypes.
            string desc = ((SelectionChangedEventArgs)parameter).AddedItems[0].ToString();

            ValueTarget = EnumExtensions.GetEnumValueFromDescription<OutputTypes>(typeof(OutputTypes), desc);

            //because text param retains its value when no longer needed
            ClearErrors();
        }

        protected internal virtual void ShowActionExecute(Object parameter)
        {
            // Actions are matched by display name. With no match, Action becomes null, which
            // through the setter moves source and target to None if the old action had parameters
            // or output, and disables Update.
            string description = ((SelectionChangedEventArgs)parameter).AddedItems[0].ToString();

            Action = Actions.FirstOrDefault(i => i.DisplayName == description);

            //because text param retains its value when no longer needed
            ClearErrors();
        }

        /// <summary>
        /// The first parameter is hidden from the grid whenever its value comes from elsewhere.
        /// Example: index 0 with a Parameter source gives true, index 0 with Static gives false,
        /// and any index above 0 gives false.
        /// </summary>
        protected internal virtual bool ShouldHideFirstParam(int idx)
        {
            return idx == 0 && ValueSource != InputTypes.Static;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Resolves the MethodInfo behind the action and builds per-parameter attributes: the
        /// display order and label, hidden markers and a sensitive marker. It then asks the factory
        /// for a new descriptor and fills its values, from the step's stored inputs when
        /// initFromStep is true, or otherwise by carrying over convertible values from the previous
        /// descriptor.
        /// </summary>
        protected void InitializeStaticParameters(Boolean initFromStep)
        {
            var parameters = mMemberParameterInfo.GetParameters(Action);

            MethodInfo info = null;
            // Only methods and property setters take parameters here; a getter or a null action
            // leaves info null, and MethodDescriptor is cleared below.
            if (Action?.MemberUsage == MemberUsage.Method)
            {
                info = Action.MemberInfo as MethodInfo;
            }
            else if (Action?.MemberUsage == MemberUsage.PropertySet)
            {
                info = (Action.MemberInfo as PropertyInfo)?.SetMethod;
            }

            if (info != null)
            {
                Dictionary<string, List<Attribute>> attributes = new Dictionary<string, List<Attribute>>();

                for (int i = 0; i < parameters.Count; i++)
                {
                    var paraName = parameters[i].Name;

                    // Order i keeps grid rows in parameter order; the label comes from GetName.
                    var display = new DisplayAttribute { Order = i, Name = GetName(parameters, i) };

                    attributes.Add(paraName, new List<Attribute> { display });

                    // The label of the hidden first parameter is reused beside the non-static
                    // input control. It is not announced here; callers raise
                    // NonStaticParameterLabel afterwards.
                    if (ShouldHideFirstParam(i))
                    {
                        attributes[paraName].Add(new BrowsableAttribute(false));
                        NonStaticParameterLabel = display.Name;
                    }

                    // Extra rules for manual steps: while an output target is set, out parameters
                    // are hidden and their label is kept for the output field. The method may also
                    // name one parameter to hide through its attribute.
                    if (Step is ManualStep)
                    {
                        if (ValueTarget != OutputTypes.None && parameters[i].IsOut)
                        {
                            attributes[paraName].Add(new BrowsableAttribute(false));
                            NonStaticOutputParameterLabel = display.Name;
                        }

                        // GetCustomAttribute returns a single attribute, so this check covers one
                        // named parameter per method.
                        RecordingManualStepParameterAttribute at = info.GetCustomAttribute<RecordingManualStepParameterAttribute>();
                        if (at != null && at.ParamName == paraName && !at.Show)
                            attributes[paraName].Add(new BrowsableAttribute(false));
                    }

                    // Hidden parameters listed on the method are removed from the grid for every
                    // kind of step, not just manual ones.
                    HiddenRecordingParameters hide = info.GetCustomAttribute<HiddenRecordingParameters>();

                    if (hide != null)
                    {
                        foreach (string n in hide.Parameters)
                        {
                            if (n == paraName)
                                attributes[paraName].Add(new BrowsableAttribute(false));
                        }
                    }

                    // Static primitive values on a control-sensitive step are marked sensitive;
                    // parameters fed from elsewhere and non-primitive types are not.
                    if (Step.IsControlSensitive && ValueSource == InputTypes.Static && mTypeExtensionService.IsPrimitiveType(parameters[i].ParameterType))
                    {
                        attributes[paraName].Add(new SensitiveAttribute());
                    }
                }

                IMethodDescriptor descriptor;
                // The dictionary gets one entry per parameter, so this branch is taken exactly
                // when the member has parameters; out parameters are included only for manual
                // steps.
                if (attributes.Count > 0)
                {
                    descriptor = mMethodDescriptorFactory.GetDescriptor(info, ShouldIncludeOutParam(), false, attributes);
                }
                else
                {
                    descriptor = mMethodDescriptorFactory.GetDescriptor(info, false, false);
                }

                // The old descriptor is kept so carry-over mode can read its values after the new
                // one is in place.
                var prevMethodDescriptor = MethodDescriptor;
                MethodDescriptor = descriptor;

                //if this view is being initialized with an existing input/output - get the current value - otherwise, get the default value
                if (initFromStep)
                {
                    // For each parameter: if the new descriptor has a property for every parameter
                    // and that property's converter supplies defaults, the declared default or the
                    // converter default is used. Otherwise a stored Static value is copied for
                    // non-out parameters, which requires Step.InputInfo to have an entry at that
                    // index.
                    for (var i = 0; i < parameters.Count; i++)
                    {
                        // Guards the index into GetProperties(); with fewer properties than
                        // parameters, the converter path is skipped for every index.
                        if (MethodDescriptor.GetProperties().Count >= parameters.Count)
                        {
                            IDefaultValueConverter converter = MethodDescriptor.GetProperties()[i]?.Converter as IDefaultValueConverter;
                            if (converter != null)
                            {
                                object defaultValue = converter.GetDefault(parameters[i].Name);
                                MethodDescriptor.SetValue(i, parameters[i].HasDefaultValue ? parameters[i].DefaultValue : defaultValue);
                                continue;
                            }
                        }

                        //set initial non-out values
                        if (!parameters[i].IsOut && Step.InputInfo[i].InputType == InputTypes.Static)
                        {
                            MethodDescriptor.SetValue(i, Step.InputInfo[i].InputValue);
                        }
                    }
                }
                else
                {
                    // For each parameter, starts from the old descriptor's value at the same
                    // index, or from a converter default if the new property has one. That value
                    // is set unchanged when the conversion service says its runtime type can
                    // become the parameter type. Example: 5 from an int parameter moving to a long
                    // parameter is kept if CanConvert(int, long) is true.
                    for (var i = 0; i < parameters.Count; i++)
                    {
                        bool convertWorked = false;

                        try
                        {
                            var currentValue = prevMethodDescriptor?.GetValue(i);
                            // The same guard as the initFromStep branch: converter defaults are
                            // read only when the descriptor has a property for every parameter.
                            if (MethodDescriptor.GetProperties()?.Count >= parameters.Count)
                            {
                                IDefaultValueConverter converter = MethodDescriptor.GetProperties()?[i]?.Converter as IDefaultValueConverter;
                                if (converter != null)
                                {
                                    currentValue = converter.GetDefault(parameters[i].Name);
                                }
                            }

                            //convert the current value to the new type if possible - otherwise, get the default for this type
                            if (currentValue != null)
                            {
                                var currentType = currentValue.GetType();
                                var targetType = parameters[i].ParameterType;
                                bool success = mTypeConversionService.CanConvert(currentType, targetType);

                                // The value is stored as it is; CanConvert only decides whether to
                                // keep it.
                                if (success)
                                {
                                    MethodDescriptor.SetValue(i, currentValue);
                                    convertWorked = true;
                                }
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }

                        // Reached when nothing was carried over, including when an
                        // ArgumentOutOfRangeException above was swallowed.
                        if (!convertWorked)
                        {
                            object defaultValue = mStepModelService.GetDefaultValue(parameters[i]);

                            // A string parameter with no service default gets an empty string
                            // instead of null.
                            if (defaultValue == null && parameters[i].ParameterType == typeof(string))
                            {
                                defaultValue = string.Empty;
                            }

                            // A default declared on the parameter itself wins over the service
                            // default.
                            MethodDescriptor.SetValue(i, parameters[i].HasDefaultValue ? parameters[i].DefaultValue : defaultValue);
                        }
                    }
                }
            }
            else
            {
                // No method to describe, so the grid collapses through PropertyGridVisibility.
                MethodDescriptor = null;
            }
        }

        #endregion

        #region Implementation of IValidationProvider

        /// <summary>
        /// Clears all errors, then checks the visible fields in a fixed order: variable, entry
        /// parameter, exit parameter, control text, and Name last. It stops at the first failure,
        /// so at most one error is shown. Example: an empty Name with a visible, empty entry
        /// parameter reports only EntryPointParameter.
        /// </summary>
        public override Boolean Validate()
        {
            ClearErrors();

            // The one Variable field is required when either the input or the output variable
            // selector is shown.
            if (VariableVisibility == Visibility.Visible || InputVariableVisibility == Visibility.Visible)
            {
                if (String.IsNullOrWhiteSpace(Variable))
                {
                    RaiseError(nameof(Variable), "Field is empty");
                    return false;
                }
            }

            if (EntryPointParameterVisibility == Visibility.Visible)
            {
                if (String.IsNullOrWhiteSpace(EntryPointParameter))
                {
                    RaiseError(nameof(EntryPointParameter), "Field is empty");
                    return false;
                }
            }

            if (ExitPointParameterVisibility == Visibility.Visible)
            {
                if (String.IsNullOrWhiteSpace(ExitPointParameter))
                {
                    RaiseError(nameof(ExitPointParameter), "Field is empty");
                    return false;
                }
            }

            if (ControlParameterVisibility == Visibility.Visible)
            {
                if (String.IsNullOrWhiteSpace(ControlParameter))
                {
                    RaiseError(nameof(ControlParameter), "Field is empty");
                    return false;
                }
            }

            // Name is always required, whatever the source and target.
            if (String.IsNullOrWhiteSpace(Name))
            {
                RaiseError(nameof(Name), "Field is empty");
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the grid label for a parameter. On manual steps, out parameters are labeled
        /// "Value" and others are title-cased, so "userName" becomes "Username". Otherwise a lone
        /// parameter named "value", as on a property setter, becomes "Value", and others get a
        /// prefix, such as "Value: count".
        /// </summary>
        private string GetName(List<ParameterInfo> pi, int index)
        {
            var str = pi[index].Name;

            if (Step is ManualStep)
            {
                if (pi[index].IsOut)
                    return "Value";

                TextInfo info = CultureInfo.CurrentCulture.TextInfo;
                str = info.ToTitleCase(str);
                return str;
            }

            if (pi.Count == 1 && str == "value")
                return "Value";

            return "Value: " + str;
        }

        /// <summary>
        /// Out parameters appear in the descriptor only for manual steps, matching GetName and the
        /// out-parameter hiding rule.
        /// </summary>
        private bool ShouldIncludeOutParam()
        {
            return Step is ManualStep;
        }

        /// <summary>
        /// Property setters, and methods on non-manual steps, take the variable from the primary
        /// input. Getters and manual-step methods take it from the output. Null is returned when
        /// the chosen side has no variable or only a blank name.
        /// </summary>
        private string GetVariableName()
        {
            if (mAction?.MemberUsage == MemberUsage.PropertySet || (mAction?.MemberUsage == MemberUsage.Method && !(Step is ManualStep)))
            {
                if (Step.PrimaryInput.VariableInputInfo != null && !String.IsNullOrWhiteSpace(Step.PrimaryInput.VariableInputInfo.Name))
                    return Step.PrimaryInput.VariableInputInfo.Name;
            }
            else
            {
                if (Step.OutputInfo.VariableInfo != null && !String.IsNullOrWhiteSpace(Step.OutputInfo.VariableInfo.Name))
                    return Step.OutputInfo.VariableInfo.Name;
            }

            return null;
        }

        #endregion
    }
}
