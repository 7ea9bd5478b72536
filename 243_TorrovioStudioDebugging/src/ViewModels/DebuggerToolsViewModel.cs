/*
 * Keeps the debugger tools panel's visibility and its selected tab in step with several
 * design-time services. The service constructor subscribes to events for analysis start, new
 * replays, shell state changes and requests to show automation values, and each event moves the
 * selection to its tab. Closing collapses the panel and returns to tab 0. Whether the Automation
 * values tab shows depends on the shell state and on which debugger the mux currently holds, and a
 * state change moves the selection away from that tab once it hides. Dispose must be called to
 * detach the handlers, because each subscribed service keeps a reference to this instance until
 * then.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Debugging.Services.Playback;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Debugging.ViewModels
{
    /// <summary>
    /// Defines the DebuggerToolsViewModel class.
    /// </summary>
    [Service(typeof(DebuggerToolsViewModel))]
    public class DebuggerToolsViewModel : BindableBase, IDisposable
    {
        #region Constants


        /// <summary>
        /// Represents the Playback tab index
        /// </summary>
        private const int PLAYBACK_TAB_INDEX = 1;

        /// <summary>
        /// Represents the Project Analysis tab index
        /// </summary>
        private const int PROJECT_ANALYSIS_TAB_INDEX = 2;

        /// <summary>
        /// Represents the Automation values tab index
        /// </summary>
        private const int AUTOMATION_VALUES_TAB_INDEX = 3;

        #endregion

        #region Fields

        /// <summary>
        /// The current visisbity of the view.
        /// </summary>
        private Visibility mViewVisibility = Visibility.Collapsed;

        /// <summary>
        /// The tab index that is currently selected.
        /// </summary>
        private int mSelectedTabIndex = 0;

        /// <summary>
        /// A reference to the ProjectAnalysisManager service.
        /// </summary>
        private IProjectAnalysisManager mProjectAnalysisManager;

        /// <summary>
        /// A reference to the IReplayEvents service
        /// </summary>
        private IReplayEvents mReplayEvents;

        /// <summary>
        /// A reference to the State Change service
        /// </summary>
        private IStateChangeService mStateChangeService;

        /// <summary>
        /// A reference to the Automation UI Bridge.
        /// </summary>
        private IAutomationUIBridge mAutomationUiBridge;

        /// <summary>
        /// A reference to the AutomationDebuggerMux.
        /// </summary>
        private readonly IAutomationDebuggerMux mAutomationDebuggerMux;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerToolsViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public DebuggerToolsViewModel()
            : base()
        {
            // No services are set here, so no events are subscribed and every Dispose branch is
            // skipped; the panel starts Visible, although the field default is Collapsed.
            ViewVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerToolsViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">An instance of the command factory service.</param>
        /// <param name="projectAnalysisManager">An instance of the ProjectAnalysisManager service.</param>
        /// <param name="replayEvents">An instance of the IReplayEvents service.</param>
        /// <param name="stateChangeService">An instance of the ShellStateService.</param>
        /// <param name="automationUIBridge">An instance of the <see cref="IAutomationUIBridge"/> service.></param>
        /// <param name="automationDebuggerMux">An instance of the <see cref="IAutomationDebuggerMux"/> service.></param>
        public DebuggerToolsViewModel(ICommandFactory commandFactory, IProjectAnalysisManager projectAnalysisManager, IReplayEvents replayEvents, IStateChangeService stateChangeService, IAutomationUIBridge automationUIBridge, IAutomationDebuggerMux automationDebuggerMux)
            : base()
        {
            // The services are stored before the subscriptions because the handlers and
            // AutomationValuesVisibility read these fields as soon as an event arrives.
            mProjectAnalysisManager = projectAnalysisManager;
            mReplayEvents = replayEvents;
            mStateChangeService = stateChangeService;
            mAutomationUiBridge = automationUIBridge;
            mAutomationDebuggerMux = automationDebuggerMux;
            // The command factory is used only here and is not kept.
            CloseCommand = commandFactory.CreateCommand(CloseExecute);
            
            // Each subscription lets the service hold a reference to this view model until Dispose
            // removes the handler.
            mProjectAnalysisManager.AnalysisStarted += ProjectAnalysisManager_AnalysisStarted;
            mReplayEvents.NewReplayAvailable += ReplayEvents_NewReplayAvailable;
            mStateChangeService.StateChanged += StateChangeService_StateChanged;

            // The Automation UI bridge's request to show automation values only selects tab 3; it
            // does not change ViewVisibility.
            mAutomationUiBridge.OnShowAutomationValues += OnShowAutomationValues;
        }
        
        #endregion
        #region IDisposable member
        /// <inheritdoc />
        public void Dispose()
        {
            // Each block detaches its handler and then nulls the field, so a second Dispose call
            // skips every branch; the mux is never subscribed to, so there is nothing to detach
            // from it.
            if (mProjectAnalysisManager != null)
            {
                mProjectAnalysisManager.AnalysisStarted -= ProjectAnalysisManager_AnalysisStarted;
                mProjectAnalysisManager = null;
            }
            if (mReplayEvents != null)
            {
                mReplayEvents.NewReplayAvailable -= ReplayEvents_NewReplayAvailable;
                mReplayEvents = null;
            }
            if (mStateChangeService != null)
            {
                mStateChangeService.StateChanged -= StateChangeService_StateChanged;
                mStateChangeService = null;
            }
            if (mAutomationUiBridge != null)
            {
                mAutomationUiBridge.OnShowAutomationValues -= OnShowAutomationValues;
                mAutomationUiBridge = null;
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets whether the View is visible.
        /// </summary>
        public Visibility ViewVisibility
        {
            get { return mViewVisibility; }
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                mViewVisibility = value;
                RaisePropertyChanged("ViewVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the tab index that is currently selected.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return mSelectedTabIndex; }
            set
            {
                // No range check is made; the code uses 0 and the tab constants 1 to 3, and a
                // binding may push any value.
                mSelectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Gets the visibility of the Automation values tab.
        /// </summary>
        public Visibility AutomationValuesVisibility
        {
            get
            {
                // The tab is Visible only when the shell is Debugging and the current debugger is
                // not an IPlaybackDebugger; for example, debugging a playback returns Hidden,
                // which in WPF still reserves the tab's layout space. The property has no backing
                // field, so its change is announced only from the StateChanged handler.
                if (mStateChangeService.State != ShellState.Debugging ||
                    mAutomationDebuggerMux.CurrentDebugger is IPlaybackDebugger)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        #endregion
        #region ICommand properties

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        public ICommand CloseCommand { get; }
        #endregion

        #region Private methods

        /// <summary>
        /// Defines the behavior of the CloseCommand.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void CloseExecute(object parameter)
        {
            // The next time the panel is shown it starts on tab 0, not on the last tab an event
            // selected.
            ViewVisibility = Visibility.Collapsed;
            SelectedTabIndex = 0;
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Handles the NewReplayAvailable event of the ReplayEvents service.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ReplayEvents_NewReplayAvailable(object sender, ReplayEventArgs e)
        {
            // A new replay selects the Playback tab but does not make the panel visible.
            SelectedTabIndex = PLAYBACK_TAB_INDEX;
        }

        /// <summary>
        /// Handles the AnalysisStarted event of the ProjectAnalysisManager.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void ProjectAnalysisManager_AnalysisStarted(object sender, EventArgs e)
        {
            // Starting an analysis selects the Project Analysis tab; visibility is left to other
            // code.
            SelectedTabIndex = PROJECT_ANALYSIS_TAB_INDEX;
        }

        /// <summary>
        /// Handles the OnShowAutomationValues event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnShowAutomationValues(object sender, EventArgs e)
        {
            // Selects the Automation values tab even if that tab is currently Hidden; the next
            // state change corrects the selection.
            SelectedTabIndex = AUTOMATION_VALUES_TAB_INDEX;
        }

        /// <summary>
        /// Handles the StateChanged event of the StateChangeService.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
        {
            // The tab index is reset before the visibility notification, so the view never keeps a
            // hidden tab selected; for example, with tab 3 open and the shell leaving Debugging,
            // the selection moves to 0 and then the tab hides.
            if (SelectedTabIndex == AUTOMATION_VALUES_TAB_INDEX && AutomationValuesVisibility != Visibility.Visible)
            {
                SelectedTabIndex = 0;
            }

            // AutomationValuesVisibility is computed from the services, so this notification is
            // what makes bindings read it again.
            RaisePropertyChanged(nameof(AutomationValuesVisibility));
        }

        #endregion
    }
}
