namespace Torrovio.Studio.Debugging.Services
{
    using System;
    using System.Collections.Generic;
    using Torrovio.Core;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.UI.Services;
    using Torrovio.Design;
    using Torrovio.Design.Messages;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Models;
    using Torrovio.RaltaRix.Services;
    using Torrovio.Runtime.Core;
    using Torrovio.Shared;
    using Torrovio.Studio.Runtime.Services;
    using Torrovio.Studio.Shared;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Automation.Design;
    using global::RaltaRix.Automation.Design.Debugging;
    using global::RaltaRix.Automation.Debugging;
    using global::RaltaRix.Design;

#pragma warning restore

    /// <summary>Service to pass messages to the Debugger</summary>
    [Service( typeof( IStandardAutomationDebugger ), ServiceType.TransientService, SupportedContainers.Studio )]
    public class StandardAutomationDebugger : IStandardAutomationDebugger
    {
        #region Constants

        /// <summary>
        ///   Prompt shown when running a test and interrogation is in progress.
        /// </summary>
        private const string RUN_INTERROGATION_PROMPT =
            "All interrogation sessions must be shutdown before running project.\r\n\r\nDo you wish to continue?";

        /// <summary>
        ///   Error shown when interrogation failed to shutdown in time.
        /// </summary>
        private const string RUN_INTERROGATION_ERROR =
            "All interrogation sessions must be shutdown before running project.";

        /// <summary>
        ///   Waiting for event(s) notification time
        /// </summary>
        private const int TEST_EVENT_NOTIFICATION_TIME = 300000;

        /// <summary>
        ///   The confirmation message displayed when an automation contains placeholder blocks.
        /// </summary>
        private const string PLACEHOLDER_CONFIRM =
            "This automation contains placeholder blocks. "
            + "Execution will stop when the system encounters a placeholder block.\r\n\r\nDo you want to continue?";

        #endregion

        #region Fields

        /// <summary>
        ///   Service which knows how to show a dialog for retrieiving automation test arguments.
        /// </summary>
        private readonly ITestAutomationDialogService mTestAutomationDialogService;

        /// <summary>
        /// Interrogation service
        /// </summary>
        private readonly IGlobalInterrogationController mGlobalInterrogationController;

        /// <summary>
        /// Notification service
        /// </summary>
        private readonly INotificationMessageService mNotificationService;

        /// <summary>
        /// Message service
        /// </summary>
        private readonly IMessageService mMessageService;

        /// <summary>
        /// Component dictionary
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionary;

        /// <summary>
        ///   A reference to RaltaRix's debugger service.
        /// </summary>
        private readonly IAutomationDebugger mDebugger;

        /// <summary>
        /// Automation test helper
        /// </summary>
        private readonly IAutomationTestHelper mAutomationTestHelper;

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILogger mLogger;
        
        /// <summary>
        /// Safe event invoker
        /// </summary>
        private readonly ISafeEventInvokerService mSafeEventInvokerService;

        /// <summary>
        /// Ui thread invoker
        /// </summary>
        private readonly IUIThreadInvoker mUIThreadInvoker;

        /// <summary>
        /// Event aggregator
        /// </summary>
        private readonly IEventAggregator mEventAggregator;

        /// <summary>
        /// Runtime status service
        /// </summary>
        private readonly IRuntimeStatusService mRuntimeStatusService;

        /// <summary>
        /// The runtime service
        /// </summary>
        private readonly IRuntimeService mRuntimeService;

        /// <summary>
        /// Service to get a fitting evaluator instance.
        /// </summary>
        private readonly IFittingEvaluator mFittingEvaluator;
        
        /// <summary>
        ///   A flag used in debugger startup when results has completed and process needs unregistered
        /// </summary>
        private bool mRegistered;
        
