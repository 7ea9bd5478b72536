/*
 * Connects a source member's ExecutionEventHandler event to a target method. Construction
 * validates both ends and subscribes OnReceiveEvent, so every raised event runs Execute. Execute
 * logs a playback step, may pause for an attached debugger and a configured delay, then invokes
 * the target inline or on a pool task. Failures are routed through exception hosts, the
 * ExceptionThrown event, the automator and reporting services. A static map keyed by
 * ExecutionEventArgs, shared by all links, holds per-run call stacks and the target member names
 * in progress, so a re-entrant call is deferred and later replayed by the outer link's loop.
 * Dispose unsubscribes and empties that map.
 */
namespace RaltaRix.Automation.Links
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using RaltaRix;
    using RaltaRix.Automation;
    using RaltaRix.Automation.Debugging;
    using RaltaRix.Design;
    using RaltaRix.Diagnostics;
    using RaltaRix.DynamicMembers;
    using RaltaRix.Runtime;
    using RaltaRix.Services;
    using RaltaRix.Utils;
    using RaltaRix.Utils.Extensions;

    using Torrovio.RaltaRix.Configuration;

    /// <summary>
    /// Acts as a link between two <see cref="ConnectableHost"/> members.
    /// </summary>
    [Serializable]
    public class EventLink : BaseLink
    {
        readonly IPlaybackLogger mPlaybackLogger;
        readonly IExecutionTracker mExecutionTracker;
        readonly IAutomationBehaviorService mAutomationBehaviorService;
        readonly IRuntimeConfigService mRuntimeConfigService;

        /// <summary>
        /// Signature of InvokeMethod, so the asynchronous path can call it through mInvokeDelegate
        /// from a pool task.
        /// </summary>
        private delegate void InvokeDelegate(object instance, MethodInfo methodInfo, object sender, ExecutionEventArgs e, AutoResetEvent waitHandle);
        private InvokeDelegate mInvokeDelegate;
        /// <summary>
        /// Shared by every EventLink and keyed by the run's ExecutionEventArgs; every read or write
        /// locks the dictionary itself.
        /// </summary>
        private static Dictionary<ExecutionEventArgs, ExecutionInfo> mExecutionInfoFromArgs = new Dictionary<ExecutionEventArgs, ExecutionInfo>(5);

        /// <summary>
        /// Per-run bookkeeping that PushOntoStack, Unwind and Execute's loop use to detect re-entry
        /// into a target and replay it.
        /// </summary>
        private class ExecutionInfo
        {
            /// <summary>
            /// Links currently executing for one args object; the most recent is popped by Unwind.
            /// </summary>
            public Stack<EventLink> CallStack = new Stack<EventLink>(10);
            /// <summary>
            /// For each target prototype, the method names now running; a name already present
            /// means the same target member is being re-entered.
            /// </summary>
            public Dictionary<object, List<string>> MemberNamesFromTarget;
            /// <summary>
            /// With Sender and Args, the call Execute last recorded; after a deferred re-entry,
            /// these describe the call to replay.
            /// </summary>
            public EventLink ExecuteLink;
            public object Sender;
            public ExecutionEventArgs Args;
            /// <summary>
            /// Set when PushOntoStack refused a re-entry; Execute returns at once while it is true,
            /// and the loop clears it after resuming the deferred call.
            /// </summary>
            public bool InLoop;

            public ExecutionInfo()
            {
                MemberNamesFromTarget = new Dictionary<object, List<string>>(10);
            }
        }

        /// <summary>
        /// Occurs when the event link is about to fire.
        /// </summary>
        public event EventHandler Raising = null;
        /// <summary>
        /// Occurs after the event link has fired.
        /// </summary>
        public event EventHandler Raised = null;
        /// <summary>
        /// Occurs when an exception is thrown while executing in the link.
        /// </summary>
        public event LinkExceptionEventHander ExceptionThrown = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="runtimeLink"><see cref="RuntimeLink"/>.</param>
        /// <param name="automator"><see cref="Automator"/>.</param>
        public EventLink(RuntimeLink runtimeLink, Automator automator)
            : base(runtimeLink)
        {
            // mRuntimeLink and mAutomator must be set before the services and validation below,
            // which read them.
            mRuntimeLink = (runtimeLink == null) ? throw new ArgumentNullException("runtimeLink") : runtimeLink;
            mAutomator = (automator == null) ? throw new ArgumentNullException("automator") : automator;

            mInvokeDelegate = new InvokeDelegate(InvokeMethod);

            // All four services are fetched before ValidateSource subscribes the handler, so they
            // are in place before the first event can arrive.
            mExecutionTracker = automator.Site.GetService<IExecutionTracker>(true);
            mPlaybackLogger = mAutomator.Site.GetService<IPlaybackLogger>(true);
            mAutomationBehaviorService = automator.Site.GetService<IAutomationBehaviorService>(true);
            mRuntimeConfigService = automator.Site.GetService<IRuntimeConfigService>(true);

            // ValidateSource both checks the event and subscribes to it; ValidateTarget then fills
            // MethodInfo, which PushOntoStack and Unwind need.
            ValidateSource(runtimeLink);
            ValidateTarget(runtimeLink);
        }

        /// <summary>
        /// Releases the resources used by this <see cref="BaseLink"/>.
        /// </summary>
        /// <param name="disposing">Indicates if explicit disposing is occurring.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // A new delegate over the same method and instance compares equal to the one
                // subscribed, so removal finds the earlier subscription.
                ExecutionEventHandler handler = new ExecutionEventHandler(this.OnReceiveEvent);
                if (EventInfo is DynamicEventInfo)
                {
                    ((DynamicEventInfo)EventInfo).RemoveEventHandler(mSourcePrototype, handler);
                }
                else if (EventInfo != null)
                {
                    // When EventInfo is already null there was no subscription to remove.
                    EventInfo.RemoveEventHandler(mSourcePrototype, handler);
                }
                EventInfo = null;
                MethodInfo = null;
                // Clearing these leaves MethodInfo and the async delegate unusable after disposal.
                mInvokeDelegate = null;
                lock (mExecutionInfoFromArgs)
                {
                    // The map is static, so this empties entries for every link, not only this
                    // one.
                    mExecutionInfoFromArgs.Clear();
                }
            }
            base.Dispose(disposing);
        }

        #region Public Members
        /// <summary>
        /// Source EventInfo.
        /// </summary>
        public string SourceEventName
        {
            get;
            private set;
        }

        /// <summary>
        /// Target MethodInfo.
        /// </summary>
        public string TargetMethodName
        {
            get;
            private set;
        }

        /// <summary>
        /// Source EventInfo.
        /// </summary>
        public EventInfo EventInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Target MethodInfo.
        /// </summary>
        public MethodInfo MethodInfo
        {
            get;
            private set;
        }
        #endregion

        internal void Execute(object sender, ExecutionEventArgs e)
        {
            // A run cancelled through the tracker ends here, before any state is recorded.
            if (mExecutionTracker == null || mExecutionTracker.IsExecutionCanceled(e)) return;

            bool mustStopPlaybackSession = false;
            bool isOutermostEventLink = false;
            {
                // The first link to run on a thread for these args becomes its outermost link;
                // only that link raises the automator's exception events and owns the playback
                // session.
                if (e.GetFirstLinkForThreadId(Thread.CurrentThread.ManagedThreadId) == null)
                {
                    isOutermostEventLink = true;
                    e.SetFirstLinkForThreadId(this, Thread.CurrentThread.ManagedThreadId);
                }
            }

            // A non-null CatchHostAborted means a catch host ended this run, so later links do
            // nothing.
            if (e.CatchHostAborted != null) return;
            if (e is EntryPointExecutionArgs &&
                ((EntryPointExecutionArgs)e).ExitPointExecuted != null) return;

            // Null only when this link is disposed; InLoop means a re-entry is already waiting to
            // be replayed.
            ExecutionInfo executeInfo = GetExecutionInfo(e);
            if (executeInfo == null || executeInfo.InLoop) return;


            {
                EventLink executeLink = this;
                executeInfo.ExecuteLink = this;
                executeInfo.Sender = sender;
                executeInfo.Args = e;

                // A false result means this target member is already running for these args; the
                // call is recorded in executeInfo and left for the outer link to replay after it
                // unwinds.
                if (!PushOntoStack(this, sender, e))
                {
                    executeInfo.InLoop = true;
                    return;
                }
                // Runs once per call, and again for each deferred re-entry that Unwind hands back.
                while (true)
                {
                    // The session starts only when this is the thread's outermost link and e is
                    // its own innermost args, so nested runs share one session.
                    if (isOutermostEventLink && e == e.InnerMostArgs)
                    {
                        mustStopPlaybackSession = true;
                        mPlaybackLogger.StartSession(AutomationId, e.InnerMostArgs.SessionId.ToString());
                    }

                    PlaybackStepInfo playbackStep = new PlaybackStepInfo
                    {
                        AutomationId = AutomationId,
                        PartId = RuntimeLink.PartId,
                        Description = GetLinkDescription(),
                        SessionId = e.InnerMostArgs.SessionId.ToString(),
                        ThreadId = Thread.CurrentThread.ManagedThreadId,
                        ExecutionArgsHashCode = e.GetHashCode()
                    };
                    mPlaybackLogger.AddExecutionStep(playbackStep);



                    // Allow to interrupt execution if attached to debugger.
                    if (Debugger != null && Debugger.IsAttached)
                    {
                        // Only exact ConnectableEvent or NonStandardEvent source types count;
                        // subclasses do not, since GetType is compared for equality.
                        var isHostToBeStepped = executeLink.SourceHost.GetType() == typeof(ConnectableEvent) ||
                                                    executeLink.SourceHost.GetType() == typeof(NonStandardEvent);
                        var restrictStepInto = executeLink.TargetHost.GetType().GetCustomAttributes(typeof(RestrictStepIntoAttribute), true);
                        // False when the target host type, including inherited attributes, carries
                        // no RestrictStepIntoAttribute.
                        var restrictStepIntoValue = (restrictStepInto.Length == 0) ? false : ((RestrictStepIntoAttribute)restrictStepInto[0]).Restrict;

                        InterruptService?.Interrupt(this, executeLink.RuntimeLink.PartId, true, e.GetHashCode(), isHostToBeStepped, restrictStepIntoValue);
                        // The link may have been disposed while execution was paused in the
                        // debugger.
                        if (IsDisposed) return;
                    }

                    // Delay in milliseconds from the runtime settings; zero or a negative value
                    // skips the wait.
                    int delay = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.ExecutionDelay;
                    if (delay > 0)
                    {
                        Thread.Sleep(delay);
                    }

                    // A stopped automator ends execution without raising Raised or writing the
                    // after-execution log.
                    if (!mAutomator.IsRunning) return;

                    if (Raising != null) Raising(this, e);
                    if (executeLink.RuntimeLink.LogBeforeExecution.Length > 0)
                    {
                        Diagnostic.TraceInfo(TraceCategory.AUTOMATION, mAutomator, mRuntimeLink.LogBeforeExecution);
                    }
                    try
                    {
                        // The synchronous path invokes the target with (sender, e), so its
                        // exceptions reach the catch below.
                        if (executeLink.RuntimeLink.Asynchronous == false)
                        {
                            SafeInvokeHelper.Invoke(executeInfo.ExecuteLink.GetTarget(e),
                                executeInfo.ExecuteLink.MethodInfo,
                                new object[] { sender, e });
                        }
                        else
                        {
                            // Execute blocks on this handle; InvokeMethod sets it once its copy of
                            // the args is registered, so the caller resumes before the target has
                            // finished.
                            AutoResetEvent waitHandle = new AutoResetEvent(false);
                            Task.Run(() =>
                            {
                                try
                                {
                                    mInvokeDelegate(executeInfo.ExecuteLink.GetTarget(e),
                                        executeInfo.ExecuteLink.MethodInfo,
                                        executeInfo.Sender,
                                        executeInfo.Args,
                                        waitHandle);
                                }
                                finally
                                {
                                    // Releases the waiting caller even if InvokeMethod throws
                                    // before its own Set, so WaitOne cannot hang.
                                    waitHandle.Set();
                                }
                            });
                            waitHandle.WaitOne();
                        }
                    }
                    catch (Exception ex)
                    {
                        LinkExceptionEventArgs exceptionEventArgs = new LinkExceptionEventArgs(this, sender, ex.GetRealException(), e);

                        var exception = ex.GetRealException();
                        {
                            // Non-AutomationExceptions are published here; an AutomationException
                            // thrown by a nested link keeps its logging, but its ThrowingLink is
                            // moved to this link when the automation ids differ.
                            if (!(exception is AutomationException))
                            {
                                Diagnostic.PublishException(ex); // This causes logging of the exception!
                            }
                            else if (((AutomationException)exception).ThrowingLink.AutomationId != AutomationId)
                            {
                                ((AutomationException)exception).ThrowingLink = this;
                            }
                        }

                        // An exception host that handles the exception ends processing here; the
                        // finally still unwinds.
                        if (TargetHost is ConnectableHost connectableHostTarget && TryExceptionHostHandleException(connectableHostTarget, e, ex)) return;

                        if (ExceptionThrown != null)
                        {
                            ExceptionThrown(this, exceptionEventArgs);
                        }
                        // A subscriber may abort through a catch host by setting CatchHostAborted,
                        // which stops all further handling.
                        if (exceptionEventArgs.ExecutionEventArgs.CatchHostAborted != null) return;

                        // The PlaybackLog has special handling of AutomationExceptions. In case AutomationExceptions should not be conisdered here. If otherwise they would be logged twice.
                        if (!(exception is AutomationException))
                        {
                            // Only non-Automation exceptions get a playback exception step; the
                            // description is the inner exception's type name, or null when there
                            // is none.
                            PlaybackStepInfo playbackStepOfException = new PlaybackStepInfo
                            {
                                AutomationId = AutomationId,
                                PartId = RuntimeLink.PartId,
                                Description = ex.InnerException?.GetType().Name,
                                SessionId = e.InnerMostArgs.SessionId.ToString(),
                                ThreadId = Thread.CurrentThread.ManagedThreadId,
                                ExecutionArgsHashCode = exceptionEventArgs.ExecutionEventArgs.GetHashCode()
                            };
                            mPlaybackLogger.AddExceptionStep(playbackStepOfException, ex);
                        }

                        // When errors are suppressed for this automator, it is only notified and
                        // the exception goes no further.
                        if (!exceptionEventArgs.Handled && mAutomator != null && mAutomationBehaviorService.ShouldSuppressErrors(mAutomator))
                        {
                            Diagnostic.TraceInfo(TraceCategory.AUTOMATION, "Suppressing Exception");
                            mAutomator.OnExceptionThrown(mAutomator, exceptionEventArgs);
                        }
                        else if (!exceptionEventArgs.Handled && mAutomator != null && mAutomator.Site != null)
                        {
                            var automationException = exception as AutomationException;
                            // Wraps any other exception in an AutomationException that names the
                            // automator and the link's source and target.
                            if (automationException == null)
                            {
                                var message = String.Format("Error executing link in Automation: {0} - From: {1} To: {2}",
                                    mAutomator.Name, exceptionEventArgs.EventLink.SourceName, exceptionEventArgs.EventLink.TargetName);

                                message = message + Environment.NewLine + Environment.NewLine + exceptionEventArgs.Exception.Message;
                                automationException = new AutomationException(message, exception, this);
                            }

                            //Use Thread Id to locate the outermost EventLink this exception
                            //came from. Raise the AutomationException event only at this level
                            if (e.GetFirstLinkForThreadId(Thread.CurrentThread.ManagedThreadId) != this)
                            {
                                // Links nested inside the outermost one rethrow, so the exception
                                // climbs to the outermost link's catch, where it arrives as an
                                // AutomationException and is not published again.
                                throw automationException;
                            }

                            mAutomator.OnExceptionThrown(mAutomator, exceptionEventArgs);

                            //If the AutomationArgs still haven't been marked as handled we then want to
                            //perform the default action of reporting the exception via Customer Support
                            if (!exceptionEventArgs.Handled)
                            {
                                // When a tracking service exists, the inner exception is reported
                                // and handling stops; without one, the automator is asked again
                                // below.
                                var trackingService = mAutomator.Site.GetService(typeof(IExceptionTrackingService)) as IExceptionTrackingService;
                                if (trackingService != null)
                                {
                                    trackingService.ReportException(automationException.InnerException);
                                    return;
                                }
                            }
                            if (!exceptionEventArgs.Handled)
                            {
                                var exceptionEventArgsAutomator = new ExceptionThrownEventArgs(mAutomator, exception);
                                mAutomator.OnExceptionThrown(mAutomator, exceptionEventArgsAutomator);
                                // Copies the automator's answer back, so the last check sees
                                // whether anyone handled it.
                                exceptionEventArgs.Handled = exceptionEventArgsAutomator.Handled;
                            }

                            if (!mAutomationBehaviorService.ShouldSuppressErrors(mAutomator) && !exceptionEventArgs.Handled)
                            {
                                // The innermost args decide between rethrowing the unwrapped
                                // exception to the caller and showing a notification.
                                if (e.InnerMostArgs.RethrowExceptions)
                                {
                                    throw exception;
                                }
                                else
                                {
                                    var notificationService = mAutomator.Site.GetService(typeof(INotificationService)) as INotificationService;
                                    if (notificationService != null)
                                    {
                                        notificationService.ShowException(automationException, "Automation Error");
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every path out of the try, including the returns in the catch;
                        // it pops this call and may return a deferred re-entry to replay.
                        executeInfo = Unwind(e);

                        //Mark CatchHostAborted as null to signal a return from the exception.
                        if (mTargetPrototype != null && mTargetPrototype.GetType().Name.Equals("TryHost"))
                        {
                            // The target prototype's runtime type name is compared as text, so
                            // only a type named exactly TryHost clears the flag.
                            e.CatchHostAborted = null;
                        }
                    }

                    // Null means nothing was deferred for this target, so the loop ends.
                    if (executeInfo == null) break;
                    sender = executeInfo.Sender;
                    e = executeInfo.Args;
                    executeLink = executeInfo.ExecuteLink;
                    // Puts the deferred call back on the stack before it runs; clearing InLoop
                    // lets a further re-entry be deferred again.
                    PushOntoStack(executeInfo.ExecuteLink, sender, e);
                    executeInfo.InLoop = false;
                }
            }

            // Only the link that started the session stops it, after every replayed call has run.
            if (mustStopPlaybackSession)
            {
                mPlaybackLogger.StopSession(AutomationId, e.InnerMostArgs.SessionId.ToString());
            }

            if (Raised != null) Raised(this, e);
            if (mRuntimeLink != null && mRuntimeLink.LogAfterExecution.Length > 0)
            {
                Diagnostic.TraceInfo(TraceCategory.AUTOMATION, mAutomator, mRuntimeLink.LogAfterExecution);
            }
        }

        /// <summary>
        /// Gets or creates the map entry for args under the shared lock; a disposed link gets null,
        /// which makes Execute return.
        /// </summary>
        private ExecutionInfo GetExecutionInfo(ExecutionEventArgs args)
        {
            ExecutionInfo info;
            lock (mExecutionInfoFromArgs)
            {
                if (IsDisposed == true)
                {
                    info = null;
                }
                else
                {
                    if (mExecutionInfoFromArgs.ContainsKey(args))
                    {
                        info = mExecutionInfoFromArgs[args];
                    }
                    else
                    {
                        info = new ExecutionInfo();
                        mExecutionInfoFromArgs.Add(args, info);
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Pushes on the stack.
        /// </summary>
        /// <param name="eventLink"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool PushOntoStack(EventLink eventLink, object sender, ExecutionEventArgs args)
        {
            ExecutionInfo info;
            lock (mExecutionInfoFromArgs)
            {
                if (mExecutionInfoFromArgs.ContainsKey(args))
                {
                    info = mExecutionInfoFromArgs[args];
                }
                else
                {
                    info = new ExecutionInfo();
                    info.ExecuteLink = eventLink;
                    info.Sender = sender;
                    info.Args = args;
                    mExecutionInfoFromArgs.Add(args, info);
                }

                List<string> methodNames;
                if (info.MemberNamesFromTarget.ContainsKey(mTargetPrototype))
                {
                    methodNames = info.MemberNamesFromTarget[mTargetPrototype];
                    if (methodNames.Contains(MethodInfo.Name))
                        return false;
                    methodNames.Add(MethodInfo.Name);
                }
                else
                {
                    methodNames = new List<string>();
                    methodNames.Add(MethodInfo.Name);
                    info.MemberNamesFromTarget.Add(mTargetPrototype, methodNames);
                }
                info.CallStack.Push(eventLink);
            }
            return true;
        }

        /// <summary>
        /// Unwinds the stack.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private ExecutionInfo Unwind(ExecutionEventArgs args)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;

            ExecutionInfo info = GetExecutionInfo(args);
            if (info == null || info.CallStack == null || info.CallStack.Count == 0) return null;
            // The pop happens outside the lock; the rest of the bookkeeping is done inside it.
            EventLink link = info.CallStack.Pop();
            InterruptService?.Unwind(AutomationId, link.RuntimeLink.PartId, threadId);

            lock (mExecutionInfoFromArgs)
            {
                // The entry may already be gone if the name lists emptied or the link was
                // disposed.
                if (!mExecutionInfoFromArgs.TryGetValue(args, out info)) return null;
                if (!info.MemberNamesFromTarget.ContainsKey(mTargetPrototype)) return null;

                List<string> methodNames = info.MemberNamesFromTarget[mTargetPrototype];
                methodNames.Remove(MethodInfo.Name);
                if (methodNames.Count == 0)
                {
                    info.MemberNamesFromTarget.Remove(mTargetPrototype);
                    if (info.MemberNamesFromTarget.Count == 0)
                    {
                        mExecutionInfoFromArgs.Remove(args);
                    }
                }
            }
            // Returns the entry only when a re-entry is pending and it targets the same host and
            // member as this link; any other deferred call is not resumed here.
            return (info.InLoop && info.ExecuteLink.RuntimeLink.TargetPortInfo.ConnectableHost == RuntimeLink.TargetPortInfo.ConnectableHost
                && info.ExecuteLink.RuntimeLink.TargetPortInfo.MemberName == RuntimeLink.TargetPortInfo.MemberName)
                ? info
                : null;
        }

        /// <summary>
        /// Only the asynchronous path passes a wait handle. The target then runs with a new args
        /// built from a cloned key container, the same local stack and the original args. The copy
        /// is registered with the tracker while it runs.
        /// </summary>
        void InvokeMethod(object instance, MethodInfo methodInfo, object sender, ExecutionEventArgs e, AutoResetEvent waitHandle)
        {
            if (waitHandle != null && mExecutionTracker != null)
            {
                e = new ExecutionEventArgs(e.KeyContainer.Clone(), e.LocalStack, e);
                mExecutionTracker.RegisterArgs(e);
                // Releases Execute as soon as the copy is registered, before the target method
                // runs.
                waitHandle.Set();
            }
            try
            {
                SafeInvokeHelper.Invoke(instance, methodInfo,
                    new object[] { sender, e });
            }
            catch (Exception ex)
            {
                var linkExceptionEventArgs = new LinkExceptionEventArgs(this, sender, ex.GetRealException(), e);
                // An asynchronous failure is passed to the automator here and never rethrown, so
                // it does not reach Execute's catch block.
                mAutomator.OnExceptionThrown(ex, new LinkExceptionEventArgs(this, linkExceptionEventArgs, ex, e));
            }
            finally
            {
                if (waitHandle != null && mExecutionTracker != null)
                {
                    mExecutionTracker.UnregisterArgs(e);
                }
            }
        }

        /// <summary>
        /// Builds the playback text from the source host's description. Example: a host whose event
        /// is Complete gives "&lt;host&gt; - Executed". A ConnectableEvent source gives
        /// "&lt;host&gt; - Fired". A decision link appends its DecisionValue.
        /// </summary>
        private string GetLinkDescription()
        {
            string sourceHostDesc = SourceHost.GetPlaybackDescription(true);

            if(SourceHost is ConnectableEvent)
            {
                return sourceHostDesc + " - Fired";
            }

            if(this is DecisionEventLink decisionEventLink)
            {
                return sourceHostDesc + " - " + decisionEventLink.DecisionValue;
            }

            var eventName = SourceEventName == "Complete" ? "Executed" : SourceEventName;
            
            return sourceHostDesc + " - " + eventName;
        }

        /// <summary>
        /// Recursive function which checks for TryHost or CatchHost in source
        /// ancestors.
        /// </summary>
        /// <param name="host"></param>
        private bool IsChildOfTryCatch(ConnectableHost host)
        {
            // Every branch returns, so only the first input link of each host is followed. A
            // TryHost gives true; a CatchHost or a source that is not a ConnectableHost gives
            // false. A host with no input links also gives false.
            foreach(BaseLink inputLink in host.InputLinks)
            {
                var sourceHost = inputLink.SourceHost as ConnectableHost;

                if(sourceHost == null)
                {
                    return false;
                }
                else if(sourceHost is TryHost)
                {
                    return true;
                }
                else if(sourceHost is CatchHost)
                {
                    return false;
                }
                else
                {
                    return IsChildOfTryCatch(sourceHost);
                }
            }
            return false;
        }

        /// <summary>
        /// Searches up the ExecutionArgs.ExceptionHostStack for the most recently instanciated ExceptionHost
        /// and has it handle the exception.
        /// </summary>
        /// <param name="connectableHost">
        /// Only calls this if the target host to check for a non-try/catch error handler (we only want to honor non-try/catch error handlers 
        /// when the exception is occurring in the host at the end of the link).
        /// </param>
        /// <param name="eventArgs"></param>
        /// <param name="exception"></param>
        /// <returns>
        /// true if exception has been handled; false if there is no exception host in the exception host stack which can handle the exception .
        /// </returns>
        private bool TryExceptionHostHandleException(ConnectableHost connectableHost, ExecutionEventArgs eventArgs, Exception exception)
        {
            // Targets fed from a TryHost chain are left to try/catch handling, so general
            // exception hosts are not consulted.
            if (IsChildOfTryCatch(connectableHost))
            {
                return false;
            }

            var count = eventArgs.ExceptionHostStack.Count;
            if (count == 0)
            {
                return false;
            }

            var indexService = connectableHost.Site.GetService<IComponentIndexService>(true);
            // Asks at most count times, using the stack size read beforehand; the first
            // ExceptionHost whose HandleException returns true ends the search.
            for (var i = 0; i < count; i++)
            {
                var componentIdentity = eventArgs.GetMostRecentExceptionHost();
                // The stack holds component identities, which the index service resolves to
                // instances; anything that is not an ExceptionHost is skipped.
                var component = indexService.GetInstance(componentIdentity);

                if (component is ExceptionHost exceptionHost)
                {
                    if (exceptionHost.HandleException(exception, eventArgs))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called when an event is recieved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnReceiveEvent(object sender, ExecutionEventArgs e)
        {
            // This is the handler that ValidateSource and AddHandler subscribe; Dispose and
            // RemoveHandler rebuild an equal delegate to remove it.
            Execute(sender, e);
        }

        /// <summary>
        /// Validates the target.
        /// </summary>
        /// <param name="link"></param>
        protected virtual void ValidateTarget(RuntimeLink link)
        {
            // The target member must be a MethodInfo; otherwise construction fails with a
            // NullReferenceException.
            MethodInfo = TargetMember as MethodInfo;
            if (MethodInfo == null)
                throw new NullReferenceException("Target MethodInfo cannot be null.");

            // The display name depends on the prototype kind, checked in this order; otherwise the
            // reflected method name is used.
            if (mTargetPrototype is ConnectableConstructor)
            {
                ConnectableConstructor cc = (ConnectableConstructor)mTargetPrototype;
                TargetMethodName = cc.DisplayName;
            }
            else if (mTargetPrototype is ConnectableMethod)
            {
                ConnectableMethod cm = (ConnectableMethod)mTargetPrototype;
                TargetMethodName = cm.Method.Name;
            }
            else if (mTargetPrototype is IConnectableHost)
            {
                IConnectableHost ch = (IConnectableHost)mTargetPrototype;
                TargetMethodName = ch.DisplayName;
            }
            else
            {
                TargetMethodName = MethodInfo.Name;
            }
        }

        /// <summary>
        /// Validates the source.
        /// </summary>
        /// <param name="link"></param>
        protected virtual void ValidateSource(RuntimeLink link)
        {
            // The handler type must be exactly ExecutionEventHandler, because OnReceiveEvent has
            // that signature; DynamicEventInfo is checked through its own members.
            EventInfo = SourceMember as EventInfo;
            if (EventInfo == null)
                throw new NullReferenceException("Source EventInfo cannot be null.");
            if (EventInfo is DynamicEventInfo)
            {
                if (((DynamicEventInfo)EventInfo).EventHandlerType != typeof(ExecutionEventHandler))
                    throw new InvalidCastException("Connectable Host event handlers must be of type ExecutionEventHandler.");
            }
            else if (EventInfo.EventHandlerType != typeof(ExecutionEventHandler))
                throw new InvalidCastException("Connectable Host event handlers must be of type ExecutionEventHandler.");

            //register for the event...
            Delegate eventDelegate = new ExecutionEventHandler(this.OnReceiveEvent);
            // A ConnectableEvent prototype names the wrapped event; otherwise the reflected event
            // name is used. GetLinkDescription shows this name.
            if (mSourcePrototype is ConnectableEvent)
            {
                ConnectableEvent ce = (ConnectableEvent)mSourcePrototype;
                SourceEventName = ce.Event.Name;
            }
            else
            {
                SourceEventName = EventInfo.Name;
            }

            if (EventInfo is DynamicEventInfo)
            {
                ((DynamicEventInfo)EventInfo).AddEventHandler(mSourcePrototype, eventDelegate);
            }
            else
            {
                // Subscribes on the source prototype, so events from it start reaching Execute
                // once construction finishes.
                EventInfo.AddEventHandler(mSourcePrototype, eventDelegate);
            }
        }

        /// <summary>
        /// Adds the link handler.
        /// </summary>
        /// <param name="instance"></param>
        public void AddHandler(object instance)
        {
            // Repeats the source validation and subscribes to another instance; SourceEventName is
            // left unchanged.
            EventInfo = SourceMember as EventInfo;
            if (EventInfo == null)
                throw new NullReferenceException("Source EventInfo cannot be null.");
            if (EventInfo is DynamicEventInfo)
            {
                if (((DynamicEventInfo)EventInfo).EventHandlerType != typeof(ExecutionEventHandler))
                    throw new InvalidCastException("Connectable Host event handlers must be of type ExecutionEventHandler.");
            }
            else if (EventInfo.EventHandlerType != typeof(ExecutionEventHandler))
                throw new InvalidCastException("Connectable Host event handlers must be of type ExecutionEventHandler.");

            //register for the event...
            Delegate eventDelegate = new ExecutionEventHandler(this.OnReceiveEvent);
            if (EventInfo is DynamicEventInfo)
            {
                ((DynamicEventInfo)EventInfo).AddEventHandler(instance, eventDelegate);
            }
            else
            {
                EventInfo.AddEventHandler(instance, eventDelegate);
            }
        }

        /// <summary>
        /// Removes the link handler
        /// </summary>
        /// <param name="instance"></param>
        public void RemoveHandler(object instance)
        {
            // Does nothing when EventInfo is null, for example after Dispose.
            Delegate eventDelegate = new ExecutionEventHandler(this.OnReceiveEvent);
            if (EventInfo is DynamicEventInfo)
            {
                ((DynamicEventInfo)EventInfo).RemoveEventHandler(instance, eventDelegate);
            }
            else if (EventInfo != null)
            {
                EventInfo.RemoveEventHandler(instance, eventDelegate);
            }
        }
    }
}
