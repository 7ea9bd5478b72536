/*
 * Drives the Buddy question panel: the user types or picks a sample question, the answer is
 * fetched on a background thread from a demonstration source or the server, and the answer and its
 * references are shown and saved to history. LoadedExecute must run first, because it reads the
 * configuration that IsDemoModeVisible and UpdateResponseData use, sets the enabled state and demo
 * mode, tells the connection service which mode is active, and loads the sample questions.
 * Toggling demo mode sends the new mode and reloads the questions. Server connect and disconnect
 * events update TorrovioGenAIEnabled, which gates the ask command outside demo mode, and Dispose
 * unsubscribes from them.
 */
using Torrovio.AI.Design.Models;
using Torrovio.AI.Design.Services;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Design.Messages;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.AI.Design.ViewModels
{
    [Service(typeof(BuddyQuestionViewModel), ServiceType.NonSingleton, SupportedContainers.WebStudio)]
    public class BuddyQuestionViewModel : ModelBindableBase, IDisposable
    {
        protected internal const string DISCLAIMER_MESSAGE = "This content was created by a Generative AI tool. You must carefully review this content for accuracy.";
        protected internal const string WAITING_MESSAGE = "Thank you for submitting the question. Please wait while I gather the required information.";

        private Visibility mWaitingVisibility = Visibility.Collapsed;
        private string mQuestion;
        private CollectionViewSource mReferences;
        private string mResultText;
        private string mSelectedQuestion;
        private const string FAILURE_MESSAGE = "Failed to fetch the response from server.";
        private bool mIsDemoMode;
        /// <summary>
        /// Null until LoadQuestionsModel runs, so SampleQuestions is null before the panel is
        /// loaded.
        /// </summary>
        private BuddyQuestionsModel mBuddyQuestionsModel;

        private readonly IThreadFactory mThreadFactory;
        private IUIThreadInvoker mUIThreadInvoker;
        private readonly IProcessService mProcessService;
        private readonly IBuddyUIService mBuddyUIService;
        private readonly IBuddyConnectionService mBuddyConnectionService;

        private readonly IEventAggregator mEventAggregator;
        private IBuddyResponseGenerationService mBuddyResponseGenerationService;
        private readonly ILogger mLogger;
        private readonly IBuddyHistoryManagerService mBuddyHistoryManagerService;
        private IServerConnectionService mServerConnectionService;
        private readonly IBuddyConfigService mBuddyConfigService;
        private BuddyConfigSectionModel mBuddyConfigModel;
        private readonly Torrovio.AI.Design.Services.IBuddyConnectionFactory mBuddyConnectionFactory;
        private readonly IBuddyQuestionsLoader mBuddyQuestionsLoader;

        public string WaitingMessage { get; } = WAITING_MESSAGE;

        /// <summary>
        /// UpdateResponseData replaces this collection for each response, and ClearData empties it.
        /// </summary>
        public ObservableCollection<BuddyResponseReferenceModel> ReferencesSource { get; set; } = new ObservableCollection<BuddyResponseReferenceModel>();

        public string DisclaimerMessage { get; } = DISCLAIMER_MESSAGE;

        /// <summary>
        /// Sets nothing; services and commands stay null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BuddyQuestionViewModel()
        {

        }

        public BuddyQuestionViewModel(IDIProvider diProvider
            , ICommandFactory commandFactory
            , IBuddyQuestionsLoader buddyQuestionsLoader
            , IThreadFactory threadFactory, IUIThreadInvoker uIThreadInvoker
            , IProcessService processService, IBuddyUIService buddyUiService
            , IServerConnectionService serverConnectionService
            , ILogger logger, IBuddyHistoryManagerService buddyHistoryManagerService
            , IBuddyConfigService buddyConfigService, Torrovio.AI.Design.Services.IBuddyConnectionFactory buddyConnectionFactory
            , IBuddyConnectionService buddyConnectionService
            , IEventAggregator eventAggregator
            )
            : base(diProvider)
        {
            mBuddyQuestionsLoader = buddyQuestionsLoader;
            mThreadFactory = threadFactory;
            mUIThreadInvoker = uIThreadInvoker;
            mProcessService = processService;
            mBuddyUIService = buddyUiService;
            mServerConnectionService = serverConnectionService;
            mLogger = logger;
            mBuddyHistoryManagerService = buddyHistoryManagerService;
            mBuddyConfigService = buddyConfigService;
            mBuddyConnectionFactory = buddyConnectionFactory;
            mBuddyConnectionService = buddyConnectionService;
            mEventAggregator = eventAggregator;

            AskTorrovioGenAICommand = commandFactory.CreateCommand(AskTorrovioGenAIExecute, AskTorrovioGenAICanExecute);
            ClearCommand = commandFactory.CreateCommand(ClearExecute);
            OpenReferenceCommand = commandFactory.CreateCommand(OpenReferenceExecute);
            QuestionSelectionCommand = commandFactory.CreateCommand(QuestionSelectionExecute, QuestionSelectionCanExecute);
            ConnectionModeChangedCommand = commandFactory.CreateCommand(ConnectionModeChangedExecute);
            LoadedCommand = commandFactory.CreateCommand(LoadedExecute);

            // These handlers keep the service referencing this view model until Dispose removes
            // them.
            mServerConnectionService.Connected += ServerConnectionService_Connected;
            mServerConnectionService.Disconnected += ServerConnectionService_Disconnected;
        }

        public IEnumerable<string> SampleQuestions { get => mBuddyQuestionsModel?.SampleQuestions; }

        /// <summary>
        /// Outside demo mode any non-null value clears errors, including a question-loading error;
        /// in demo mode existing errors stay.
        /// </summary>
        public string Question
        {
            get => mQuestion;

            set
            {
                mQuestion = value;

                if (mQuestion != null && !IsDemoMode)
                {
                    this.ClearErrors();
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null until the first successful response creates the CollectionViewSource.
        /// </summary>
        public ICollectionView References { get => mReferences?.View; }

        public string ResultText
        {
            get => mResultText;

            set
            {
                mResultText = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedQuestion
        {
            get => mSelectedQuestion;

            set
            {
                mSelectedQuestion = value;
                RaisePropertyChanged();
            }
        }

        public Visibility WaitingVisibility
        {
            get => mWaitingVisibility;

            set
            {
                mWaitingVisibility = value;
                RaisePropertyChanged();
            }
        }

        public BuddyResponseDataModel Response { get; set; }

        /// <summary>
        /// Stays false until LoadedExecute loads the configuration. Demo mode must be both enabled
        /// and set to show its toggle. It has no setter, so LoadedExecute raises its change by
        /// name.
        /// </summary>
        public bool IsDemoModeVisible
        {
            get
            {
                if (mBuddyConfigModel == null)
                {
                    return false;
                }
                return mBuddyConfigModel.DemoModeConfigModel.Enabled && mBuddyConfigModel.DemoModeConfigModel.ShowToggleOnUI;
            }            
        }

        public bool IsDemoMode
        {
            get => mIsDemoMode;
            set
            {
                mIsDemoMode = value;
                RaisePropertyChanged();
            }
        }

        public ICommand AskTorrovioGenAICommand { get; }
        public ICommand QuestionSelectionCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand OpenReferenceCommand { get; }
        public ICommand LoadedCommand { get; }
        public ICommand ConnectionModeChangedCommand { get; }

        /// <summary>
        /// Raises no change event; the ask command picks up new values when UpdateCommands forces a
        /// requery.
        /// </summary>
        protected internal bool TorrovioGenAIEnabled { get; set; }

        #region Internal Methods
        /// <summary>
        /// The previous answer and references are cleared before the empty check, so a rejected
        /// question also clears the old result. Any text that is not blank shows the waiting panel
        /// and starts a new worker thread.
        /// </summary>
        protected internal void AskTorrovioGenAIExecute(object parameter)
        {
            ClearData();

            if (string.IsNullOrWhiteSpace(Question))
            {
                RaiseError("Please enter a question.");

                return;
            }

            WaitingVisibility = Visibility.Visible;

            var thread = mThreadFactory.CreateThread(ProcessResponse);

            thread.Start();
        }

        /// <summary>
        /// IsDemoMode true maps to Demonstration and false to RMServer. The sample questions are
        /// then reloaded, which also resets the selection and the errors.
        /// </summary>
        protected internal void ConnectionModeChangedExecute(object parameter)
        {
            mBuddyConnectionService.NotifyConnectionModeChanged(IsDemoMode ? BuddyConnectionMode.Demonstration : BuddyConnectionMode.RMServer);

            LoadQuestionsModel();
        }

        /// <summary>
        /// Errors block the command even in demo mode; demo mode ignores the server state.
        /// </summary>
        protected internal bool AskTorrovioGenAICanExecute(object arg)
        {
            if (HasErrors)
            {
                return false;
            }

            if (IsDemoMode)
            {
                return true;
            }

            return TorrovioGenAIEnabled;
        }

        protected internal void ClearExecute(object parameter)
        {
            ClearData();
            Question = string.Empty;
        }

        /// <summary>
        /// Because of this check, QuestionSelectionExecute can call ToString on the parameter when
        /// it runs through the command.
        /// </summary>
        protected internal bool QuestionSelectionCanExecute(object parameter) => parameter != null;

        /// <summary>
        /// Copies the picked text into both Question and SelectedQuestion. Only non-empty text is
        /// published as a BuddyViewModelExampleMessage.
        /// </summary>
        protected internal void QuestionSelectionExecute(object parameter)
        {
            Question = parameter.ToString();

            SelectedQuestion = Question;

            if (!string.IsNullOrEmpty(Question))
            {
                mEventAggregator.SendMessage<BuddyViewModelExampleMessage>(new BuddyViewModelExampleMessage(Question));
            }
        }

        /// <summary>
        /// Runs on the worker thread. A new response service is made for each question from the
        /// connection mode in effect at that moment. A null response or a non-blank error message
        /// counts as failure: the log gets the error text, and the user sees a generic message
        /// raised on the UI thread.
        /// </summary>
        protected internal void ProcessResponse()
        {
            mBuddyResponseGenerationService = mBuddyConnectionFactory.CreateResponseInstance(mBuddyConnectionService.ConnectionMode);

            Response = mBuddyResponseGenerationService.GetResponseData(Question, out var errorMessage);
            
            if (Response == null || !string.IsNullOrWhiteSpace(errorMessage))
            {
                WaitingVisibility = Visibility.Collapsed;
                mLogger.LogError<BuddyQuestionViewModel>(RuntimeLoggerConsts.AI, $"{FAILURE_MESSAGE}: {errorMessage}");
                mUIThreadInvoker.Invoke(() => RaiseError($"{FAILURE_MESSAGE} Please contact your system administrator."));
                return;
            }

            mUIThreadInvoker.Invoke(() => UpdateResponseData());
        }

        /// <summary>
        /// Runs on the UI thread. In demo mode it reads mBuddyConfigModel, which LoadedExecute
        /// sets. With UseHistoryAsSource on, the response is marked as not saveable but is still
        /// handed to SaveResponse carrying that flag.
        /// </summary>
        protected internal void UpdateResponseData()
        {
            if (IsDemoMode && mBuddyConfigModel.DemoModeConfigModel.UseHistoryAsSource)
            {
                Response.CanSaveResponse = false;
            }

            ResultText = Response.Answer;

            ReferencesSource = new ObservableCollection<BuddyResponseReferenceModel>(Response.References);

            // A new view source is made for each response, so References returns its view only
            // after UpdateCommands raises the change.
            mReferences = new CollectionViewSource() { Source = ReferencesSource };

            WaitingVisibility = Visibility.Collapsed;

            UpdateCommands();

            mBuddyHistoryManagerService.SaveResponse(Response);
        }

        protected internal void OpenReferenceExecute(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            mProcessService.StartProcess(parameter.ToString());
        }

        /// <summary>
        /// The configuration is read first because demo mode, the mode notice and the toggle
        /// visibility all depend on it.
        /// </summary>
        protected internal void LoadedExecute(object parameter)
        {
            mBuddyConfigModel = mBuddyConfigService.GetConfigModel();

            TorrovioGenAIEnabled = mBuddyUIService.IsConnected && mBuddyUIService.IsBuddyAIAvailable;

            IsDemoMode = mBuddyConfigModel.DemoModeConfigModel.Enabled;

            mBuddyConnectionService.NotifyConnectionModeChanged(IsDemoMode ? BuddyConnectionMode.Demonstration : BuddyConnectionMode.RMServer);

            LoadQuestionsModel();

            RaisePropertyChanged("IsDemoModeVisible");
        }

        /// <summary>
        /// Disables asking, hides the waiting panel and clears errors; an answer that is still
        /// pending is not cancelled here.
        /// </summary>
        protected internal void ServerConnectionService_Disconnected(object sender, EventArgs e)
        {
            TorrovioGenAIEnabled = false;
            WaitingVisibility = Visibility.Collapsed;
            ClearErrors();
        }

        protected internal void ServerConnectionService_Connected(object sender, EventArgs e)
        {
            TorrovioGenAIEnabled = mBuddyUIService.IsConnected && mBuddyUIService.IsBuddyAIAvailable;
        }

        /// <summary>
        /// mServerConnectionService is set to null, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mServerConnectionService != null)
            {
                mServerConnectionService.Connected -= ServerConnectionService_Connected;
                mServerConnectionService.Disconnected -= ServerConnectionService_Disconnected;
                mServerConnectionService = null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises both reference properties and forces a requery, so CanExecute checks HasErrors
        /// and TorrovioGenAIEnabled again.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void UpdateCommands()
        {
            RaisePropertyChanged(nameof(ReferencesSource));
            RaisePropertyChanged(nameof(References));

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// In demo mode errors are kept, so a question-loading error stays visible through Ask and
        /// Clear.
        /// </summary>
        private void ClearData()
        {
            if (!IsDemoMode)
            {
                ClearErrors();
            }

            ResultText = string.Empty;

            ReferencesSource.Clear();

            UpdateCommands();
        }

        /// <summary>
        /// A loader error is attached to the Question property. Through HasErrors it disables the
        /// ask command until the errors are cleared, for example by typing outside demo mode.
        /// </summary>
        private void LoadQuestionsModel()
        {
            ClearErrors();

            mBuddyQuestionsModel = mBuddyQuestionsLoader.GetModel(out string errorMessage);

            RaisePropertyChanged(nameof(SampleQuestions));

            SelectedQuestion = null;

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                RaiseError(nameof(Question), errorMessage);
            }
        }
        #endregion
    }
}
