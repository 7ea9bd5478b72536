/*
 * Shows the sessions of a playback log and their replayable steps in a WPF view, and drives a
 * playback debugger over the session the user picks. Sessions arrive in one of two ways. Either a
 * log file chosen in a dialog is parsed, or a replay event delivers an already parsed log. Both
 * routes go through InternalOpenLog, which rebuilds the filtered sessions view. Choosing a session
 * rebuilds the steps view, and the debug and jump commands start the playback debugger on that
 * session unless a different debugger is attached to the mux. Runtime status, debugger pause,
 * workspace close and mux attach events keep the enabled flags, the selected step and the loaded
 * log in line.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Playback;
using Torrovio.Shared;
using Torrovio.Studio.Debugging.Models.Playback;
using Torrovio.Studio.Debugging.Services.Playback;
using Torrovio.Studio.Runtime.Models;
using Torrovio.Studio.Runtime.Services;
using Torrovio.Studio.Shared;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;


namespace Torrovio.Studio.Debugging.ViewModels
{
    /// <summary>
    /// View model for the Playback Debugger view
    /// </summary>
    [Service(typeof (PlaybackViewModel))]
    public class PlaybackViewModel : BindableBase
    {
        private const string TORROVIO_ROBOT_RUNTIME_LOG_FILENAME = "TorrovioRobotRuntime.log";

        /// <summary>
        /// Starts true and is recomputed only in RuntimeStatusService_StatusChanged. It is true
        /// just while the runtime status is Stopped or Unknown.
        /// </summary>
        private bool mOpenEnabled = true;
        /// <summary>
        /// True only when the sessions came from a replay event, and false for a log opened from a
        /// file or after a close. DebuggerMux_Attached uses this flag to decide whether an
        /// attaching debugger should close the loaded log.
        /// </summary>
        private bool mReplayLoaded;
        private bool mCloseEnabled;
        /// <summary>
        /// Replaced wholesale rather than mutated. Every replacement must be followed by a
        /// SessionsView change notification so the binding picks up the new view.
        /// </summary>
        private System.Windows.Data.CollectionViewSource mSessionsSource;
        private System.Windows.Data.CollectionViewSource mStepsSource;
        /// <summary>
        /// Starts empty, and IndexOf with an empty string returns 0. So until text is typed,
        /// OnSessionsFilter accepts every session through the start-time test.
        /// </summary>
        private string mSearchText = string.Empty;
        /// <summary>
        /// Starts at 2. SetLineNumberVisibility later changes it to 1 when line numbers are shown
        /// and to 0 when they are hidden.
        /// </summary>
        private int mExecutionTimeColumn = 2;

        private System.Windows.Visibility mLineNumberVisibility;
        /// <summary>
        /// Matches the width that SetLineNumberVisibility restores when line numbers are shown. It
        /// becomes 0 when they are hidden.
        /// </summary>
        private int mLineNumberColumnWidth = 80;

        /// <summary>
        /// Set from the file dialog in OpenLogExecute. It is reset to null when no existing file
        /// was chosen and after a replay has been loaded.
        /// </summary>
        private string mLogfileName;
        private readonly IPlaybackLogParser mPlaybackLogParser;
        private readonly IFileService mFileService;
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly Torrovio.Studio.Debugging.Services.Playback.IPlaybackDebugger mPlaybackDebugger;
        private readonly IRuntimeStatusService mRuntimeStatusService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly IAutomationDebuggerMux mDebuggerMux;
        /// <summary>
        /// Written both by the binding and by PlaybackDebugger_Paused, so the selected row follows
        /// the step the debugger paused on.
        /// </summary>
        private PlaybackStepModel mSelectedStep;
        private readonly IErrorDetailsWindowService mErrorDetailsWindowService;
        private readonly IWindowManagementService mWindowManagementService;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewModel"/> class
        /// </summary>
        [ExcludeFromCodeCoverage]
        public PlaybackViewModel()
        {
            // This constructor takes no services. It fills both views with one sample session and
            // one sample step, and leaves every service field and command null.
            var session = new ExecutionSessionModel
                          {
                              Title = "Test Session",
                              AutomationCount = 3,
                              DataLinkCount = 10,
                              EventLinkCount = 20,
                              LongestLoop = 5,
                              Duration = new TimeSpan(1500),
                              Completed = true,
                              SessionId = Guid.NewGuid().ToString(),
                              ThreadCount = 2,
                              StartTime = new DateTime(2020, 7, 4, 08, 05, 23)
                          };

            // No Filter handler is attached here, so changing SearchText does not narrow this
            // sample list.
            mSessionsSource = new System.Windows.Data.CollectionViewSource {Source = new[] {session}};

            var stepModel = new PlaybackStepModel
                            {
                                AutomationId = new ComponentIdentity("Automation-123"),
                                Data = "test-data",
                                Description = "Test Description",
                                ExecutionArgsHashCode = 99,
                                ExecutionTime = DateTime.Now,
                                IsSensitive = false,
                                LineNumber = 10,
                                SessionId = "session-1",
                                PartId = 10,
                                StepType = PlaybackStepType.Execution
                            };

            mStepsSource = new System.Windows.Data.CollectionViewSource {Source = new[] {stepModel}};
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewModel"/> class
        /// </summary>
        public PlaybackViewModel(ICommandFactory commandFactory,
                                 IPlaybackLogParser playbackLogParser,
                                 IFileService fileService,
                                 ISelectionDialogService selectionDialogService,
                                 IKnownFolderService knownFolderService,
                                 Torrovio.Studio.Debugging.Services.Playback.IPlaybackDebugger playbackDebugger,
                                 IRuntimeStatusService runtimeStatusService,
                                 IReplayEvents replayEvents,
                                 IUIThreadInvoker uiThreadInvoker,
                                 IDebuggerToolsDisplayService debuggerToolsDisplayService,
                                 IWorkspaceIndexService workspaceIndexService,
                                 IAutomationDebuggerMux debuggerMux,
                                 IErrorDetailsWindowService errorDetailsWindowService,
                                 IWindowManagementService windowManagementService)
        {
            mPlaybackLogParser = playbackLogParser;
            mFileService = fileService;
            mSelectionDialogService = selectionDialogService;
            mKnownFolderService = knownFolderService;
            mPlaybackDebugger = playbackDebugger;
            mRuntimeStatusService = runtimeStatusService;
            mUIThreadInvoker = uiThreadInvoker;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mDebuggerMux = debuggerMux;
            mErrorDetailsWindowService = errorDetailsWindowService;
            mWindowManagementService = windowManagementService;


            // Only DebugSessionCommand is given a can-execute check. The other commands are
            // created with just an execute action.
            OpenLogCommand = commandFactory.CreateCommand(OpenLogExecute);
            CloseLogCommand = commandFactory.CreateCommand(CloseLogExecute);
            DebugSessionCommand = commandFactory.CreateCommand(DebugSessionExecute, DebugSessionCanExecute);
            SessionChangedCommand = commandFactory.CreateCommand(SessionChangedExecute);
            JumpToStepCommand = commandFactory.CreateCommand(JumpToStepExecute);
            ViewMoreCommand = commandFactory.CreateCommand(ViewMoreExecute);

            // Runtime status changes recompute OpenEnabled, and debugger pauses move the selected
            // step.
            mRuntimeStatusService.StatusChanged += RuntimeStatusService_StatusChanged;
            mPlaybackDebugger.Paused += PlaybackDebugger_Paused;

            // replayEvents and workspaceIndexService are not stored. Only their events are used: a
            // new replay loads and may start a session, and a workspace close unloads the log.
            replayEvents.NewReplayAvailable += ReplayEvents_NewReplayAvailable;
            workspaceIndexService.Closed += WorkspaceIndexService_Closed;
            // The mux is already stored in mDebuggerMux, which IsStandardDebuggerActive queries
            // later.
            debuggerMux.Attached += DebuggerMux_Attached;
        }


        /// <summary>
        /// The source is null after the service constructor until a log is opened or closed, so the
        /// view binds to null until then.
        /// </summary>
        public ICollectionView SessionsView => mSessionsSource?.View;

        /// <summary>
        /// The source stays null after the service constructor until InternalChangeSession first
        /// runs.
        /// </summary>
        public ICollectionView StepsView => mStepsSource?.View;

        /// <summary>
        /// Set only through InternalChangeSession, which also rebuilds the steps view for the new
        /// value.
        /// </summary>
        public ExecutionSessionModel SelectedSession { get; private set; }

        public PlaybackStepModel SelectedStep
        {
            get => mSelectedStep;
            set
            {
                mSelectedStep = value;
                // Raised on every assignment, even when the same step is assigned again.
                RaisePropertyChanged(nameof (SelectedStep));
            }
        }

        public bool OpenEnabled
        {
            get => mOpenEnabled;
            private set
            {
                mOpenEnabled = value;
                RaisePropertyChanged("OpenEnabled");
            }
        }

        public bool CloseEnabled
        {
            get => mCloseEnabled;
            private set
            {
                mCloseEnabled = value;
                RaisePropertyChanged("CloseEnabled");
            }
        }

        public string SearchText
        {
            get => mSearchText;
            set
            {
                mSearchText = value;
                RaisePropertyChanged("SearchText");

                // Refresh re-runs OnSessionsFilter for each session against the new text. The
                // notification after it makes bindings re-read the view.
                SessionsView?.Refresh();
                RaisePropertyChanged("SessionsView");
            }
        }

        /// <summary>
        /// The backing field starts at the enum default, Visible, until SetLineNumberVisibility
        /// runs.
        /// </summary>
        public System.Windows.Visibility LineNumberVisibility
        {
            get => mLineNumberVisibility;
            set
            {
                mLineNumberVisibility = value;
                RaisePropertyChanged("LineNumberVisibility");
            }
        }

        public int ExecutionTimeColumn
        {
            get => mExecutionTimeColumn;
            set
            {
                mExecutionTimeColumn = value;
                RaisePropertyChanged("ExecutionTimeColumn");
            }
        }

        public int LineNumberColumnWidth
        {
            get => mLineNumberColumnWidth;
            set
            {
                mLineNumberColumnWidth = value;
                RaisePropertyChanged("LineNumberColumnWidth");
            }
        }

        public ICommand SessionChangedCommand { get; }
        
        public ICommand OpenLogCommand { get; }

        public ICommand CloseLogCommand { get; }

        public ICommand DebugSessionCommand { get; }

        public ICommand JumpToStepCommand { get; }

        public ICommand ViewMoreCommand { get; }


        /// <summary>
        /// Accepts null, which clears the selected session and empties the steps. Any other object
        /// that is not a session throws.
        /// </summary>
        protected internal void SessionChangedExecute(object parameter)
        {
            if (parameter != null && !(parameter is ExecutionSessionModel))
            {
                throw new ArgumentException($"Error: {nameof (parameter)} must be of type {typeof (ExecutionSessionModel)}.");
            }

            InternalChangeSession((ExecutionSessionModel) parameter);
        }

        /// <summary>
        /// Requires a selected session and a runtime status of Stopped or Unknown. This is the same
        /// status test that sets OpenEnabled.
        /// </summary>
        protected internal bool DebugSessionCanExecute(object parameter)
        {
            if (SelectedSession == null)
            {
                return false;
            }

            return mRuntimeStatusService.GetStatus() is RuntimeStatus.Stopped or RuntimeStatus.Unknown;
        } 

        /// <summary>
        /// Does not recheck the runtime status. It only refuses when a debugger other than the
        /// playback one is attached to the mux.
        /// </summary>
        protected internal void DebugSessionExecute(object parameter)
        {
            if (SelectedSession == null)
            {
                return;
            }

            //check if the playback debug session can replace the current debug session
            if (IsStandardDebuggerActive())
            {
                return;
            }

            StartSession();
        }

        /// <summary>
        /// Needs both a selected session and a selected step, and does nothing while another
        /// debugger is attached.
        /// </summary>
        protected internal void JumpToStepExecute(object parameter)
        {
            if (SelectedSession == null)
            {
                return;
            }

            if (SelectedStep == null)
            {
                return;
            }

            //check if the playback debug session can replace the current debug session
            if (IsStandardDebuggerActive())
            {
                return;
            }

            //keep the track of the selected debug step
            var playbackStepModel = SelectedStep;

            //setup the new session, select the jump to step
            StartSession();
            // When the debugger already holds this session, StartSession returns at once and only
            // the jump takes effect.
            mPlaybackDebugger.JumpToStep(playbackStepModel);
        }

        protected internal void OpenLogExecute(object parameter)
        {
            // The dialog opens in the known log folder with a log extension filter. A cancelled
            // dialog or a path that does not exist leaves nothing loaded.
            mLogfileName = mSelectionDialogService.GetFileName("Select playback log file", mKnownFolderService.LogFolder, "log");

            if (string.IsNullOrEmpty(mLogfileName) || !mFileService.FileExists(mLogfileName))
            {
                mLogfileName = null;
                return;
            }

            // Both out values from the parser are discarded, and only the parsed model is used.
            var playbackLogModel = mPlaybackLogParser.Parse(mLogfileName, out var _, out var _);

            // Logs opened from a file show line numbers, while replays hide them. The second
            // argument marks this log as not a replay.
            SetLineNumberVisibility(true);
            InternalOpenLog(playbackLogModel, false);
        }

        protected internal void CloseLogExecute(object parameter)
        {
            InternalCloseLog();
        }

        /// <summary>
        /// Accepts a session when SearchText occurs, ignoring case, in its title or in its start
        /// time formatted as hh:mm:ss.fff. For example, a start of 08:05:23 formats as
        /// "08:05:23.000", so "05:23" matches. With the 12-hour hh, a 20:05 start also formats as
        /// "08".
        /// </summary>
        protected internal void OnSessionsFilter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            if (!(e.Item is ExecutionSessionModel session))
            {
                throw new ArgumentException($"Item of {typeof (ExecutionSessionModel)} type is expected.");
            }

            // A null title makes the first comparison null rather than true, so that session can
            // pass only through the start-time test.
            e.Accepted = (session.Title?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                         || (session.StartTime.ToString("hh:mm:ss.fff").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// A step that is not an exception step still opens the window, but with a null details
        /// model from GetExceptionDetailsModel.
        /// </summary>
        protected internal void ViewMoreExecute(object parameter)
        {
            if(!(parameter is PlaybackStepModel playbackStepModel))
            {
                throw new ArgumentException($"Item of {typeof(PlaybackStepModel)} type is expected.");
            }

            mErrorDetailsWindowService.ShowErrorDetailsWindow(GetExceptionDetailsModel(playbackStepModel), mWindowManagementService.GetMainWindow());
        }

        /// <summary>
        /// Stops the playback debugger whether or not it is running this log. The selected session
        /// and the steps view are left as they were.
        /// </summary>
        private void InternalCloseLog()
        {
            mReplayLoaded = false;
            mPlaybackDebugger.Stop();

            // The empty replacement source has no Filter handler attached.
            mSessionsSource = new System.Windows.Data.CollectionViewSource {Source = Array.Empty<ExecutionSessionModel>()};
            RaisePropertyChanged(nameof (SessionsView));

            CloseEnabled = false;
        }

        /// <summary>
        /// Attaches the search filter so the current SearchText applies at once. It does not change
        /// the selected session.
        /// </summary>
        private void InternalOpenLog(PlaybackLogModel playbackLogModel, bool replay)
        {
            mReplayLoaded = replay;
            mSessionsSource = new System.Windows.Data.CollectionViewSource {Source = playbackLogModel.Sessions};
            mSessionsSource.Filter += OnSessionsFilter;

            RaisePropertyChanged(nameof (SessionsView));

            CloseEnabled = true;
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            InternalCloseLog();
        }

        /// <summary>
        /// Only a log loaded from a replay is closed, and only when the newly attached debugger is
        /// not the playback debugger. A log opened from a file stays loaded.
        /// </summary>
        private void DebuggerMux_Attached(object sender, EventArgs e)
        {
            //if Replay log is loaded and Debugger is already running, 
            // if another Debugger is attached then close the opened log  
            if (!mReplayLoaded)
            {
                return;
            }

            if (!IsStandardDebuggerActive())
            {
                return;
            }

            InternalCloseLog();
        }

        private void RuntimeStatusService_StatusChanged(object sender, EventArgs e)
        {
            var status = mRuntimeStatusService.GetStatus();

            // only run (debug) playback if the runtime status is: ModellerActive
            OpenEnabled = status is RuntimeStatus.Stopped or RuntimeStatus.Unknown;
        }

        /// <summary>
        /// Ignores senders that are not a playback debugger. Otherwise it copies that debugger's
        /// paused step into SelectedStep, which raises the change notification.
        /// </summary>
        private void PlaybackDebugger_Paused(object sender, EventArgs e)
        {
            if (!(sender is Torrovio.Studio.Debugging.Services.Playback.IPlaybackDebugger playbackDebugger))
            {
                return;
            }

            SelectedStep = playbackDebugger.PausedStep;
        }

        /// <summary>
        /// Null yields an empty steps view. Otherwise the view lists only the replayable steps of
        /// the session, in their original order.
        /// </summary>
        private void InternalChangeSession(ExecutionSessionModel session)
        {
            SelectedSession = session;

            RaisePropertyChanged(nameof (SelectedSession));

            if (SelectedSession == null)
            {
                mStepsSource = new System.Windows.Data.CollectionViewSource {Source = Array.Empty<PlaybackStepModel>()};
            }
            else
            {
                // Where is lazy, so the view evaluates IsReplayable when it enumerates the steps,
                // not here.
                mStepsSource = new System.Windows.Data.CollectionViewSource {Source = SelectedSession.Steps.Where(x => x.IsReplayable)};
            }

            RaisePropertyChanged(nameof (StepsView));
        }

        private void ReplayEvents_NewReplayAvailable(object sender, Torrovio.Studio.Debugging.Services.Playback.ReplayEventArgs e)
        {
            if (!e.PlaybackLog.Sessions.Any())
            {
                return;
            }

            // The newest session is the one with the latest StartTime. If two sessions share that
            // time, First picks the earlier one in log order.
            var lastStartTime = e.PlaybackLog.Sessions.Max(s => s.StartTime);
            var lastSession = e.PlaybackLog.Sessions.First(s => s.StartTime == lastStartTime);

            // A newest session without any steps is ignored, and the view keeps whatever it showed
            // before.
            if (!lastSession.Steps.Any())
            {
                return;
            }

            // Loading the log, selecting the session and showing the debugger tools go through the
            // UI thread invoker, because they update bound properties.
            mUIThreadInvoker.Invoke(() =>
                                    {
                                        InternalOpenLog(e.PlaybackLog, true);

                                        InternalChangeSession(lastSession);

                                        if (e.PlaybackLastSession)
                                        {
                                            //display debugger tools view
                                            mDebuggerToolsDisplayService.ShowDebuggerToolsView();
                                        }
                                    });

            if (e.PlaybackLastSession)
            {
                // StartSession reads SelectedSession, which is set inside the invoked block. This
                // relies on the invoker having run that block before this point.
                StartSession();
                // Jumps to the last replayable step, so the debugger lands where the recorded
                // session ended.
                var lastStep = lastSession.Steps.LastOrDefault(x => x.IsReplayable);
                if (lastStep != null)
                {
                    mPlaybackDebugger.JumpToStep(lastStep);
                }
            }

            // Replays hide the line number column and move the execution time to column 0.
            SetLineNumberVisibility(false);

            mLogfileName = null;
        }

        /// <summary>
        /// Does nothing when the debugger already holds the selected session's id. Otherwise any
        /// running playback is stopped before the new session is set, and only then started.
        /// </summary>
        private void StartSession()
        {
            if (mPlaybackDebugger.CurrentSessionId == SelectedSession?.SessionId)
            {
                return;
            }

            //check if already debugger currently running 
            if (mPlaybackDebugger.IsAttached)
            {
                mPlaybackDebugger.Stop();
            }

            //set the new session
            mPlaybackDebugger.SetSession(SelectedSession);

            //now debug the selected session
            mPlaybackDebugger.Start(true);
        }        

        /// <summary>
        /// Shown sets width 80, Visible and column 1. Hidden sets width 0, Collapsed and column 0.
        /// </summary>
        private void SetLineNumberVisibility(bool visible)
        {
            if (visible)
            {
                LineNumberColumnWidth = 80;
                LineNumberVisibility = Visibility.Visible;
                ExecutionTimeColumn = 1;                
            }
            else
            {
                LineNumberColumnWidth = 0;
                LineNumberVisibility = Visibility.Collapsed;
                ExecutionTimeColumn = 0;
            }
        }

        /// <summary>
        /// True only when the mux has a debugger attached and that debugger is not this playback
        /// debugger instance.
        /// </summary>
        private bool IsStandardDebuggerActive()
        {
            if (mDebuggerMux.IsAttached == false)
            {
                return false;
            }

            return mDebuggerMux.CurrentDebugger != mPlaybackDebugger;
        }


        /// <summary>
        /// Only exception steps produce details: their time, data as the message, and stack trace.
        /// Every other step returns null.
        /// </summary>
        private ExceptionDetailsModel GetExceptionDetailsModel(PlaybackStepModel step)
        {
            if(step is PlaybackExceptionStepModel playbackExceptionStepModel)
            {
                return new ExceptionDetailsModel
                       {
                           TimeStamp = playbackExceptionStepModel.ExecutionTime,
                           Message = playbackExceptionStepModel.Data,
                           Stacktrace = playbackExceptionStepModel.StackTrace
                       };
            }

            return null;
        }
    }
}