        /// <summary>
        /// Lock object
        /// </summary>
        private static readonly object mLock = new object();

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="StandardAutomationDebugger"/> class.</summary>
        public StandardAutomationDebugger(
            IRuntimeService runtimeService,
            IFittingEvaluator fittingEvaluator,
            ITestAutomationDialogService testAutomationDialogService,
            IGlobalInterrogationController globalInterrogationController,
            INotificationMessageService notificationService,
            IMessageService messageService,
            IComponentDictionaryService componentDictionary,
            IAutomationDebugger debugger,
            IAutomationTestHelper automationTestHelper,
            ILogger logger,
            ISafeEventInvokerService safeEventInvokerService,
            IUIThreadInvoker uIThreadInvoker,
            IEventAggregator eventAggregator,
            IRuntimeStatusService runtimeStatusService)
        {
            mRuntimeService = runtimeService;
            mFittingEvaluator = fittingEvaluator;
            mTestAutomationDialogService = testAutomationDialogService;
            mGlobalInterrogationController = globalInterrogationController;
            mNotificationService = notificationService;
            mMessageService = messageService;
            mComponentDictionary = componentDictionary;
            mDebugger = debugger;
            mAutomationTestHelper = automationTestHelper;
            mLogger = logger;
            mSafeEventInvokerService = safeEventInvokerService;
            mUIThreadInvoker = uIThreadInvoker;
            mEventAggregator = eventAggregator;
            mRuntimeStatusService = runtimeStatusService;
            
            // Each forwarded event is re-raised with this service as the sender, so subscribers
            // never see the underlying debugger object.
            mDebugger.StatusChanged +=
                ( sender, args ) => StatusChanged?.Invoke( this, args );
            mDebugger.LinkStopped +=
                ( sender, args ) => LinkStopped?.Invoke( this, args );
            mDebugger.LinkContinued +=
                ( sender, args ) => LinkContinued?.Invoke( this, args );
            mDebugger.Attached +=
                ( sender, args ) => Attached?.Invoke( this, args );
            mDebugger.Paused +=
                ( sender, args ) => Paused?.Invoke( this, args );
            mDebugger.Resumed +=
                ( sender, args ) => Resumed?.Invoke( this, args );
            // Detached goes through the safe invoker, so an exception in a subscriber is logged
            // rather than thrown back into the debugger.
            mDebugger.Detached += Debugger_Detached;
            // This subscription is what removes the results handler once the runtime reports
            // completion.
            mRuntimeStatusService.StatusChanged += RuntimeStatusService_StatusChanged;
        }

        #endregion

        #region Events

        /// <summary>
        ///   Occurs when debugging pauses on a link.
        /// </summary>
        public event EventHandler<DebugLinkEventArgs> LinkStopped;

        /// <summary>
        ///   Occurs when debugging resumes from a link.
        /// </summary>
        public event EventHandler<DebugLinkEventArgs> LinkContinued;

        /// <summary>
        ///   Occurs when <see cref="Status" /> changes.
        /// </summary>
        public event EventHandler<DebugStatusEventArgs> StatusChanged;

        /// <summary>
        ///   Occurs when the execution is paused.
        /// </summary>
        public event EventHandler Paused;

        /// <summary>
        ///   Occurs when the execution is resumed.
        /// </summary>
        public event EventHandler Resumed;

        /// <summary>
        ///   Occurs when the debugger attaches to a runtime.
        /// </summary>
        public event EventHandler Attached;

        /// <summary>
        ///   Occurs when the debugger detaches from a runtime.
        /// </summary>
        public event EventHandler Detached;

        #endregion

        #region Properties        

        /// <summary>
        /// StepBackSupported
        /// </summary>
        public bool StepBackSupported { get { return false; } }

        /// <summary>
        ///   Gets a value indicating whether the runtime is attached.
        /// </summary>
        public bool IsAttached
        {
            get { return mDebugger.IsAttached; }
        }
        
