using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Torrovio.AI.Design.Models;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Autopilot.Design.ViewModels
{
    /// <summary>
    /// View model for the <see cref="AICallTrackerView" />.
    /// </summary>
    [Service(typeof(AICallTrackerViewModel), ServiceType.Transient)]
    public class AICallTrackerViewModel : BindableBase, IDialogInitializer, IDisposable
    {
        private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
        /// <summary>
        /// Not readonly because Dispose clears it after detaching the Changed handler.
        /// </summary>
        private IAICallTrackerHistoryService mAICallTrackerHistoryService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IClipboardService mClipboardService;
        private readonly IPromptHelper mPromptHelper;
        private bool mCloseWindow;

        /// <summary>
        /// Gets the AI models.
        /// </summary>
        public ObservableCollection<AIModel> AIModels { get; } = new();

        /// <summary>
        /// Gets the AI calls tracker History.
        /// </summary>
        public ObservableCollection<AICallTrackerMessageModel> AIHistory { get; } = new();

        /// <summary>
        /// Design-time constructor that fills the view model with sample data.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public AICallTrackerViewModel()
        {
            // Sample entries for the designer only. The runtime constructor leaves both
            // collections empty until InitializeDialog runs.
            this.AIHistory.AddRange(new[]
                 {
                    new AICallTrackerMessageModel() { Sender = "Prompt", Message ="message"},
                    new AICallTrackerMessageModel() { Sender = "gpt-4o-mini", Message ="message"}});

            this.AIModels.AddRange(new AIModel[] {
                            new AIModel { Name ="model1", IsSelected = true },
                            new AIModel { Name ="model2"}});
        }

        /// <summary>
        /// Creates an instance of <see cref="AICallTrackerViewModel"/>.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="autopilotConfigurationService">The configuration service used to save the selected model.</param>
        /// <param name="clipboardService">The clipboard service.</param>
        /// <param name="aiCallTrackerHistoryService">The AI call history service.</param>
        /// <param name="promptHelper">The prompt helper used to sanitize responses.</param>
        /// <param name="uiThreadInvoker">The UI thread invoker.</param>
        public AICallTrackerViewModel(ICommandFactory commandFactory, IAutopilotConfigurationService autopilotConfigurationService, 
            IClipboardService clipboardService, IAICallTrackerHistoryService aiCallTrackerHistoryService,  
            IPromptHelper promptHelper, IUIThreadInvoker uiThreadInvoker)
        {
            this.mAutopilotConfigurationService = autopilotConfigurationService;
            this.mClipboardService = clipboardService;
            this.mAICallTrackerHistoryService = aiCallTrackerHistoryService;
            this.mPromptHelper = promptHelper;
            this.mUIThreadInvoker = uiThreadInvoker;

            // This subscription keeps the view model reachable from the service until Dispose
            // detaches it.
            this.mAICallTrackerHistoryService.Changed += this.AICallTrackerHistoryService_Changed;

            this.CloseCommand = commandFactory.CreateCommand(this.CloseCommandExecute);
            this.AIModelSelectionChangedCommand = commandFactory.CreateCommand(this.AIModelSelectionChangedExecute);
            // Copy is enabled only when the command parameter is a message model, as decided by
            // CopyJsonCanExecute.
            this.CopyJsonCommand = commandFactory.CreateCommand(this.CopyJsonExecute, this.CopyJsonCanExecute);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window was dismissed.
        /// </summary>
        public bool CloseWindow
        {
            get { return this.mCloseWindow; }
            set
            {
                this.mCloseWindow = value;
                this.RaisePropertyChanged(nameof(this.CloseWindow));
            }
        }

        /// <summary>
        /// Gets the command invoked when the user requests the window be closed.
        /// </summary>
        public ICommand CloseCommand { get; }
        
        /// <summary>
        /// Gets the command to invoke when the user selects an AI model.
        /// </summary>
        public ICommand AIModelSelectionChangedCommand { get; }

        /// <summary>
        /// Gets the command to invoke when the user requests a JSON copy.
        /// </summary>
        public ICommand CopyJsonCommand { get; }

        /// <inheritdoc/>
        public void InitializeDialog(object arguments = null)
        {
            // Appends to the current contents rather than replacing them, so calling it twice
            // duplicates every model and history entry.
            this.AIModels.AddRange(this.mAICallTrackerHistoryService.AIModels);
            this.AIHistory.AddRange(this.mAICallTrackerHistoryService.AICallsTrackerHistory);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // A second Dispose finds the field null and does nothing.
            if (this.mAICallTrackerHistoryService != null)
            {
                this.mAICallTrackerHistoryService.Changed -= this.AICallTrackerHistoryService_Changed;
                this.mAICallTrackerHistoryService = null;
            }
        }

        /// <summary>
        /// Called when the user invokes the CloseCommand.
        /// </summary>
        /// <param name="arguments">The arguments supplied to the command.</param>
        protected internal void CloseCommandExecute(object arguments)
        {
            this.CloseWindow = true;
        }

        /// <summary>
        /// Called when the user invokes the AIModelSelectionChangedCommand.
        /// </summary>
        /// <param name="arguments">The selected model in the UI.</param>
        protected internal void AIModelSelectionChangedExecute(object arguments)
        {
            // A null selection, such as a cleared one, saves nothing.
            if (arguments == null)
            {
                return;
            }

            // Anything other than an AIModel is rejected with an exception instead of being
            // ignored.
            if (!(arguments is AIModel model))
            {
                throw new ArgumentException($"{arguments.GetType()} is not of type '{typeof(AIModel)}'.");
            }

            // The model's RequestName is persisted, not its display Name.
            this.mAutopilotConfigurationService.SaveModel(model.RequestName);
        }

        /// <summary>
        /// Called when the user invokes CopyJsonCommand.
        /// </summary>
        /// <param name="arguments">The arguments supplied by the command handler.</param>
        protected internal void CopyJsonExecute(object arguments)
        {
            // Expects a non-null AICallTrackerMessageModel, the same condition CopyJsonCanExecute
            // checks. Any other type throws at this cast.
            AICallTrackerMessageModel messageModel = (AICallTrackerMessageModel)arguments;

            // The sanitized text, not the raw message, is what reaches the clipboard.
            string sanitizedJson = this.mPromptHelper.SanitizeResponse(messageModel.Message, "json");

            this.mClipboardService.Copy(sanitizedJson);
        }

        /// <summary>
        /// Called when CopyJsonCommand needs to know if it can be executed.
        /// </summary>
        /// <param name="arguments">The arguments supplied by the command handler.</param>
        /// <returns>True if the value in <paramref name="arguments"/> is valid.</returns>
        protected internal bool CopyJsonCanExecute(object arguments)
        {
            // A null argument yields false, so the copy stays disabled when no message is
            // supplied.
            return arguments is AICallTrackerMessageModel;
        }

        private void AICallTrackerHistoryService_Changed(object sender, AutopilotHistoryChangedEventArgs e)
        {
            // Changes to the bound collections are scheduled on the UI thread, whatever thread
            // raised Changed, because WPF views observe these collections.
            this.mUIThreadInvoker.ScheduleInvoke(() =>
                {
                    // The shared Empty instance signals that history was cleared. It is matched by
                    // reference, not by its null message.
                    if (object.ReferenceEquals(e, AutopilotHistoryChangedEventArgs.Empty))
                    {
                        this.AIHistory.Clear();
                        return;
                    }

                    // Every other event appends its single message in the order the events arrive.
                    this.AIHistory.Add(e.Message);
                });
        }
    }
}
