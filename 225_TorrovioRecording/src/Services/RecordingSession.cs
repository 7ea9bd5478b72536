/*
 * Drives one recording session. Start loads the automation being edited, finds the adapter files
 * it depends on and asks the application manager to launch one of them. From then on the manager's
 * state events move the session between Starting, Recording and NoActiveSession. While recording,
 * AddStep and AddManualStep turn captured member calls into Step objects and append them to an
 * observable list on the UI thread, and changes to that list can rerun login detection and raise
 * LoginStepsDetected. Play replays the list on a background task, Generate writes steps into an
 * automation and then removes them, and Finish or Abandon stop the applications and raise Ended,
 * with a reader-writer lock guarding the list throughout.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Recording;
using Torrovio.RaltaRix.Services;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Recording.UI.Views;
using Torrovio.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Recorder Service
    /// </summary>
    [Service(typeof(IRecordingSession))]
    public class RecordingSession : IRecordingSession, IDisposable
    {
        #region fields

        /// <summary>
        /// Collaborators supplied through the constructor. None is checked for null here, so each
        /// must be provided or the first call that uses it will fail.
        /// </summary>
        private readonly IInputResolver mInputResolver;
        private readonly IControlAccessMonitor mControlAccessMonitor;
        private readonly IStepFactory mStepFactory;
        private readonly IStepInfoService mStepInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IApplicationManager mApplicationManager;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IGlobalComponentChangeService mGlobalComponentChangeService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IPlaybackService mPlaybackService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IRecordingSettingsService mRecordingSettingsService;
        private readonly IAutomationGenerator mAutomationGenerator;
        private readonly IAutomationCreationService mAutomationCreationService;
        private readonly ILogger mLogger;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly ILoginDetectionService mLoginDetectionService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IDialogService mDialogService;
        private readonly IAutomationUIBridge mAutomationUiBridge;
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;

        /// <summary>
        /// Set by the first Start and never cleared, so any later Start call on the same instance
        /// returns without doing anything.
        /// </summary>
        private bool mStarted;
        /// <summary>
        /// Allows the same thread to re-enter. Dispose disposes it and sets it to null, so the
        /// locking methods must not be called after disposal.
        /// </summary>
        private ReaderWriterLockSlim mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Steps recorded in this session, kept in recording order. AddStep and AddManualStep add
        /// to it through the UI thread invoker, while InsertStep, RemoveStep and ClearSteps change
        /// it directly.
        /// </summary>
        private readonly ObservableCollection<Step> mSteps = new ObservableCollection<Step>();
        /// <summary>
        /// Container given to Start. Generate and playback read services from it, so they need a
        /// prior Start; Generate dereferences it without a null check.
        /// </summary>
        private IDIContainer mRecordingContainer;
        private bool mDisposing;
        /// <summary>
        /// Login detection outcome. It stays None until a login is first found, becomes Detected
        /// when one is found and Removed when a detected login no longer matches. AddStep triggers
        /// detection only while it is None.
        /// </summary>
        private LoginDetectionState mCurrentDetectionState = LoginDetectionState.None;

        #endregion

        #region properties

        /// <summary>
        /// Get the player current state
        /// </summary>
        public RecordingState CurrentState { get; private set; } = RecordingState.Starting;

        /// <summary>
        /// <see cref="IRecordingSession.RecordingStateBeforeTestingStart"/>
        /// </summary>
        public RecordingState RecordingStateBeforeTestingStart { get; private set; }

        /// <summary>
        /// Raised when the recording session has ended
        /// </summary>
        public event EventHandler Ended;

        /// <summary>
        /// The recording session has changed state
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Raised when a target application has started and is ready for recording.
        /// </summary>
        public event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        /// <summary>
        /// Raised when login steps have been detected.
        /// </summary>
        public event EventHandler<LoginStepsDetectedEventArgs> LoginStepsDetected;

        /// <summary>
        /// <see cref="IRecordingSession.TestCompleted"/>
        /// </summary>
        public event TestCompletedEventHandler TestCompleted;

        /// <summary>
        /// collection of steps created this session
        /// </summary>
        public ReadOnlyObservableCollection<Step> Steps => new ReadOnlyObservableCollection<Step>(mSteps);

        /// <summary>
        /// Gets the optional automation we will update as a recording session.  Could be null
        /// meaning we should create a new automation
        /// </summary>
        public ComponentIdentity AutomationId { get; private set; }

        /// <summary>
        /// <see cref="IRecordingSession.RecordingMode"/>
        /// </summary>
        public RecordingMode RecordingMode
        {
            // No value is cached here. Every get and set of these settings properties goes
            // straight to the settings service's Settings object.
            get => mRecordingSettingsService.Settings.RecordingMode;
            set => mRecordingSettingsService.Settings.RecordingMode = value;
        }

        /// <summary>
        /// <see cref="IRecordingSession.RecordingHoverDelay"/>
        /// </summary>
        public int RecordingHoverDelay
        {
            get => mRecordingSettingsService.Settings.RecordingHoverDelay;
            set => mRecordingSettingsService.Settings.RecordingHoverDelay = value;
        }

        /// <summary>
        /// <see cref="IRecordingSession.RecordingActionHoverDelay"/>
        /// </summary>
        public int RecordingActionHoverDelay
        {
            get => mRecordingSettingsService.Settings.RecordingActionHoverDelay;
            set => mRecordingSettingsService.Settings.RecordingActionHoverDelay = value;
        }

        /// <summary>
        /// <see cref="IRecordingSession.FlashHighlightDuringTest"/>
        /// </summary>
        public bool FlashHighlightDuringTest
        {
            get => mRecordingSettingsService.Settings.FlashHighlightDuringTest;
            set => mRecordingSettingsService.Settings.FlashHighlightDuringTest = value;
        }

        /// <summary>
        /// <see cref="IRecordingSession.StepInEditMode"/>
        /// </summary>
        public Step StepInEditMode { get; set; }

        /// <summary>
        /// <see cref="IRecordingSession.LoginDetectedSteps"/>
        /// </summary>
        public IEnumerable<Step> LoginDetectedSteps { get; set; } = null;

        #endregion

        #region init

        /// <summary>
        /// Construct the service
        /// </summary>
        /// <param name="inputResolver"></param>
        /// <param name="controlAccessMonitor"></param>
        /// <param name="stepFactory"></param>
        /// <param name="stepInfoService"></param>
        /// <param name="workspaceIndexService"></param>
        /// <param name="applicationManager"></param>
        /// <param name="componentDictionary"></param>
        /// <param name="globalComponentChangeService"></param>
        /// <param name="componentInfoService"></param>
        /// <param name="uiThreadInvoker"></param>
        /// <param name="playbackService"></param>
        /// <param name="fileSupportService"></param>
        /// <param name="recordingSettingsService"></param>
        /// <param name="automationGenerator"></param>
        /// <param name="automationCreationService"></param>
        /// <param name="logger"></param>
        /// <param name="designComponentDependenciesService"></param>
        /// <param name="loginDetectionService"></param>
        /// <param name="taskRunner"></param>
        /// <param name="dialogService"></param>
        public RecordingSession(
            IInputResolver inputResolver,
            IControlAccessMonitor controlAccessMonitor,
            IStepFactory stepFactory,
            IStepInfoService stepInfoService,
            IWorkspaceIndexService workspaceIndexService,
            IApplicationManager applicationManager,
            IComponentDictionaryService componentDictionary,
            IGlobalComponentChangeService globalComponentChangeService,
            IComponentInfoService componentInfoService,
            IUIThreadInvoker uiThreadInvoker,
            IPlaybackService playbackService,
            IFileSupportService fileSupportService,
            IRecordingSettingsService recordingSettingsService,
            IAutomationGenerator automationGenerator,
            IAutomationCreationService automationCreationService,
            ILogger logger,
            IDesignComponentDependenciesService designComponentDependenciesService,
            ILoginDetectionService loginDetectionService,
            ITaskRunner taskRunner,
            IDialogService dialogService,
            IAutomationUIBridge automationUiBridge,
            IMethodDescriptorFactory methodDescriptorFactory)
        {
            // Only stores the dependencies. The two subscriptions below are the only work done
            // before Start.
            mInputResolver = inputResolver;
            mControlAccessMonitor = controlAccessMonitor;
            mStepFactory = stepFactory;
            mStepInfoService = stepInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mApplicationManager = applicationManager;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mUIThreadInvoker = uiThreadInvoker;
            mPlaybackService = playbackService;
            mFileSupportService = fileSupportService;
            mRecordingSettingsService = recordingSettingsService;
            mAutomationGenerator = automationGenerator;
            mAutomationCreationService = automationCreationService;
            mLogger = logger;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mLoginDetectionService = loginDetectionService;
            mTaskRunner = taskRunner;
            mDialogService = dialogService;
            mAutomationUiBridge = automationUiBridge;
            mMethodDescriptorFactory = methodDescriptorFactory;

            // Hooked for the whole life of the object, so step info is refreshed on component
            // changes even before Start has run. Dispose removes both handlers.
            mGlobalComponentChangeService.ComponentRename += OnComponentRenamed;
            mGlobalComponentChangeService.ComponentChanged += OnComponentChanged;
        }

        #endregion

        #region Start/Pause/Resume/Finish/Abandon

        /// <summary>
        /// start the recording session
        /// </summary>
        public void Start(ComponentIdentity automationId, IDIContainer recordingContainer)
        {
            // The container is validated before the started check, so a null argument throws even
            // on a repeated call.
            if (recordingContainer == null) throw new ArgumentNullException(nameof(recordingContainer));

            if (mStarted) return; // did we already start this session?

            mRecordingContainer = recordingContainer;
            mStarted = true;

            // Application manager events are hooked only on the first Start. From then on
            // ApplicationManager_StateChanged keeps CurrentState in line with the launched
            // applications.
            mApplicationManager.TargetReady += ApplicationManager_TargetReady;
            mApplicationManager.StateChanged += ApplicationManager_StateChanged;

            ChangeState(RecordingState.Starting);

            // Drops any steps left in the list before the session starts recording.
            mSteps.Clear();

            // With no automation to update, the session records straight away without launching
            // anything, and AutomationId stays unset.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                ChangeState(RecordingState.Recording);
                return;
            }

            // An id that is given but unknown, or that is not a design component, is treated as an
            // error rather than as a fresh session.
            if (!mComponentDictionary.TryGet(automationId, out var component))
                throw new ApplicationException($"Unable to get automation with Id: {automationId}");

            if (!(component is IDesignComponent designComponent))
                throw new ApplicationException($"Component with Id: '{automationId}' is not an Automation.");

            AutomationId = automationId;

            var applications = new List<ComponentIdentity>();

            // Only dependencies whose file the workspace index knows and whose file type is
            // Adapter become candidate applications; a dependency with no file path is logged and
            // skipped. For example, dependencies A (adapter), B (another file type) and C (no
            // index entry) leave the list [A].
            foreach (var dependencyId in mDesignComponentDependenciesService.GetDependencies(designComponent))
            {
                var file = mWorkspaceIndexService.GetFileById(dependencyId);

                if (file?.Path != null)
                {
                    if (mFileSupportService.GetFileType(file.Path) == Torrovio.Core.KnownFileType.Adapter)
                        applications.Add(new ComponentIdentity(dependencyId));
                }
                else
                    mLogger.LogError(StudioLoggerConsts.RECORDING, $"{nameof(RecordingSession)}.{nameof(Start)} - did not find {nameof(FileInformation)} for Id: {dependencyId}");
            }

            // With no adapters, recording starts without any target application, the same as the
            // no-automation case.
            if (applications.Count <= 0)
            {
                ChangeState(RecordingState.Recording);
                mLogger.LogInformation(StudioLoggerConsts.RECORDING, $"RecordingSession.Start - found no applications to start");
                return;
            }

            var applicationId = applications.First();

            // With several adapters the user picks one in a dialog. A null choice counts as
            // cancellation: the session is abandoned, the applications are stopped and Ended is
            // raised.
            if (applications.Count > 1)
            {
                applicationId = mDialogService.ShowDialog<SelectApplicationWindow, ComponentIdentity>(applications);
                if (applicationId == null)
                {
                    Abandon();
                    return;
                }
            }

            // Only one application is launched. The state stays Starting until the manager reports
            // Started through ApplicationManager_StateChanged.
            mApplicationManager.StartApplications([applicationId]);
        }

        /// <summary>
        /// Pause the recording session
        /// </summary>
        public void Pause()
        {
            // Pause is honoured only from Recording; any other state is logged and ignored. The
            // state changes before the applications are told to pause, so StateChanged listeners
            // see Paused first.
            if (CurrentState != RecordingState.Recording)
            {
                mLogger.LogWarning(StudioLoggerConsts.RECORDING, $"{nameof(RecordingSession)}.{nameof(Pause)} called but in {CurrentState} state.  Expected to be in {RecordingState.Recording} state.");
                return;
            }

            ChangeState(RecordingState.Paused);
            mApplicationManager.ChangePauseState(true);
        }

        /// <summary>
        /// Resume the recording session
        /// </summary>
        public void Resume()
        {
            // Resume is the mirror of Pause: it works only from Paused and unpauses the
            // applications after raising StateChanged.
            if (CurrentState != RecordingState.Paused)
            {
                mLogger.LogWarning(StudioLoggerConsts.RECORDING, $"{nameof(RecordingSession)}.{nameof(Resume)} called but in {CurrentState} state.  Expected to be in {RecordingState.Paused} state.");
                return;
            }

            ChangeState(RecordingState.Recording);
            mApplicationManager.ChangePauseState(false);
        }

        /// <summary>
        /// Finish the recording session
        /// </summary>
        public void Finish()
        {
            // Generate saves the current state and restores it in its finally block, so Stopping
            // is the state that remains while the applications stop and Ended is raised. Steps go
            // to AutomationId with AddToExisting; if AutomationId is empty, Generate creates a new
            // automation.
            ChangeState(RecordingState.Stopping);

            Generate(Steps, AutomationId, AutomationGeneration.AddToExisting);

            mApplicationManager.StopApplications();

            Ended?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Abandon the recording session
        /// </summary>
        public void Abandon()
        {
            // Unlike Finish, the recorded steps are neither generated nor cleared.
            ChangeState(RecordingState.Stopping);

            mApplicationManager.StopApplications();
            Ended?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Delegates to the application manager. The session state then follows through the
        /// manager's StateChanged events.
        /// </summary>
        public void RestartApplications()
        {
            mApplicationManager.RestartApplications();
        }

        #endregion

        #region Step

        /// <summary>
        /// Add a step with the specified data
        /// </summary>
        /// <param name="controlId"></param>
        /// <param name="targetId"></param>
        /// <param name="memberData"></param>
        /// <param name="inputValue"></param>
        /// <param name="outputValue"></param>
        /// <param name="targetElementId"></param>
        public void AddStep(ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue, object outputValue, string targetElementId = null)
        {
            {
                // Validation runs in any state, so a null control id or null member data throws
                // even while paused.
                if (ComponentIdentity.IsNullOrEmpty(controlId)) throw new ArgumentNullException(nameof(controlId));
                if (memberData == null) throw new ArgumentNullException(nameof(memberData));

                // Calls that arrive while the session is not Recording (paused, starting, testing
                // or generating) are dropped silently.
                if (CurrentState != RecordingState.Recording)
                    return;

                // Build list of inputs
                var inputs = new List<InputInfo>();
                // An InputInfo array means a call with several arguments, and each element is
                // resolved on its own. One failed resolution discards the whole step, so no partly
                // resolved step is ever created.
                if (inputValue is InputInfo[] argsArray)
                {
                    // Convert each parameter into an InputInfo
                    foreach (var arg in argsArray)
                    {
                        var inputInfo = mInputResolver.GetInputInfo(controlId,targetId, memberData, arg);
                        if (inputInfo == null)
                        {
                            mLogger.LogError(StudioLoggerConsts.RECORDING, $"RecordingSession.AddStep failed to resolve input information.  Step not created.");
                            return;
                        }

                        inputs.Add(inputInfo);
                    }
                }
                else
                {
                    // single input arg
                    var inputInfo = mInputResolver.GetInputInfo(controlId,targetId, memberData, inputValue);
                    if (inputInfo == null)
                    {
                        mLogger.LogError(StudioLoggerConsts.RECORDING, $"RecordingSession.AddStep failed to resolve input information.  Step not created.");
                        return;
                    }

                    inputs.Add(inputInfo);

                    // For a single value on a method, parameters after the first get static
                    // defaults from converters on the method descriptor; index 0 is skipped
                    // because the resolved value already covers it. Nothing is added unless the
                    // descriptor has at least as many properties as the method has parameters.
                    // Parameters whose converter is not an IDefaultValueConverter get no entry, so
                    // for (text, delay, mode) where only mode has one, inputs are [text, mode
                    // default].
                    if (memberData.MemberInfo is MethodInfo mi)
                    {
                        var param = mi.GetParameters();
                        var descriptor = mMethodDescriptorFactory.GetDescriptor(mi, false, false);
                        for (var i = 1; i < param.Length; i++)
                        {
                            if (descriptor.GetProperties().Count < param.Length)
                                continue;
                            var conv = descriptor.GetProperties()[i]?.Converter as IDefaultValueConverter;

                            if (conv == null)
                                continue;

                            
                            var value = conv.GetDefault(param[i].Name);

                            inputs.Add(new InputInfo() {InputType = InputTypes.Static, InputValue = value});
                        }
                    }
                }

                // A null output becomes an explicit output of type None, so the factory always
                // receives an output object.
                var output = outputValue as OutputInfo;
                if (outputValue == null)
                    output = new OutputInfo() {OutputType = OutputTypes.None};

                // The application is found through the design component that owns the control. If
                // the manager has none, the step is logged and not created.
                var designId = mComponentInfoService.GetDesignComponentId(controlId);
                var app = mApplicationManager.GetApplication(designId);

                if (app != null)
                {
                    // Create it
                    Step step;
                    // Only step creation runs under the write lock. The list add happens
                    // afterwards on the UI thread, outside the lock.
                    mLock.EnterWriteLock();
                    try
                    {
                        step = mStepFactory.CreateStep(app, controlId, memberData,inputs.ToArray(), output);
                        step.TargetId = targetElementId;
                    }
                    finally
                    {
                        mLock.ExitWriteLock();
                    }

                    // The add and the login check run together in the UI-thread delegate, so the
                    // check sees the new step. Once a login has been detected or removed, new
                    // steps no longer trigger detection from here.
                    mUIThreadInvoker.Invoke(() =>
                    {
                        mSteps.Add(step);

                        if (mCurrentDetectionState == LoginDetectionState.None)
                            LoginDetectionCheck();
                    });
                }
                else
                {
                    mLogger.LogError(StudioLoggerConsts.RECORDING, $"Unable to create recording step. Cannot resolve application for controlId: {controlId}");
                }
            }
        }

        /// <summary>
        /// remove the step
        /// </summary>
        /// <param name="step"></param>
        /// <param name="ignoreLogin">Dedicated to remove the steps apart from login steps</param>
        public void RemoveStep(Step step, bool ignoreLogin = false)
        {
            // Removal itself takes no lock. RemoveStep(int) calls it while holding the write lock.
            if (step == null) throw new ArgumentNullException(nameof(step));

            mSteps.Remove(step);

            // Detection reruns only when the removed step is tagged as a login control, and either
            // no login set is stored or the step belongs to it. Passing ignoreLogin as true skips
            // the check entirely.
            if(!ignoreLogin)
                if (LoginDetectedSteps == null || LoginDetectedSteps.Contains(step))
                    if (step.LoginControlType != LoginControlType.None)
                        LoginDetectionCheck();
        }

        /// <summary>
        /// remove the step with specified id
        /// </summary>
        /// <param name="id"></param>
        public void RemoveStep(int id)
        {
            // The lookup and the removal share one write lock, so no other locked writer can
            // change the list in between. An unknown id is only logged.
            mLock.EnterWriteLock();

            try
            {
                var step = FindStep(id);
                if (step == null)
                {
                    mLogger.LogWarning(StudioLoggerConsts.RECORDING, $"{nameof(RecordingSession)}.{nameof(RemoveStep)} - unable to remove. Step with Id: {id} does not exist.");

                    return;
                }

                RemoveStep(step);
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Inserts step at index in step list
        /// </summary>
        /// <param name="index">position to insert item</param>
        /// <param name="step">Step to insert</param>
        public void InsertStep(int index, Step step)
        {
            // index may equal Count, which appends the step at the end.
            if (step == null) throw new ArgumentNullException(nameof(step));
            if (index < 0 || index > mSteps.Count) throw new ArgumentOutOfRangeException(nameof(index));

            mLock.EnterWriteLock();
            try
            {
                mSteps.Insert(index, step);
                
                // With no stored login set, the whole list is checked again.
                if (LoginDetectedSteps == null)
                    LoginDetectionCheck();
                else
                {
                    // Reset login detected Steps in case the step 
                    // being removed/inserted was detected as a login step
                    IEnumerable<Step> loginSteps = LoginDetectedSteps
                        .OrderBy(s => mSteps.IndexOf(s))
                        .ToList();

                    foreach (var detectedStep in loginSteps.Reverse())
                    {
                        if (mLoginDetectionService.IsLoginStep(detectedStep))
                            break;

                        loginSteps = loginSteps.Take(loginSteps.Count() - 1);
                    }

                    LoginDetectionCheck(loginSteps);
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Retrieves all steps from the step list
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Step> GetSteps()
        {
            // Returns the live collection, not a snapshot, so later changes show through the
            // returned object.
            mLock.EnterReadLock();
            try
            {
                return mSteps;
            }
            finally
            {
                mLock.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Clear the recording steps
        /// </summary>
        public void ClearSteps()
        {
            // Clears the list without rerunning login detection and without resetting
            // mCurrentDetectionState.
            mLock.EnterWriteLock();
            try
            {
                mSteps.Clear();
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        #endregion

        #region accessor support

        /// <summary>
        /// Notify the recording session that a specific control was accessed during the running of the script.
        /// </summary>
        /// <param name="targetInfo"></param>
        /// <param name="value"></param>
        public void NotifyControlAccessed(TargetInfo targetInfo, object value)
        {
            // Both accessor methods forward to the control access monitor; the session keeps no
            // accessor data of its own.
            mControlAccessMonitor.NotifyControlAccessed(targetInfo, value);
        }

        /// <summary>
        /// Attempts to read previously obtained accessor information.
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="value"></param>
        public bool TryGetData(object targetId, out object value) => mControlAccessMonitor.TryGetData(targetId, out value);

        #endregion

        #region Playback

        /// <summary>
        /// Playback the current script
        /// </summary>
        public void Play()
        {
            // Plays every recorded step, not just the selected ones.
            Play(mSteps);
        }

        /// <summary>
        /// Play the specified steps
        /// </summary>
        /// <param name="steps"></param>
        public void Play(IEnumerable<Step> steps)
        {
            // The current state is saved before testing begins so CloseTesting can return to it.
            // InternalPlay switches to Testing, and nothing in Play switches back.
            if (steps == null) throw new ArgumentNullException(nameof(steps));
            RecordingStateBeforeTestingStart = CurrentState;

            // Playback runs on the task runner and holds the read lock for the whole run,
            // including the dialogs shown on the UI thread. Methods that take the write lock wait
            // until the run ends.
            mTaskRunner.Run(() =>
            {
                mLock.EnterReadLock();

                TestResult result = null;
                bool isOutputSuccess = false;
                bool completed = false;

                try
                {
                    // Input collection and playback repeat for as long as the output dialog's
                    // result asks to test again. Cancelling the input dialog, or a failed step,
                    // returns at once, and the finally block still releases the lock.
                    do
                    {
                        bool collectionResult = false;
                        // Show input parameter window
                        mUIThreadInvoker.Invoke(() => { collectionResult = mPlaybackService.CollectInputParameters(steps, AutomationId, mRecordingContainer); });
                        // If user cancels the window, abort the playback
                        if (!collectionResult)
                        {
                            return;
                        }

                        // Playback the steps
                        if (!InternalPlay(steps, out isOutputSuccess, out result))
                            return;

                        // Marks that at least one full pass through the steps finished.
                        completed = true;
                    } while (result?.TestAgain == true);
                }
                finally
                {
                    mLock.ExitReadLock();

                    // Notify failure already happened via TestCompleted event. No need
                    // to notify failure twice. Testing continuation or completion will 
                    // only run if the entire script completes successfully
                    // i.e. internal play method returns true
                    if (completed)
                    {
                        // The reported status comes from the output parameter dialog's success
                        // flag, not from the step results.
                        var finalStatus = isOutputSuccess ? TestStatus.Succeeded : TestStatus.Failed;

                        TestCompleted?.Invoke(this, new TestCompletedEventArgs(finalStatus, string.Empty));
                    }
                }
            });
        }

        /// <summary>
        /// Do the playback of a specific set of steps
        /// </summary>
        /// <param name="steps">The steps to playback.</param>
        private bool InternalPlay(IEnumerable<Step> steps, out bool isOutputSuccess, out TestResult testResult)
        {
            // Outputs are reset first, so an early return after a failure leaves them false and
            // null.
            isOutputSuccess = false;
            testResult = null;

            // The adapter for the step returned by FindFirst is brought forward before any step
            // runs. BringAdapterToFront throws if that step is null.
            ChangeState(RecordingState.Testing);
            BringAdapterToFront(steps.FindFirst());

            // All steps are marked Testing up front, and each becomes Succeeded as it runs. On the
            // first exception that step becomes Failed, TestCompleted reports the message, and the
            // remaining steps stay marked Testing.
            steps.ForEach(s => s.TestStatus = TestStatus.Testing);
            foreach (var step in steps)
            {
                try
                {
                    if (step is ManualStep manualStep)
                    {
                        mPlaybackService.PlayManualStep(manualStep);
                    }
                    else
                    {
                        mPlaybackService.PlayStep(step);
                    }

                    step.TestStatus = TestStatus.Succeeded;
                }
                catch (Exception e)
                {
                    mLogger.LogError(StudioLoggerConsts.RECORDING, e, $"Unable to playback step. Id - '{step.ControlId}' . Exception : {e.Message}");

                    step.TestStatus = TestStatus.Failed;
                    TestCompleted?.Invoke(this, new TestCompletedEventArgs(TestStatus.Failed, e.Message));
                    return false;
                }
            }

            // Local variables carry the results out of the UI-thread lambda, because C# does not
            // allow out parameters to be captured inside a lambda.
            bool outputSuccess = false;
            TestResult result = null;
            mUIThreadInvoker.Invoke(() => { outputSuccess = mPlaybackService.ShowOutputParameters(steps, AutomationId, mRecordingContainer, out result); });
            // Set the output status to the isOutputSuccess ref variable to prevent overriding in the finally block
            isOutputSuccess = outputSuccess;
            testResult = result;

            return true;
        }

        /// <summary>
        /// Add a manual step with the specified data
        /// </summary>
        /// <param name="memberData"></param>
        /// <param name="inputValue"></param>
        /// <param name="outputValue"></param>
        public void AddManualStep(MemberData memberData, object inputValue, object outputValue)
        {
            // Mirrors AddStep without a control or application. Inputs are resolved from the
            // member data alone, default parameters are not filled in, and there is no Recording
            // state check and no login detection.
            if (memberData == null) throw new ArgumentNullException(nameof(memberData));

            // Build list of inputs
            var inputs = new List<InputInfo>();
            if (inputValue is InputInfo[] argsArray)
            {
                // Convert each parameter into an InputInfo
                foreach (var arg in argsArray)
                {
                    var inputInfo = mInputResolver.GetManualStepInputInfo(memberData, arg);
                    if (inputInfo == null)
                    {
                        mLogger.LogError(StudioLoggerConsts.RECORDING, $"RecordingSession.AddStep failed to resolve input information.  Step not created.");
                        return;
                    }

                    inputs.Add(inputInfo);
                }
            }
            else
            {
                // single input arg
                var inputInfo = mInputResolver.GetManualStepInputInfo(memberData, inputValue);
                if (inputInfo == null)
                {
                    mLogger.LogError(StudioLoggerConsts.RECORDING, $"RecordingSession.AddStep failed to resolve input information.  Step not created.");
                    return;
                }

                inputs.Add(inputInfo);
            }

            var output = outputValue as OutputInfo;
            if (outputValue == null)
                output = new OutputInfo() { OutputType = OutputTypes.None };

            // Create it
            mLock.EnterWriteLock();

            try
            {
                var step = mStepFactory.CreateManualStep(memberData, inputs.ToArray(), output);
                mUIThreadInvoker.Invoke(() => { mSteps.Add(step); });
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        #endregion

        #region Generator

        /// <summary>
        /// Generate designer components from a list of steps.
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="automationId">Optional, null to use a generated id</param>
        /// <param name="automationGeneration"></param>
        public void Generate(ICollection<Step> steps, ComponentIdentity automationId, AutomationGeneration automationGeneration)
        {
            // Crucial decision. Where do you generate the automation to?
            var targetId = ComponentIdentity.IsNullOrEmpty(automationId) ? AutomationId : automationId;
            // targetId falls back to the session's automation and is used only in log messages.
            // generateOutsideOfAutomation is true whenever the given id differs from AutomationId,
            // including when it is null and AutomationId is set.
            var generateOutsideOfAutomation = AutomationId != automationId;

            // Generation is skipped only when there are no steps and, when generating into the
            // session's own automation, no input or output parameters either; parameters are
            // ignored when generating elsewhere. For example, zero steps with one input parameter
            // still generate into AutomationId.
            var noSteps = steps == null || steps.Count == 0;
            var parameterInfoService = mRecordingContainer.GetService<IParameterInfoService>(true);
            var hasInputOutputParameters = !generateOutsideOfAutomation && (parameterInfoService.GetInputParameters().Any() || parameterInfoService.GetOutputParameters().Any());

            if (noSteps && !hasInputOutputParameters)
            {
                mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - no steps, genAlways false, Skipping {targetId}.");

                return;
            }

            // circumvent the start state filter
            var previousState = CurrentState;

            try
            {
                mLogger.LogInformation(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - generating automation {targetId}.");

                ChangeState(RecordingState.Generating);

                // With no id, a new automation is created under AutomationId and opened, and
                // Generate is called again on the UI thread with the new id. That nested call does
                // the work, while this call only restores the state. An empty id from creation
                // ends the call with nothing generated.
                var create = ComponentIdentity.IsNullOrEmpty(automationId);
                if (create)
                {
                    mLogger.LogInformation(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - creating new automation for parent: {AutomationId}.");

                    automationId = mAutomationCreationService.CreateAutomation(AutomationId);
                    if (ComponentIdentity.IsNullOrEmpty(automationId))
                    {
                        return;
                    }

                    mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - opening new automation: {automationId}.");
                    mAutomationCreationService.OpenAutomation(automationId, out var _);

                    mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - invoking generation for {automationId} on UI thread.");

                    mUIThreadInvoker.Invoke(() => Generate(steps, automationId, automationGeneration));

                    return;
                }

                mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - saving applications that {AutomationId} depends on.");

                // assure saved before referenced files
                mAutomationCreationService.SaveApplications(AutomationId);

                mLogger.LogInformation(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - moving selected steps to {automationId}.");

                mAutomationGenerator.Generate(steps, automationId, automationGeneration, generateOutsideOfAutomation);

                // When steps go to another automation, that automation is arranged and saved and
                // the original designer is activated again. A run of the new automation is then
                // added inside the original.
                if (generateOutsideOfAutomation)
                {
                    mAutomationUiBridge.ArrangeBlocks(automationId);

                    mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - steps were added to different automation, saving {automationId}.");

                    mAutomationCreationService.Save(automationId);

                    mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - activating original designer: {AutomationId}.");
                    mAutomationCreationService.Activate(AutomationId);

                    mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - adding run for {automationId} inside {AutomationId}.");
                    mAutomationGenerator.AddRunAutomation(automationId, AutomationId);
                }

                // The original automation is always arranged and saved, whichever automation
                // received the steps.
                mAutomationUiBridge.ArrangeBlocks(AutomationId);

                mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - saving original automation {AutomationId}.");
                mAutomationCreationService.Save(AutomationId);

                mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - removing {steps?.Count} from list.");

                // The generated steps leave the session list, so a later Finish does not generate
                // them again.
                RemoveSteps(steps);

                mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"{nameof(Generate)} - automation generation completed for {targetId}.");
            }
            finally
            {
                ChangeState(previousState);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Bring the target associated with the specified step to the forward
        /// </summary>
        /// <param name="step"></param>
        public void BringAdapterToFront(Step step)
        {
            // Only components that are IRecordableControl and currently matched are activated.
            // Activation errors are logged rather than thrown to the caller.
            if (step == null) throw new ArgumentNullException(nameof(step));

            if (mComponentDictionary.TryGet(step.ControlId, out var component))
            {
                if (component is IRecordableControl adapter)
                {
                    try
                    {
                        if (adapter.IsMatched)
                            adapter.ActivateTarget();
                    }
                    catch (Exception ex)
                    {
                        mLogger.LogError(StudioLoggerConsts.RECORDING, ex, $"Error highlighting control: {component.Site.Name}");
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="IRecordingSession.CloseTesting"/>
        /// </summary>
        public void CloseTesting()
        {
            // Resets every step's status and returns to the state saved by Play. Called before any
            // Play, it sets the property's default value.
            mSteps.ForEach(s => s.TestStatus = TestStatus.NotTesting);
            ChangeState(RecordingStateBeforeTestingStart);
        }

        /// <summary>
        /// Moves all selected steps to an existing automation
        /// </summary>
        /// <param name="automationId">Existing automation id. Cannot be null or use a generated one</param>
        public IEnumerable<IConnectionBlock> MoveSelectedStepsToAutomation(ComponentIdentity automationId)
        {
            // Unlike Generate, there is no creation path, no save and no check for an empty
            // selection. The state is forced to Generating and restored afterwards.
            var previousState = CurrentState;
            try
            {
                ChangeState(RecordingState.Generating);

                // The selection captured here is the one removed after generation. The connection
                // blocks returned by the generator are passed back to the caller.
                var selectedSteps = SelectedSteps();
                var existingBlocks = mAutomationGenerator.Generate(SelectedSteps(), automationId, AutomationGeneration.AddToExisting, AutomationId != automationId);
                RemoveSteps(selectedSteps);
                return existingBlocks;
            }
            finally
            {
                ChangeState(previousState);
            }
        }

        /// <summary>
        /// Returns a list of control IDs for the currently selected steps.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ComponentIdentity> GetSelectedStepsControlIds()
        {
            // Lazy projection over a snapshot of the selected steps.
            return SelectedSteps().Select(step => step.ControlId);
        }

        /// <summary>
        /// Removes all the selected steps from the recording session.
        /// </summary>
        public void RemoveSelectedSteps()
        {
            // ToList copies the selection first, so removing steps does not change the collection
            // while it is being enumerated.
            RemoveSteps(Steps.Where(step => step.IsSelected).ToList());
        }

        #endregion

        #region Fileprivate Helpers

        /// <summary>
        /// Setting the current state again does nothing: no log entry and no StateChanged event, so
        /// handlers fire only on real transitions.
        /// </summary>
        internal void ChangeState(RecordingState state)
        {
            var previousState = CurrentState;
            if (state == CurrentState)
                return;

            mLogger.LogInformation(StudioLoggerConsts.RECORDING, $"Recording state changing - {previousState} --> {state}.");

            CurrentState = state;
            StateChanged?.Invoke(this, EventArgs.Empty);

            mLogger.LogDebug(StudioLoggerConsts.RECORDING, $"Recording state changed - {previousState} --> {state}.");
        }

        /// <summary>
        /// Copies the selected steps into a new list, so the result is unaffected by later removals
        /// from the session.
        /// </summary>
        private ICollection<Step> SelectedSteps()
        {
            return Steps.Where(step => step.IsSelected).ToList();
        }

        private void RemoveSteps(ICollection<Step> steps)
        {
            // A null collection does nothing because of the null-conditional call.
            steps?.ForEach(step => RemoveStep(step), true);
        }

        private Step FindStep(int id)
        {
            // Linear search by Id that returns the first match or null. RemoveStep(int) calls it
            // while holding the write lock.
            foreach (var step in mSteps)
            {
                if (step.Id == id)
                    return step;
            }

            return null;
        }

        #endregion

        private void ApplicationManager_StateChanged(object sender, EventArgs e)
        {
            // Maps the manager's state onto the session: Stopped becomes NoActiveSession, Starting
            // stays Starting and Started becomes Recording. Any other manager state leaves
            // CurrentState unchanged. These mappings can override Paused, Testing or Generating
            // whenever the manager reports a change.
            switch (mApplicationManager.CurrentState)
            {
                case ApplicationManagerState.Stopped:
                    ChangeState(RecordingState.NoActiveSession);
                    return;

                case ApplicationManagerState.Starting:
                    ChangeState(RecordingState.Starting);
                    return;

                case ApplicationManagerState.Started:
                    ChangeState(RecordingState.Recording);
                    return;
            }
        }

        private void ApplicationManager_TargetReady(object sender, ApplicationTargetReadyEventArgs e)
        {
            // Raises the event again with this session as sender and the same arguments.
            TargetReady?.Invoke(this, e);
        }

        /// <summary>
        /// Rebuild steps when a component is renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected internal void OnComponentRenamed(object sender, ComponentRenameEventArgs e)
        {
            // Any rename refreshes every step, because the event arguments are never inspected.
            foreach (var step in mSteps)
            {
                mStepInfoService.SetInfo(step, false);
            }
        }

        /// <summary>
        /// Update steps when an exit point on a recordable application is renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected internal void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            // Only entry and exit point changes matter here; all other component changes are
            // ignored.
            if (!(e.Component is ExitPoint || e.Component is EntryPoint))
                return;

            foreach (var step in mSteps)
            {
                mStepInfoService.SetInfo(step, false);
            }
        }

        private void LoginDetectionCheck(IEnumerable<Step> detectedSteps = null)
        {
            // With no subset given, the full step list is searched.
            if (detectedSteps == null) detectedSteps = mSteps;

            // If no login is found, listeners hear about it only when a login was detected before:
            // the state becomes Removed and an event carrying that state is raised. A session that
            // never detected a login stays silent.
            if (!mLoginDetectionService.IsLoginDetected(detectedSteps, out var userNameStep, out var passwordStep, out var loginButtonStep))
            {
                if (mCurrentDetectionState == LoginDetectionState.None)
                    return;

                mCurrentDetectionState = LoginDetectionState.Removed;
                LoginStepsDetected?.Invoke(this, new LoginStepsDetectedEventArgs(mCurrentDetectionState));
                return;
            }
            
            // The three steps are tagged with their roles. RemoveStep later reads these tags to
            // decide whether to recheck.
            mCurrentDetectionState = LoginDetectionState.Detected;
            
            userNameStep.LoginControlType = LoginControlType.UserName;
            passwordStep.LoginControlType = LoginControlType.Password;
            loginButtonStep.LoginControlType = LoginControlType.Login;

            // Positions come from the full list even when only a subset was searched. The range
            // starts at the earlier of the user name and password steps and ends at the login
            // button. For example, user name at 4, password at 3 and button at 6 give start 3 and
            // steps 3 to 6, four steps in all.
            var buttonIndex = mSteps.IndexOf(loginButtonStep);
            var startIndex = mSteps.IndexOf(userNameStep);
            var steps2Index = mSteps.IndexOf(passwordStep);

            if (startIndex > steps2Index)
            {
                startIndex = steps2Index;
            }
            
            // If the button or the start step is missing from the list, no range event is raised,
            // even though the state is already Detected.
            if (startIndex < 0 || buttonIndex < 0)
                return;

            // When the button comes before the start step, the event still carries both indices
            // but a null step list.
            var loginSteps = startIndex < buttonIndex
                ? mSteps.ToList().GetRange(startIndex, buttonIndex - startIndex + 1)
                : null;

            LoginStepsDetected?.Invoke(this, new LoginStepsDetectedEventArgs(startIndex, buttonIndex, loginSteps));
        }

        /// <summary>
        /// Disposes the session object
        /// </summary>
        public void Dispose()
        {
            // Only the first call does any work. The step list is cleared under the write lock,
            // then the lock is disposed and nulled, and the manager and global change handlers are
            // removed.
            if (mDisposing)
                return;

            mDisposing = true;
            if (mLock != null)
            {
                mLock.EnterWriteLock();
                try
                {
                    mSteps.Clear();
                }
                finally
                {
                    mLock.ExitWriteLock();
                }

                mLock.Dispose();
                mLock = null;

                mApplicationManager.StateChanged -= ApplicationManager_StateChanged;

                if (mGlobalComponentChangeService != null)
                {
                    mGlobalComponentChangeService.ComponentRename -= OnComponentRenamed;
                    mGlobalComponentChangeService.ComponentChanged -= OnComponentChanged;
                }
            }
        }
    }
}