        /// <summary>
        ///   Gets a value indicating whether execution is paused.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                // Requires an attachment as well, so a paused flag left over after detaching reads
                // as not paused.
                return mDebugger.IsAttached && mDebugger.IsPaused;
            }
        }

        /// <summary>
        ///   Gets the ID of the paused thread.
        /// </summary>
        public int PausedThreadId
        {
            get
            {
                return mDebugger.PausedThreadId;
            }
        }

        /// <summary>
        ///   Gets the debugger status.
        /// </summary>
        public DebugStatus Status
        {
            get
            {
                return mDebugger.Status;
            }
        }

        /// <summary>
        ///   Gets information about the current link break.
        /// </summary>
        public LinkInfo PausedLink
        {
            get
            {
                return mDebugger.PausedLink;
            }
        }

        /// <summary>
        ///   Gets a hash code that remains constant while a link executes.
        /// </summary>
        public int PausedArgsHashCode
        {
            get
            {
                return mDebugger.PausedArgsHashCode;
            }
        }

        #endregion

        #region IDebugger members
        
        /// <summary>
        ///   Resumes execution until the next break point.
        /// </summary>
        public void Resume()
        {
            // Commands that need a paused debugger log a warning and return instead of throwing,
            // so a stray UI command is harmless.
            if( !mDebugger.IsPaused )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Resume called but Debugger is not paused." );
                return;
            }

            mDebugger.Resume();
        }

        /// <summary>
        ///   Executes the current automation part.
        /// </summary>
        public void Step()
        {
            if( !mDebugger.IsPaused )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Step called but Debugger is not paused." );
                return;
            }

            mDebugger.Step();
        }

        /// <summary>
        ///   Executes the next automation part, entering into any referenced automations. Pauses after the first block of
        ///   the next referenced automation is reached.
        /// </summary>
        public void StepInto()
        {
            if( !mDebugger.IsPaused )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.StepInto called but Debugger is not paused." );
                return;
            }

            mDebugger.StepInto();
        }

        /// <summary>
        ///   Finishes the current automation and pauses after the link for the current automation.
        /// </summary>
        public void StepOut()
        {
            if( !mDebugger.IsPaused )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.StepOut called but Debugger is not paused." );
                return;
            }

            mDebugger.StepOut();
        }

        /// <summary>
        ///   Stepping back is not supported by this debugger.
        /// </summary>
        public void StepBack()
        {
            // Always throws; this matches StepBackSupported returning false.
            throw new NotSupportedException();
        }

        /// <summary>
        ///   Requests the runtime to break at the next breakpoint.
        /// </summary>
        public void Pause()
        {
            // Pause is ignored unless the debugger is attached and currently running.
            if( !mDebugger.IsAttached )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Pause called but Debugger is not attached." );
                return;
            }
            
            if( mDebugger.IsPaused )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Pause called but Debugger is already paused." );
                return;
            }

            mDebugger.Pause();
        }

        /// <summary>
        ///   Attaches and breaks at the next breakpoint.
        /// </summary>
        public void Attach()
        {
            // Attaching is ignored when already attached or when the runtime has not been started.
            if( mDebugger.IsAttached )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Attach called but Debugger is already attached." );
                return;
            }

            if( !mRuntimeService.IsRunning )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Attach called but Runtime is not started." );
                return;
            }

            mDebugger.Attach();
        }

        /// <summary>
        ///   Detaches from the current runtime.
        /// </summary>
        /// <remarks>
        ///   Execution continues until it ends or reaches a breakpoint.
        /// </remarks>
        public void Detach()
        {
            // Detaching when not attached only logs a warning.
            if( !mDebugger.IsAttached )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Detach called but Debugger is not attached." );
                return;
            }

            mDebugger.Detach();
        }

        #endregion

        #region IDebuggerService members
        
        /// <summary>
        ///   Starts the runtime.
        /// </summary>
        /// <param name="attach">
        ///   Indicates whether to attach to the runtime immediately so execution can be debugged.
        /// </param>
        public void Start( bool attach )
        {
            // Running interrogation sessions are handled before the running-runtime check, so this
            // prompt can appear even when the runtime is already running.
            if( mGlobalInterrogationController.IsAnyRunning )
            {
                // If the user declines, nothing is stopped and nothing starts.
                if( !mMessageService.ShowMessageConfirmation( RUN_INTERROGATION_PROMPT ) )
                {
                    return;
                }

                // If any session fails to stop, the run is abandoned and the user is told why.
                if( !mGlobalInterrogationController.StopAllInterrogation() )
                {
                    mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Start One or more interrogation sessions still active." );

                    mMessageService.ShowMessage( RUN_INTERROGATION_ERROR, "Warning" );
                    return;
                }
            }

            // A runtime that is already running is left alone rather than restarted.
            if( mRuntimeService.IsRunning )
            {
                mLogger.LogWarning<DebuggerService>( StudioLoggerConsts.DEBUGGING, "DebuggerService.Start called but Runtime is already running." );
                return;
            }

            mRuntimeService.Start( attach );
        }

        /// <summary>
        /// Stop the runtime
        /// </summary>
        public void Stop()
        {
            // Notifications are cleared before the runtime stops, including any waiting-for-events
            // notice.
            mNotificationService.ClearNotifications();
            mRuntimeService.Stop();
        }

        /// <summary>
        /// Stop the execution.
        /// </summary>
        /// <param name="result">
        /// The resulting object from the test
        /// </param>
        public void Stop( TestResult result )
        {
            // A result is required because it is handed to the runtime as the outcome of the
            // stopped test.
            if( result == null )
            {
                throw new ArgumentNullException( "result" );
            }

            mRuntimeService.StopRuntime( result );
        }

        /// <summary>
        ///   Tests an automation.
        /// </summary>
        /// <param name="id">
        ///   The automation ID.
        /// </param>
        /// <param name="attach">
        ///   Indicates whether to attach to the runtime immediately so execution can be debugged.
        /// </param>
        public void TestAutomation( string id, bool attach )      
        {
            // A blank or whitespace-only ID is rejected the same way as null.
            if( string.IsNullOrWhiteSpace( id ) )
            {
                throw new ArgumentNullException( "id" );
            }

            ComponentIdentity identity = new ComponentIdentity( id );
            
            IAutomator automation = mComponentDictionary.Get<IAutomator>( identity, true );

            bool hasEntryPoint;
            string errorMessage;
            // CanTest also reports whether the automation has an entry point, which decides below
            // which dialog is shown.
            if( !mAutomationTestHelper.CanTest( automation, out hasEntryPoint, out errorMessage ) )
            {
                this.mMessageService.ShowError( errorMessage );
                return;
            }

            // The placeholder prompt applies only to design automation documents; other document
            // types go straight on.
            if( ( automation.AutomationDocument is IDesignAutomationDocument designAutomation )
                && designAutomation.ContainsPlaceholders()
                && !this.mMessageService.ShowMessageConfirmation( PLACEHOLDER_CONFIRM ) )
            {
                return;
            }

            bool callStartup;
            IEnumerable<ComponentIdentity> startupIds = mAutomationTestHelper.GetStartupIds( automation, out callStartup );

            bool startApplications;
            object[] paramValues = null;
            if( hasEntryPoint )
            {
                bool accepted = mTestAutomationDialogService.ShowStartTestDialog( identity, out object[] arguments );

                // The length check runs before the accepted flag is read, so even a cancelled
                // dialog must hand back exactly two elements or this throws. Element 0 must be a
                // bool for the cast below, and element 1 becomes null unless it is an object
                // array.
                if( arguments.Length != 2 )
                {
                    throw new ApplicationException( $"Expected 2 arguments, but had {arguments.Length} for {nameof(arguments)}" );
                }

                if( !accepted )
                {
                    return;
                }

                startApplications = (bool)arguments[0];
                paramValues = arguments[1] as object[];
            }
            else
            {
                // Event tests ask only whether to start applications; they take no input
                // arguments.
                if( !mTestAutomationDialogService.ShowTestEventDialog( identity, out startApplications ) )
                {
                    return;
                }
            }

            // The already computed entry-point flag and startup IDs are passed on, so
            // InternalTestAutomation does not run CanTest or GetStartupIds a second time.
            InternalTestAutomation( id, attach, startupIds, hasEntryPoint, paramValues, startApplications, showUI: true );
        }

        /// <summary>
        ///   Test an automation.
        /// </summary>
        /// <param name="id">
        ///   The automation ID.
        /// </param>
        /// <param name="attach">
        ///   Indicates whether to attach to the runtime immediately so execution can be debugged.
        /// </param>
        /// <param name="paramValues">
        /// Automation input arguments.
        /// </param>
        /// <param name="startApplications">
        /// If true, all Applications will be started.
        /// </param>
        public void TestAutomation( string id, bool attach, object[] paramValues, bool startApplications )
        {
            if( string.IsNullOrWhiteSpace( id ) )
            {
                throw new ArgumentNullException( "id" );
            }

            // Null startup IDs and a null entry-point flag make InternalTestAutomation look both
            // up itself. This path shows no dialogs and no placeholder or interrogation prompts.
            // With showUI false no results handler is registered, so a run started here is never
            // repeated.
            InternalTestAutomation( id, attach, startupIds: null, hasEntryPoint: null, paramValues, startApplications, showUI: false );
        }

        /// <summary>
        ///   Gets the call stack of the given thread.
        /// </summary>
        /// <param name="threadId">The thread identifier.</param>
        public LinkInfo[] GetCallStack( int threadId )
        {
            return mDebugger.GetCallStack( threadId );
        }

        /// <summary>
        /// Gets the fitting evaluator instance.
        /// </summary>
        /// <returns>
        /// The <see cref="IFittingEvaluator"/>
        /// </returns>
        public IFittingEvaluator GetFittingEvaluator()
        {
            return mFittingEvaluator;
        }

        /// <summary>
        /// Runs the runtime to the given link within given automation breakpoints disabled.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="linkPartId">The link part identifier.</param>
        public void RunToLink( string automationId, int linkPartId )
        {
            mDebugger.RunToLink( automationId, linkPartId );
        }

        /// <summary>
        /// Runs to block.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        /// <param name="hostId">The host identifier.</param>
        public void RunToBlock( string automationId, string hostId )
        {
            mDebugger.RunToBlock( automationId, hostId );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Test an automation.
        /// </summary>
        /// <param name="id">
        /// The automation ID.
        /// </param>
        /// <param name="attach">
        /// Indicates whether to attach to the runtime immediately so execution can be debugged.
        /// </param>
        /// <param name="startupIds">
        /// The startup automation Identifiers.
        /// If null, they will be retrieved via project settings startup automations ids.
        /// </param>
        /// <param name="hasEntryPoint">
        /// If true, the automation contains an entry point; otherwise false.
        /// If null, will be retrieved from IAutomator instance.
        /// </param>
        /// <param name="paramValues">
        /// Automation input arguments.
        /// </param>
        /// <param name="startApplications">
        /// If true, all Applications will be started.
        /// </param>
        /// <param name="showUI">
        /// if set to <c>true</c> show ui.
        /// </param>
        private void InternalTestAutomation(
            string id,
            bool attach,
            IEnumerable<ComponentIdentity> startupIds,
            bool? hasEntryPoint,
            object[] paramValues,
            bool startApplications,
            bool showUI)
        {
            ComponentIdentity automationId = new ComponentIdentity( id );

            IAutomator automation = mComponentDictionary.Get<IAutomator>( automationId, true );
            // A null flag means the caller skipped the checks, so CanTest runs here and its error
            // ends the test before the runtime starts.
            if( !hasEntryPoint.HasValue )
            {
                if ( !mAutomationTestHelper.CanTest( automation, out bool hasEntry, out string errorMessage ) )
                {
                    this.mMessageService.ShowError( errorMessage );
                    return;
                }  
                hasEntryPoint = hasEntry;
            }

            if( startupIds == null )
            {
                startupIds = mAutomationTestHelper.GetStartupIds( automation, out bool useSettings );
            }

            try
            {
                // Read before Start: a runtime started for this test is stopped after it.
                bool wasRunning = mRuntimeService.IsRunning;
                mRuntimeService.Start( startupIds, automationId, attach, runningTest: true, startExternalRuntime: false );
                // The flag always has a value here, so this is true only for automations without
                // an entry point, which are run as event tests.
                if( hasEntryPoint == false )
                {
                    // Without an entry point the run only reacts to events, so this notice stays
                    // up for TEST_EVENT_NOTIFICATION_TIME (300000) or until notifications are
                    // cleared.
                    mNotificationService.ShowNotification( $"No entry point\n\n\n      Waiting for event(s)...\n\n\n", TEST_EVENT_NOTIFICATION_TIME );
                }

                mRuntimeService.RunTest(
                    automationId,
                    new TestRunConfig { AutomationId = automationId,  StartApplications = startApplications, IsEventTest = hasEntryPoint == false, StopAfterExecute = !wasRunning },
                    paramValues,
                    showUI);

                // Only runs started with UI register for the results message, since a repeat goes
                // back through the dialog-based TestAutomation.
                if( showUI )
                {
                    RegisterResultsCompleted();
                }
            }
            catch( Exception ex )
            {
                mLogger.LogError<StandardAutomationDebugger>( StudioLoggerConsts.DEBUGGING, ex, "Error encountered while running tests." );
                mMessageService.ShowError( "Error encountered while running tests.\n" + ex.Message );

                UnregisterResultsCompleted();
                if( IsAttached )
                {
                    Detach();
                }

                Stop();
            }
        }

        /// <summary>
        ///     Fired the detached event for this <see cref="StandardAutomationDebugger" />
        /// </summary>
        /// <param name="sender">
        ///     The debugger
        /// </param>
        /// <param name="e">
        ///     Detached event
        /// </param>
        private void Debugger_Detached( object sender, EventArgs e )
        {
            mSafeEventInvokerService.Invoke(
                Detached,
                this,
                EventArgs.Empty,
                exception => { mLogger.LogError<DebuggerService>( StudioLoggerConsts.DEBUGGING, exception, "Exception while propagating Debugger Detached event:" ); } );
        }

        /// <summary>
        /// Runtime status service status changed
        /// </summary>
        /// <param name="sender">
        ///     Sender of this event
        /// </param>
        /// <param name="e">
        ///     Event Args
        /// </param>
        private void RuntimeStatusService_StatusChanged( object sender, EventArgs e )
        {
            RuntimeStatus status = mRuntimeStatusService.GetStatus();
            // Only the Completed status drops the results handler; every other status leaves it
            // registered.
            if( status != RuntimeStatus.Stopped )
            {
                return;
            }

            UnregisterResultsCompleted();
        }


        /// <summary>Register the "results completed" message</summary>
        private void RegisterResultsCompleted()
        {
            // The lock object is static, so every instance serialises registration through the
            // same lock, while each instance keeps its own mRegistered flag.
            lock( mLock )
            {
                // Registering at most once keeps repeated test runs from stacking handlers, which
                // would make one results message start several repeats.
                if( mRegistered )
                {
                    return;
                }

                mEventAggregator.RegisterHandler<ResultsViewModelCompletedMessage>( ResultsViewModelCompleted );
                mRegistered = true;
            }
        }

        /// <summary>Unregister the "results completed" message</summary>
        private void UnregisterResultsCompleted()
        {
            lock( mLock )
            {
                // Unregistering is a no-op when nothing is registered. It is reached from the
                // results handler, the runtime-completed handler and the error path, in any order.
                if( !mRegistered )
                {
                    return;
                }

                mEventAggregator.UnregisterHandler<ResultsViewModelCompletedMessage>( ResultsViewModelCompleted );
                mRegistered = false;
            }
        }

        /// <summary>Fired upon the "Results Completed" message</summary>
        /// <param name="message">
        ///     The message being processed
        /// </param>
        private void ResultsViewModelCompleted( ResultsViewModelCompletedMessage message )
        {
            // Unregistering first means one results message can trigger at most one repeat. The
            // repeated run registers again in its own InternalTestAutomation call.
            UnregisterResultsCompleted();

            // Handled once already above; only a result asking for another test goes further.
            if( !message.Result.TestAgain )
            {
                return;
            }

            // Captured before Stop so that the repeated test starts with the same attach choice as
            // the run that just finished.
            bool attach = IsAttached;
            Stop( message.Result );
            // Scheduled on the UI thread rather than run inline, because TestAutomation shows
            // dialogs. This handler also returns before the repeat begins.
            mUIThreadInvoker.ScheduleInvoke( () => { TestAutomation( message.Result.AutomationId, attach ); } );
        }
        #endregion
    }
}
