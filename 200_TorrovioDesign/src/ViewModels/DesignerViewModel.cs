#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Messages;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.ViewModels;

#endregion Using Directives

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// Base of the view models of the studio's designers: the content a designer tab shows for one file of
    /// the workspace.
    /// </summary>
    /// <remarks>
    /// <see cref="Initialize"/> takes the designer's container and data, tells the designer index service
    /// and sends <see cref="DesignerViewModelInitializedMessage"/> so that the designer's child view models
    /// (<see cref="DesignerChildViewModel"/>) initialize from it; <see cref="Dispose"/> sends
    /// <see cref="DesignerViewModelDisposedMessage"/>.
    /// </remarks>
    public abstract class DesignerViewModel : ContentBindableBase, ICommandInvoker
    {
        #region Instance Variables

        protected IEventAggregator mEventAggregator;
        protected string mId;

        private readonly IDIProvider mProvider;
        private IStateChangeService mStateChangeService;
        private IDebuggerService mDebuggerService;
        private IDesignerIndexService mDesignerIndexService;
        private readonly ICommandManagerService mCommandManagerService;
        private IDIContainer mContainer;
        private object mData;
        private bool mIsReadOnly;
        private Visibility mPropertyGridVisibility = Visibility.Visible;

        #endregion

        #region Constructors

        [ExcludeFromCodeCoverage]
        protected DesignerViewModel()
        { }

        protected DesignerViewModel(
            IEventAggregator eventAggregator,
            IDIProvider provider,
            ICommandFactory commandFactory,
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IDesignerIndexService designerIndexService,
            IWorkspaceSettingsManager workspaceSettingsManager,
            ILogger logger,
            INotificationMessageService notificationService,
            ICommandManagerService commandManagerService)
            : base(provider)
        {
            mEventAggregator = eventAggregator;
            mProvider = provider;
            mStateChangeService = stateChangeService;
            mDebuggerService = debuggerService;
            mDesignerIndexService = designerIndexService;
            mCommandManagerService = commandManagerService;
            StateChangeService = stateChangeService;
            DebuggerService = debuggerService;
            DesignerIndexService = designerIndexService;
            WorkspaceSettingsManager = workspaceSettingsManager;
            Logger = logger;
            NotificationService = notificationService;

            StopCommand = commandFactory.CreateCommand(StopExecute, StopCanExecute);
            ObjectExplorerSearchCommand = commandFactory.CreateCommand(ObjectExplorerSearchExecute);

            if (mStateChangeService != null)
            {
                mStateChangeService.StateChanged += OnShellStateChanged;
            }

            if (mDebuggerService != null)
            {
                mDebuggerService.StateChanged += OnDebuggerStateChanged;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The designer's DI container, given by <see cref="Initialize"/>.
        /// </summary>
        public override IDIContainer Container => mContainer;

        /// <summary>
        /// The id of the designed file.
        /// </summary>
        public override string Id => mId;

        /// <summary>
        /// The designed data (kept in the workspace index while the designer is open).
        /// </summary>
        public override object Data => mData;

        /// <summary>
        /// Determines whether this designer is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get => mIsReadOnly;
            protected internal set
            {
                mIsReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Whether the designer shows the debugger while the debugger runs.
        /// </summary>
        public bool SupportsDebugger { get; protected set; }

        /// <summary>
        /// Whether the designer can be zoomed.
        /// </summary>
        public bool SupportsZoom { get; protected set; }

        /// <summary>
        /// Whether the object explorer shows the designer's components.
        /// </summary>
        public bool SupportsObjectExplorer { get; protected set; } = true;

        /// <summary>
        /// Whether the toolbox offers items for this designer.
        /// </summary>
        public bool SupportsToolbox { get; protected set; } = true;

        /// <summary>
        /// Visibility of the designer's property grid.
        /// </summary>
        public Visibility PropertyGridVisibility
        {
            get => mPropertyGridVisibility;
            set
            {
                mPropertyGridVisibility = value;
                RaisePropertyChanged(nameof(PropertyGridVisibility));
            }
        }

        /// <summary>
        /// Visible while the debugger runs or is paused, in a designer that supports the debugger.
        /// </summary>
        public Visibility DebuggerVisibility
        {
            get
            {
                if (SupportsDebugger && DebuggerService != null &&
                    (DebuggerService.State == DebuggerState.Running || DebuggerService.State == DebuggerState.Paused))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stops the debugger.
        /// </summary>
        public virtual ICommand StopCommand { get; }

        /// <summary>
        /// Starts a search in the object explorer of this designer.
        /// </summary>
        public ICommand ObjectExplorerSearchCommand { get; }

        /// <summary>
        /// Gets or sets the width of this designer's explorer column (its grid splitter sets it after a drag and
        /// puts it back when the designer loads again).
        /// </summary>
        public double ExplorerWidth { get; set; } = 300;

        protected internal IStateChangeService StateChangeService { get; set; }

        protected internal IDebuggerService DebuggerService { get; set; }

        protected internal IDesignerIndexService DesignerIndexService { get; set; }

        protected internal IWorkspaceSettingsManager WorkspaceSettingsManager { get; }

        protected internal ILogger Logger { get; }

        protected internal INotificationMessageService NotificationService { get; }

        protected internal ICommandManagerService CommandManagerService => mCommandManagerService;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the designer with its container and the designed data.
        /// </summary>
        public override void Initialize(IDIContainer container, object data)
        {
            mContainer = container;
            InitializeData(data);

            if (!string.IsNullOrEmpty(Id) && DesignerIndexService != null)
            {
                IsReadOnly = DesignerIndexService.IsDesignerReadOnly(Id);
            }

            InitializeView();
            UpdateVisibility();
            NotifyInitialized();
        }

        public override void Dispose()
        {
            if (mStateChangeService != null)
            {
                mStateChangeService.StateChanged -= OnShellStateChanged;
                mStateChangeService = null;
            }

            if (mDebuggerService != null)
            {
                mDebuggerService.StateChanged -= OnDebuggerStateChanged;
                mDebuggerService = null;
            }

            if (mEventAggregator != null)
            {
                if (!string.IsNullOrEmpty(Id))
                {
                    mEventAggregator.SendMessage(new DesignerViewModelDisposedMessage(Id));
                }

                mEventAggregator = null;
            }

            mDesignerIndexService = null;
            mContainer = null;
            mData = null;
        }

        public virtual bool IsCommandSupported(CommandType command)
        {
            return false;
        }

        public virtual void InvokeCommand(CommandType command)
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Keeps the designed data; a <see cref="FileInformation"/> gives the designer its id.
        /// </summary>
        protected virtual void InitializeData(object data)
        {
            mData = data;
            if (data is FileInformation file)
            {
                mId = file.Id;
            }
        }

        /// <summary>
        /// Creates what the designer shows, once its data is known.
        /// </summary>
        protected virtual void InitializeView()
        { }

        /// <summary>
        /// Tells the designer index service and the designer's child view models that the designer is initialized.
        /// </summary>
        protected virtual void NotifyInitialized()
        {
            if (string.IsNullOrEmpty(Id))
            {
                return;
            }

            if (Container == null)
            {
                return;
            }

            mDesignerIndexService?.NotifyDesignerInitialized(Id, Container);
            if (Data != null)
            {
                mEventAggregator?.SendMessage(new DesignerViewModelInitializedMessage(Container, Id, Data));
            }
        }

        /// <summary>
        /// Raises the properties that follow the shell and debugger states.
        /// </summary>
        protected virtual void UpdateVisibility()
        {
            RaisePropertyChanged(nameof(DebuggerVisibility));
            mCommandManagerService?.RefreshCommands();
        }

        /// <summary>
        /// Asks the object explorer to clear its search and take the focus for this designer.
        /// </summary>
        protected internal virtual void OnObjectExplorerSearch()
        {
            if (!SupportsObjectExplorer || string.IsNullOrEmpty(Id))
            {
                return;
            }

            mProvider?.TryGetInstance<ISearchTextClearService>()?.ClearObjectExplorerSearch(Id);
        }

        protected internal void StopExecute(object parameter)
        {
            DebuggerService?.Stop();
        }

        protected internal bool StopCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State != DebuggerState.Inactive;
        }

        protected internal void ObjectExplorerSearchExecute(object parameter)
        {
            OnObjectExplorerSearch();
        }

        #endregion

        #region Event Handlers

        private void OnShellStateChanged(object sender, StateChangeEventArgs e)
        {
            UpdateVisibility();
        }

        private void OnDebuggerStateChanged(object sender, DebuggerStateChangeEventArgs e)
        {
            UpdateVisibility();
        }

        #endregion
    }
}
