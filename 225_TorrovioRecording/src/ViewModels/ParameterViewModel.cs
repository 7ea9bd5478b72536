/*
 * Runs the dialog that creates a new input parameter, output parameter or local variable. The
 * opener calls InitializeDialog first with a pair of the parameter kind and a sensitivity flag,
 * which sets the title and the default type. The add command checks the name, registers it with
 * the service for that kind and returns it as Result. Cancel returns null instead, and both
 * commands close the window through CloseWindow.
 */
namespace Torrovio.Recording.ViewModels
{
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Recording.Services;
    using System;
    using System.Linq;
    using System.Windows.Input;
    using global::RaltaRix.Automation.Design.ConnectionBlocks;

    [Service(typeof(ParameterViewModel), ServiceType.ViewModel, SupportedContainers.Design | SupportedContainers.Container)]
    public class ParameterViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        private readonly IParameterInfoService mParameterInfoService;
        private readonly IVariableInfoService mVariableInfoService;
        private readonly IRecordingParameterTypeService mRecordingParameterTypeService;
        private bool mCloseWindow = false;
        /// <summary>
        /// This is assigned only in InitializeDialog, so AddParamExecute depends on that call
        /// having run first.
        /// </summary>
        private ParameterKind mParameterKind;

        /// <summary>
        /// This is the name the user typed. Validate checks it, and it becomes Result when the
        /// dialog adds it.
        /// </summary>
        public string NewParameter { get; set; }
        
        public ParameterViewModel(ICommandFactory commandFactory,
                                  IParameterInfoService parameterInfoService,
                                  IVariableInfoService variableInfoService,
                                  IRecordingParameterTypeService recordingParameterTypeService)
        {
            mParameterInfoService = parameterInfoService;
            mVariableInfoService = variableInfoService;
            mRecordingParameterTypeService = recordingParameterTypeService;

            AddParamCommand = commandFactory.CreateCommand(AddParamExecute, null);
            CancelParamCommand = commandFactory.CreateCommand(CancelParamExecute, null);
        }

        /// <summary>
        /// The argument must be an object array of length 2 holding a ParameterKind and then a
        /// bool, or this throws ArgumentException. For example, passing Output and true gives the
        /// title "Create output parameter" and SensitiveData as the default type.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            if (!(arguments is object[] data) || data.Length != 2)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 2");
            }

            if (!(data[0] is ParameterKind))
            {
                throw new ArgumentException($"First argument of {typeof(object[])} expected to be of type {typeof(ParameterKind)}.");
            }
            mParameterKind = (ParameterKind)data[0];

            if (!(data[1] is bool))
            {
                throw new ArgumentException($"Second argument of {typeof(object[])} expected to be of type {typeof(bool)}.");
            }
            bool isSensitive = (bool)data[1];

            switch (mParameterKind)
            {
                case ParameterKind.Input:
                    TitleLabel = "Create input parameter";
                    break;
                case ParameterKind.Output:
                    TitleLabel = "Create output parameter";
                    break;
                case ParameterKind.Variable:
                    TitleLabel = "Create local variable";
                    break;
                default:
                    throw new ArgumentException("Invalid parameter type");
            }

            // The offered types are the service's supported types, each turned into a ParamType by
            // the converter.
            NewParameterTypes = mRecordingParameterTypeService.SupportedTypes.Select(ParamTypeConverter.GetParamType).ToList();

            // Single throws unless exactly one offered type matches, so the supported types must
            // include exactly one string entry, or one SensitiveData entry when the flag is set.
            NewParameterType = NewParameterTypes.Single(p => isSensitive ? p.Type == typeof(SensitiveData) : p.Type == typeof(string));

            // These are plain auto-properties that raise no notification of their own, so they are
            // raised here after all three have been set.
            RaisePropertyChanged(nameof(TitleLabel));
            RaisePropertyChanged(nameof(NewParameterTypes));
            RaisePropertyChanged(nameof(NewParameterType));
        }

        /// <summary>
        /// This holds the new name after an add and null after a cancel.
        /// </summary>
        public string Result { get; protected internal set; }

        public bool CloseWindow
        {
            get
            {
                return this.mCloseWindow;
            }

            set
            {
                // The change is raised on every set, even when the value stays the same.
                this.mCloseWindow = value;
                RaisePropertyChanged(nameof(this.CloseWindow));
            }
        }

        public string TitleLabel { get; set; }

        public System.Collections.Generic.List<ParamType> NewParameterTypes { get; set; }

        public ParamType NewParameterType { get; set; }

        public ICommand AddParamCommand { get; }

        public ICommand CancelParamCommand { get; }
        /// <summary>
        /// Result is set only after the service call, so if registration throws, the dialog stays
        /// open with no result.
        /// </summary>
        protected internal void AddParamExecute(object parameter)
        {
            if (!Validate())
            {
                return;
            }

            switch (mParameterKind)
            {
                case ParameterKind.Input:
                    mParameterInfoService.AddInputParameter(NewParameter, NewParameterType.Type);
                    break;
                case ParameterKind.Output:
                    mParameterInfoService.AddOutputParameter(NewParameter, NewParameterType.Type);
                    break;
                case ParameterKind.Variable:
                    mVariableInfoService.AddLocalVariable(NewParameter, NewParameterType.Type);
                    break;
            }

            this.Result = NewParameter;
            this.CloseWindow = true;
        }

        protected internal void CancelParamExecute(object parameter)
        {
            this.Result = null;
            this.CloseWindow = true;
        }

        public override bool Validate()
        {
            // Empty or whitespace-only names are rejected with an error keyed to NewParameter.
            // Names are not trimmed, so surrounding spaces are kept.
            if (string.IsNullOrWhiteSpace(NewParameter))
            {
                RaiseError(nameof(NewParameter), "Field is empty");
                return false;
            }

            return true;
        }
    }
}
