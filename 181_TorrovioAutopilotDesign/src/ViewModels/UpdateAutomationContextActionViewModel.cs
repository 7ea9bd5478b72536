namespace Torrovio.Autopilot.Design.ViewModels
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Torrovio.Autopilot.Design.Capabilities;
    using Torrovio.Autopilot.Design.Capabilities.UpdateAutomation;
    using Torrovio.Autopilot.Design.Models;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using global::RaltaRix.Design;

    /// <summary>
    /// The view model for update automation context action.
    /// </summary>
    [Service(typeof(UpdateAutomationContextActionViewModel), ServiceType.ModelBindableService, SupportedContainers.Desktop)]
    public class UpdateAutomationContextActionViewModel : ModelBindableBase, IControlInitializer
    {
        /// <summary>
        /// DIProvider to get processor instance.
        /// </summary>
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Capability Executor which executes IAutopilotCapability.
        /// </summary>
        private readonly ICapabilityExecutor mCapabilityExecutor;

        private string mText;

        private IEnumerable<int> mSelectedBlockPartIds;

        private ComponentIdentity mAutomationId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAutomationContextActionViewModel"/> class.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public UpdateAutomationContextActionViewModel()
        {
            // Design-time constructor only. No command factory or services are supplied, so
            // RunCommand and the service fields stay null here.
            this.Text = "Text";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAutomationContextActionViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">ICommandFactory instance.</param>
        /// <param name="diProvider">IDIProvider instance.</param>
        /// <param name="capabilityExecutor">Capability Executor which executes IAutopilotCapability.</param>
        public UpdateAutomationContextActionViewModel(ICommandFactory commandFactory, IDIProvider diProvider, ICapabilityExecutor capabilityExecutor)
        {
            this.mDIProvider = diProvider;
            this.mCapabilityExecutor = capabilityExecutor;
            // The command is created once. Its can-execute check reads Text at the moment it is
            // asked.
            this.RunCommand = commandFactory.CreateCommand(this.RunExecute, this.RunCanExecute);
        }

        /// <summary>
        /// Gets or sets the Text.
        /// </summary>
        /// <value>The <see cref="string"/> instance.</value>
        public string Text
        {
            get => this.mText;

            set
            {
                this.mText = value;
                this.RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// Gets the RunCommand - This to invoke the autopilot run.
        /// </summary>
        /// <value>The <see cref="ICommand"/> instance.</value>
        public ICommand RunCommand { get; }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        /// <param name="arguments">Arguments - It should be an instance of ContextActionModel.</param>
        public void InitializeControl(object arguments = null)
        {
            // A null argument, or one that is not a ContextActionModel, leaves the automation id
            // and block selection from any earlier call unchanged.
            if (arguments is not ContextActionModel contextActionModel)
            {
                return;
            }

            this.mAutomationId = contextActionModel.AutomationId;
            this.mSelectedBlockPartIds = contextActionModel.SelectedBlockPartIds;
        }

        /// <summary>
        /// Executes run command.
        /// </summary>
        /// <param name="parameter">Automation parameter.</param>
        protected internal void RunExecute(object parameter)
        {
            // The capability is fetched at run time and filled with the current automation id,
            // text and block selection before it is handed to the executor.
            var updateAutomationCapability = this.mDIProvider.GetInstance<IUpdateAutomationCapability>();
            // If InitializeControl was never given a ContextActionModel, the id and block ids
            // passed here are still their default values.
            updateAutomationCapability.AutomationId = this.mAutomationId;
            updateAutomationCapability.UserRequest = this.Text;
            updateAutomationCapability.SelectedBlockPartIds = this.mSelectedBlockPartIds;
            this.mCapabilityExecutor.Execute(updateAutomationCapability);
        }

        /// <summary>
        /// Can executes run command.
        /// </summary>
        /// <param name="parameter">Automation parameter.</param>
        /// <returns>Returns a boolean value.</returns>
        protected internal bool RunCanExecute(object parameter)
        {
            // Null, empty or whitespace-only text disables Run.
            return !string.IsNullOrWhiteSpace(this.Text);
        }
    }
}
